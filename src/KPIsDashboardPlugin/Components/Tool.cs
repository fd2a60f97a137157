/*
 * A Grasshopper component that turns a tool name and hours of use into a SingleTool record. When
 * its inputs have no sources, it wires in a dropdown of tool names from APIConnection and an hours
 * slider, and it refills that dropdown when a document loads. A context-menu toggle adds or
 * removes nine optional number inputs, and the toggle is saved with the document. Each solve looks
 * up the named tool, keeps the record until the name changes, and fills every value the user left
 * unset from it.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using KPIplugin;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace KPIsDashboardPlugin.Components
{
    public class Tool : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Set only by the context menu and by Read. When true, inputs 2 to 10 exist and
        /// SolveInstance reads them.
        /// </summary>
        public bool Show = false;

        private readonly string imgDir = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Images/Icons");

        /// <summary>
        /// Count of fixed inputs ahead of the optional ones, used to turn an input index into an
        /// _optionalParams index.
        /// </summary>
        public int mandatoryParam = 2;
        /// <summary>
        /// Order matters: entry i becomes input mandatoryParam + i, and SolveInstance reads inputs
        /// 2 to 10 in this same order.
        /// </summary>
        private readonly (string Name, string nickName, string description)[] _optionalParams =
        {
            ("Price", "Price", "Overrides database value"),
            ("Max Current (Awp)", "MaxCurrent", "Overrides database value"),
            ("Voltage", "Voltage", "Overrides database value"),
            ("Power (Watt)", "Watt", "Overrides database value"),
            ("Depreciation (Years)", "Depreciation", "Overrides database value"),
            ("Maintenance Costs/Year", "Maintenance", "Overrides database value"),
            ("Hours of Operation/Year", "Operation", "Overrides database value"),
            ("Capex", "Capex", "Overrides database value"),
            ("Opex", "Opex", "Overrides database value")
        };

        /// <summary>
        /// Per-instance cache keyed only by name, so the database is queried again only when the
        /// name changes or the last lookup returned null.
        /// </summary>
        private string _lastFetchedName = null;
        private SingleTool _lastFetchedData = null;

        public Tool()
          : base("Tool", "Tool", "Select a Tool", "KPI", "Item")
        {
        }

        protected override Bitmap Icon => new Bitmap(Path.Combine(imgDir, "Tool.png"));

        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed81a");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tool", "Tool", "A tool used during production", GH_ParamAccess.item);
            pManager.AddNumberParameter("Time used (Hours)", "Hours", "Amount of time the selected tool was used", GH_ParamAccess.item);
        }

        /// <summary>
        /// Rebuilds the dropdown from the database names but keeps the old choice when that name
        /// still exists. For example, if "Drill" was selected and the new list lacks it, "None" is
        /// selected instead.
        /// </summary>
        private void RefreshValueList(GH_ValueList valueList, List<string> dbNames)
        {
            string previousSelection = valueList.SelectedItems.FirstOrDefault()?.Name ?? string.Empty;
            valueList.ListItems.Clear();
            // The "None" entry always sits first, so index 0 is a valid fallback even when dbNames
            // is empty.
            valueList.ListItems.Add(new GH_ValueListItem("None", ""));
            foreach (var name in dbNames.OrderBy(n => n))
                valueList.ListItems.Add(new GH_ValueListItem(name, $"\"{name}\""));
            var match = valueList.ListItems.FirstOrDefault(i => i.Name == previousSelection);
            if (match != null) match.Selected = true; else valueList.ListItems[0].Selected = true;
            // Expiring the list makes this component solve again with the restored selection.
            valueList.ExpireSolution(true);
        }

        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            // Only on load, so the names are fetched from the database once per opened document
            // and not on every context change.
            if (context == GH_DocumentContext.Loaded)
            {
                // Only the first value list wired to input 0 is refreshed. Any other source type
                // is left alone.
                var valueList = Params.Input[0].Sources.OfType<GH_ValueList>().FirstOrDefault();
                if (valueList != null) RefreshValueList(valueList, APIConnection.Instance.GetToolNames());
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Horizontal distance, in canvas units, between this component and the helper objects
            // it places to its left.
            int parameterWidth = 600;

            var inputParam = Params.Input[0];
            // Helpers are created only when the input has no source, so existing wiring is never
            // replaced.
            if (inputParam.Sources.Count == 0)
            {
                var valueList = new GH_ValueList();
                valueList.CreateAttributes();
                // The dropdown sits parameterWidth units to the left. The -22 offset places it
                // above the slider, which is at the component's own height.
                valueList.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y - 22);
                document.AddObject(valueList, false, int.MaxValue);
                inputParam.AddSource(valueList);
                var vl = Params.Input[0].Sources.OfType<GH_ValueList>().FirstOrDefault();
                // Fills the new dropdown straight away, so it shows database names without waiting
                // for a document load.
                if (vl != null) RefreshValueList(vl, APIConnection.Instance.GetToolNames());
            }

            var hoursParam = Params.Input[1];
            if (hoursParam.Sources.Count == 0)
            {
                var numberSlider = new GH_NumberSlider();
                numberSlider.CreateAttributes();
                // The slider spans 0 to 200 hours with one decimal place and starts at 10.
                numberSlider.Slider.Minimum = 0;
                numberSlider.Slider.Maximum = 200;
                numberSlider.SetSliderValue(10);
                numberSlider.Slider.DecimalPlaces = 1;
                numberSlider.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y);
                document.AddObject(numberSlider, false, int.MaxValue);
                hoursParam.AddSource(numberSlider);
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Used tool", "Tool", "List of used tools and how long", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "";
            double hours = 0;

            // With no name value there is nothing to build, so the output stays empty and no
            // message is shown.
            if (!DA.GetData(0, ref name)) return;
            // Choosing "None" in the dropdown ends the solve quietly instead of raising an error.
            if (name == "None") return;
            if (!DA.GetData(1, ref hours)) return;

            if (string.IsNullOrEmpty(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No tool selected.");
                return;
            }

            double? price = null, maxC = null, voltage = null,
                    watt = null, depr = null, maint = null,
                    ops = null, cap = null, opx = null;

            // Inputs 2 to 10 exist only while Show is true. An unconnected optional input leaves
            // its variable null, which later means "use the database value".
            if (Show)
            {
                DA.GetData(2, ref price);
                DA.GetData(3, ref maxC);
                DA.GetData(4, ref voltage);
                DA.GetData(5, ref watt);
                DA.GetData(6, ref depr);
                DA.GetData(7, ref maint);
                DA.GetData(8, ref ops);
                DA.GetData(9, ref cap);
                DA.GetData(10, ref opx);
            }

            // Only Name is kept as set here. HoursUsed and the nine values are assigned again
            // below from the override or the cached record.
            var result = new SingleTool
            {
                Name = name,
                HoursUsed = hours,
                Price = price,
                MaxCurrentInAwp = maxC,
                Voltage = voltage,
                PowerInWatt = watt,
                DepreciationInYears = depr,
                MaintenanceCostsPerYear = maint,
                HoursOfOperationPerYear = ops,
                Capex = cap,
                Opex = opx
            };

            // A new lookup happens when the name differs from the cached one or the previous
            // lookup found nothing.
            if (name != _lastFetchedName || _lastFetchedData == null)
            {
                // A record of its own is filled, so the cache holds the database values and not
                // the overrides.
                _lastFetchedData = APIConnection.Instance.GetToolsAndMachinesByName(new SingleTool { Name = name });

                if (_lastFetchedData == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Tool '{name}' not found in database, skipping");
                    return;
                }
                // Cached only after a lookup that did not throw, so a failed one is retried.
                _lastFetchedName = name;
            }

            result.HoursUsed = hours;
            // An override wins over the database. For example, a Price input of 1200 with a stored
            // 900 gives 1200, and no input gives 900.
            result.Price = price ?? _lastFetchedData.Price;
            result.MaxCurrentInAwp = maxC ?? _lastFetchedData.MaxCurrentInAwp;
            result.Voltage = voltage ?? _lastFetchedData.Voltage;
            result.PowerInWatt = watt ?? _lastFetchedData.PowerInWatt;
            result.DepreciationInYears = depr ?? _lastFetchedData.DepreciationInYears;
            result.MaintenanceCostsPerYear = maint ?? _lastFetchedData.MaintenanceCostsPerYear;
            result.HoursOfOperationPerYear = ops ?? _lastFetchedData.HoursOfOperationPerYear;
            result.Capex = cap ?? _lastFetchedData.Capex;
            result.Opex = opx ?? _lastFetchedData.Opex;

            DA.SetData(0, result);
        }

        /// <summary>
        /// The index is the component's input index, so _optionalParams is read from
        /// mandatoryParam on. Every created input is an optional single number.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_Number numParam = new Param_Number();
            // For example, index 10 reads entry 8, which is "Opex".
            numParam.Name = _optionalParams[index - mandatoryParam].Name;
            numParam.NickName = _optionalParams[index - mandatoryParam].nickName;
            numParam.Description = _optionalParams[index - mandatoryParam].description;
            numParam.Access = GH_ParamAccess.item;
            numParam.Optional = true;
            return numParam;
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // The checkmark shows the current Show state.
            Menu_AppendItem(menu, "Show Custom Options", Menu_Show_Clicked, true, Show);
        }

        private void Menu_Show_Clicked(object sender, EventArgs e)
        {
            Show = !Show;
            // Adds or removes the inputs before the layout is refreshed and the component solves
            // again with the new set.
            VariableParameterMaintenance();
            Params.OnParametersChanged();
            ExpireSolution(true);
        }

        /// <summary>
        /// Insert and remove both return false, so users cannot add or drop inputs by hand. Only
        /// the menu toggle changes them.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index) => true;
        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;

        public void VariableParameterMaintenance()
        {
            // Here total is 2 + 9 = 11 inputs.
            int total = mandatoryParam + _optionalParams.Length;

            if (Show)
            {
                // Adding is skipped when all 11 already exist, so calling this twice does not
                // duplicate inputs.
                if (Params.Input.Count == total) return;
                for (int i = 0; i < _optionalParams.Length; i++)
                    Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, mandatoryParam + i));
            }
            else
            {
                // Removal runs only when exactly 11 inputs exist. It goes from the last index down
                // to 2, so removing one input does not shift the indices still to be removed, and
                // clearing sources first drops their wires.
                if (Params.Input.Count != total) return;
                for (int i = total - 1; i >= mandatoryParam; i--)
                {
                    Params.Input[i].Sources.Clear();
                    Params.UnregisterInputParameter(Params.Input[i]);
                }
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Show", Show);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A file without the "Show" key loads with the options hidden.
            Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
            return base.Read(reader);
        }
    }
}
