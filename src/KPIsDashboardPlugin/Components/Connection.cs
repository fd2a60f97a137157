/*
 * Turns a connection name and an amount into a SingleConnection record on its single output. The
 * weight factor comes from a custom input when one is given, and otherwise from the record
 * APIConnection returns for that name. When the component is first placed, it wires a value list
 * of names from APIConnection and a 0–50 whole-number slider into its two inputs, and it rebuilds
 * that list whenever the document loads. The Show flag is toggled from the context menu and saved
 * with the document, and it adds or removes a third, optional "Weight" input through
 * VariableParameterMaintenance. SolveInstance keeps the last looked-up name and record, so
 * repeated solves with the same name make no new lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using System.Reflection;
using System.IO;

namespace KPIsDashboardPlugin.Components
{
    public class Connection : GH_Component, IGH_VariableParameterComponent
    {
        public bool Show = false;
        /// <summary>
        /// Icons are read from an Images/Icons folder beside the plugin assembly, so the icon files
        /// have to be present there.
        /// </summary>
        private string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");

        // Mandatory params
        public int mandatoryParam = 2;

        // Values to be used for the optional parameters
        private readonly (string Name, string NickName, string Description)[] _optionalParams =
        {
            ("Weight factor", "Weight", "Weight factor of connection"),
        };

        // Single fetch cache — avoids repeated API calls during scrubbing
        private string _lastFetchedName = null;
        /// <summary>
        /// Set by each lookup in SolveInstance, and read for the fallback weight whenever the
        /// incoming name equals _lastFetchedName.
        /// </summary>
        private KPIsDashboardPlugin.SingleConnection _lastFetchedData = null;

        /// <summary>
        /// Initializes a new instance of the Connection class.
        /// </summary>
        public Connection()
          : base("Connection", "Connection",
              "Select a Connection",
              "KPI", "Item")
        {
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            // A new Bitmap is loaded from disk on every read of this property, and the Bitmap
            // constructor throws if Connection.png is not found.
            get
            {
                // fetch image from directory
                return new System.Drawing.Bitmap(Path.Combine(imgDir, "Connection.png"));
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("4b0323fd-e371-4655-b761-f207bbeeafde"); }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // These are inputs 0 and 1, the two counted by mandatoryParam; the optional weight
            // input, when shown, is appended after them at index 2, which is where SolveInstance
            // reads it.
            pManager.AddGenericParameter("Connection", "Connection", "A Connection used during production", GH_ParamAccess.item);
            pManager.AddNumberParameter("Amount of connections", "Amount", "Amount of connections of selected type used in project", GH_ParamAccess.item);
        }

        /// <summary>
        /// Rebuilds the list as "None" followed by the given names sorted with the default string
        /// comparer, and quotes each item's expression so it yields the name as a string. It then
        /// restores the previous selection by name. For example, a previous selection of "B" with
        /// names ["C","B"] gives None, B, C with B selected; if "B" were gone, None would be
        /// selected. The closing ExpireSolution recomputes the list and everything downstream of
        /// it.
        /// </summary>
        private void RefreshValueList(GH_ValueList valueList, List<string> dbNames)
        {
            // The null-conditional steps yield an empty string when nothing is selected.
            string previousSelection = valueList.SelectedItems?.FirstOrDefault()?.Name ?? string.Empty;
            valueList.ListItems.Clear();
            valueList.ListItems.Add(new GH_ValueListItem("None", ""));
            foreach (string name in dbNames.OrderBy(n => n))
                valueList.ListItems.Add(new GH_ValueListItem(name, "\"" + name + "\""));
            var toSelect = valueList.ListItems.FirstOrDefault(i => i.Name == previousSelection);
            if (toSelect != null) toSelect.Selected = true;
            else valueList.ListItems[0].Selected = true;
            valueList.ExpireSolution(true);
        }

        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            // On load the attached value list is rebuilt from the current database names,
            // keeping the prior selection where it still exists.
            if (context == GH_DocumentContext.Loaded)
            {
                // Only the first GH_ValueList among the input's sources is refreshed; sources of
                // any other type are left alone.
                var valueList = Params.Input[0].Sources.OfType<GH_ValueList>().FirstOrDefault();
                if (valueList != null)
                    RefreshValueList(valueList, KPIsDashboardPlugin.APIConnection.Instance.GetConnectionNames());
            }
        }

        /// <summary>
        /// Runs when the component enters a document; the Sources.Count checks mean a new value
        /// list or slider is created only for an input that has no source yet.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Helper objects are placed this many canvas units to the left of the component, with
            // the list 22 units above the slider.
            int distance = 370;

            var inputParam = Params.Input[0];
            if (inputParam.Sources.Count == 0)
            {
                var valueList = new GH_ValueList();
                valueList.CreateAttributes();
                valueList.Attributes.Pivot = new System.Drawing.PointF(Attributes.Pivot.X - distance, Attributes.Pivot.Y - 22f);
                document.AddObject(valueList, false);
                inputParam.AddSource(valueList);

                // The list is filled only after AddSource, so it is already wired to this
                // component when its ExpireSolution runs.
                var vl = inputParam.Sources.OfType<GH_ValueList>().FirstOrDefault();
                if (vl != null) RefreshValueList(vl, KPIsDashboardPlugin.APIConnection.Instance.GetConnectionNames());
            }

            var amountParam = Params.Input[1];
            if (amountParam.Sources.Count == 0)
            {
                // The slider offers whole numbers from 0 to 50 and starts at 5.
                var numberSlider = new GH_NumberSlider();
                numberSlider.CreateAttributes();
                numberSlider.Slider.Minimum = 0;
                numberSlider.Slider.Maximum = 50;
                numberSlider.SetSliderValue(5);
                numberSlider.Slider.DecimalPlaces = 0;
                numberSlider.Attributes.Pivot = new System.Drawing.PointF(Attributes.Pivot.X - distance, Attributes.Pivot.Y);
                document.AddObject(numberSlider, false);
                amountParam.AddSource(numberSlider);
            }
        }

        /// <summary>
        /// Maps a parameter index to its _optionalParams entry by subtracting mandatoryParam, so
        /// index 2 gives the "Weight factor" number input. An index below 2 or past the end of the
        /// table throws IndexOutOfRangeException. Because the input is optional, an unwired weight
        /// does not stop the solve.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return new Param_Number()
            {
                Name = _optionalParams[index - mandatoryParam].Name,
                NickName = _optionalParams[index - mandatoryParam].NickName,
                Description = _optionalParams[index - mandatoryParam].Description,
                Access = GH_ParamAccess.item,
                Optional = true
            };
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // The menu item shows a check mark while Show is true.
            Menu_AppendItem(menu, "Show Custom Options", Menu_Show_Clicked, true, Show);
        }

        /// <summary>
        /// Show has to flip before VariableParameterMaintenance, which reads it to decide whether
        /// to add or remove the weight input; ExpireSolution then reruns SolveInstance with the new
        /// input set.
        /// </summary>
        private void Menu_Show_Clicked(object sender, EventArgs e)
        {
            Show = !Show;
            VariableParameterMaintenance();
            Params.OnParametersChanged();
            ExpireSolution(true);
        }

        /// <summary>
        /// Inserting and removing are both refused, so the weight input can appear or disappear
        /// only through the menu toggle.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index) { return true; }
        public bool CanInsertParameter(GH_ParameterSide side, int index) { return false; }
        public bool CanRemoveParameter(GH_ParameterSide side, int index) { return false; }

        /// <summary>
        /// Brings the input count in line with Show: when Show is on and only the mandatory inputs
        /// exist, the optional ones are appended; when Show is off and all three exist, the extras
        /// are removed. The count guards make repeated calls do nothing; for example, a second call
        /// with Show on and 3 inputs returns at once.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            int requiredParams = mandatoryParam + _optionalParams.Length;
            if (Show)
            {
                if (Params.Input.Count == requiredParams) return;
                for (int i = 0; i < _optionalParams.Length; i++)
                    Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, mandatoryParam + i));
            }
            else
            {
                if (Params.Input.Count != requiredParams) return;
                // Removal runs from the last index down so the earlier indices stay valid, and
                // each input's wires are cleared before it is unregistered.
                for (int i = requiredParams - 1; i >= mandatoryParam; i--)
                {
                    Params.Input[i].Sources.Clear();
                    Params.UnregisterInputParameter(Params.Input[i]);
                }
            }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Show is saved alongside the base data, so a reopened document knows whether the
            // weight input belongs on the component.
            writer.SetBoolean("Show", Show);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A file without a "Show" key reads as false.
            Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
            return base.Read(reader);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The output carries the SingleConnection object itself rather than a number.
            pManager.AddGenericParameter("Connection used", "Connection", "A used connection type", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string connName = "";
            double connAmount = 0;
            double? weight = null;

            // A missing mandatory input ends the solve with no output and no message.
            if (!DA.GetData(0, ref connName)) { return; }
            // Choosing the "None" entry stops the solve silently.
            if (connName == "None") { return; }
            if (!DA.GetData(1, ref connAmount)) { return; }
            // With Show off, input 2 is not read and weight stays null, so the weight falls back
            // to the looked-up record.
            if (Show) DA.GetData(2, ref weight);

            // An empty name, unlike "None", produces a warning.
            if (string.IsNullOrEmpty(connName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No connection selected.");
                return;
            }

            // This first record is what goes out on the cached path below, where only Amount and
            // WeightFactor are reassigned.
            var connection = new KPIsDashboardPlugin.SingleConnection { Name = connName, Amount = connAmount, WeightFactor = weight };

            // A name that differs from the cached one triggers a lookup, while the same name
            // reuses _lastFetchedData without calling APIConnection.
            if (connName != _lastFetchedName)
            {
                // A record of its own is filled, so the cache holds the database weight and not
                // the custom one.
                _lastFetchedData = KPIsDashboardPlugin.APIConnection.Instance.GetConnectionDataByName(new KPIsDashboardPlugin.SingleConnection { Name = connName });

                // A null record means the name was not found, so the solve ends with a warning and
                // no output.
                if (_lastFetchedData == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Vehicle '" + connName + "' not found in database, skipping");
                    return;
                }
                // The name is cached only once the lookup succeeded, so a missing connection is
                // re-queried on later solves with the same name.
                _lastFetchedName = connName;

                // A custom weight overrides the looked-up one: a weight of 2 with a stored factor
                // of 1.5 outputs 2, while no weight outputs 1.5.
                connection = new KPIsDashboardPlugin.SingleConnection
                {
                    Name = connName,
                    Amount = connAmount,
                    WeightFactor = weight ?? _lastFetchedData.WeightFactor
                };
            }
            else
            {
                // The result matches the lookup branch for the same inputs; the only difference is
                // that the fallback comes from the cached record.
                connection.Amount = connAmount;
                connection.WeightFactor = weight ?? _lastFetchedData.WeightFactor;
            }

            DA.SetData(0, connection);
        }
    }
}
