// Stand-in for the host, Grasshopper: the component base class and the document that solves its
// components, as far as the plug-in, the example and the tests call them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { primary, hidden }

    public class GH_ComponentParamServer
    {
        public readonly List<IGH_Param> Input = new List<IGH_Param>();
        public readonly List<IGH_Param> Output = new List<IGH_Param>();
    }

    public abstract class GH_Component
    {
        private GH_Document document;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; private set; }
        public GH_ComponentParamServer Params { get; private set; }
        public string Message { get; set; }
        /// <summary>
        /// True when the component is to solve in the next solution; a new component is.
        /// </summary>
        internal bool Expired { get; private set; } = true;

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure { get { return GH_Exposure.primary; } }
        protected virtual Bitmap Icon { get { return null; } }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void AfterSolveInstance() { }

        public GH_Document OnPingDocument() { return document; }

        internal void AddedTo(GH_Document doc) { document = doc; }

        /// <summary>
        /// Marks the component to solve again; with recompute a new solution starts right away.
        /// </summary>
        public void ExpireSolution(bool recompute)
        {
            Expired = true;
            if (recompute && document != null)
                document.NewSolution(false);
        }

        /// <summary>
        /// Collects the inputs and, unless a non-optional input has no data, solves; the outputs
        /// keep what SolveInstance set.
        /// </summary>
        internal void ComputeData()
        {
            Expired = false;
            foreach (var param in Params.Input)
                param.CollectData();
            foreach (var param in Params.Output)
                param.ClearData();
            if (Params.Input.Any(p => !p.Optional && p.VolatileData.DataCount == 0))
                return;
            SolveInstance(new GH_DataAccess(this));
            AfterSolveInstance();
        }
    }

    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        private readonly List<GH_Component> objects = new List<GH_Component>();
        private readonly List<GH_ScheduleDelegate> scheduled = new List<GH_ScheduleDelegate>();
        private int scheduleDelay;

        public void AddObject(GH_Component obj, bool update)
        {
            objects.Add(obj);
            obj.AddedTo(this);
            if (update)
                NewSolution(false);
        }

        /// <summary>
        /// Solves the expired components in the order they were added, then, while a solution is
        /// scheduled, waits its delay, runs its callbacks and solves the expired components again.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects)
                objects.ForEach(obj => obj.ExpireSolution(false));
            while (true)
            {
                foreach (var obj in objects.Where(o => o.Expired).ToList())
                    obj.ComputeData();
                if (scheduled.Count == 0)
                    return;
                Thread.Sleep(scheduleDelay);
                var callbacks = scheduled.ToList();
                scheduled.Clear();
                callbacks.ForEach(callback => callback(this));
            }
        }

        /// <summary>
        /// Runs the callback before the next solution, which starts after the delay in ms.
        /// </summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            scheduleDelay = scheduled.Count == 0 ? delay : Math.Min(scheduleDelay, delay);
            scheduled.Add(callback);
        }
    }
}
