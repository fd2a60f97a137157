/*
 * Builds one material record per solve from a list of Breps, a material name, a production weight
 * and reuse and recycling percentages, then fills in density and per-kg figures from a database
 * lookup through APIConnection. When placed, the component wires a value list of material names
 * and three sliders into any empty required inputs. The value list is rebuilt again each time a
 * document loads. A context-menu toggle, Show, adds or removes five optional number inputs whose
 * values take the place of database figures, and Show is saved with the document. The last
 * successful lookup is cached by material name, so the database is queried again only when the
 * name changes.
 */
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using KPIplugin;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace KPIsDashboardPlugin.Items
{
    /// <summary>
    /// Implements the variable-parameter interface so that inputs can be added and removed at
    /// runtime. In practice the input count is either mandatoryParam or mandatoryParam plus the
    /// five optional inputs.
    /// </summary>
    public class Material : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// When true, inputs 5 to 9 exist and SolveInstance reads them.
        /// VariableParameterMaintenance keeps the parameter list in step with this flag.
        /// </summary>
        public bool Show = false;
        string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");
        /// <summary>
        /// The number of fixed inputs registered in RegisterInputParams. Optional inputs start at
        /// this index, so it must match that registration.
        /// </summary>
        public int mandatoryParam = 5;
        /// <summary>
        /// Entry i becomes input mandatoryParam + i, so this order must match the GetData indices 5
        /// to 9 in SolveInstance.
        /// </summary>
        private readonly (string Name, string NickName, string Description)[] _optionalParams = new[]
        {
        ("Manual Weight",     "Weight",   "Overrides weight calculation value"),
        ("Cost per kg",       "Cost",     "Overrides database value"),
        ("Disposal Cost",     "Disposal", "Overrides database value"),
        ("Ecocost per kg",    "Ecocost",  "Overrides database value"),
        ("Emission per kg",   "Emission", "Overrides database value"),
        };
        public Material()
          : base("Material", "Mat", "Helps assign data to created objects", "KPI", "Item")
        {
        }

        /// <summary>
        /// A new Bitmap is read from the Images/Icons folder next to the assembly every time the
        /// icon is requested.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => new(Path.Combine(imgDir, "Material.png"));

        /// <summary>
        /// Saved documents identify the component by this GUID, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed92d");

        /// <summary>
        /// AddedToDocument and SolveInstance address these inputs by index 0 to 4, so their order
        /// is fixed.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Brep list", "Breps", "List of objects based on material", GH_ParamAccess.list);
            // This is a generic input because it receives the quoted text items coming from the
            // value list.
            pManager.AddGenericParameter("Material", "Material", "Material", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weight including waste", "WasteWeight", "Total material weight used in production (kg)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Reused Percentage", "Reused", "Reused percentage (0-100)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Recycled Percentage", "Recycled", "Recycled percentage (0-100)", GH_ParamAccess.item);
        }

        private void RefreshValueList(GH_ValueList valueList, List<string> dbNames)
        {
            // Stores the name of the current selection, or an empty string if nothing is selected,
            // so the selection can be restored after the rebuild.
            string previousSelection = valueList.SelectedItems.FirstOrDefault()?.Name ?? string.Empty;
            valueList.ListItems.Clear();

            // "None" always stays at index 0 and serves as the fallback selection.
            valueList.ListItems.Add(new GH_ValueListItem("None", ""));

            // add new materials
            foreach (var name in dbNames.OrderBy(n => n))
                valueList.ListItems.Add(new GH_ValueListItem(name, "\"" + name + "\""));

            // If the earlier material is no longer returned, or nothing was selected, the
            // selection falls back to "None". If names repeat, the first match is selected.
            var restored = valueList.ListItems.FirstOrDefault(i => i.Name == previousSelection);
            if (restored != null) restored.Selected = true;
            else valueList.ListItems[0].Selected = true;

            // Expiring the list makes downstream components recompute with the new items.
            valueList.ExpireSolution(true);
        }

        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);

            // Only an existing value list is refreshed on load, so a saved document picks up the
            // current database names.
            if (context == GH_DocumentContext.Loaded)
            {
                // Only the first value list among the sources of input 1 is refreshed.
                var materialValueList = Params.Input[1].Sources.OfType<GH_ValueList>().FirstOrDefault();
                if (materialValueList != null)
                    RefreshValueList(materialValueList, APIConnection.Instance.GetMaterialNames());
            }

        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Helpers are placed 390 units to the left of the component. The vertical offsets of
            // -35, -10, +10 and +30 stack them in input order.
            int offset = 390;

            var materialNameInput = Params.Input[1];
            // Helpers are created only for inputs that have no source yet, so existing wires are
            // never replaced.
            if (materialNameInput.Sources.Count == 0)
            {
                var materialDropdownConnector = new GH_ValueList();
                materialDropdownConnector.CreateAttributes();
                materialDropdownConnector.Attributes.Pivot = new PointF(Attributes.Pivot.X - offset, Attributes.Pivot.Y - 35);
                document.AddObject(materialDropdownConnector, update: false);

                materialNameInput.AddSource(materialDropdownConnector);

                // populate the valuelist
                var valueList = Params.Input[1].Sources.OfType<GH_ValueList>().FirstOrDefault();
                if (valueList != null)
                    RefreshValueList(valueList, APIConnection.Instance.GetMaterialNames());
            }

            var wasteWeightInput = Params.Input[2];
            if (wasteWeightInput.Sources.Count == 0)
            {
                // Production weight slider: range 0 to 200, default 10, two decimal places.
                GH_NumberSlider slider = new GH_NumberSlider();
                slider.CreateAttributes();
                slider.Slider.Minimum = 0;
                slider.Slider.Maximum = 200;
                slider.SetSliderValue(10);
                slider.Slider.Type = GH_SliderAccuracy.Float;
                slider.Slider.DecimalPlaces = 2;
                slider.Attributes.Pivot = new PointF(Attributes.Pivot.X - offset, Attributes.Pivot.Y - 10);
                document.AddObject(slider, update: false);
                wasteWeightInput.AddSource(slider);
            }

            var reusedPercentageInput = Params.Input[3];
            if (reusedPercentageInput.Sources.Count == 0)
            {
                // Reused percentage slider: whole numbers from 0 to 100, default 50.
                GH_NumberSlider slider = new GH_NumberSlider();
                slider.CreateAttributes();
                slider.Slider.Minimum = 0;
                slider.Slider.Maximum = 100;
                slider.SetSliderValue(50);
                slider.Slider.Type = GH_SliderAccuracy.Integer;
                slider.Attributes.Pivot = new PointF(Attributes.Pivot.X - offset, Attributes.Pivot.Y + 10);
                document.AddObject(slider, update: false);
                reusedPercentageInput.AddSource(slider);
            }

            var recycledPercentageInput = Params.Input[4];
            if (recycledPercentageInput.Sources.Count == 0)
            {
                // Recycled percentage slider: same settings as the reused slider.
                GH_NumberSlider slider = new GH_NumberSlider();
                slider.CreateAttributes();
                slider.Slider.Minimum = 0;
                slider.Slider.Maximum = 100;
                slider.SetSliderValue(50);
                slider.Slider.Type = GH_SliderAccuracy.Integer;
                slider.Attributes.Pivot = new PointF(Attributes.Pivot.X - offset, Attributes.Pivot.Y + 30);
                document.AddObject(slider, update: false);
                recycledPercentageInput.AddSource(slider);
            }
        }

        /// <summary>
        /// The index is the input index, 5–9, so _optionalParams is read at index - 5. The side
        /// argument is ignored.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // For example, index 7 reads entry 2 and creates an optional "Disposal Cost" input.
            return new Param_Number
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
            // The check mark shows the current value of Show.
            Menu_AppendItem(menu, "Show Custom Options", Menu_Show_Clicked, true, Show);
        }

        private void Menu_Show_Clicked(object sender, EventArgs e)
        {
            // After the flag flips, the inputs are rebuilt, the layout is told the parameters
            // changed, and the solution reruns so the new inputs are read or ignored.
            Show = !Show;
            VariableParameterMaintenance();
            Params.OnParametersChanged();
            ExpireSolution(true);
        }

        /// <summary>
        /// Users cannot add or remove inputs by zooming on the component; only the menu toggle
        /// changes them.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index) => true;

        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;

        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;

        public void VariableParameterMaintenance()
        {
            // With five mandatory and five optional inputs, this gives 10.
            var requiredCount = mandatoryParam + _optionalParams.Length;

            if (Show)
            {
                // Already showing → nothing to do
                if (Params.Input.Count == requiredCount)
                    return;

                for (int i = 0; i < _optionalParams.Length; i++)
                {
                    Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, mandatoryParam + i));
                }
            }
            else
            {
                // Already hidden → nothing to do
                if (Params.Input.Count != requiredCount)
                    return;

                // The loop walks backwards from the last input down to index 5, so each removal
                // leaves the lower indices valid. Sources are cleared first so wires into the
                // hidden inputs are dropped.
                for (int i = requiredCount - 1; i >= mandatoryParam; i--)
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
            // Files without the "Show" key load with Show set to false.
            Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
            return base.Read(reader);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Material", "Material", "This component just adds the input _ material name to a list", GH_ParamAccess.list);
        }

        /// <summary>
        /// These fields cache the name and data of the last successful lookup across solves of this
        /// component instance.
        /// </summary>
        private string _lastFetchedName = null;
        private KPIsDashboardPlugin.SingleMaterial _lastFetchedData = null;

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            List<Brep> breps = new List<Brep>();
            string materialName = string.Empty;
            double wastedWeight = 0.0;
            double reusedPercentage = 0.0;
            double recycledPercentage = 0.0;

            // If any required input is missing, the solve ends with no output.
            if (!DA.GetDataList(0, breps)) return;
            if (!DA.GetData(1, ref materialName)) return;
            // Selecting "None" ends the solve with no output and no warning.
            if (materialName == "None")
                return;
            if (!DA.GetData(2, ref wastedWeight)) return;
            if (!DA.GetData(3, ref reusedPercentage)) return;
            if (!DA.GetData(4, ref recycledPercentage)) return;

            if (string.IsNullOrEmpty(materialName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No material selected.");
            }
            else
            {
                // Nullable values stay null when an optional input is hidden or left empty, which
                // means the database figure is used.
                double? manualWeight = null;
                double? costPerKg = null;
                double? disposalCost = null;
                double? ecocostPerKg = null;
                double? emissionPerKg = null;

                // Inputs 5 to 9 exist only while Show is true, so they are read only then.
                if (Show)
                {
                    DA.GetData(5, ref manualWeight);
                    DA.GetData(6, ref costPerKg);
                    DA.GetData(7, ref disposalCost);
                    DA.GetData(8, ref ecocostPerKg);
                    DA.GetData(9, ref emissionPerKg);
                }
                KPIsDashboardPlugin.SingleMaterial myMaterial = new KPIsDashboardPlugin.SingleMaterial
                {
                     Name = materialName,
                     Breps = breps,
                     ProductionWeight = wastedWeight,
                     ReusedPercentage = reusedPercentage,
                     RecycledPercentage = recycledPercentage,
                     ManualWeight = manualWeight,
                     CostPerKg = costPerKg,
                     DisposalCost = disposalCost,
                     EcocostPerKg = ecocostPerKg,
                     EmissionPerKg = emissionPerKg
                };

                // A lookup runs only when the name differs from the cached one or no data is
                // cached.
                if ((materialName != _lastFetchedName) || _lastFetchedData == null)
                {
                    // A record of its own is filled, so the cache holds the database values and
                    // not the overrides.
                    _lastFetchedData = APIConnection.Instance.GetMaterialDataByName(new KPIsDashboardPlugin.SingleMaterial { Name = materialName });
                    if (_lastFetchedData == null)
                    {
                        // When the name is not found, a warning is raised and no record is output
                        // for this solve.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Vehicle '{materialName}' not found in database, skipping");
                        return;
                    }
                    // Cached only after a lookup that did not throw, so a failed one is retried.
                    _lastFetchedName = materialName;
                }
                // Density always comes from the database. For the four rates, an override wins: a
                // cost input of 2.5 replaces a database value of 1.8, while a null input keeps
                // 1.8.
                myMaterial.Density = _lastFetchedData.Density;
                myMaterial.EcocostPerKg = ecocostPerKg ?? _lastFetchedData.EcocostPerKg;
                myMaterial.EmissionPerKg = emissionPerKg ?? _lastFetchedData.EmissionPerKg;
                myMaterial.CostPerKg = costPerKg ?? _lastFetchedData.CostPerKg;
                myMaterial.DisposalCost = disposalCost ?? _lastFetchedData.DisposalCost;

                // Output the custom object via the first output parameter
                DA.SetData(0, myMaterial);
            }
        }
    }
}
