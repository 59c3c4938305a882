// Stand-in for the host, Grasshopper: the data types that its parameters carry, with the members
// that the plug-in, the example and the tests call.
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        /// <summary>
        /// The value that the item wraps.
        /// </summary>
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        public T Value { get; set; }

        public object ScriptVariable() { return Value; }
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper(object value) { Value = value; }
    }

    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point(Point3d point) { Value = point; }
    }
}

namespace Grasshopper.Kernel.Data
{
    using Grasshopper.Kernel.Types;

    public interface IGH_Structure
    {
        int DataCount { get; }

        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    /// <summary>
    /// The items of a parameter, kept as one branch.
    /// </summary>
    public class GH_Structure<T> : IGH_Structure where T : class, IGH_Goo
    {
        private readonly List<T> items = new List<T>();

        public int DataCount { get { return items.Count; } }

        public IEnumerable<IGH_Goo> AllData(bool skipNulls)
        {
            return items.Where(item => !skipNulls || item != null);
        }

        public void Append(T item) { items.Add(item); }

        public void Clear() { items.Clear(); }
    }
}
