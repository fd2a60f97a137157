/*
 * Builds small Grasshopper documents in code, wires item components into the KPI calculation,
 * solves them and checks the outputs against sums worked out by hand from the picked entries'
 * figures. Each test starts from a fresh document, so no state is shared between tests. Item
 * components are placed, their sliders set and a name picked before they are wired to the
 * calculation input that matches their kind, and only then is the document solved.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using KPIsDashboardPlugin.Components;
using KPIsDashboardPlugin.Components.Items;
using Connection = KPIsDashboardPlugin.Components.Items.Connection;
using Job = KPIsDashboardPlugin.Components.Items.Job;
using Tool = KPIsDashboardPlugin.Components.Items.Tool;
using Vehicle = KPIsDashboardPlugin.Components.Items.Vehicle;
using Rhino.Geometry;
using Xunit;
using static KPIsDashboardPlugin.Tests.Host;

namespace KPIsDashboardPlugin.Tests
{
    public class CalculationTests
    {
        static Components.Items.Maintenance PlaceMaintenance(GH_Document doc)
        {
            var maintenance = Place(doc, new Components.Items.Maintenance());
            // The four costs 10, 20, 5 and 100 go to inputs 0 to 3 in that order, so a complete
            // record sums to 135.
            for (int i = 0; i < 4; i++) Set(maintenance.Params.Input[i], new[] { 10.0, 20, 5, 100 }[i]);
            return maintenance;
        }

        [Fact]
        public void Maintenance_sums_its_four_costs_and_gives_nothing_while_one_is_missing()
        {
            var doc = NewDocument();
            var maintenance = PlaceMaintenance(doc);
            doc.NewSolution();
            Assert.Equal(135.0, Output(maintenance));

            // Setting input 2 with no values clears it, so one of the four costs is missing and
            // the component is expected to output nothing.
            Set(maintenance.Params.Input[2]);
            doc.NewSolution();
            Assert.Null(Output(maintenance));
        }

        static Material PlaceMaterial(GH_Document doc, KPICalculationComponent kpi, string name, double length, double waste, double reused, double recycled)
        {
            var material = Place(doc, new Material());
            // The box is 1 m by 1 m in cross-section, so its length in mm gives the volume in
            // cubic metres: 1000 gives 1 m³ and 2000 gives 2 m³.
            Set(material.Params.Input[0], Brep.CreateFromBox(new BoundingBox(0, 0, 0, length, 1000, 1000)));
            Slide(material, 2, waste);
            Slide(material, 3, reused);
            Slide(material, 4, recycled);
            Pick(material, name);
            kpi.Params.Input[0].AddSource(material.Params.Output[0]);
            return material;
        }

        /// <summary>
        /// Slider 1 holds the amount, for example the count of connections or the hours of a job,
        /// and the picked name selects the entry whose figures are used.
        /// </summary>
        static T PlaceItem<T>(GH_Document doc, KPICalculationComponent kpi, int kpiInput, string name, double amount) where T : GH_Component, new()
        {
            var item = Place(doc, new T());
            Slide(item, 1, amount);
            Pick(item, name);
            kpi.Params.Input[kpiInput].AddSource(item.Params.Output[0]);
            return item;
        }

        [Fact]
        public void Kpi_calculation_of_two_materials_a_tool_a_job_a_vehicle_two_connections_and_maintenance()
        {
            var doc = NewDocument();
            var kpi = Place(doc, new KPICalculationComponent());
            // Oak: 1 m³ x 700 kg/m³ = 700 kg; Pine: 2 m³ x 500 kg/m³ = 1000 kg.
            PlaceMaterial(doc, kpi, "Oak", 1000, 800, 50, 20);
            // The waste sliders, 800 and 1200, sum to the 2000 that KPI 1.2 and 4.1 use as waste
            // weights.
            PlaceMaterial(doc, kpi, "Pine", 2000, 1200, 10, 40);
            PlaceItem<Connection>(doc, kpi, 1, "Screw", 10);
            PlaceItem<Connection>(doc, kpi, 1, "Glue", 30);
            PlaceItem<Tool>(doc, kpi, 2, "Saw", 20);
            PlaceItem<Job>(doc, kpi, 3, "Carpenter", 10);
            PlaceItem<Vehicle>(doc, kpi, 4, "Van", 100);
            kpi.Params.Input[5].AddSource(PlaceMaintenance(doc).Params.Output[0]);
            doc.NewSolution();

            // The reused kg are 700 x 50 % = 350 for Oak and 1000 x 10 % = 100 for Pine; for
            // example, circularity is (10 x 0.9 + 30 x 0.2) / 40 x 100 = 37.5.
            var expected = new[]
            {
                (700 * 50 + 1000 * 10) / 1700.0,     // 1.1 reused %, weighted by weight
                (2000 - 1700) / 2000.0 * 100,        // 1.2 wasted: waste weights against weights
                (700 * 20 + 1000 * 40) / 1700.0,     // 1.3 recycled %
                (10 * 0.9 + 30 * 0.2) / 40 * 100,    // 2.1 circularity
                350 * 0.25 + 100 * 0.15,             // 3.1.1 ecocost of the reused kg
                700 * 0.45 + 1000 * 0.3,             // 3.1.2 emission of all kg
                350 * 0.45 + 100 * 0.3 + 100 * 0.21 * 2000, // 4.1 reused kg emission + vehicle x waste weights
                10,                                  // 5.1 job hours
                350 * 2.5 + 100 * 1.2,               // 8.1 avoided virgin cost
                700 * 0.1 + 1000 * 0.08,             // 8.2 avoided disposal
                0.5 * 20 + 0.2 + 100 * 0.35 + 10 * 38, // 9.1 tool opex x h + capex, vehicle, job
                135,                                 // 9.2 maintenance
            };
            // The results are compared to 9 decimal places, so rounding in the sums does not fail
            // the test.
            for (int i = 0; i < 12; i++) Assert.Equal(expected[i], (double)Output(kpi, i), 9);
            Assert.Empty(kpi.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void A_null_service_value_stops_the_calculation_with_an_error()
        {
            var doc = NewDocument();
            var kpi = Place(doc, new KPICalculationComponent());
            // The entry picked here leads to the EmissionPerKg error asserted below.
            PlaceMaterial(doc, kpi, "Spruce", 1000, 500, 0, 0);
            doc.NewSolution();

            Assert.Equal(new[] { "'EmissionPerKg' was null after DB lookup — check your database has this value." },
                kpi.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // When the error stops the calculation, the first output is expected to hold nothing.
            Assert.Null(Output(kpi));
        }

        // A material record without Breps keeps its place in every per-material list: its manual
        // weight of 300 kg at 10 % reused weighs in beside Oak's 700 kg at 50 %.
        [Fact]
        public void A_material_without_breps_keeps_its_place_in_the_material_kpis()
        {
            var doc = NewDocument();
            var kpi = Place(doc, new KPICalculationComponent());
            // With no Breps, the record's ManualWeight of 300 kg stands in for a weight computed
            // from volume and density.
            var noBreps = new SingleMaterial { Name = "Pine", ManualWeight = 300, ProductionWeight = 300, ReusedPercentage = 10,
                EcocostPerKg = 0, EmissionPerKg = 0, CostPerKg = 0, DisposalCost = 0 };
            var oak = new SingleMaterial { Name = "Oak", Breps = new List<Brep> { Brep.CreateFromBox(new BoundingBox(0, 0, 0, 1000, 1000, 1000)) },
                Density = 700, ProductionWeight = 700, ReusedPercentage = 50, EcocostPerKg = 0, EmissionPerKg = 0, CostPerKg = 0, DisposalCost = 0 };
            Set(kpi.Params.Input[0], noBreps, oak);
            doc.NewSolution();

            // (300 x 10 + 700 x 50) / 1000 = 38 %, the same weighting as KPI 1.1 in the test
            // above.
            Assert.Equal((300 * 10 + 700 * 50) / 1000.0, (double)Output(kpi, 0), 9);
        }

        // The other version's Connection and Job components make the records the calculation reads.
        [Fact]
        public void Other_versions_connection_and_job_records_reach_the_calculation()
        {
            var doc = NewDocument();
            var kpi = Place(doc, new KPICalculationComponent());
            // These are Components.Connection and Components.Job, not the Items classes used by
            // the other tests.
            PlaceItem<Components.Connection>(doc, kpi, 1, "Screw", 5);
            PlaceItem<Components.Job>(doc, kpi, 3, "Carpenter", 10);
            doc.NewSolution();

            // With one connection the amount cancels out, so circularity is 0.9 x 100 = 90; job
            // hours are 10; KPI 9.1 is 10 h x 38 = 380, since no tool or vehicle is placed.
            Assert.Equal(new[] { 90.0, 10, 380 }, new[] { 3, 7, 10 }.Select(i => (double)Output(kpi, i)));
        }
    }
}
