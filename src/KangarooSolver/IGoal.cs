using Rhino.Geometry;

namespace KangarooSolver
{
    /// <summary>
    /// A goal wants some particles somewhere: from their current positions it gives a move and a
    /// weight for each of them, and one output object.
    /// </summary>
    public interface IGoal
    {
        /// <summary>
        /// The goal's points when it is given by position, else null.
        /// </summary>
        Point3d[] PPos { get; }

        /// <summary>
        /// The indices of the goal's particles; null until assigned.
        /// </summary>
        int[] PIndex { get; set; }

        /// <summary>
        /// Set by Calculate: one move vector and one weight for each particle in PIndex.
        /// </summary>
        Vector3d[] Move { get; }
        double[] Weighting { get; }

        /// <summary>
        /// Works out Move and Weighting from the positions of all particles, read through PIndex.
        /// </summary>
        void Calculate(Point3d[] positions);

        object Output(Point3d[] positions);
    }
}
