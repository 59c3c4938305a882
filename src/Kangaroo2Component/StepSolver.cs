/*
 * Advances a persistent particle system by one frame per solve while Animate is true, and clears
 * it whenever Animate is false, which suits driving it from a timer or counter for animations.
 * Each frame runs SubIterations steps, either as one MomentumStep with damping or as that many
 * SimpleStep calls. It then outputs the iteration count, positions and goal outputs. Nothing
 * schedules a further solution, so the system advances only when a new solve arrives.
 */
using System;
using System.Collections.Generic;


using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;


namespace Kangaroo2Component
{
    public class StepSolver : GH_Component
    {

        public StepSolver() : base("StepSolver", "StepSolver", "Solver which advances only when input refreshed. Useful for making animations", "Kangaroo2", "Main") { }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("GoalObjects", "GoalObjects", "GoalObjects", GH_ParamAccess.list);
            pManager[pManager.ParamCount - 1].Optional = true;

            pManager.AddNumberParameter("Tolerance", "Tolerance", "Points closer than this distance will be combined into a single particle", GH_ParamAccess.item, 0.01);

            pManager.AddBooleanParameter("Momentum", "Momentum", "If false, the simulation tries to converge as quickly as possible. If true, the dynamics are more physically based",GH_ParamAccess.item, false);
            pManager.AddNumberParameter("Damping", "Damping", "Value between 0 and 1, for how much velocity is preserved between iterations. Only used if Momentum is on", GH_ParamAccess.item, 0.99);
            pManager.AddIntegerParameter("SubIterations", "SubIterations", "Number of iterations per frame", GH_ParamAccess.item, 10);
            // Has no default value, so the component reports missing data and doesn't solve until
            // Animate is supplied.
            pManager.AddBooleanParameter("Animate", "Animate", "If false, simulation resets. If true the solution will advance by one frame each time this input is received", GH_ParamAccess.item);

        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("I", "I", "Iterations", GH_ParamAccess.item);
            pManager.AddPointParameter("V", "V", "V", GH_ParamAccess.list);
            pManager.AddGenericParameter("O", "O", "GoalFunction Outputs", GH_ParamAccess.list);
        }


        /// <summary>
        /// Kept across solves so that each true Animate continues from the previous frame.
        /// </summary>
        KangarooSolver.PhysicalSystem PS = new KangarooSolver.PhysicalSystem();

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double Tolerance = 0;
            bool momentum = false;
            double Damping = 0;
            int Iterations = 0;
            bool animate = false;
            var Goals = new List<KangarooSolver.IGoal>();
            foreach (IGH_Goo obj in Params.Input[0].VolatileData.AllData(true))
            {
                var w = obj as GH_ObjectWrapper;
                Goals.Add((KangarooSolver.IGoal)w.Value);
            }

            DA.GetData(1, ref Tolerance);
            DA.GetData(2, ref momentum);
            DA.GetData(3, ref Damping);
            DA.GetData(4, ref Iterations);
            DA.GetData(5, ref animate);


            // The false solve clears the particles and re-indexes goals, then outputs the starting
            // state without stepping, so the next true frame starts from rematched initial
            // positions.
            if (!animate)
            {
                foreach (var goal in Goals)
                {
                    if (goal.PPos != null)
                        goal.PIndex = null;
                }
                PS.ClearParticles();
            }



            // Goals with an existing index keep it; only goals cleared above or new goals are
            // matched within Tolerance.
            foreach (var goal in Goals)
            {
                if (goal.PIndex == null)
                    PS.AssignPIndex(goal, Tolerance);
            }


            if (Goals.Count > 0 && animate)
            {
                if (momentum)
                {
                    PS.MomentumStep(Goals, Damping, Iterations);
                }
                else
                {
                    // E.g. SubIterations 10 without momentum calls SimpleStep ten times in this
                    // frame; 0 or a negative value leaves the positions unchanged.
                    for (int i = 0; i < Iterations; i++)
                        PS.SimpleStep(Goals);
                }
            }



            // Outputs are written on every solve, so a reset frame also shows the starting
            // positions.
            DA.SetData(0, PS.GetIterations());
            DA.SetDataList(1, PS.GetPositionsGH());
            DA.SetDataList(2, PS.GetOutput(Goals));



        }



        protected override System.Drawing.Bitmap Icon { get { return Kangaroo2Component.Properties.Resources.kangframes; } }


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("FA27771B-CF25-4A21-BF31-8BB20A7822B3"); } }
    }





}
