using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Rhino.Geometry;

using Grasshopper.Kernel.Types;

namespace KangarooSolver
{
    /// <summary>
    /// The particles that the goals act on, and the iterations that move them.
    /// </summary>
    public class PhysicalSystem
    {
        private readonly List<Point3d> start = new List<Point3d>();
        private readonly List<Point3d> position = new List<Point3d>();
        private readonly List<Vector3d> velocity = new List<Vector3d>();
        private readonly List<double> mass = new List<double>();
        private int iterations;
        /// <summary>
        /// Sum over particles of the squared length of their last move (or velocity).
        /// </summary>
        private double vSum;

        public void AddParticle(Point3d p, double m)
        {
            start.Add(p);
            position.Add(p);
            velocity.Add(Vector3d.Zero);
            mass.Add(m);
        }

        public int ParticleCount() { return position.Count; }

        public void ClearParticles()
        {
            start.Clear();
            position.Clear();
            velocity.Clear();
            mass.Clear();
            iterations = 0;
            vSum = 0;
        }

        /// <summary>
        /// A goal given by position gets, for each point, the first particle within tolerance of
        /// it (by current position if current, else by start position), or a new one made there.
        /// A goal given by index keeps its PIndex.
        /// </summary>
        public void AssignPIndex(IGoal goal, double tolerance, bool current = false)
        {
            if (goal.PPos == null)
                return;
            var near = current ? position : start;
            var index = new int[goal.PPos.Length];
            for (int i = 0; i < index.Length; i++)
            {
                var p = goal.PPos[i];
                index[i] = near.FindIndex(q => q.DistanceTo(p) < tolerance);
                if (index[i] < 0)
                {
                    AddParticle(p, 1);
                    index[i] = position.Count - 1;
                }
            }
            goal.PIndex = index;
        }

        /// <summary>
        /// Every particle back to its start with zero velocity; the indices stay valid.
        /// </summary>
        public void Restart()
        {
            for (int i = 0; i < position.Count; i++)
            {
                position[i] = start[i];
                velocity[i] = Vector3d.Zero;
            }
            iterations = 0;
            vSum = 0;
        }

        /// <summary>
        /// Works out every goal from the current positions, then gives each particle the weighted
        /// average of its moves, summed in goal order (zero where no goal acts on it).
        /// </summary>
        private Vector3d[] AverageMoves(List<IGoal> goals, bool parallel)
        {
            var pos = position.ToArray();
            if (parallel)
                Parallel.ForEach(goals, goal => goal.Calculate(pos));
            else
                goals.ForEach(goal => goal.Calculate(pos));

            var move = new Vector3d[pos.Length];
            var weight = new double[pos.Length];
            foreach (var goal in goals)
            {
                for (int i = 0; i < goal.PIndex.Length; i++)
                {
                    move[goal.PIndex[i]] += goal.Move[i] * goal.Weighting[i];
                    weight[goal.PIndex[i]] += goal.Weighting[i];
                }
            }
            for (int i = 0; i < move.Length; i++)
            {
                if (weight[i] != 0)
                    move[i] /= weight[i];
            }
            return move;
        }

        private void Iterate(List<IGoal> goals, bool parallel)
        {
            var move = AverageMoves(goals, parallel);
            vSum = 0;
            for (int i = 0; i < move.Length; i++)
            {
                position[i] += move[i];
                vSum += move[i].SquareLength;
            }
            iterations++;
        }

        public void SimpleStep(List<IGoal> goals)
        {
            Iterate(goals, false);
        }

        /// <summary>
        /// Up to 10 iterations, stopping as soon as the movement is below threshold.
        /// </summary>
        public void Step(List<IGoal> goals, bool parallel, double threshold)
        {
            for (int i = 0; i < 10; i++)
            {
                Iterate(goals, parallel);
                if (vSum < threshold)
                    return;
            }
        }

        /// <summary>
        /// Iterations with velocity: damping keeps part of the last velocity, and the averaged move
        /// divided by the mass is added to it.
        /// </summary>
        public void MomentumStep(List<IGoal> goals, double damping, int iterations)
        {
            for (int n = 0; n < iterations; n++)
            {
                var move = AverageMoves(goals, false);
                vSum = 0;
                for (int i = 0; i < move.Length; i++)
                {
                    velocity[i] = velocity[i] * damping + move[i] / mass[i];
                    position[i] += velocity[i];
                    vSum += velocity[i].SquareLength;
                }
                this.iterations++;
            }
        }

        public double GetvSum() { return vSum; }

        public int GetIterations() { return iterations; }

        public List<GH_Point> GetPositionsGH()
        {
            return position.Select(p => new GH_Point(p)).ToList();
        }

        public List<object> GetOutput(List<IGoal> goals)
        {
            var pos = position.ToArray();
            return goals.Select(goal => goal.Output(pos)).ToList();
        }
    }
}
