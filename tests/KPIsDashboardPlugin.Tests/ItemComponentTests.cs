/*
 * Tests of the item components (Material, Tool, Job, Vehicle, Connection), mostly the ones in
 * Components.Items, plus a few from Components, all filled from the data served by Host. They
 * cover the dropdown of names and the record a pick produces. They also cover override inputs
 * toggled from the context menu, and saving and reading those inputs. Other tests refetch names
 * after DataFile changes, and check the warning and error messages for no pick or an unknown name.
 * One test calls the APIConnection.Instance client directly.
 */
using System;
using System.IO;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using KPIsDashboardPlugin.Components.Items;
using Rhino.Geometry;
using Xunit;
using static KPIsDashboardPlugin.Tests.Host;

namespace KPIsDashboardPlugin.Tests
{
    public class ItemComponentTests
    {
        /// <summary>
        /// Each row holds a factory, the expected dropdown names, and the expected record lines,
        /// both joined by '|'. The names appear in sorted order, not file order: the file lists
        /// Screw before Glue, but the dropdown shows Glue before Screw.
        /// </summary>
        public static TheoryData<Func<GH_Component>, string, string> Items => new TheoryData<Func<GH_Component>, string, string>
        {
            { () => new Material(), "None|Oak|Pine|Spruce",
              "Name: Oak|Production Weight: 10 kg|Reused: 50 %|Recycled: 50 %|Density: 700 kg/m³|Cost: 2.5 €/kg|Disposal Cost: 0.1 €/kg|Ecocost: 0.25 €/kg|Emission: 0.45 kg CO₂/kg" },
            { () => new Tool(), "None|Saw",
              "Name: Saw|Hours Used: 10 h|Price: 350 €|Voltage: 230 V|Power: 1400 W|Depreciation: 5 years|Maintenance Costs/Year: 40 €|Hours of Operation/Year: 400 h|Capex: 0.2 €|Opex: 0.5 €" },
            { () => new Job(), "None|Carpenter", "Name: Carpenter|Work Hours: 10 h|Hourly Wage: 38 €/h" },
            { () => new Vehicle(), "None|Van", "Name: Van|Distance Driven: 10 km|Cost/km: 0.35 €/km|Emission/km: 0.21 kg CO₂/km" },
            { () => new Connection(), "None|Glue|Screw", "Name: Glue|Amount: 5|Weight Factor: 0.2" },
        };

        // Placed, the component brings its dropdown of the service's names and its sliders; picked,
        // it outputs the record filled from the service, whose overview lists the set fields.
        [Theory, MemberData(nameof(Items))]
        public void Placed_and_picked_it_outputs_the_record_from_the_service(Func<GH_Component> create, string names, string overview)
        {
            var doc = NewDocument();
            var component = Place(doc, create());
            // Material alone is first given a box Brep on its first input before the pick.
            if (component is Material) Set(component.Params.Input[0], Brep.CreateFromBox(new BoundingBox(0, 0, 0, 1000, 1000, 1000)));

            Assert.Equal(names.Split('|'), Dropdown(component).ListItems.Select(i => i.Name));
            // Substring(6) drops the 6 characters of "Name: ", so "Name: Oak" picks "Oak".
            Pick(component, overview.Split('|')[0].Substring(6));

            // The record's ToString separates its lines with Environment.NewLine.
            Assert.Equal(overview.Replace("|", Environment.NewLine), Output(component).ToString());
        }

        // An override given when the name is first fetched wins, and once removed the service's
        // value is back.
        [Fact]
        public void Show_custom_options_adds_override_inputs_whose_values_win_and_removes_them()
        {
            var doc = NewDocument();
            var vehicle = Place(doc, new Vehicle());
            var job = Place(doc, new Job());
            var connection = Place(doc, new Connection());
            foreach (var (component, name) in new (GH_Component, string)[] { (vehicle, "Van"), (job, "Carpenter"), (connection, "Glue") })
            {
                // The override inputs are turned on and input 2 is set to 0.8 before the pick, so
                // the override is already present when the record is first fetched.
                Click(component, "Show Custom Options");
                Set(component.Params.Input[2], 0.8);
                Pick(component, name);
            }
            double?[] Values() => new[] { ((SingleVehicle)Output(vehicle)).CostPerKm, ((SingleVehicle)Output(vehicle)).EmissionPerKm,
                ((SingleJob)Output(job)).HourlyWage, ((SingleConnection)Output(connection)).WeightFactor };
            // On Vehicle, input 2 overrides cost per km (0.8 instead of 0.35) while emission per
            // km stays at the service's 0.21; on Job and Connection, 0.8 replaces the wage and the
            // weight factor.
            Assert.Equal(new double?[] { 0.8, 0.21, 0.8, 0.8 }, Values());

            // A second click turns the options off, which removes the override inputs, and the
            // values fall back to the service's 0.35, 0.21, 38 and 0.2.
            foreach (var component in new GH_Component[] { vehicle, job, connection }) Click(component, "Show Custom Options");
            Assert.Equal(2, vehicle.Params.Input.Count);
            Assert.Equal(new double?[] { 0.35, 0.21, 38, 0.2 }, Values());
        }

        [Fact]
        public void Client_fills_only_the_fields_still_null()
        {
            // The given Price of 500 is kept over the data's 350, while the unset Voltage is
            // filled with 230.
            var tool = APIConnection.Instance.GetToolsAndMachinesByName(new SingleTool { Name = "Saw", Price = 500 });
            Assert.Equal(new double?[] { 500, 230 }, new[] { tool.Price, tool.Voltage });
        }

        // The host rebuilds the saved override inputs by their input positions, 5 to 9.
        [Theory, InlineData(typeof(Material)), InlineData(typeof(Items.Material))]
        public void Write_then_read_restores_show_and_the_override_inputs(Type type)
        {
            var saved = (GH_Component)Activator.CreateInstance(type);
            // The component is never placed in a document. Write stores it with its options shown,
            // and a new instance reads that chunk back. Show is read through dynamic so that the
            // same code works for both Material types.
            Click(saved, "Show Custom Options");
            var chunk = new GH_LooseChunk();
            saved.Write(chunk);

            var reopened = (GH_Component)Activator.CreateInstance(type);
            reopened.Read(chunk);

            Assert.True((bool)((dynamic)reopened).Show);
            Assert.Equal(saved.Params.Input.Select(p => ((GH_Param)p).Name), reopened.Params.Input.Select(p => ((GH_Param)p).Name));
        }

        // The menu's Refresh and a document load both fetch the names again and keep the pick; a
        // load refreshes the other version's lists too.
        [Theory, InlineData(true), InlineData(false)]
        public void Dropdown_fetches_the_names_again_and_keeps_the_pick(bool fromMenu)
        {
            var doc = NewDocument();
            var job = Place(doc, new Job());
            var otherJob = Place(doc, new Components.Job());
            var otherConnection = Place(doc, new Components.Connection());
            Pick(job, "Carpenter");
            Pick(otherJob, "Carpenter");

            // Welder is added before Carpenter and Nail is added to Connection. The finally block
            // restores Data so later tests see the original file even if the refresh throws.
            File.WriteAllText(DataFile, Data.Replace("\"Carpenter\": [38]", "\"Welder\": [41], \"Carpenter\": [38]")
                .Replace("\"Glue\": [0.2]", "\"Glue\": [0.2], \"Nail\": [0.5]"));
            try
            {
                if (fromMenu) Click(Dropdown(job), "Refresh");
                else doc.ChangeContext(GH_DocumentContext.Loaded);
            }
            finally { File.WriteAllText(DataFile, Data); }

            // Welder is listed after Carpenter although the file puts it first, and the earlier
            // pick of Carpenter survives the refresh.
            Assert.Equal(new[] { "None", "Carpenter", "Welder" }, Dropdown(job).ListItems.Select(i => i.Name));
            Assert.Equal("Carpenter", Dropdown(job).SelectedItems.Single().Name);
            // The menu's Refresh only acts on the job's own list, so the other components are
            // checked only after a load.
            if (fromMenu) return;
            Assert.Equal(new[] { "None", "Carpenter", "Welder" }, Dropdown(otherJob).ListItems.Select(i => i.Name));
            Assert.Equal("Carpenter", Dropdown(otherJob).SelectedItems.Single().Name);
            Assert.Contains("Nail", Dropdown(otherConnection).ListItems.Select(i => i.Name));
        }

        [Fact]
        public void None_picked_warns_that_nothing_is_selected()
        {
            var doc = NewDocument();
            var job = Place(doc, new Job());
            // Nothing has been picked, so the dropdown is still on None when the document solves.
            doc.NewSolution();

            Assert.Equal(new[] { "No job selected." }, job.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Null(Output(job));
        }

        // Solved again, an unknown name is still the client's error, and no record of the name
        // fetched before it.
        [Fact]
        public void Unknown_name_is_the_clients_error_on_the_component()
        {
            var doc = NewDocument();
            var components = new GH_Component[] { new Vehicle(), new Job(), new Connection(), new Components.Connection(), new Components.Job() };
            foreach (var component in components) Place(doc, component);
            // Van is picked first so the vehicle has already fetched one record. Then each
            // component's input 0 is unwired and given "Truck" as persistent data.
            Pick(components[0], "Van");
            foreach (var component in components)
            {
                component.Params.Input[0].Sources.Clear();
                Set(component.Params.Input[0], "Truck");
            }
            // The second solve shows that the error and the null output persist, with no earlier
            // Van record output in their place.
            doc.NewSolution();
            doc.NewSolution();

            // The expected kinds follow the order of the components array, including the two
            // Components versions at the end.
            Assert.Equal(new[] { "vehicle", "job", "connection", "connection", "job" }.Select(kind => $"No {kind} found with name 'Truck'."),
                components.Select(c => c.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single()));
            Assert.All(components, c => Assert.Null(Output(c)));
        }
    }
}
