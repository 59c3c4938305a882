/*
 * Runs a complete relaxation inside one solve and outputs only the final state. A new
 * PhysicalSystem is built each time and every goal is matched to particles within the tolerance.
 * Steps then run in batches of ten until the movement sum is at or below the threshold or the
 * iteration count reaches the cap. Nothing carries over between solves, so there is no reset input
 * and nothing is rescheduled.
 */
using System;
using System.Collections.Generic;


using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;


namespace Kangaroo2Component
{
    public class KangarooZombie : GH_Component
    {




        public KangarooZombie() : base("ZombieSolver", "ZombieSolver", "A version of the solver component which keeps all iterations internal, and outputs the final result", "Kangaroo2", "Main") { }


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("GoalObjects", "GoalObjects", "GoalObjects", GH_ParamAccess.list);
            pManager[pManager.ParamCount - 1].Optional = true;

            pManager.AddNumberParameter("Threshold", "Threshold", "Stop when average movement is less than this (default is 1e-10)", GH_ParamAccess.item, 1e-10);
            pManager.AddNumberParameter("Tolerance", "Tolerance", "Points closer than this distance will be combined into a single particle", GH_ParamAccess.item, 0.01);
            pManager.AddIntegerParameter("MaxIterations", "MaxIterations", "If the energy threshold has not been reached, it will stop after this many iterations", GH_ParamAccess.item, 50000);

        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("I", "I", "Iterations", GH_ParamAccess.item);
            pManager.AddPointParameter("V", "V", "V", GH_ParamAccess.list);
            pManager.AddGenericParameter("O", "O", "GoalFunction Outputs", GH_ParamAccess.list);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Local to this call, so each solve starts from an empty particle list.
            var PS = new KangarooSolver.PhysicalSystem();
            var Goals = new List<KangarooSolver.IGoal>();
            foreach (IGH_Goo obj in Params.Input[0].VolatileData.AllData(true))
            {
                var w = obj as GH_ObjectWrapper;
                Goals.Add((KangarooSolver.IGoal)w.Value);
            }

            double KE = 0;
            double Tol = 0;
            int MaxIterations = 0;
            DA.GetData(1, ref KE);
            DA.GetData(2, ref Tol);
            DA.GetData(3, ref MaxIterations);



           

            foreach (var goal in Goals)
            {               
                    // Every goal is indexed, whether or not it already has an index, since the
                    // system is new.
                    PS.AssignPIndex(goal, Tol);
            }



            // With no goals, no steps run and the outputs describe the empty system.
            if (Goals.Count > 0)
            {
                // && binds tighter than ||, so this reads (movement above threshold and under the
                // cap) or no iterations yet; the second part forces at least one batch even when
                // the movement sum already starts below the threshold.
                while (PS.GetvSum() > KE && PS.GetIterations() < MaxIterations || PS.GetIterations() == 0)
                {
                    // The condition is tested only between batches of ten SimpleStep calls.
                    for (int i = 0; i < 10; i++)
                    {
                        PS.SimpleStep(Goals);
                    }
                }

            }

            // Iteration count, positions and goal outputs are read after the loop, so they
            // describe the final state only.
            DA.SetData(0, PS.GetIterations());
            DA.SetDataList(1, PS.GetPositionsGH());
            DA.SetDataList(2, PS.GetOutput(Goals));



        }



        protected override System.Drawing.Bitmap Icon { get { return Kangaroo2Component.Properties.Resources.zombie; } }


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{4408343B-577E-4FD8-96FF-DF7549189186}"); } }


        private int GetInputCount(int ParamIndex)
        {
            return Params.Input[ParamIndex].SourceCount;

        }

    }




}
