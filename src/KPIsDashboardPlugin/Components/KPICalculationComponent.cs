/*
 * Grasshopper component that reads optional lists of materials, connections, tools, jobs and
 * vehicles plus a maintenance cost, and computes twelve numeric KPI outputs in one solve. Null
 * list entries are dropped, and each KPI falls back to 0.0 when the category it depends on is
 * empty. The per-material lists are all built from the same filtered materials list in the same
 * order, so the helper methods can pair entries by index. Nullable fields pass through Unwrap,
 * which throws on the first null and so fails the whole solve.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Microsoft.Extensions.Configuration;
using KPIplugin;
using System.Drawing;
using System.IO;
using Rhino;
using System.Linq;
using Rhino.Geometry;
using System.Windows.Forms;
using System.Reflection;

namespace KPIsDashboardPlugin.Components
{
    public class KPICalculationComponent : GH_Component
    {

        public readonly KPIsDashboardPlugin.APIConnection databaseConnection = new KPIsDashboardPlugin.APIConnection();
        /// <summary>
        /// Resolved against the folder of the running assembly, so the icons must sit in
        /// Images/Icons beside the plugin file.
        /// </summary>
        private string imgDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/Icons");

        public KPICalculationComponent() : base("KPI Calculation", "CalcKPI", "Calculates material sustainability KPIs", "KPI", "Calculate") { }

        /// <summary>
        /// A new Bitmap is loaded from disk every time this property is read.
        /// </summary>
        protected override Bitmap Icon => new Bitmap(Path.Combine(imgDir, "Calculation.png"));

        /// <summary>
        /// Grasshopper uses this fixed GUID to identify the component in saved definitions, so
        /// changing it breaks existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4b0323fd-e371-4655-b761-f207bbeed92b");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Materials used", "Materials", "List of materials used", GH_ParamAccess.list);
            pManager.AddGenericParameter("Connections used", "Connections", "List of connections used", GH_ParamAccess.list);
            pManager.AddGenericParameter("Tools used", "Tools", "List of tools used", GH_ParamAccess.list);
            pManager.AddGenericParameter("Jobs created", "Jobs", "List of jobs created", GH_ParamAccess.list);
            pManager.AddGenericParameter("Vehicles used", "Vehicles", "List of vehicles used", GH_ParamAccess.list);
            pManager.AddGenericParameter("Maintenance Cost", "Maintenance", "Maintenance Cost", GH_ParamAccess.item);

            // Every input is marked optional so the component still solves with any subset of
            // inputs connected; empty categories then produce zeros below.
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Registration order sets the output indices, and these must match the Output enum
            // that SolveInstance casts to int.
            pManager.AddNumberParameter("KPI_1.1_ReusedPercentage", "KPI_1.1", "Percentage of reused material", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_1.2_MaterialWasted", "KPI_1.2", "Percentage of material not used in final product", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_1.3_RecycledPercentage", "KPI_1.3", "Percentage of material recycled", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_2.1_CircularityPotential", "KPI_2.1", "Circularity potential", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_3.1.1_MaterialImpact", "KPI_3.1.1", "Avoided Material Impact", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_3.1.2_MaterialImpact", "KPI_3.1.2", "Avoided Material Impact", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_4.1_Emissions", "KPI_4.1", "Emissions produced", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI_5.1_JobCreation", "KPI_5.1", "Hours of created work", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI 8.1 Avoided costs (virgin material)", "KPI_8.1", "Avoided costs from reusing materials", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI 8.2 Avoided costs (disposal)", "KPI_8.2", "Avoided disposal costs", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI 9.1 Production costs", "KPI_9.1", "Total production cost", GH_ParamAccess.item);
            pManager.AddNumberParameter("KPI 9.2 Maintenance costs", "KPI_9.2", "Annual maintenance cost", GH_ParamAccess.item);

        }

        /// <summary>
        /// Members take the values 0 to 11 in the same order as the outputs registered above, so
        /// reordering either one sends values to the wrong outputs.
        /// </summary>
        private enum Output
        {
            ReusedPct, MaterialWasted, RecycledPct, Circularity, Impact1, Impact2,
            Emissions, Jobs, AvoidedVirgin, AvoidedDisposal, ProductionCost, MaintenanceCost
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {


            // Input containers
            List<SingleMaterial> materials = new List<SingleMaterial>();
            List<SingleConnection> connections = new List<SingleConnection>();
            List<SingleTool> tools = new List<SingleTool>();
            List<SingleJob> jobs = new List<SingleJob>();
            List<SingleVehicle> vehicles = new List<SingleVehicle>();
            double maintenanceCost = 0.0;




            DA.GetDataList(0, materials);
            // Nulls are removed right after reading so the later Select lambdas can dereference
            // every element.
            materials = materials.Where(m => m != null).ToList();

            DA.GetDataList(1, connections);
            connections = connections.Where(c => c != null).ToList();

            DA.GetDataList(2, tools);
            tools = tools.Where(t => t != null).ToList();

            DA.GetDataList(3, jobs);
            jobs = jobs.Where(j => j != null).ToList();

            DA.GetDataList(4, vehicles);
            vehicles = vehicles.Where(v => v != null).ToList();

            // When nothing is connected, maintenanceCost keeps its 0.0 default; it is passed to
            // its output unchanged.
            DA.GetData(5, ref maintenanceCost);


            // These flags guard each calculation, so an empty category yields 0.0 instead of
            // reaching the helpers and Unwrap.
            bool hasMaterials = materials.Count > 0;
            bool hasConnections = connections.Count > 0;
            bool hasTools = tools.Count > 0;
            bool hasJobs = jobs.Count > 0;
            bool hasVehicles = vehicles.Count > 0;



            List<double> materialWeights = new List<double>();
            if (hasMaterials)
            {
                // Every material keeps its place, so this list stays aligned with the other
                // per-material lists; one without Breps has no volume. A manual weight, when set,
                // wins over density times valid Brep volume; the division by 1e9 converts the
                // summed volume, e.g. 2e9 volume units at density 500 gives 1000. A null density
                // or null result throws through Unwrap.
                materialWeights = Unwrap(
                    materials
                        .Select(m => m.ManualWeight ?? (
                            m.Density * (m.Breps ?? new List<Brep>())
                                .Where(b => b != null && b.IsValid)
                                .Sum(b => VolumeMassProperties.Compute(b)?.Volume ?? 0.0) / 1_000_000_000
                        )),
                    "Material Weights");
            }

            List<double> materialUsedInProduct = hasMaterials
                ? materials.Select(m => m.ProductionWeight).ToList()
                : new List<double>();

            List<double> reusedPercentages = hasMaterials
                ? materials.Select(m => m.ReusedPercentage).ToList()
                : new List<double>();

            List<double> recycledPercentages = hasMaterials
                ? materials.Select(m => m.RecycledPercentage).ToList()
                : new List<double>();

            // Reused share of each material, e.g. weight 1000 at 30 percent gives 300; it feeds
            // both the emissions and the avoided virgin cost.
            List<double> reusedMaterialAmounts = hasMaterials
                ? materialWeights.Zip(reusedPercentages, (w, p) => w * p / 100).ToList()
                : new List<double>();

            // Calculations
            double reusedPercentageWeighted = hasMaterials ? PercentageCalc(materialWeights, reusedPercentages) : 0.0;
            // Compares the summed geometric or manual weights against the summed ProductionWeight
            // values; see MaterialWastedDuringProduction for the formula.
            double materialWasted = hasMaterials ? MaterialWastedDuringProduction(materialWeights, materialUsedInProduct) : 0.0;
            double recycledPercentageWeighted = hasMaterials ? PercentageCalc(materialWeights, recycledPercentages) : 0.0;

            // Connections
            double circularityPotential = hasConnections ? Circularity(
                connections.Select(c => c.Amount).ToList(),
                Unwrap(connections.Select(c => c.WeightFactor), "WeightFactor")
            ) : 0.0;

            // Emissions
            double ecocost = hasMaterials ? Ecocost(
                materialWeights,
                reusedPercentages,
                Unwrap(materials.Select(m => m.EcocostPerKg), "EcocostPerKg")
            ) : 0.0;

            // Total weight times emission per unit for every material, independent of the reused
            // share.
            double impact2 = hasMaterials ? Multiply(materialWeights, Unwrap(materials.Select(m => m.EmissionPerKg), "EmissionPerKg")) : 0.0;

            double emissions = 0.0;
            if (hasMaterials || hasVehicles)
            {
                // The impact counts only the reused amounts; EmissionPerKg is unwrapped again
                // here, so a null still throws.
                double impact1 = hasMaterials ? Multiply(reusedMaterialAmounts, Unwrap(materials.Select(m => m.EmissionPerKg), "EmissionPerKg")) : 0.0;
                // Distance times emission per km summed over vehicles, then scaled by total
                // production weight, e.g. 100 km at 0.2 plus 50 km at 0.4 gives 40, times 500
                // gives 20000. With no materials that sum is 0, so vehicle emissions are 0 as
                // well.
                double vehicleEmissions = hasVehicles
                    ? Multiply(vehicles.Select(v => v.DistanceDriven).ToList(),
                               Unwrap(vehicles.Select(v => v.EmissionPerKm), "EmissionPerKm")) * materialUsedInProduct.Sum()
                    : 0.0;
                emissions = impact1 + vehicleEmissions;
            }

            // Jobs
            double totalJobHours = hasJobs ? jobs.Sum(j => j.WorkHours) : 0.0;

            // Costs
            double avoidedVirginCost = hasMaterials ? Multiply(reusedMaterialAmounts, Unwrap(materials.Select(m => m.CostPerKg), "CostPerKg")) : 0.0;
            // Uses the full material weight, not the reused share.
            double avoidedDisposalCost = hasMaterials ? Multiply(materialWeights, Unwrap(materials.Select(m => m.DisposalCost), "DisposalCost")) : 0.0;

            double productionCost = 0.0;
            if (hasTools || hasVehicles || hasJobs)
            {
                // Tool cost is the opex times hours used for each tool plus the sum of all capex,
                // e.g. 10 times 5 hours plus 200 gives 250.
                double toolCost = hasTools
                    ? Multiply(Unwrap(tools.Select(t => t.Opex), "Opex"), tools.Select(t => t.HoursUsed).ToList())
                      + Unwrap(tools.Select(t => t.Capex), "Capex").Sum()
                    : 0.0;
                double vehicleCost = hasVehicles
                    ? Multiply(vehicles.Select(v => v.DistanceDriven).ToList(), Unwrap(vehicles.Select(v => v.CostPerKm), "CostPerKm"))
                    : 0.0;
                double jobCost = hasJobs
                    ? Multiply(jobs.Select(j => j.WorkHours).ToList(), Unwrap(jobs.Select(j => j.HourlyWage), "HourlyWage"))
                    : 0.0;
                // Only the categories that are present contribute; the others stay at 0.0.
                productionCost = toolCost + vehicleCost + jobCost;
            }
            
            // Output
            DA.SetData((int)Output.ReusedPct, reusedPercentageWeighted);
            DA.SetData((int)Output.MaterialWasted, materialWasted);
            DA.SetData((int)Output.RecycledPct, recycledPercentageWeighted);
            DA.SetData((int)Output.Circularity, circularityPotential);
            DA.SetData((int)Output.Impact1, ecocost);
            DA.SetData((int)Output.Impact2, impact2);
            DA.SetData((int)Output.Emissions, emissions);
            DA.SetData((int)Output.Jobs, totalJobHours);
            DA.SetData((int)Output.AvoidedVirgin, avoidedVirginCost);
            DA.SetData((int)Output.AvoidedDisposal, avoidedDisposalCost);
            DA.SetData((int)Output.ProductionCost, productionCost);
            DA.SetData((int)Output.MaintenanceCost, maintenanceCost);

        }

        //support functions 
        private double Multiply(List<double> amountOfUnits, List<double> costPerUnit)
        {
            // Dot product of the two lists, cut to the shorter one, e.g. [2, 3] with [4, 5, 6]
            // gives 2*4 + 3*5 = 23; extra entries are ignored.
            double result = 0;
            int count = Math.Min(amountOfUnits.Count, costPerUnit.Count);
            for (int i = 0; i < count; i++)
            {
                result += amountOfUnits[i] * costPerUnit[i];
            }
            return result;
        }

        /// <summary>
        /// Weighted average of percentages by weight, e.g. weights 100 and 300 with 50 and 10
        /// percent give (5000 + 3000) / 400 = 20.
        /// </summary>
        private double PercentageCalc(List<double> materialWeights, List<double> percentages)
        {
            double totalWeight = materialWeights.Sum();
            // A zero total weight returns 0 before any division takes place.
            if (totalWeight == 0) return 0;

            double weightedSum = materialWeights.Zip(percentages, (w, p) => w * p).Sum();
            return weightedSum / totalWeight;
        }

        private double MaterialWastedDuringProduction(List<double> materialWeights, List<double> weightsUsedInProduction)
        {
            double weightAfter = materialWeights.Sum();
            double weightBefore = weightsUsedInProduction.Sum();
            // Result is (before minus after) over before, times 100, e.g. production sum 1200 and
            // weight sum 1000 give 16.67. A zero production sum has no guard, so the double
            // division gives infinity or NaN instead of throwing.
            return ((weightBefore - weightAfter) / weightBefore) * 100;
        }


        /// <summary>
        /// Amount-weighted mean of the weight factors as a percentage, e.g. amounts 2 and 3 with
        /// factors 0.5 and 1 give (1 + 3) / 5 * 100 = 80.
        /// </summary>
        private double Circularity(List<double> amounts, List<double> weightFactors)
        {
            double weightedSum = Multiply(amounts, weightFactors);
            // A zero amount sum is not guarded here either and gives infinity or NaN.
            return (weightedSum / amounts.Sum()) * 100;
        }

        private double Ecocost(List<double> materialWeights, List<double> reusedPercentages, List<double> ecocosts)
        {
            // Same reused-share calculation as reusedMaterialAmounts in SolveInstance, recomputed
            // here before pairing with ecocosts.
            List<double> weights = materialWeights.Zip(reusedPercentages, (w, p) => w * p / 100).ToList();
            return Multiply(weights, ecocosts);
        }

        /// <summary>
        /// ToList runs the sequence at once, so the exception for the first null element, named by
        /// fieldName, is raised inside this call.
        /// </summary>
        private List<double> Unwrap(IEnumerable<double?> values, string fieldName) =>
            values.Select(v => v ?? throw new InvalidOperationException(
                $"'{fieldName}' was null after DB lookup — check your database has this value.")).ToList();

    }
}
