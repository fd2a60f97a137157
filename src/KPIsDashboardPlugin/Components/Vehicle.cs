/*
 * A Grasshopper component that turns a vehicle name and a driven distance into a SingleVehicle
 * record. When its first two inputs have no sources, it places a dropdown of vehicle names from
 * APIConnection and a distance slider, and it refreshes the names when a document loads. A
 * context-menu toggle adds or removes two optional inputs that override cost and emission per
 * kilometre, and the toggle is saved with the document. Each solve reuses the database record for
 * the current name and uses it for whichever per-km value was not supplied.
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

    public class Vehicle : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// When true, inputs 2 and 3 exist and SolveInstance reads them. It is changed by the menu
        /// and by Read.
        /// </summary>
        private bool Show = false;
        private readonly string imgDir = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Images/Icons");

        /// <summary>
        /// Input index minus mandatoryParam gives the _optionalParams entry. For example, input 3
        /// maps to entry 1, "Emission(per km)".
        /// </summary>
        public int mandatoryParam = 2;
        private readonly (string Name, string nickName, string description)[] _optionalParams =
        {
            ("Cost(per km)", "Cost", "Cost of driving a kilometer"),
            ("Emission(per km)", "Emiss", "Emissions produced by driving a kilometer")
        };

        /// <summary>
        /// Cache for the last name found in the database. A null record forces a new lookup on the
        /// next solve.
        /// </summary>
        private string _lastFetchedName = null;
        private SingleVehicle _lastFetchedData = null;

        public Vehicle()
          : base("Vehicle", "Vehicle", "Select a Vehicle", "KPI", "Item")
        {
        }

        protected override Bitmap Icon => new Bitmap(Path.Combine(imgDir, "Vehicle.png"));

        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bb8118ba");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Vehicle", "Vehicle", "A vehicle used during production", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance driven(km)", "Distance", "Distance driven with selected vehicle", GH_ParamAccess.item);
        }

        /// <summary>
        /// Keeps the earlier selection when its name is still in the sorted database list, and
        /// otherwise falls back to the "None" entry at index 0.
        /// </summary>
        private void RefreshValueList(GH_ValueList valueList, List<string> dbNames)
        {
            string previousSelection = valueList.SelectedItems.FirstOrDefault()?.Name ?? string.Empty;
            valueList.ListItems.Clear();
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
            // Vehicle names are fetched again only when a document finishes loading.
            if (context == GH_DocumentContext.Loaded)
            {
                var valueList = Params.Input[0].Sources.OfType<GH_ValueList>().FirstOrDefault();
                if (valueList != null) RefreshValueList(valueList, APIConnection.Instance.GetVehicleNames());
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // The helpers sit 370 units to the left, a shorter offset than the Tool component
            // uses.
            int parameterWidth = 370;

            var inputParam = Params.Input[0];
            // A dropdown is made only when input 0 has no source, so a wired input keeps its
            // source.
            if (inputParam.Sources.Count == 0)
            {
                var valueList = new GH_ValueList();
                valueList.CreateAttributes();
                // Both helpers share the same x position, and the dropdown is placed 22 units
                // higher than the slider.
                valueList.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y - 22);
                document.AddObject(valueList, false, int.MaxValue);
                inputParam.AddSource(valueList);
                var vl = Params.Input[0].Sources.OfType<GH_ValueList>().FirstOrDefault();
                if (vl != null) RefreshValueList(vl, APIConnection.Instance.GetVehicleNames());
            }

            var distanceParam = Params.Input[1];
            if (distanceParam.Sources.Count == 0)
            {
                var numberSlider = new GH_NumberSlider();
                numberSlider.CreateAttributes();
                // The distance slider runs from 0 to 100 km with one decimal place and starts at
                // 10.
                numberSlider.Slider.Minimum = 0;
                numberSlider.Slider.Maximum = 100;
                numberSlider.SetSliderValue(10);
                numberSlider.Slider.DecimalPlaces = 1;
                numberSlider.Attributes.Pivot = new PointF(Attributes.Pivot.X - parameterWidth, Attributes.Pivot.Y);
                document.AddObject(numberSlider, false, int.MaxValue);
                distanceParam.AddSource(numberSlider);
            }
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_Number numParam = new Param_Number();
            numParam.Name = _optionalParams[index - mandatoryParam].Name;
            numParam.NickName = _optionalParams[index - mandatoryParam].nickName;
            numParam.Description = _optionalParams[index - mandatoryParam].description;
            numParam.Access = GH_ParamAccess.item;
            // Optional, so leaving the input unconnected is not an error and its value stays null
            // in SolveInstance.
            numParam.Optional = true;
            return numParam;
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Show Custom Options", Menu_Show_Clicked, true, Show);
        }

        private void Menu_Show_Clicked(object sender, EventArgs e)
        {
            Show = !Show;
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
            // Here total is 2 + 2 = 4 inputs.
            int total = mandatoryParam + _optionalParams.Length;

            if (Show)
            {
                // Skips adding when both optional inputs already exist, so they are not registered
                // twice.
                if (Params.Input.Count == total) return;
                for (int i = 0; i < _optionalParams.Length; i++)
                    Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, mandatoryParam + i));
            }
            else
            {
                // Removes only when exactly 4 inputs exist, working from index 3 down to 2 so the
                // indices stay valid, and clears wires before each removal.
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
            // A missing key reads as false, so the optional inputs start hidden.
            Show = reader.ItemExists("Show") && reader.GetBoolean("Show");
            return base.Read(reader);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Vehicle used", "Vehicle", "List of used vehicles", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = "";
            double dist = 0;
            double? cost = null, emiss = null;

            // No name means no output and no message. "None" also stops the solve quietly.
            if (!DA.GetData(0, ref name)) return;
            if (name == "None") return;
            if (!DA.GetData(1, ref dist)) return;

            // The per-km overrides are read only while their inputs exist. Unconnected ones stay
            // null.
            if (Show)
            {
                DA.GetData(2, ref cost);
                DA.GetData(3, ref emiss);
            }

            // An empty name is reported as an error, unlike "None", which stops without a message.
            if (string.IsNullOrEmpty(name))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"No vehicle selected.");
                return;
            }

            var result = new SingleVehicle
            {
                Name = name,
                DistanceDriven = dist,
                CostPerKm = cost,
                EmissionPerKm = emiss
            };

            // A new lookup happens only when the name changes or the last lookup found nothing.
            if (name != _lastFetchedName || _lastFetchedData == null)
            {
                // A record of its own is filled, so the cache holds the database values and not
                // the overrides.
                _lastFetchedData = APIConnection.Instance.GetVehicleDataByName(new SingleVehicle { Name = name });

                if (_lastFetchedData == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Vehicle '{name}' not found in database, skipping");
                    return;
                }
                // Cached only after a lookup that did not throw, so a failed one is retried.
                _lastFetchedName = name;
            }

            result.DistanceDriven = dist;
            // A supplied value replaces the database one. For example, a cost input of 0.4
            // replaces a stored 0.3, while an unconnected emission input keeps the stored
            // emission.
            result.CostPerKm = cost ?? _lastFetchedData.CostPerKm;
            result.EmissionPerKm = emiss ?? _lastFetchedData.EmissionPerKm;

            DA.SetData(0, result);
        }
    }
}
