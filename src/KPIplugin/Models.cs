/*
 * Plain data records passed between the KPI components: one record each for a material, a tool, a
 * job, a vehicle and a connection. Each record has a required name and one or more amounts set by
 * the user. The nullable values can be left unset, and the Tool and Vehicle components fill unset
 * ones from a database record with the ?? operator.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace KPIplugin
{
    public class SingleMaterial
    {
        /// <summary>
        /// The null! initializer only quiets the nullable warning, so Name stays null until a
        /// caller assigns it.
        /// </summary>
        public string Name { get; set; } = null!;
        /// <summary>
        /// Breps is also null until assigned, so code reading it must set the list first.
        /// </summary>
        public List<Brep> Breps { get; set; } = null!;
        public double ProductionWeight { get; set; }
        public double ReusedPercentage { get; set; }
        public double RecycledPercentage { get; set; }
        public double? ManualWeight { get; set; }
        public double? EcocostPerKg { get; set; }
        public double? EmissionPerKg { get; set; }
        public double? Density { get; set; }
        public double? CostPerKg { get; set; }
        public double? DisposalCost { get; set; }
    }

    public class SingleTool
    {
        public string Name { get; set; } = null!;
        public double HoursUsed { get; set; }
        public double? Price { get; set; }
        public double? MaxCurrentInAwp { get; set; }
        public double? Voltage { get; set; }
        public double? PowerInWatt { get; set; }
        public double? DepreciationInYears { get; set; }
        public double? MaintenanceCostsPerYear { get; set; }
        public double? HoursOfOperationPerYear { get; set; }
        public double? Capex { get; set; }
        public double? Opex { get; set; }
    }

    public class SingleJob
    {
        public string Name { get; set; } = null!;
        public double WorkHours { get; set; }
        public double? HourlyWage { get; set; }
    }

    public class SingleVehicle
    {
        public string Name { get; set; } = null!;
        public double DistanceDriven { get; set; }
        public double? CostPerKm { get; set; }
        public double? EmissionPerKm { get; set; }
    }

    public class SingleConnection
    {
        public string Name { get; set; } = null!;
        public double Amount { get; set; }
        public double? WeightFactor { get; set; }
    }
}
