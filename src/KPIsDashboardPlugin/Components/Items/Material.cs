/*
 * Builds one SingleMaterial record from a set of breps, a material name chosen from a
 * database-backed list, a production weight and reuse and recycling percentages, and fills density
 * and per-kg cost, disposal, ecocost and emission from the database unless they are overridden.
 * When placed, it wires a locked name list and sliders into empty inputs. A right-click item flips
 * the inherited Show flag, which adds or removes the five override inputs after the five mandatory
 * ones and is saved with the document. The last database record is cached by name, so repeat
 * solves with the same material skip the lookup.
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
    /// SolveInstance reads inputs by position: 0–4 are the mandatory inputs and 5–9 are the
    /// overrides in OptionalParams order, so reordering either list means changing the GetData
    /// indices too.
    /// </summary>
    public class Material : ItemComponentBase, IGH_VariableParameterComponent
    {
        /// <summary>
        /// The path is resolved from the assembly's location on disk, so Icon can only load the png
        /// if it sits in an Images/Icons folder beside the plugin assembly.
        /// </summary>
        private readonly string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");

        // cache values in case user doesnt change selection
        private string _lastFetchedName = null;
        /// <summary>
        /// Holds the database record for _lastFetchedName. The user's overrides are never written
        /// into it, so it stays valid across solves while the override inputs change.
        /// </summary>
        private SingleMaterial _lastFetchedData = null;

        public Material()
          : base("Material", "Mat", "Helps assign data to created objects", "KPI", "Item") { }

        // Sets icon in GH
        protected override Bitmap Icon => new Bitmap(Path.Combine(imgDir, "Material.png"));

        /// <summary>
        /// Grasshopper matches saved components to this class by this Guid, so changing it stops
        /// existing files from finding the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed92d");

        // Inputs that always appear on the component regardless of Show state
        protected override int MandatoryParamCount => 5;

        // Inputs that only appear when Show is checked, index starts at end of MandatoryParamCount
        protected override (string Label, string NickName, string Description)[] OptionalParams => new[]
        {
            ("Manual Weight",    "Weight",     "Material weight used in object. If left empty the weight will be calculated by multiplying the volume of input breps and database density value"),
            ("Cost per kg",      "Cost",       "Buy cost of selected material. If left empty the value from the database is used."),
            ("Disposal Cost per kg",     "Disposal",   "Disposal cost of selected material. If left empty the value from the database is used."),
            ("Ecocost per kg", "Ecocost", "Ecocosts per kilogram. If left empty the value from the database is used."),
            ("Emission per kg",  "Emission",   "Emissions produced by selected material. If left empty the value from the database is used.")
        };

        /// <summary>
        /// Only the five mandatory inputs are registered here, which fixes their positions at 0–4.
        /// The override inputs are added afterwards through the Show toggle.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Mandatory — always shown immediately after component creation.
            // Each input also has a default "setter" that is created
            // whenever a GH object is created and Show = true
            pManager.AddBrepParameter("Brep list", "Breps", "List of objects based on material", GH_ParamAccess.list);  // mandatory,
            // The input is generic, but SolveInstance reads it as a string, which matches the
            // names that the locked value list supplies.
            pManager.AddGenericParameter("Material", "Material", "A Material used in the project", GH_ParamAccess.item); // mandatory
            pManager.AddNumberParameter("Weight including waste", "WasteWeight", "Total material weight used in production (kg)", GH_ParamAccess.item); // mandatory
            // This component never clamps the percentage to 0–100. Only the default slider limits
            // it, so values from any other source pass through unchanged.
            pManager.AddNumberParameter("Reused Percentage (0-100)", "Reused", "Percentage of selected material in project that came from other projects (Where did the material come from?)", GH_ParamAccess.item); // mandatory
            pManager.AddNumberParameter("Recycled Percentage (0-100)", "Recycled", "Percentage of selected material in project that consists of recycled content (How is the material produced?)", GH_ParamAccess.item); // mandatory

            // Optional inputs managed dynamically by Show toggle
        }

        // Refreshes the connected value list when the document is loaded
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            if (context == GH_DocumentContext.Loaded)
            {
                // Only the first LockedValueList wired into the Material input is refreshed. If
                // there is no such source, the null-conditional call does nothing.
                LockedValueList? list = Params.Input[1].Sources.OfType<LockedValueList>().FirstOrDefault();
                list?.Refresh();
            }
        }

        // Adds input setters when the user places the component onto GH canvas
        public override void AddedToDocument(GH_Document document)
        {

            base.AddedToDocument(document);

            // calculate position above the input parameter
            const int parameterWidth = 390;
            // Setters are placed 390 units left of the component at vertical offsets of -35, -10,
            // +10 and +30 from its pivot. For example, a component at (1000, 500) gets its list at
            // (610, 465), the weight slider at (610, 490) and the reused slider at (610, 510).
            IGH_Param Mat = Params.Input[1];
            // A setter is added only to an input with no source yet, so an input the user has
            // already wired keeps its connection and gets no second setter.
            if (Mat.Sources.Count == 0)
            {
                // The name list is passed as a delegate, so the API call is made inside
                // CreateLockedList rather than here.
                CreateLockedList(document, Params.Input[1],
                    () => APIConnection.Instance.GetMaterialNames(),
                    new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y - 35));

            }

            IGH_Param weight = Params.Input[2];
            if (weight.Sources.Count == 0)
            {
                var weightSlider = new GH_NumberSlider();
                // CreateAttributes has to run before the pivot is assigned, because Attributes is
                // the object that holds the pivot.
                weightSlider.CreateAttributes();
                weightSlider.Slider.Minimum = 0;
                weightSlider.Slider.Maximum = 200;
                // The range is set before the value, so the starting weight of 10 falls inside the
                // 0–200 bounds when it is applied.
                weightSlider.SetSliderValue(10);
                weightSlider.Slider.Type = Grasshopper.GUI.Base.GH_SliderAccuracy.Float;
                weightSlider.Slider.DecimalPlaces = 2;
                weightSlider.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y - 10);
                document.AddObject(weightSlider, false);
                weight.AddSource(weightSlider);

                IGH_Param reused = Params.Input[3];
                if (reused.Sources.Count == 0)
                {
                    var reusedSlider = new GH_NumberSlider();
                    reusedSlider.CreateAttributes();
                    reusedSlider.Slider.Minimum = 0;
                    reusedSlider.Slider.Maximum = 100;
                    reusedSlider.SetSliderValue(50);
                    // Integer accuracy makes this slider step in whole percents from 0 to 100,
                    // starting at 50.
                    reusedSlider.Slider.Type = Grasshopper.GUI.Base.GH_SliderAccuracy.Integer;
                    reusedSlider.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y + 10);
                    document.AddObject(reusedSlider, false);
                    reused.AddSource(reusedSlider);
                }

                IGH_Param recycled = Params.Input[4];
                if (recycled.Sources.Count == 0)
                {
                    var recycledSlider = new GH_NumberSlider();
                    recycledSlider.CreateAttributes();
                    recycledSlider.Slider.Minimum = 0;
                    recycledSlider.Slider.Maximum = 100;
                    recycledSlider.SetSliderValue(50);
                    recycledSlider.Slider.Type = Grasshopper.GUI.Base.GH_SliderAccuracy.Integer;
                    recycledSlider.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y + 30);
                    document.AddObject(recycledSlider, false);
                    recycled.AddSource(recycledSlider);
                }
            }
        }
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // The last argument checks the menu item while Show is true, so the entry shows the
            // current state.
            GH_DocumentObject.Menu_AppendItem(menu, "Show Custom Options", Menu_Show_Clicked, true, Show);
        }
        private void Menu_Show_Clicked(object sender, EventArgs e)
        {
            Show = !Show;
            // Show is flipped before the inputs are reshaped and the parameter change is
            // announced, and the solution is expired last so the next solve runs against the
            // updated inputs.
            VariableParameterMaintenance();
            Params.OnParametersChanged();
            ExpireSolution(true);
        }


        // Serialization
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The flag is stored under the key "Show", which Read looks up by the same name.
            writer.SetBoolean("Show", Show);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A file saved without the key loads with Show off. Show is set before base.Read
            // restores the rest of the component.
            Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
            return base.Read(reader);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Material", "Material", "This component just adds the input _ material name to a list", GH_ParamAccess.list);
        }

        /// <summary>
        /// Mandatory inputs are read in index order, and the method stops at the first one without
        /// data, leaving the output empty. Overrides and database values are combined only after
        /// all of them are present.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputReferences = new List<Brep>();

            string material = string.Empty;
            double wasteWeight = 0;
            double reused = 0;
            double recycled = 0;

            if (!DA.GetDataList(0, inputReferences)) return;
            if (!DA.GetData(1, ref material)) return;
            // Selecting "None" ends the solve quietly without a warning, unlike an empty name,
            // which is reported just below.
            if (material == "None") return;
            if (!DA.GetData(2, ref wasteWeight)) return;
            if (!DA.GetData(3, ref reused)) return;
            if (!DA.GetData(4, ref recycled)) return;

            if (string.IsNullOrEmpty(material))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No material selected.");
                return;
            }

            // default values
            double? weight = null;
            double? cost = null;
            double? disposal = null;
            double? ecocost = null;
            double? emission = null;

            // if show - user has given custom inputs
            if (Show)
            {
                // The return value of GetData is ignored here, so an unconnected override leaves
                // its variable null and the database value is used in its place.
                DA.GetData(5, ref weight);
                DA.GetData(6, ref cost);
                DA.GetData(7, ref disposal);
                DA.GetData(8, ref ecocost);
                DA.GetData(9, ref emission);
            }

            // no cached values OR new material selected - call api
            var mat = new SingleMaterial
            {
                Name = material,
                Breps = inputReferences,
                ProductionWeight = wasteWeight,
                ReusedPercentage = reused,
                RecycledPercentage = recycled,
                ManualWeight = weight,
                CostPerKg = cost,
                DisposalCost = disposal,
                EcocostPerKg = ecocost,
                EmissionPerKg = emission
            };

            // Example: a solve with "Steel" fetches from the database. Moving a slider and solving
            // again with "Steel" reuses the cached record, and switching to "Wood" fetches again.
            if (material != _lastFetchedName || _lastFetchedData == null)
            {
                // A record of its own is filled, so the cache holds the database values and not
                // the user's overrides.
                _lastFetchedData = APIConnection.Instance.GetMaterialDataByName(new SingleMaterial { Name = material });


                // On a miss, a warning is shown and no output is set. _lastFetchedData stays null,
                // so the next solve looks the material up again even if the name has not changed.
                if (_lastFetchedData == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Material '{material}' not found in database, skipping");
                    return;
                }
                // A failed lookup throws before the name is cached, so the next solve tries the
                // database again instead of reusing another name's result.
                _lastFetchedName = material;
            }

            // every solve fills from the cache
            // Overwrite all values that arent from the user
            mat.Density = _lastFetchedData.Density.GetValueOrDefault();
            // An override replaces the database value only when it is non-null. For example, a
            // Cost input of 2.5 against a database CostPerKg of 1.8 outputs 2.5, while an empty
            // Cost outputs 1.8. Density has no override and becomes 0 when the record has none.
            mat.EcocostPerKg = ecocost ?? _lastFetchedData.EcocostPerKg;
            mat.EmissionPerKg = emission ?? _lastFetchedData.EmissionPerKg;
            mat.CostPerKg = cost ?? _lastFetchedData.CostPerKg;
            mat.DisposalCost = disposal ?? _lastFetchedData.DisposalCost;

            // output the data
            DA.SetData(0, mat);
        }

    }
}
