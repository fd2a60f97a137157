/*
 * Grasshopper component that adds four cost inputs (cleaning, maintenance, repair and replacement)
 * and outputs their total as one number. Grasshopper calls RegisterInputParams and
 * RegisterOutputParams once to build the component's sockets. It then calls SolveInstance whenever
 * an input changes, and SolveInstance reads the inputs by index 0–3 in registration order.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace KPIsDashboardPlugin.Components.Items
{
    public class Maintenance : GH_Component
    {
        private readonly string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");
        public Maintenance()
          : base("Maintenance", "Maintenance", "This component just sums up the input numbers", "KPI", "Item") { }

        protected override Bitmap Icon => new Bitmap(Path.Combine(imgDir, "Maintenance.png"));

        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed8cf");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Cleaning (Euro)", "Clean", "Cleaning cost in Euros", GH_ParamAccess.item);
            pManager.AddNumberParameter("Maintenance (Euro)", "Maint", "Maintenance Cost in Euros", GH_ParamAccess.item);
            pManager.AddNumberParameter("Repair (Euro)", "Repair", "Repair Cost per in Euros", GH_ParamAccess.item);
            pManager.AddNumberParameter("Replacement (Euro)", "Replace", "Replacement Cost in Euros", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Maintenance Cost", "Maintenance Cost", "Sums up maintenance costs", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double cleaning = 0.0;
            double maintenance = 0.0;
            double repair = 0.0;
            double replacement = 0.0;

            // Any input without data ends the solve before the sum, so the output stays empty
            // rather than treating the missing cost as zero.
            if (!DA.GetData(0, ref cleaning)) { return; }
            if (!DA.GetData(1, ref maintenance)) { return; }
            if (!DA.GetData(2, ref repair)) { return; }
            if (!DA.GetData(3, ref replacement)) { return; }

            // Example: 100 + 250 + 80 + 1200 gives 1630. The inputs are not checked, so a negative
            // value lowers the total.
            double maintenanceCost = cleaning + maintenance + repair + replacement;

            DA.SetData(0, maintenanceCost);
        }
    }
}
