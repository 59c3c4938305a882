using System.Linq;

using Rhino.Geometry;

using Grasshopper.Kernel;

using KangarooSolver;
using Xunit;

namespace Kangaroo.Tests
{
    /// <summary>
    /// A user's goal: moves each of its particles half way to its target.
    /// </summary>
    public class Pull : IGoal
    {
        private readonly Point3d[] targets;

        /// <summary>
        /// Either ppos gives positions for the solver to match, or pindex names particles directly;
        /// the other is null. The number of targets sets the lengths of Move and Weighting, so it
        /// must equal the number of points.
        /// </summary>
        public Pull(Point3d[] ppos, int[] pindex, double weight, params Point3d[] targets)
        {
            PPos = ppos;
            PIndex = pindex;
            this.targets = targets;
            Move = new Vector3d[targets.Length];
            Weighting = Enumerable.Repeat(weight, targets.Length).ToArray();
        }

        public static Pull At(Point3d from, Point3d to) { return new Pull(new[] { from }, null, 1, to); }

        public Point3d[] PPos { get; private set; }
        public int[] PIndex { get; set; }
        public Vector3d[] Move { get; private set; }
        public double[] Weighting { get; private set; }

        public void Calculate(Point3d[] positions)
        {
            for (int i = 0; i < targets.Length; i++)
                Move[i] = (targets[i] - positions[PIndex[i]]) * 0.5;
        }

        /// <summary>
        /// Reports only the first particle.
        /// </summary>
        public object Output(Point3d[] positions) { return positions[PIndex[0]]; }
    }

    /// <summary>
    /// Does what a user does in the host: places a component in a document, gives its inputs
    /// values, recomputes, and reads the outputs.
    /// </summary>
    public static class Host
    {
        public static T Place<T>(params object[] goals) where T : GH_Component, new()
        {
            var component = new T();
            // Solve finds the document through OnPingDocument, so the component must be added to
            // one here.
            new GH_Document().AddObject(component, false);
            component.Params.Input[0].SetPersistentData(goals);
            return component;
        }

        public static void Set(GH_Component component, string input, params object[] values)
        {
            // Single throws unless exactly one input has the name, so a misspelt name fails at
            // once.
            component.Params.Input.Single(p => p.Name == input).SetPersistentData(values);
        }

        public static void Solve(GH_Component component)
        {
            component.OnPingDocument().NewSolution(true);
        }

        public static object[] Out(GH_Component component, string output)
        {
            return component.Params.Output.Single(p => p.Name == output).VolatileData.AllData(true).Select(goo => goo.ScriptVariable()).ToArray();
        }

        public static int I(GH_Component component) { return (int)Out(component, "I").Single(); }

        public static Point3d[] V(GH_Component component) { return Out(component, "V").Cast<Point3d>().ToArray(); }

        public static void AssertV(Point3d[] actual, params Point3d[] expected)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.True(expected[i].EpsilonEquals(actual[i], 1e-3), expected[i] + " != " + actual[i]);
        }
    }
}
