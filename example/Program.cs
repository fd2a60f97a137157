// The start. Grasshopper loads this plug-in and no registry serves it, so this program does the
// host's part as a user would: it places the Dashboard (which brings its button and KPI
// Calculation), one item component for each name the cost-data service lists with that name
// picked, a box Brep for each Material and a Maintenance; wires them into the calculation,
// solves, prints what the components show, and presses the button.
// The service's base URL comes from KPI_API_URL, as the plug-in reads it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using KPIsDashboardPlugin;
using KPIsDashboardPlugin.Components.Items;
using Rhino.Geometry;
using DashboardComponent = KPIsDashboardPlugin.Components.DashboardComponent;
using KPICalculationComponent = KPIsDashboardPlugin.Components.KPICalculationComponent;

static class Program
{
    static T Place<T>(GH_Document doc, T obj) where T : GH_DocumentObject
    {
        obj.CreateAttributes();
        doc.AddObject(obj, false);
        return obj;
    }

    static void Main()
    {
        Console.WriteLine("Cost-data service: " + Environment.GetEnvironmentVariable("KPI_API_URL"));
        var doc = new GH_Document();
        Place(doc, new DashboardComponent());
        var kpi = doc.Objects.OfType<KPICalculationComponent>().Single();

        var api = APIConnection.Instance;
        // In the order of the calculation's inputs.
        var items = new List<(Type Component, List<string> Names)>
        {
            (typeof(Material), api.GetMaterialNames()),
            (typeof(Connection), api.GetConnectionNames()),
            (typeof(Tool), api.GetToolNames()),
            (typeof(Job), api.GetJobNames()),
            (typeof(Vehicle), api.GetVehicleNames()),
        };
        int boxes = 0;
        for (int input = 0; input < items.Count; input++)
            foreach (string name in items[input].Names)
            {
                var item = Place(doc, (GH_Component)Activator.CreateInstance(items[input].Component));
                if (item is Material)
                {
                    double height = 300 + 100 * boxes++;
                    ((GH_Param)item.Params.Input[0]).SetPersistentData(Brep.CreateFromBox(new BoundingBox(0, 0, 0, 200, 100, height)));
                    Console.WriteLine($"Material '{name}' gets a box of 200 x 100 x {height} mm");
                }
                var list = item.Params.Input.SelectMany(p => p.Sources).OfType<GH_ValueList>().Single();
                list.SelectItem(list.ListItems.FindIndex(i => i.Name == name));
                kpi.Params.Input[input].AddSource(item.Params.Output[0]);
            }

        var maintenance = Place(doc, new Maintenance());
        double[] costs = { 10, 20, 5, 100 };
        for (int i = 0; i < costs.Length; i++) ((GH_Param)maintenance.Params.Input[i]).SetPersistentData(costs[i]);
        kpi.Params.Input[5].AddSource(maintenance.Params.Output[0]);

        doc.NewSolution();

        foreach (var component in doc.Objects.OfType<GH_Component>())
        {
            Console.WriteLine($"\n== {component.Name} (icon {component.Icon_24x24.Width} x {component.Icon_24x24.Height})");
            if (!(component is KPICalculationComponent))
                foreach (GH_Param output in component.Params.Output)
                    foreach (object value in output.VolatileData) Console.WriteLine(value);
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                foreach (string message in component.RuntimeMessages(level)) Console.WriteLine($"{level}: {message}");
        }

        Console.WriteLine("\n== The 12 KPIs");
        foreach (GH_Param output in kpi.Params.Output)
            Console.WriteLine($"{output.Name}: {output.VolatileData.SingleOrDefault()}");

        string png = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "KPI_Dashboard.png");
        File.Delete(png);
        Console.WriteLine("\nPressing the Dashboard's button ...");
        doc.Objects.OfType<GH_ButtonObject>().Single().Press();
        for (int i = 0; i < 600; i++)
        {
            Thread.Sleep(100);
            try
            {
                using (var image = new Bitmap(png))
                    Console.WriteLine($"Dashboard written to {png} ({image.Width} x {image.Height} px)");
                break;
            }
            catch (ArgumentException) { } // not written yet
        }
        Thread.Sleep(1000);
        var dashboard = doc.Objects.OfType<DashboardComponent>().Single();
        foreach (string message in dashboard.RuntimeMessages(GH_RuntimeMessageLevel.Error))
            Console.WriteLine($"Dashboard error: {message}");
    }
}
