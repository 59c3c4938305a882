/*
 * These tests drive PhysicalSystem directly with Pull goals. They cover how points become particle
 * indices, how one step averages goal moves by weight, when Step stops, how momentum carries
 * velocity over mass, and that a parallel step matches a serial one.
 */
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

using KangarooSolver;
using Xunit;

namespace Kangaroo.Tests
{
    /// <summary>
    /// The rules of the solver core that the components rest on.
    /// </summary>
    public class PhysicalSystemTests
    {
        static readonly Point3d Origin = new Point3d(0, 0, 0);

        [Fact]
        public void PointsWithinToleranceJoinOneParticleAndIndexGoalsKeepTheirIndices()
        {
            var ps = new PhysicalSystem();
            // Under a tolerance of 0.01, the point at 0.005 joins particle 0, while the one at
            // 0.02 makes particle 1.
            var byPosition = new Pull(new[] { Origin, new Point3d(0.005, 0, 0), new Point3d(0.02, 0, 0) }, null, 1, Origin, Origin, Origin);
            ps.AssignPIndex(byPosition, 0.01);
            Assert.Equal(new[] { 0, 0, 1 }, byPosition.PIndex);
            Assert.Equal(2, ps.ParticleCount());

            // Given indices are kept as they are and add no particle.
            var byIndex = new Pull(null, new[] { 1 }, 1, Origin);
            ps.AssignPIndex(byIndex, 0.01);
            Assert.Equal(new[] { 1 }, byIndex.PIndex);
            Assert.Equal(2, ps.ParticleCount());
        }

        [Fact]
        public void EachParticleMovesByTheWeightedAverageOfItsGoals()
        {
            var ps = new PhysicalSystem();
            ps.AddParticle(Origin, 1);
            ps.AddParticle(new Point3d(5, 5, 5), 1);
            var goals = new List<IGoal> { new Pull(null, new[] { 0 }, 1, new Point3d(2, 0, 0)), new Pull(null, new[] { 0 }, 3, new Point3d(0, 2, 0)) };
            ps.SimpleStep(goals);
            // Particle 0 gets (1,0,0) at weight 1 and (0,1,0) at weight 3. Their weighted average
            // is (1,0,0)/4 + 3 × (0,1,0)/4 = (0.25,0.75,0). Particle 1 has no goal and stays put.
            Host.AssertV(ps.GetPositionsGH().Select(p => p.Value).ToArray(), new Point3d(0.25, 0.75, 0), new Point3d(5, 5, 5));
            // The sum of squared movement is 0.25² + 0.75² = 0.625.
            Assert.Equal(0.625, ps.GetvSum(), 12);
            Assert.Equal(1, ps.GetIterations());
        }

        [Theory]
        [InlineData(0.0, 10)]
        [InlineData(0.02, 3)]
        public void StepStopsAtTenIterationsOrOnceBelowThreshold(double threshold, int iterations)
        {
            // Each iteration halves the distance of 1: the movement is 0.25, 0.0625, 0.015625, ...
            var ps = new PhysicalSystem();
            var goals = new List<IGoal> { Pull.At(Origin, new Point3d(1, 0, 0)) };
            ps.AssignPIndex(goals[0], 0.01);
            ps.Step(goals, false, threshold);
            // A threshold of 0 is never undercut, so Step runs its full 10 iterations. With 0.02,
            // the third movement, 0.015625, is the first below it.
            Assert.Equal(iterations, ps.GetIterations());
        }

        [Fact]
        public void MomentumStepKeepsDampedVelocityAndDividesMovesByMass()
        {
            // Moves of 0.5 then 0.375 over mass 2: velocity 0.25, then 0.5 * 0.25 + 0.1875.
            var ps = new PhysicalSystem();
            ps.AddParticle(Origin, 2);
            var goals = new List<IGoal> { new Pull(null, new[] { 0 }, 1, new Point3d(1, 0, 0)) };
            ps.MomentumStep(goals, 0.5, 2);
            Assert.Equal(0.5625, ps.GetPositionsGH()[0].Value.X, 12);
            // The position is 0.25 + 0.3125 = 0.5625, and vSum is the squared final velocity.
            Assert.Equal(0.3125 * 0.3125, ps.GetvSum(), 12);
            Assert.Equal(2, ps.GetIterations());
        }

        [Fact]
        public void ParallelStepGivesTheSerialResult()
        {
            Point3d[] Run(bool parallel)
            {
                var ps = new PhysicalSystem();
                // All 200 goals share the two particles at Origin and (1,1,1), with weights from 1
                // to 7 and different targets. So each particle sums many contributions.
                var goals = Enumerable.Range(0, 200).Select(i => (IGoal)new Pull(new[] { Origin, new Point3d(1, 1, 1) }, null, 1 + i % 7,
                    new Point3d(i * 0.1, 1.0 / (i + 1), 0), new Point3d(0, i * 0.3, 1.0 / (i + 3)))).ToList();
                goals.ForEach(goal => ps.AssignPIndex(goal, 0.01));
                ps.Step(goals, parallel, 0);
                return ps.GetPositionsGH().Select(p => p.Value).ToArray();
            }
            // The comparison is exact, not within a tolerance, so the parallel step must give
            // identical values.
            Assert.Equal(Run(false), Run(true));
        }
    }
}
