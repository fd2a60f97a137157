using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Extensions.Configuration;

// This is the library that can be used to retrieve data from the API.
// The classes represent a Material, Tool (and machine), Job and Vehicle.
// They all have a ToString() method that can be used to get a nicely formatted overview of the provided data.
// The APIConnection class is used to retrieve the data from the API.
// It allows you to retrieve all names of materials, tools, jobs and vehicles, as well as the data of a specific entry by name.

namespace KPIsDashboardPlugin
{
    // --------------------
    // Single Item Classes – Used to store data of individual items retrieved from the API
    // --------------------
    
    public abstract class SingleItemBase
    {
        // Each inherited class must implement this method
        // to define what data to display and with which labels and units.
        // This method is used by the ToString() method to generate a nicely formatted overview of the item’s data.
        protected abstract IEnumerable<(string Label, object? Value, string Unit)> GetDisplayFields();

        public string Name { get; set; }

        // --- Simple ToString: label + value + unit (only if value != null) ---
        public override string ToString()
        {
            // Lines are joined with the platform newline, and the final TrimEnd drops the trailing
            // one so the text ends on the last field.
            var sb = new System.Text.StringBuilder();

            // Fields come out in the order the subclass lists them, so reordering a
            // GetDisplayFields array reorders the printed overview.
            foreach (var f in GetDisplayFields())
            {
                // Skip if value is null
                if (f.Value == null)
                    continue;

                // Compose label + value
                sb.AppendLine($"{f.Label}: {f.Value} {f.Unit}".TrimEnd());
            }

            // If every field is null the result is an empty string, not null.
            return sb.ToString().TrimEnd();
        }

        protected SingleItemBase() { }
    }

    /// <summary>
    /// Non-nullable numbers always print, even at zero, while nullable ones print only once set by
    /// the user or the API.
    /// </summary>
    public class SingleMaterial : SingleItemBase
    {
        public List<Brep>     Breps                 { get; set; }
        public double         ProductionWeight      { get; set; }
        public double         ReusedPercentage      { get; set; }
        public double         RecycledPercentage    { get; set; }
        /// <summary>
        /// Nullable fields hold null until a value is given; the API fill methods only write into
        /// fields still at null.
        /// </summary>
        public double?        ManualWeight          { get; set; }
        public double?        EcocostPerKg          { get; set; }
        public double?        EmissionPerKg         { get; set; }
        public double?        Density               { get; set; }
        public double?        CostPerKg             { get; set; }
        public double?        DisposalCost          { get; set; }

        /// <summary>
        /// Name is listed first, so a null Name is skipped like any other null value.
        /// </summary>
        protected override IEnumerable<(string Label, object? Value, string Unit)> GetDisplayFields() => new (string Label, object? Value, string Unit)[]
        {
            ("Name",           Name,               ""),
            ("Production Weight",     ProductionWeight,   "kg"),
            ("Reused",                 ReusedPercentage,   "%"),
            ("Recycled",               RecycledPercentage, "%"),
            ("Density",            Density,            "kg/m³"),
            ("Manual Weight",     ManualWeight,       "kg"),
            ("Cost",              CostPerKg,          "€/kg"),
            ("Disposal Cost",     DisposalCost,       "€/kg"),
            ("Ecocost",           EcocostPerKg,       "€/kg"),
            ("Emission",          EmissionPerKg,      "kg CO₂/kg"),

        };
    }

    public class SingleTool : SingleItemBase
    {
        /// <summary>
        /// HoursUsed is not nullable, so it is never filled from the API and always shows, zero
        /// included.
        /// </summary>
        public double  HoursUsed                 { get; set; }
        public double? Price                     { get; set; }
        public double? MaxCurrentInAwp           { get; set; }
        public double? Voltage                   { get; set; }
        public double? PowerInWatt               { get; set; }
        public double? DepreciationInYears       { get; set; }
        public double? MaintenanceCostsPerYear   { get; set; }
        public double? HoursOfOperationPerYear   { get; set; }
        public double? Capex                     { get; set; }
        public double? Opex                      { get; set; }

        /// <summary>
        /// Labels and units here only affect the display; the API fill order is defined separately
        /// in APIConnection.
        /// </summary>
        protected override IEnumerable<(string Label, object? Value, string Unit)> GetDisplayFields() => new (string Label, object? Value, string Unit)[]
        {
            ("Name",                         Name,                       ""),
            ("Hours Used",                   HoursUsed,                  "h"),
            ("Price",                        Price,                      "€"),
            ("Max Current",                  MaxCurrentInAwp,            "A"),
            ("Voltage",                      Voltage,                    "V"),
            ("Power",                        PowerInWatt,                "W"),
            ("Depreciation",                 DepreciationInYears,        "years"),
            ("Maintenance Costs/Year",       MaintenanceCostsPerYear,    "€"),
            ("Hours of Operation/Year",      HoursOfOperationPerYear,    "h"),
            ("Capex",                        Capex,                      "€"),
            ("Opex",                         Opex,                       "€")

        };
    }

    public class SingleJob : SingleItemBase
    {
        /// <summary>
        /// WorkHours comes from the component input, while HourlyWage can be left null to be taken
        /// from the database.
        /// </summary>
        public double  WorkHours  { get; set; }
        public double? HourlyWage { get; set; }

        protected override IEnumerable<(string Label, object? Value, string Unit)> GetDisplayFields() => new (string Label, object? Value, string Unit)[]
        {
            ("Name",       Name,       ""),
            ("Work Hours", WorkHours,  "h"),
            ("Hourly Wage",    HourlyWage, "€/h")

        };
    }

    public class SingleVehicle : SingleItemBase
    {
        /// <summary>
        /// Only the per-km values are nullable; DistanceDriven always prints, even at zero.
        /// </summary>
        public double  DistanceDriven   { get; set; }
        public double? CostPerKm        { get; set; }
        public double? EmissionPerKm    { get; set; }

        protected override IEnumerable<(string Label, object? Value, string Unit)> GetDisplayFields() => new (string Label, object? Value, string Unit)[]
        {
            ("Name",           Name,             ""),
            ("Distance Driven",     DistanceDriven,   "km"),
            ("Cost/km", CostPerKm,        "€/km"),
            ("Emission/km", EmissionPerKm,    "kg CO₂/km")

        };
    }

    /// <summary>
    /// Amount always prints, while WeightFactor prints only once set, either by the user or from
    /// the database.
    /// </summary>
    public class SingleConnection : SingleItemBase
    {
        public double  Amount       { get; set; }
        public double? WeightFactor { get; set; }

        protected override IEnumerable<(string Label, object? Value, string Unit)> GetDisplayFields() => new (string Label, object? Value, string Unit)[]
        {
            ("Name",          Name,         ""),
            ("Amount",        Amount,       ""),
            ("Weight Factor", WeightFactor, "")
        };
    }
}
