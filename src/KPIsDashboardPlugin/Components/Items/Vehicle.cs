using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Net.Http.Headers;

namespace KPIsDashboardPlugin.Components.Items
{
    /// <summary>
    /// The vehicle name and distance are always present; the cost and emission overrides appear
    /// only when Show is on.
    /// </summary>
    public class Vehicle : ItemComponentBase, IGH_VariableParameterComponent
    {
        private readonly string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");

        // cache values in case user doesnt change selection
        private string _lastFetchedName = null;
        /// <summary>
        /// The cache is keyed only by vehicle name, so changing the distance or overrides reuses
        /// the stored database row without a new fetch.
        /// </summary>
        private SingleVehicle _lastFetchedData = null;
        public Vehicle()
          : base("Vehicle", "Vehicle", "A Vehicle used for the transport within the project", "KPI", "Item") { }

        // Sets icon in GH
        protected override Bitmap Icon => new Bitmap(Path.Combine(imgDir, "Vehicle.png"));

        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bb8118ba");

        // Inputs that always appear on the component regardless of Show state
        protected override int MandatoryParamCount => 2;

        // Inputs that only appear when Show is checked, index starts at end of MandatoryParamCount
        protected override (string Label, string NickName, string Description)[] OptionalParams => new[]
        {
        ("Cost(per km)",  "Cost",  "Cost of driving a kilometer. If left empty the value from the database is used."),
        ("Emission(per km)",   "Emiss", "Emissions produced by driving a kilometer. If left empty the value from the database is used.")
        };

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Mandatory — always shown immediately after component creation.
            // Each input also has a default "setter" that is created
            // whenever a GH object is created and Show = true
            pManager.AddGenericParameter("Vehicle", "Vehicle", "A vehicle used during production", GH_ParamAccess.item); // mandatory
            pManager.AddNumberParameter("Distance driven(km)", "Distance", "Distance driven with selected vehicle", GH_ParamAccess.item); // mandatory

        }
        // Refreshes the connected value list when the document is loaded
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            base.DocumentContextChanged(document, context);
            if (context == GH_DocumentContext.Loaded)
            {
                // After a file loads, the list attached to input 0 is refreshed so its names come
                // from the database again.
                LockedValueList? list = Params.Input[0].Sources.OfType<LockedValueList>().FirstOrDefault();
                list?.Refresh();
            }
        }
        // Adds input setters when the user places the component onto GH canvas
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);

            // calculate position above the input parameter
            const int parameterWidth = 370;

            IGH_Param Vehicles = Params.Input[0];
            // Helper objects are only added to empty inputs, so wires the user has already made
            // are kept.
            if (Vehicles.Sources.Count == 0)
            {
                CreateLockedList(document, Params.Input[0],
                    () => APIConnection.Instance.GetVehicleNames(),
                    new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y - 35));
            }

            IGH_Param Distance = Params.Input[1];
            if (Distance.Sources.Count == 0)
            {
                var distanceSlider = new GH_NumberSlider();
                distanceSlider.CreateAttributes();
                distanceSlider.Slider.Minimum = 0;
                distanceSlider.Slider.Maximum = 100;
                // The distance slider runs from 0 to 100 km with one decimal and starts at 10.
                distanceSlider.SetSliderValue(10);
                distanceSlider.Slider.DecimalPlaces = 1;
                distanceSlider.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y);
                document.AddObject(distanceSlider, false);
                Distance.AddSource(distanceSlider);
            }
        }

        // Right click dropdown
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            GH_DocumentObject.Menu_AppendItem(menu, "Show Custom Options", Menu_Show_Clicked, true, Show);
        }
        private void Menu_Show_Clicked(object sender, EventArgs e)
        {
            // Show is toggled first, then the inputs are rebuilt and the parameter change is
            // announced before the solution is recomputed, so the next solve sees the new inputs.
            Show = !Show;
            VariableParameterMaintenance();
            Params.OnParametersChanged();
            ExpireSolution(true);
        }


        // Serialization
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Show is saved with the component, so the optional inputs come back with the same
            // layout when the file is reopened.
            writer.SetBoolean("Show", Show);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Files without the key load with Show off.
            Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
            return base.Read(reader);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Vehicle used", "Vehicle", "List of used vehicles", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string vehicle = "";
            double distance = 0.0;

            // default values
            double? cost = null;
            double? emission = null;

            // input errors
            if (!DA.GetData(0, ref vehicle)) return;
            // The "None" entry from the list exits quietly, with no output and no warning.
            if (vehicle == "None") return;
            if (!DA.GetData(1, ref distance)) return;

            // if show - user has given custom inputs
            if (Show)
            {
                // Indices 2 and 3 are the two overrides after the mandatory inputs. With Show off
                // they stay null, so the database values are used.
                DA.GetData(2, ref cost);
                DA.GetData(3, ref emission);

            }

            // A vehicle that is null or empty gets a warning, unlike "None", which exits without
            // one.
            if (string.IsNullOrEmpty(vehicle))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No vehicle selected.");
                return;
            }

            // no cached values OR new vehicle selected - call api
            var usedVehicle = new SingleVehicle
            {
                Name = vehicle,
                DistanceDriven = distance,
                CostPerKm = cost,
                EmissionPerKm = emission
            };

            if (vehicle != _lastFetchedName || _lastFetchedData == null)
            {
                // A record of its own is filled, so the cache holds the database values and not
                // the user's overrides.
                _lastFetchedData = APIConnection.Instance.GetVehicleDataByName(new SingleVehicle { Name = vehicle });


                if (_lastFetchedData == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Vehicle '{vehicle}' not found in database, skipping");
                    return;
                }
                // A failed lookup throws before the name is cached, so the next solve tries the
                // database again instead of reusing another name's result.
                _lastFetchedName = vehicle;
            }

            // every solve fills from the cache
            // Overwrite all values that arent from the user
            usedVehicle.DistanceDriven = distance;
            // A user override wins over the cached value; for example, a cost of 0.8 per km
            // replaces the stored figure.
            usedVehicle.CostPerKm = cost ?? _lastFetchedData.CostPerKm;
            usedVehicle.EmissionPerKm = emission ?? _lastFetchedData.EmissionPerKm;

            // output the data
            DA.SetData(0, usedVehicle);
        }
    }
}
