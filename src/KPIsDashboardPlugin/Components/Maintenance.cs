using System;
using System.Reflection;
using System.IO;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace KPIsDashboardPlugin.Components
{
    /// <summary>
    /// Adds four cost inputs into a single maintenance cost total.
    /// </summary>
    public class Maintenance : GH_Component
    {
        private string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");
        /// <summary>
        /// Initializes a new instance of the Maintenance class.
        /// </summary>
        public Maintenance()
          : base("Maintenance", "Maintenance",
              "Maintenance costs",
              "KPI", "Item")
        {
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon {
            get {
                // fetch image from directory
                return new System.Drawing.Bitmap(Path.Combine(imgDir, "Maintenance.png"));
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed8cf");

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs are read by index 0 to 3 in SolveInstance, so reordering them here changes
            // which cost each read picks up.
            pManager.AddNumberParameter("Cleaning", "Clean", "Cleaning cost", GH_ParamAccess.item);
            pManager.AddNumberParameter("Maintenance", "Maint", "Maintenance Cost", GH_ParamAccess.item);
            pManager.AddNumberParameter("Repair", "Repair", "Repair Cost", GH_ParamAccess.item);
            pManager.AddNumberParameter("Replacement", "Replace", "Replacement Cost", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The output is a generic parameter, but it always receives a plain double, e.g. 10 +
            // 20 + 5 + 100 = 135.
            pManager.AddGenericParameter("Maintenance Cost", "Maintenance Cost", "Sums up maintenance costs", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. Declare placeholder variables with default values.
            double cleanCost = 0.0;
            // Zero defaults are always overwritten or unused, because any failed read returns
            // before the sum is calculated.
            double maintCost = 0.0;
            double repairCost = 0.0;
            double replaceCost = 0.0;

            // 2. Attempt to retrieve the data from the input parameters
            if (!DA.GetData(0, ref cleanCost)) return;
            // Every input is required; if any one is missing the solve stops without output rather
            // than treating it as zero.
            if (!DA.GetData(1, ref maintCost)) return;
            if (!DA.GetData(2, ref repairCost)) return;
            if (!DA.GetData(3, ref replaceCost)) return;


            // Calculate the sum
            double sum = cleanCost + maintCost + repairCost + replaceCost;

            // Set the output
            DA.SetData(0, sum);
        }
    }
}
