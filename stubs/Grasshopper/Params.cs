// Stand-in for the host, Grasshopper: a component's input and output parameters, the managers
// that register them, and the access that SolveInstance reads and writes them through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Rhino.Geometry;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }

    public interface IGH_Param
    {
        string Name { get; }
        bool Optional { get; set; }
        /// <summary>
        /// Parameters wired into this one; their data replaces the persistent data.
        /// </summary>
        List<IGH_Param> Sources { get; }
        int SourceCount { get; }
        IGH_Structure VolatileData { get; }
        /// <summary>
        /// Values typed into the parameter; they replace the default given at registration.
        /// </summary>
        void SetPersistentData(params object[] values);
        /// <summary>
        /// Fills VolatileData from the sources, else from the persistent data.
        /// </summary>
        void CollectData();
        void ClearData();
        void AddVolatileData(object value);
    }

    public class GH_Param<T> : IGH_Param where T : class, IGH_Goo
    {
        private readonly Func<object, T> wrap;
        private readonly GH_Structure<T> data = new GH_Structure<T>();
        private object[] persistent = new object[0];

        public GH_Param(string name, Func<object, T> wrap)
        {
            Name = name;
            this.wrap = wrap;
            Sources = new List<IGH_Param>();
        }

        public string Name { get; private set; }
        public bool Optional { get; set; }
        public List<IGH_Param> Sources { get; private set; }
        public int SourceCount { get { return Sources.Count; } }
        public IGH_Structure VolatileData { get { return data; } }

        public void SetPersistentData(params object[] values) { persistent = values; }

        public void CollectData()
        {
            ClearData();
            var given = SourceCount > 0
                ? Sources.SelectMany(s => s.VolatileData.AllData(false)).Select(goo => goo == null ? null : goo.ScriptVariable())
                : persistent;
            foreach (var value in given)
                AddVolatileData(value);
        }

        public void ClearData() { data.Clear(); }

        public void AddVolatileData(object value)
        {
            data.Append(value == null ? null : value as T ?? wrap(value));
        }
    }

    /// <summary>
    /// Registers a component's parameters in order.
    /// </summary>
    public abstract class GH_ParamManager
    {
        private readonly List<IGH_Param> list;

        internal GH_ParamManager(List<IGH_Param> list) { this.list = list; }

        public int ParamCount { get { return list.Count; } }

        public IGH_Param this[int index] { get { return list[index]; } }

        protected void Add(string name, params object[] defaultValue)
        {
            var param = new GH_Param<GH_ObjectWrapper>(name, value => new GH_ObjectWrapper(value));
            param.SetPersistentData(defaultValue);
            list.Add(param);
        }

        /// <summary>
        /// Nickname, description and access are dropped, and every type becomes a generic
        /// GH_ObjectWrapper parameter. Grasshopper keeps these on the parameter and makes a typed
        /// parameter, such as Param_Integer.
        /// </summary>
        public void AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) { Add(name); }

        public void AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) { Add(name); }

        public void AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
        {
            list.Add(new Param_Point(name));
        }
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(List<IGH_Param> list) : base(list) { }

        public void AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) { Add(name); }

        public void AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) { Add(name, @default); }

        public void AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) { Add(name, @default); }

        public void AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) { Add(name, @default); }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(List<IGH_Param> list) : base(list) { }
    }

    public interface IGH_DataAccess
    {
        /// <summary>
        /// Reads the first item of an input, converted to T; false when the input has no data.
        /// </summary>
        bool GetData<T>(int index, ref T destination);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;

        internal GH_DataAccess(GH_Component component) { this.component = component; }

        public bool GetData<T>(int index, ref T destination)
        {
            // Always reads the first item of the whole input. Grasshopper instead gives the item
            // for the current SolveInstance iteration under item access.
            var item = component.Params.Input[index].VolatileData.AllData(true).FirstOrDefault();
            if (item == null)
                return false;
            var value = item.ScriptVariable();
            destination = value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }

        public bool SetData(int index, object data)
        {
            return SetDataList(index, new[] { data });
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var output = component.Params.Output[index];
            output.ClearData();
            foreach (var item in data)
                output.AddVolatileData(item);
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Point : GH_Param<GH_Point>
    {
        public Param_Point(string name) : base(name, value => new GH_Point((Point3d)value)) { }
    }
}
