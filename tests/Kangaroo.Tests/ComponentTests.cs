/*
 * Each test places a solver component in its own document through Host and gives it Pull goals. It
 * solves as the host would and reads the outputs V (positions) and I (iteration count) and the
 * component's Message. Between solutions the tests change inputs with Set, so they check state the
 * component keeps from one solution to the next: positions, iteration counts, reset and pause.
 */
using Rhino.Geometry;

using Kangaroo2Component;
using Xunit;

using static Kangaroo.Tests.Host;

namespace Kangaroo.Tests
{
    /// <summary>
    /// Each component in a document, solved as the host solves it.
    /// </summary>
    public class ComponentTests
    {
        /// <summary>
        /// Goal pulls A toward TargetA and B toward TargetB with weight 1. Because it is given by
        /// position, the solver assigns the particle indices.
        /// </summary>
        static readonly Point3d A = new Point3d(0, 0, 0), B = new Point3d(3, 0, 0);
        static readonly Point3d TargetA = new Point3d(0, 2, 0), TargetB = new Point3d(3, 0, 4);

        static Pull Goal() { return new Pull(new[] { A, B }, null, 1, TargetA, TargetB); }

        [Fact]
        public void LiveSolverConvergesResetsAndPauses()
        {
            var solver = Place<KangarooGH2>(Goal());
            Solve(solver);
            Assert.Equal("Converged", solver.Message);
            // Pull halves the gap each step. B's gap of 4 falls below the 1e-3 tolerance only
            // after 12 steps (4/2^12 ≈ 0.00098), so reaching the targets takes more than 10
            // iterations.
            Assert.True(I(solver) > 10, "more than one solution's steps");
            AssertV(V(solver), TargetA, TargetB);

            Set(solver, "Reset", true);
            Solve(solver);
            Assert.Equal("Reset", solver.Message);
            Assert.Equal(0, I(solver));
            AssertV(V(solver), A, B);

            Set(solver, "Reset", false);
            Set(solver, "On", false);
            Solve(solver);
            Assert.Equal("Paused", solver.Message);
            AssertV(V(solver), A, B);

            // With no goals, the test expects Message to stay null.
            var empty = Place<KangarooGH2>();
            Solve(empty);
            Assert.Null(empty.Message);
        }

        [Fact]
        public void HiddenSolverMovesPointsByIndexAndRestarts()
        {
            // With PPos null and PIndex {1}, the goal names particle 1 directly, and the particles
            // come from the Points input. So A stays put and only B moves.
            var solver = Place<KangarooGH>(new Pull(null, new[] { 1 }, 1, TargetB));
            Set(solver, "Points", A, B);
            Solve(solver);
            AssertV(V(solver), A, TargetB);

            Set(solver, "Restart", true);
            Solve(solver);
            AssertV(V(solver), A, B);
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 2)]
        public void AddCurrentJoinsNewGoalsToMovedParticles(bool addCurrent, int particles)
        {
            // After the first solve, the particle from A sits at B. The test expects one particle
            // when AddCurrent is on, because the new goal's point B meets the moved particle. It
            // expects two when AddCurrent is off, because the starting points A and B stay apart.
            var first = Pull.At(A, B);
            var solver = Place<KangarooGH>(first);
            Solve(solver);
            AssertV(V(solver), B);

            Set(solver, "GoalObjects", first, Pull.At(B, B));
            Set(solver, "AddCurrent", addCurrent);
            Solve(solver);
            Assert.Equal(particles, V(solver).Length);
        }

        [Fact]
        public void BouncySolverConvergesInWholeBatches()
        {
            var solver = Place<KangarooBounce>(Goal());
            Set(solver, "Damping", 0.5);
            Set(solver, "Iterations", 7);
            Solve(solver);
            Assert.Equal("Converged", solver.Message);
            // The count is a multiple of 7, so iterations run in whole batches of the Iterations
            // input.
            Assert.Equal(0, I(solver) % 7);
            AssertV(V(solver), TargetA, TargetB);
        }

        [Fact]
        public void ZombieSolverConvergesInOneSolutionOrStopsPastMaxIterations()
        {
            var solver = Place<KangarooZombie>(Goal());
            Solve(solver);
            AssertV(V(solver), TargetA, TargetB);
            Assert.True(I(solver) < 50000);

            Set(solver, "Threshold", -1.0);
            Set(solver, "MaxIterations", 15);
            Solve(solver);
            // A threshold of −1 is never met. The count of 20 fits ten-iteration Step calls: 10
            // has not passed 15, but 20 has.
            Assert.Equal(20, I(solver));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StepSolverAdvancesOneFramePerSolution(bool momentum)
        {
            var solver = Place<StepSolver>(Goal());
            Solve(solver);
            // Before Animate is set, one solution yields no positions.
            Assert.Empty(Out(solver, "V"));

            Set(solver, "Momentum", momentum);
            Set(solver, "SubIterations", 3);
            Set(solver, "Animate", true);
            Solve(solver);
            Assert.Equal(3, I(solver));
            var frame = V(solver);
            Solve(solver);
            Assert.Equal(6, I(solver));
            // Each solution adds SubIterations (3 then 6), and the points keep moving between
            // frames.
            Assert.NotEqual(frame[0], V(solver)[0]);

            Set(solver, "Animate", false);
            Solve(solver);
            // Turning Animate off restores the start: the count is 0 and the points are back at A
            // and B.
            Assert.Equal(0, I(solver));
            AssertV(V(solver), A, B);
        }
    }
}
