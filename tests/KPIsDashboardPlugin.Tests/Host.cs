/*
 * Shared by the test classes through using static, so its static constructor runs on their first
 * call to a Host member. That constructor writes Data to a temp file unique to this run, finds a
 * free loopback port, and serves the file there with CostApiServer. Tests that rewrite DataFile
 * must restore Data afterwards, because every later test reads the same file. Most helpers find an
 * input's wired source with Single, so each one throws unless exactly one matching source exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CostApi;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace KPIsDashboardPlugin.Tests
{
    /// <summary>
    /// Does the host's part: starts the cost-data stand-in on a loopback port, points the
    /// plug-in's KPI_API_URL setting at it, and places, wires and clicks objects as a user would.
    /// </summary>
    static class Host
    {
        /// <summary>
        /// Each category maps a name to a positional array. The expected records in
        /// ItemComponentTests show the order: Oak's 0.25, 700, 2.5, 0.45 and 0.1 become Ecocost,
        /// Density, Cost, Emission and Disposal Cost. Spruce has null in the emission slot.
        /// </summary>
        public const string Data = @"{
  ""Material"": { ""Oak"": [0.25, 700, 2.5, 0.45, 0.1], ""Pine"": [0.15, 500, 1.2, 0.3, 0.08], ""Spruce"": [0.2, 450, 1.0, null, 0.05] },
  ""Tool"": { ""Saw"": [350, 1400, 230, 5, 40, 400, 0.2, 0.5] },
  ""Job"": { ""Carpenter"": [38] },
  ""Vehicle"": { ""Van"": [0.35, 0.21] },
  ""Connection"": { ""Screw"": [0.9], ""Glue"": [0.2] }
}";
        /// <summary>
        /// The Guid in the name keeps separate test processes from sharing one data file.
        /// </summary>
        public static readonly string DataFile = Path.Combine(Path.GetTempPath(), "kpi-cost-data-" + Guid.NewGuid() + ".json");
        static readonly CostApiServer server;

        static Host()
        {
            File.WriteAllText(DataFile, Data);
            // Binding to port 0 lets the OS choose a free port; the listener is stopped again so
            // that CostApiServer can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new CostApiServer(url, DataFile);
            // The variable is set on this process only, and after the server exists, so the
            // plug-in code running in the tests reaches this server.
            Environment.SetEnvironmentVariable("KPI_API_URL", url);
        }

        public static GH_Document NewDocument() => new GH_Document();

        public static T Place<T>(GH_Document doc, T obj) where T : GH_DocumentObject
        {
            obj.CreateAttributes();
            doc.AddObject(obj, false);
            return obj;
        }

        /// <summary>
        /// Finds the value list wired into any of the component's inputs; Single throws if there is
        /// none or more than one.
        /// </summary>
        public static GH_ValueList Dropdown(GH_Component component) =>
            component.Params.Input.SelectMany(p => p.Sources).OfType<GH_ValueList>().Single();

        /// <summary>Picks a name in the component's dropdown; the document solves again.</summary>
        public static void Pick(GH_Component component, string name)
        {
            var list = Dropdown(component);
            // FindIndex gives -1 when no item has that name. ExpireSolution(true) makes the
            // document solve again with the new pick.
            list.SelectItem(list.ListItems.FindIndex(i => i.Name == name));
            list.ExpireSolution(true);
        }

        public static void Slide(GH_Component component, int input, double value) =>
            ((GH_NumberSlider)component.Params.Input[input].Sources.Single()).SetSliderValue(value);

        /// <summary>
        /// Sets persistent data, which tests use on inputs that have no wire or whose sources have
        /// been cleared.
        /// </summary>
        public static void Set(IGH_Param param, params object[] values) => ((GH_Param)param).SetPersistentData(values);

        /// <summary>
        /// Gives null when the output holds nothing and throws when it holds more than one item;
        /// callers cast the result or use its ToString.
        /// </summary>
        public static object Output(GH_Component component, int index = 0) =>
            ((GH_Param)component.Params.Output[index]).VolatileData.SingleOrDefault();

        public static void Click(GH_DocumentObject obj, string text)
        {
            // A fresh menu is filled on each call, and Single throws unless exactly one item has
            // that text.
            var menu = new ToolStripDropDown();
            obj.AppendMenuItems(menu);
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
        }
    }
}
