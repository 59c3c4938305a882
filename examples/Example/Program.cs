/*
 * Builds the solver component named by the first argument, using reflection on the
 * Kangaroo2Component assembly, and places it in a new document. It wires four goals into the
 * component's first input, then applies each further Name=value argument to the input of that
 * name. It runs one solution and prints every output and the component's message. Anchor and
 * Length are the goals, and both follow the IGoal pattern: PPos holds the starting points with a
 * weight each, PIndex is filled in later, and Calculate writes one Move per point from the current
 * positions. The program returns 1 on a usage error and 0 otherwise.
 */
using System;
using System.Linq;

using Rhino.Geometry;

using Grasshopper.Kernel;

using KangarooSolver;

namespace Example
{
    /// <summary>
    /// Plays the host's part: places one component in a document, wires goals and values into it,
    /// runs the solution and prints the outputs.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no component name there is nothing to build, so the program prints the usage
            // text and stops with 1.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example.exe KangarooGH2|KangarooGH|KangarooBounce|KangarooZombie|StepSolver [Input=value ...]");
                Console.WriteLine("example: Example.exe KangarooZombie Threshold=1e-9 MaxIterations=15");
                return 1;
            }
            // Passing true makes GetType throw for a name that is not a type in the
            // Kangaroo2Component namespace. The cast on the next line also needs a GH_Component
            // with a public parameterless constructor.
            var type = typeof(Kangaroo2Component.KangarooGH2).Assembly.GetType("Kangaroo2Component." + args[0], true);
            var component = (GH_Component)Activator.CreateInstance(type);
            var doc = new GH_Document();
            doc.AddObject(component, false);

            // A user's script: a cable of two lengths hung between two anchors; each length wants
            // 2.5, and neither is met at the start (1.41 and 3.16).
            var a = new Point3d(0, 0, 0);
            var b = new Point3d(1, 1, 0);
            var c = new Point3d(4, 0, 0);
            component.Params.Input[0].SetPersistentData(new Anchor(a), new Anchor(c), new Length(a, b, 2.5), new Length(b, c, 2.5));
            foreach (var arg in args.Skip(1))
            {
                // The count of 2 keeps any later '=' inside the value. An argument with no '='
                // gives a one-element array, which the check below rejects.
                var pair = arg.Split(new[] { '=' }, 2);
                // Names are matched exactly and case-sensitively.
                var input = component.Params.Input.FirstOrDefault(p => p.Name == pair[0]);
                if (input == null || pair.Length < 2)
                {
                    Console.WriteLine("{0} takes Name=value, with a Name of: {1}", args[0], string.Join(" ", component.Params.Input.Select(p => p.Name)));
                    return 1;
                }
                // The value stays a string, replacing any registered default; the stub's GetData
                // later converts it with Convert.ChangeType under the invariant culture, so "1e-9"
                // reads as a number.
                input.SetPersistentData(pair[1]);
            }

            doc.NewSolution(false);

            Console.WriteLine("{0} ({1})", component.Name, args[0]);
            foreach (var output in component.Params.Output)
                Console.WriteLine("{0}: {1}", output.Name, string.Join("  ", output.VolatileData.AllData(true).Select(goo => goo.ScriptVariable())));
            Console.WriteLine("Message: {0}", component.Message);
            return 0;
        }
    }

    /// <summary>
    /// Holds one point where it starts, strongly.
    /// </summary>
    public class Anchor : IGoal
    {
        private readonly Point3d target;

        public Anchor(Point3d p)
        {
            target = p;
            PPos = new[] { p };
            // Moves are averaged by weight, so 100 against a Length's 1 lets the anchor's pull
            // dominate where a point is shared.
            Weighting = new[] { 100.0 };
            // Move has one slot per PPos entry, in the same order, and Calculate overwrites it
            // each time.
            Move = new Vector3d[1];
        }

        public Point3d[] PPos { get; private set; }
        public int[] PIndex { get; set; }
        public Vector3d[] Move { get; private set; }
        public double[] Weighting { get; private set; }

        public void Calculate(Point3d[] positions)
        {
            // PIndex must be assigned before Calculate; the move is the whole way back to the
            // start.
            Move[0] = target - positions[PIndex[0]];
        }

        public object Output(Point3d[] positions)
        {
            return positions[PIndex[0]];
        }
    }

    /// <summary>
    /// Moves two points along their line until they stand at the rest length.
    /// </summary>
    public class Length : IGoal
    {
        private readonly double rest;

        public Length(Point3d start, Point3d end, double restLength)
        {
            rest = restLength;
            PPos = new[] { start, end };
            Weighting = new[] { 1.0, 1.0 };
            Move = new Vector3d[2];
        }

        public Point3d[] PPos { get; private set; }
        public int[] PIndex { get; set; }
        public Vector3d[] Move { get; private set; }
        public double[] Weighting { get; private set; }

        public void Calculate(Point3d[] positions)
        {
            var span = positions[PIndex[1]] - positions[PIndex[0]];
            // Each end moves half the gap to the rest length. For the span b to c, of length 3.16
            // with rest 2.5, the factor is 0.5 × (1 − 2.5/3.16) ≈ 0.104, so the ends close by 2 ×
            // 0.104 × 3.16 ≈ 0.66. A span shorter than rest, such as a to b, gives a negative
            // factor and pushes the points apart.
            var stretch = span * (0.5 * (1 - rest / span.Length));
            Move[0] = stretch;
            Move[1] = -stretch;
        }

        public object Output(Point3d[] positions)
        {
            // Reports the current distance between the points, not the rest length.
            return positions[PIndex[0]].DistanceTo(positions[PIndex[1]]);
        }
    }
}
