/*
 * Three Grasshopper solver components that relax a particle system toward a set of goals over many
 * solutions. Each keeps one PhysicalSystem in a field, so particles and their indexing carry over
 * from one SolveInstance call to the next. On each solve the goal objects are unwrapped from the
 * first input. A hard reset then clears the particles and drops the indices of goals that carry
 * positions, and any goal without an index is matched to particles within the tolerance. The
 * system then either restarts or steps, and positions and goal outputs are written.
 * AfterSolveInstance schedules another solution while On holds and the movement sum is still at or
 * above the threshold, and these repeated solves form the iteration loop.
 */
using System;
using System.Collections.Generic;


using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;


namespace Kangaroo2Component
{
    /// <summary>
    /// Hidden solver that also takes initial points, so goals given by index can refer to particles
    /// supplied directly, and exposes options for parallel stepping and for which positions new
    /// goals combine with.
    /// </summary>
    public class KangarooGH : GH_Component
    {

        /// <summary>
        /// Copied from the On input on each solve and forced to false by either reset;
        /// AfterSolveInstance reads it to decide whether to schedule another pass.
        /// </summary>
        private bool Running;
        /// <summary>
        /// Threshold input; another solution is only scheduled while the system's movement sum is
        /// at or above this value.
        /// </summary>
        private double KE;

        public KangarooGH() : base("Solver", "Solver", "The main component where Goals are combined and applied", "Kangaroo2", "Main") { }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{a54d250e-e285-4f38-9fb3-8dd9c886c659}"); } }

        //dont show up in canvas
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Goals must arrive as wrapped objects whose value implements IGoal; SolveInstance
            // reads them from VolatileData directly rather than through DA.
            pManager.AddGenericParameter("GoalObjects", "GoalObjects", "GoalObjects", GH_ParamAccess.list);
            // Optional so the component still solves with no goals, in which case nothing is
            // stepped and only the current particle positions are output.
            pManager[pManager.ParamCount - 1].Optional = true;

            // Read by QuickGetPoints through input index 1 instead of DA.GetDataList.
            pManager.AddPointParameter("Points", "Points", "Initial particle positions (only needed when giving Goals by index)", GH_ParamAccess.list);
            pManager[pManager.ParamCount - 1].Optional = true;     


            // SolveInstance reads inputs 2 to 8 by position, so inserting or reordering parameters
            // here shifts every DA.GetData index there.
            pManager.AddBooleanParameter("Reset", "Reset", "Hard Reset (completely rebuild the particle list and indexing)", GH_ParamAccess.item, false);            
            pManager.AddBooleanParameter("Restart", "Restart", "Soft Reset (move particles back to initial positions, but without changing topology)", GH_ParamAccess.item, false);


            pManager.AddBooleanParameter("Parallel", "Parallel", "Whether to use multi-threading (This can speed calculation when you have very complex or numerous Goals, but may be slower for simple setups)", GH_ParamAccess.item, true);            
            pManager.AddNumberParameter("Threshold", "Threshold", "Stop when average movement is less than this (default is 1e-15)", GH_ParamAccess.item, 1e-15);                   
            pManager.AddNumberParameter("Tolerance", "Tolerance", "Points closer than this distance will be combined into a single particle", GH_ParamAccess.item, 0.01);
            pManager.AddBooleanParameter("AddCurrent", "AddCurrent", "If true, new GoalObjects given by position will combine vertices with current particle positions, and if false, based on initial positions", GH_ParamAccess.item, false);
            
            pManager.AddBooleanParameter("On", "On", "If true, Kangaroo will continue to iterate until reaching the given threshold value", GH_ParamAccess.item, true);         
        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("V", "V", "V", GH_ParamAccess.list);
            pManager.AddGenericParameter("O", "O", "GoalFunction Outputs", GH_ParamAccess.list);
        }


        /// <summary>
        /// Owned by this component instance and kept across solutions; particles change only
        /// through the clear, add and index calls in SolveInstance.
        /// </summary>
        KangarooSolver.PhysicalSystem PS = new KangarooSolver.PhysicalSystem();

        protected override void SolveInstance(IGH_DataAccess DA)
        {            
            bool reset = false;
            bool fullreset = false;
            bool par = false;
            double Tol = 0;
            bool add = false;
            var Goals = new List<KangarooSolver.IGoal>();
            // AllData(true) flattens every branch and skips nulls, so goals from all branches end
            // up in one list in tree order.
            foreach (IGH_Goo obj in Params.Input[0].VolatileData.AllData(true))
            {
                var w = obj as GH_ObjectWrapper;
                Goals.Add((KangarooSolver.IGoal)w.Value);
            }
            DA.GetData(2, ref fullreset);
            DA.GetData(3, ref reset);
            DA.GetData(4, ref par);
            // The threshold goes straight into the KE field, so AfterSolveInstance compares
            // against the value from this same solve.
            DA.GetData(5, ref KE);
            DA.GetData(6, ref Tol);
            DA.GetData(7, ref add);
            // On is read into Running here; a reset later in this method overrides it to false for
            // this pass.
            DA.GetData(8, ref Running);    
           

            if (fullreset)
            {
                // Goals that carry their own positions lose their index so they are re-matched
                // against the rebuilt particle list; goals without PPos keep the index they were
                // given.
                foreach (var goal in Goals)
                {
                    if (goal.PPos != null)
                        goal.PIndex = null;
                }
                // Clearing first means the points below are appended from particle zero, so input
                // point i becomes particle i.
                PS.ClearParticles();
                Running = false;
            }

            var PtsIn = QuickGetPoints(1);




                // Only points beyond the current particle count are added, and existing particles
                // are left alone; e.g. with 4 particles and 6 input points, points 4 and 5 are
                // appended, and with 3 input points nothing changes.
                if (PtsIn.Count > PS.ParticleCount())
                {
                    for (int i = PS.ParticleCount(); i < PtsIn.Count; i++)
                    {
                        PS.AddParticle(PtsIn[i], 1);
                    }
                }

            
                // Runs after the points are added, so goals are matched against the full particle
                // list; add passes the AddCurrent choice through.
                foreach (var goal in Goals)
                {
                    if (goal.PIndex == null)
                        PS.AssignPIndex(goal, Tol, add);
                }


                // Restart comes after indexing, so particles assigned in this solve are moved back
                // too; clearing Running stops AfterSolveInstance from scheduling another pass from
                // this solve.
                if (reset || fullreset)
                {
                    PS.Restart();
                    Running = false;
                }
                else if (Goals.Count > 0 && Running)
                {
                    // One step per solve; the repeated solutions scheduled in AfterSolveInstance
                    // make up the iteration loop.
                    PS.Step(Goals, par, KE);
                }


                // Outputs are written on every solve, including reset and paused ones, so
                // downstream components always see the current state.
                DA.SetDataList(0, PS.GetPositionsGH());
                DA.SetDataList(1, PS.GetOutput(Goals));





        }



        /// <summary>
        /// Scheduling a new solution 1 ms later instead of looping here lets the canvas update
        /// between steps; the chain ends once On is false, a reset occurred, or GetvSum falls below
        /// the threshold.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            //recompute in the background, regardless of preview state
            if (!Running || PS.GetvSum() < KE) return;
            var doc = this.OnPingDocument();
            if (doc == null) return;

            doc.ScheduleSolution(1, ScheduleCallback);
        }

        /// <summary>
        /// Runs before the scheduled solution; expiring without starting a new solution marks this
        /// component so that scheduled solution recomputes it.
        /// </summary>
        private void ScheduleCallback(GH_Document doc)
        {
            ExpireSolution(false);
        }


        protected override System.Drawing.Bitmap Icon { get { return Kangaroo2Component.Properties.Resources.kangicon; } }

        /// <summary>
        /// Flattens every branch of the point input into one list in tree order; returns null if
        /// the parameter at that index isn't a point parameter or its data isn't a GH_Point
        /// structure.
        /// </summary>
        private List<Rhino.Geometry.Point3d> QuickGetPoints(int ParamIndex)
        {

            var p0 = Params.Input[ParamIndex] as Grasshopper.Kernel.Parameters.Param_Point;
            if (p0 == null)
                return null;

            var structure = p0.VolatileData as GH_Structure<GH_Point>;
            if (structure == null)
                return null;

            // Capacity preset to the item count so the list doesn't grow while filling.
            var points = new List<Rhino.Geometry.Point3d>(structure.DataCount);

            foreach (var item in structure.AllData(true))
            {
                GH_Point GhPt = (GH_Point)item;
                points.Add(GhPt.Value);
            }
            return points;
        }


        /// <summary>
        /// Returns the number of wires connected to the input, not the number of items it carries.
        /// </summary>
        private int GetInputCount(int ParamIndex)
        {
            return Params.Input[ParamIndex].SourceCount;

        }

    }



    /// <summary>
    /// Visible solver with fewer inputs: there is no point input, every step is run in parallel,
    /// and the state is shown in the component message.
    /// </summary>
    public class KangarooGH2 : GH_Component
    {


        private bool Running;
        private double KE;
        /// <summary>
        /// Movement sum cached after each step, so AfterSolveInstance tests the same value that
        /// chose the message; it keeps its last value while paused.
        /// </summary>
        private double VSum;

        public KangarooGH2() : base("Solver", "Solver", "The main component where Goals are combined and applied", "Kangaroo2", "Main") { }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("GoalObjects", "GoalObjects", "GoalObjects", GH_ParamAccess.list);
            pManager[pManager.ParamCount - 1].Optional = true;


            // SolveInstance reads inputs 1 to 4 by position, so reordering parameters here shifts
            // those indices.
            pManager.AddBooleanParameter("Reset", "Reset", "Hard Reset (completely rebuild the particle list and indexing)", GH_ParamAccess.item, false);


            pManager.AddNumberParameter("Threshold", "Threshold", "Stop when average movement is less than this (default is 1e-15)", GH_ParamAccess.item, 1e-15);
            pManager.AddNumberParameter("Tolerance", "Tolerance", "Points closer than this distance will be combined into a single particle", GH_ParamAccess.item, 0.01);

            pManager.AddBooleanParameter("On", "On", "If true, Kangaroo will continue to iterate until reaching the given threshold value", GH_ParamAccess.item, true);
        }

         

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("I", "I", "Iterations", GH_ParamAccess.item);
            pManager.AddPointParameter("V", "V", "V", GH_ParamAccess.list);
            pManager.AddGenericParameter("O", "O", "GoalFunction Outputs", GH_ParamAccess.list);
        }


        KangarooSolver.PhysicalSystem PS = new KangarooSolver.PhysicalSystem();

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool fullreset = false;
            double Tol = 0;
            var Goals = new List<KangarooSolver.IGoal>();
            foreach (IGH_Goo obj in Params.Input[0].VolatileData.AllData(true))
            {
                var w = obj as GH_ObjectWrapper;
                Goals.Add((KangarooSolver.IGoal)w.Value);
            }
            DA.GetData(1, ref fullreset);
            DA.GetData(2, ref KE);
            DA.GetData(3, ref Tol);
            DA.GetData(4, ref Running);



            if (fullreset)
            {
                foreach (var goal in Goals)
                {
                    if (goal.PPos != null)
                        goal.PIndex = null;
                }
                PS.ClearParticles();
                Running = false;
            }

           

            // With no point input, particles come only from goals matched within Tol.
            foreach (var goal in Goals)
            {
                if (goal.PIndex == null)
                    PS.AssignPIndex(goal, Tol);
            }


            // With threshold 1e-15, a movement sum of 3e-16 after a step shows Converged, and
            // AfterSolveInstance then stops scheduling; a sum of 2e-15 shows Running and schedules
            // again.
            if (fullreset)
            {
                PS.Restart();
                Running = false;
                Message = "Reset";
            }
            else if (Goals.Count > 0)
            {
                if (Running)
                {
                    PS.Step(Goals, true, KE);
                    VSum = PS.GetvSum();
                    if (VSum < KE)
                    {
                        Message = "Converged";
                    }
                    else
                    {
                        Message = "Running";
                    }
                }
                else
                {
                    Message = "Paused";
                }
            }
            else
            {
                // No goals: the message is cleared and nothing is stepped, but the existing
                // particles are still output.
                Message = null;
            }



            DA.SetData(0, PS.GetIterations());
            DA.SetDataList(1, PS.GetPositionsGH());
            DA.SetDataList(2, PS.GetOutput(Goals));


        }



        /// <summary>
        /// Tests the cached VSum rather than querying the system again.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            //recompute in the background, regardless of preview state
            if (!Running || VSum < KE) return;
            var doc = this.OnPingDocument();
            if (doc == null) return;

            doc.ScheduleSolution(1, ScheduleCallback);
        }

        private void ScheduleCallback(GH_Document doc)
        {
            ExpireSolution(false);
        }


        protected override System.Drawing.Bitmap Icon { get { return Kangaroo2Component.Properties.Resources.kangicon; } }


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{8F9F19C0-207A-419D-90F6-2FCADAA845F9}"); } }


        private List<Rhino.Geometry.Point3d> QuickGetPoints(int ParamIndex)
        {

            var p0 = Params.Input[ParamIndex] as Grasshopper.Kernel.Parameters.Param_Point;
            if (p0 == null)
                return null;

            var structure = p0.VolatileData as GH_Structure<GH_Point>;
            if (structure == null)
                return null;

            var points = new List<Rhino.Geometry.Point3d>(structure.DataCount);

            foreach (var item in structure.AllData(true))
            {
                GH_Point GhPt = (GH_Point)item;
                points.Add(GhPt.Value);
            }
            return points;
        }


        private int GetInputCount(int ParamIndex)
        {
            return Params.Input[ParamIndex].SourceCount;

        }

    }


    /// <summary>
    /// Same flow as KangarooGH2, but each running solve calls MomentumStep with the damping and
    /// iteration count inputs instead of a single Step.
    /// </summary>
    public class KangarooBounce : GH_Component
    {


        private bool Running;
        private double KE;
        private double VSum;
        public KangarooBounce() : base("BouncySolver", "BouncySolver", "Solver with momentum", "Kangaroo2", "Main") { }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("GoalObjects", "GoalObjects", "GoalObjects", GH_ParamAccess.list);
            pManager[pManager.ParamCount - 1].Optional = true;


            pManager.AddBooleanParameter("Reset", "Reset", "Hard Reset (completely rebuild the particle list and indexing)", GH_ParamAccess.item, false);


            pManager.AddNumberParameter("Threshold", "Threshold", "Stop when average movement is less than this (default is 1e-15)", GH_ParamAccess.item, 1e-15);
            pManager.AddNumberParameter("Tolerance", "Tolerance", "Points closer than this distance will be combined into a single particle", GH_ParamAccess.item, 0.01);
            // Read as Damping at index 4 and passed unchanged to MomentumStep.
            pManager.AddNumberParameter("Damping", "Damping", "Value between 0 and 1, for how much velocity is preserved between iterations", GH_ParamAccess.item, 0.99);
            // Read at index 5; its description asks for this many internal iterations per output.
            pManager.AddIntegerParameter("Iterations", "Iterations", "This many internal iterations will be performed for each results output", GH_ParamAccess.item, 10);

            pManager.AddBooleanParameter("On", "On", "If true, Kangaroo will continue to iterate until reaching the given threshold value", GH_ParamAccess.item, true);
        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("I", "I", "Iterations", GH_ParamAccess.item);
            pManager.AddPointParameter("V", "V", "V", GH_ParamAccess.list);
            pManager.AddGenericParameter("O", "O", "GoalFunction Outputs", GH_ParamAccess.list);
        }


        KangarooSolver.PhysicalSystem PS = new KangarooSolver.PhysicalSystem();

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool fullreset = false;
            double Tol = 0;
            double Damping = 0;
            int Iterations = 0;
            var Goals = new List<KangarooSolver.IGoal>();
            foreach (IGH_Goo obj in Params.Input[0].VolatileData.AllData(true))
            {
                var w = obj as GH_ObjectWrapper;
                Goals.Add((KangarooSolver.IGoal)w.Value);
            }
            DA.GetData(1, ref fullreset);
            DA.GetData(2, ref KE);
            DA.GetData(3, ref Tol);
            DA.GetData(4, ref Damping);
            DA.GetData(5, ref Iterations);
            DA.GetData(6, ref Running);



            if (fullreset)
            {
                foreach (var goal in Goals)
                {
                    if (goal.PPos != null)
                        goal.PIndex = null;
                }
                PS.ClearParticles();
                Running = false;
            }



            foreach (var goal in Goals)
            {
                if (goal.PIndex == null)
                    PS.AssignPIndex(goal, Tol);
            }


            if (fullreset)
            {
                PS.Restart();
                Running = false;
                Message = "Reset";
            }
            else if (Goals.Count > 0)
            {
                if (Running)
                {
                    // Convergence is checked only after the whole MomentumStep call, using the
                    // movement sum it leaves behind.
                    PS.MomentumStep(Goals, Damping, Iterations);
                    VSum = PS.GetvSum();
                    if (VSum < KE)
                    {
                        Message = "Converged";
                    }
                    else
                    {
                        Message = "Running";
                    }
                }
                else
                {
                    Message = "Paused";
                }
            }
            else
            {
                Message = null;
            }



            DA.SetData(0, PS.GetIterations());
            DA.SetDataList(1, PS.GetPositionsGH());
            DA.SetDataList(2, PS.GetOutput(Goals));


        }



        protected override void AfterSolveInstance()
        {
            //recompute in the background, regardless of preview state
            if (!Running || VSum < KE) return;
            var doc = this.OnPingDocument();
            if (doc == null) return;

            doc.ScheduleSolution(1, ScheduleCallback);
        }

        private void ScheduleCallback(GH_Document doc)
        {
            ExpireSolution(false);
        }


        protected override System.Drawing.Bitmap Icon { get { return Kangaroo2Component.Properties.Resources.bounce; } }


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{0FEBDB68-70BD-4882-B5E4-F68D1CDDC4AE}"); } }


        /// <summary>
        /// Same flattening as in KangarooGH, returning null for a non-point parameter or structure.
        /// </summary>
        private List<Rhino.Geometry.Point3d> QuickGetPoints(int ParamIndex)
        {

            var p0 = Params.Input[ParamIndex] as Grasshopper.Kernel.Parameters.Param_Point;
            if (p0 == null)
                return null;

            var structure = p0.VolatileData as GH_Structure<GH_Point>;
            if (structure == null)
                return null;

            var points = new List<Rhino.Geometry.Point3d>(structure.DataCount);

            foreach (var item in structure.AllData(true))
            {
                GH_Point GhPt = (GH_Point)item;
                points.Add(GhPt.Value);
            }
            return points;
        }


        /// <summary>
        /// Counts connected sources on the input, not items.
        /// </summary>
        private int GetInputCount(int ParamIndex)
        {
            return Params.Input[ParamIndex].SourceCount;

        }

    }

}
