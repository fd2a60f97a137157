/*
 * Builds one SingleTool record from a tool name chosen from a database-backed list and the hours
 * it was used. It fills price, electrical data, depreciation, maintenance, yearly operating hours,
 * Capex and Opex from the database unless they are overridden. When placed, it wires a locked name
 * list and an hours slider into empty inputs. A right-click item flips the inherited Show flag,
 * which adds or removes nine override inputs after the two mandatory ones and is saved with the
 * document. The last database record is cached by tool name, so repeat solves with the same tool
 * skip the lookup.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace KPIsDashboardPlugin.Components.Items
{
    /// <summary>
    /// SolveInstance reads inputs by position: 0 is the tool name, 1 is the hours, and 2–10 are the
    /// nine overrides in OptionalParams order, so adding or reordering an override means shifting
    /// those GetData indices.
    /// </summary>
    public class Tool : ItemComponentBase, IGH_VariableParameterComponent
    {
        /// <summary>
        /// The icon path depends on the assembly's location on disk, so Tool.png must sit in
        /// Images/Icons beside the plugin assembly.
        /// </summary>
        private readonly string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");

        // cache values in case user doesnt change selection
        private string _lastFetchedName = null;
        /// <summary>
        /// Holds the database record for _lastFetchedName only. The overrides go into a separate
        /// SingleTool, so this record stays reusable while the override inputs change.
        /// </summary>
        private SingleTool _lastFetchedData = null;

        public Tool()
          : base("Tool", "Tool", "A Tool used during production", "KPI", "Item") { }

        // Sets icon in GH
        protected override Bitmap Icon => new Bitmap(Path.Combine(imgDir, "Tool.png"));

        /// <summary>
        /// Saved files refer to this component by this Guid, so it must stay fixed for those files
        /// to reopen with it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed81a");

        // Inputs that always appear on the component regardless of Show state
        protected override int MandatoryParamCount => 2;

        // Inputs that only appear when Show is checked, index starts at end of MandatoryParamCount
        protected override (string Label, string NickName, string Description)[] OptionalParams => new[]
        {
            ("Price (€)", "Price",       "Purchase cost of the tool or machine in euros. If left empty the value from the database is used."),
            ("Max Current (Awp)", "MaxCurrent",  "Maximum current draw in amperes. If left empty the value from the database is used."),
            ("Voltage (V)", "Voltage",     "Operating voltage in volts. If left empty the value from the database is used."),
            ("Power (Watt)", "Power",       "Power consumption in watts. If left empty the value from the database is used."),
            ("Depreciation (Years)", "Depreciation", "Number of years over which the tool is depreciated. If left empty the value from the database is used."),
            ("Maintenance Costs/Year (€)", "Maintenance", "Annual maintenance cost in euros. If left empty the value from the database is used."),
            ("Hours of Operation/Year", "Operation",   "Expected hours of use per year. Used together with Opex to calculate machine cost. If left empty the value from the database is used."),
            ("Capex (€/hr)", "Capex",       "Capital expenditure cost per hour, calculated from purchase price and depreciation. If left empty the value from the database is used."),
            ("Opex (€/hr)", "Opex",        "Operational expenditure cost per hour, including energy and maintenance. If left empty the value from the database is used.")
        };

        /// <summary>
        /// Only the two mandatory inputs are registered here, which fixes their positions at 0 and
        /// 1. The override inputs follow later through the Show toggle.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Mandatory — always shown immediately after component creation.
            // Each input also has a default "setter" that is created
            // whenever a GH object is created and Show = true
            pManager.AddGenericParameter("Tool", "Tool", "A tool used during production", GH_ParamAccess.item); // mandatory
            // The hours value is copied straight into HoursUsed without any range check.
            pManager.AddNumberParameter("Time used (Hours)", "Hours", "Amount of time the selected tool was used", GH_ParamAccess.item); // mandatory

        }

        // Refreshes the connected value list when the document is loaded
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            if (context == GH_DocumentContext.Loaded)
            {
                // The tool list is expected on input 0. Only the first LockedValueList found there
                // is refreshed, and nothing happens if none is wired.
                LockedValueList? list = Params.Input[0].Sources.OfType<LockedValueList>().FirstOrDefault();
                list?.Refresh();
            }
        }

        // Adds input setters when the user places the component onto GH canvas
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);

            // calculate position above the input parameter
            const int parameterWidth = 600;

            // Setters sit 600 units left of the component, with the list 35 units above its pivot
            // and the slider level with it. For example, a component at (1000, 500) gets the list
            // at (400, 465) and the slider at (400, 500).
            IGH_Param Tools = Params.Input[0];
            // An input that already has a source is left alone, so a wired tool input gets no
            // second list.
            if (Tools.Sources.Count == 0)
            {
                // The name list is handed over as a delegate, so the API call for tool names
                // happens inside CreateLockedList.
                CreateLockedList(document, Params.Input[0],
                    () => APIConnection.Instance.GetToolNames(),
                    new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y - 35));
            }

            IGH_Param Time = Params.Input[1];
            if (Time.Sources.Count == 0)
            {
                var timeSlider = new GH_NumberSlider();
                // Attributes exist only after CreateAttributes, and the pivot assignment below
                // depends on them.
                timeSlider.CreateAttributes();
                timeSlider.Slider.Minimum = 0;
                timeSlider.Slider.Maximum = 200;
                // The 0–200 range is set first, so the initial value of 10 lies within the bounds
                // when it is applied.
                timeSlider.SetSliderValue(10);
                // One decimal place lets the hours slider move in steps of 0.1. The slider's
                // accuracy type is not set here.
                timeSlider.Slider.DecimalPlaces = 1;
                timeSlider.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y);
                document.AddObject(timeSlider, false);
                Time.AddSource(timeSlider);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Used tool", "Tool", "List of used tools and how long", GH_ParamAccess.item);
        }

        /// <summary>
        /// The tool name and hours are required, and a missing one ends the solve with no output.
        /// The override inputs are read only when Show is on.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string tool = "";
            double time = 0.0;


            if (!DA.GetData(0, ref tool)) return;
            // The "None" entry ends the solve without a warning, while an empty name triggers the
            // warning below.
            if (tool == "None") return;
            if (!DA.GetData(1, ref time)) return;

            if (string.IsNullOrEmpty(tool))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No tool selected.");
                return;
            }

            // default values
            double? price = null;
            double? maxCurrent = null;
            double? voltage = null;
            double? power = null;
            double? depreciation = null;
            double? maintenance = null;
            double? operation = null;
            double? capex = null;
            double? opex = null;

            // if show - user has given custom inputs
            if (Show)
            {
                // GetData's result is not checked, so any unconnected override stays null and
                // falls back to the database value later.
                DA.GetData(2, ref price);
                DA.GetData(3, ref maxCurrent);
                DA.GetData(4, ref voltage);
                DA.GetData(5, ref power);
                DA.GetData(6, ref depreciation);
                DA.GetData(7, ref maintenance);
                DA.GetData(8, ref operation);
                DA.GetData(9, ref capex);
                DA.GetData(10, ref opex);
            }

            // no cached values OR new tool selected - call api
            var usedTool = new SingleTool
            {
                Name = tool,
                HoursUsed = time,
                Price = price,
                MaxCurrentInAwp = maxCurrent,
                Voltage = voltage,
                PowerInWatt = power,
                DepreciationInYears = depreciation,
                MaintenanceCostsPerYear = maintenance,
                HoursOfOperationPerYear = operation,
                Capex = capex,
                Opex = opex
            };

            // Example: two solves in a row with the same tool name call the API once. Choosing
            // another tool, or a previous miss that left the cache null, triggers a new lookup.
            if (tool != _lastFetchedName || _lastFetchedData == null)
            {
                // A record of its own is filled, so the cache holds the database values and not
                // the user's overrides.
                _lastFetchedData = APIConnection.Instance.GetToolsAndMachinesByName(new SingleTool { Name = tool });


                // A miss warns and ends the solve without output. The cache stays null, so the
                // same name is looked up again on the next solve.
                if (_lastFetchedData == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Tool '{tool}' not found in database, skipping");
                    return;
                }
                // A failed lookup throws before the name is cached, so the next solve tries the
                // database again instead of reusing another name's result.
                _lastFetchedName = tool;
            }

            // every solve fills from the cache
            // Overwrite all values that arent from the user
            usedTool.HoursUsed = time;
            // Each field takes the user's value when it is non-null, otherwise the cached one. For
            // example, a Price input of 1500 against a database price of 2000 outputs 1500, and
            // leaving Price empty outputs 2000.
            usedTool.Price = price ?? _lastFetchedData.Price;
            usedTool.MaxCurrentInAwp = maxCurrent ?? _lastFetchedData.MaxCurrentInAwp;
            usedTool.Voltage = voltage ?? _lastFetchedData.Voltage;
            usedTool.PowerInWatt = power ?? _lastFetchedData.PowerInWatt;
            usedTool.DepreciationInYears = depreciation ?? _lastFetchedData.DepreciationInYears;
            usedTool.MaintenanceCostsPerYear = maintenance ?? _lastFetchedData.MaintenanceCostsPerYear;
            usedTool.HoursOfOperationPerYear = operation ?? _lastFetchedData.HoursOfOperationPerYear;
            // Capex and Opex are taken as given or from the database. They are not recomputed here
            // from price, depreciation or operating hours.
            usedTool.Capex = capex ?? _lastFetchedData.Capex;
            usedTool.Opex = opex ?? _lastFetchedData.Opex;

            // output the data
            DA.SetData(0, usedTool);
        }


        // Right click dropdown
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // The item is drawn checked while Show is true, so the menu reflects the current
            // state.
            GH_DocumentObject.Menu_AppendItem(menu, "Show Custom Options", Menu_Show_Clicked, true, Show);
        }
        private void Menu_Show_Clicked(object sender, EventArgs e)
        {
            Show = !Show;
            // Show changes before the inputs are reshaped and the change is announced, and
            // ExpireSolution(true) comes last so the recompute sees the new inputs.
            VariableParameterMaintenance();
            Params.OnParametersChanged();
            ExpireSolution(true);
        }


        // Serialization
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The flag is written under the key "Show", which is the key Read checks for.
            writer.SetBoolean("Show", Show);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Documents saved without the key open with Show off. The flag is set before base.Read
            // restores the rest of the component.
            Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
            return base.Read(reader);
        }
    }
}
