/*
 * Fetches reference data for materials, tools, jobs, vehicles and connections from a web API and
 * fills in values missing on objects the caller passes in. Instance hands out one lazily created
 * object whose HttpClient and base URL are shared by every request. The name-list methods return
 * JSON string arrays. The by-name methods read a JSON array of nullable numbers and copy its
 * entries, by position, into properties that are still null, so values the caller has already set
 * win. Every request blocks until its response arrives.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace KPIplugin
{
    public sealed class APIConnection
    {
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode builds the instance once, on the first read of
        /// Instance, even if several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<APIConnection> lazy =
            new Lazy<APIConnection>(() => new APIConnection());

        public static APIConnection Instance => lazy.Value;


        private string url = "https://kpi.example";
        private readonly HttpClient client = new HttpClient();

        public APIConnection() { }

        //generic GET helper
        private T HttpGet<T>(string endpoint)
        {
            // Blocks the calling thread on the async call, so a failed status or network error
            // comes out here as an exception. A JSON body of null deserializes to null, which is
            // what the by-name methods check for.
            var response = client.GetStringAsync(url + endpoint).GetAwaiter().GetResult();
            return System.Text.Json.JsonSerializer.Deserialize<T>(response);
        }

        public List<string> GetMaterialNames() => HttpGet<List<string>>("/getMaterialNames");
        public List<string> GetToolNames() => HttpGet<List<string>>("/getToolNames");
        public List<string> GetJobNames() => HttpGet<List<string>>("/getJobNames");
        public List<string> GetVehicleNames() => HttpGet<List<string>>("/getVehicleNames");
        public List<string> GetConnectionNames() => HttpGet<List<string>>("/getConnectionNames");


        public SingleMaterial GetMaterialDataByName(SingleMaterial material)
        {
            // Meaning comes only from position: 0 ecocost per kg, 1 density, 2 cost per kg, 3
            // emission per kg, 4 disposal cost. An array shorter than five entries makes the
            // indexing below throw.
            var data = HttpGet<List<double?>>("/getMaterialByName?name=" + Uri.EscapeDataString(material.Name));
            if (data == null) throw new InvalidOperationException($"No material found with name '{material.Name}'.");

            if (!material.EcocostPerKg.HasValue) material.EcocostPerKg = data[0];
            if (!material.Density.HasValue) material.Density = data[1];
            if (!material.CostPerKg.HasValue) material.CostPerKg = data[2];
            if (!material.EmissionPerKg.HasValue) material.EmissionPerKg = data[3];
            if (!material.DisposalCost.HasValue) material.DisposalCost = data[4];
            return material;
        }

        public SingleTool GetToolsAndMachinesByName(SingleTool tool)
        {
            // Eight entries are expected, in the order price, power, voltage, depreciation years,
            // maintenance per year, operating hours per year, capex, opex.
            var data = HttpGet<List<double?>>("/getToolByName?name=" + Uri.EscapeDataString(tool.Name));
            if (data == null) throw new InvalidOperationException($"No tool found with name '{tool.Name}'.");

            if (!tool.Price.HasValue) tool.Price = data[0];
            if (!tool.PowerInWatt.HasValue) tool.PowerInWatt = data[1];
            if (!tool.Voltage.HasValue) tool.Voltage = data[2];
            if (!tool.DepreciationInYears.HasValue) tool.DepreciationInYears = data[3];
            if (!tool.MaintenanceCostsPerYear.HasValue) tool.MaintenanceCostsPerYear = data[4];
            if (!tool.HoursOfOperationPerYear.HasValue) tool.HoursOfOperationPerYear = data[5];
            if (!tool.Capex.HasValue) tool.Capex = data[6];
            if (!tool.Opex.HasValue) tool.Opex = data[7];
            return tool;
        }

        public SingleJob GetJobDataByName(SingleJob job)
        {
            // Only one value can come back, so a wage that is already set skips the request
            // entirely. Materials, tools and vehicles query the API even when every field is
            // filled.
            if (job.HourlyWage.HasValue) return job;
            var data = HttpGet<List<double?>>("/getJobByName?name=" + Uri.EscapeDataString(job.Name));
            if (data == null) throw new InvalidOperationException($"No job found with name '{job.Name}'.");
            job.HourlyWage = data[0];
            return job;
        }

        public SingleConnection GetConnectionDataByName(SingleConnection connection)
        {
            // Same shortcut as for jobs: a preset weight factor means no request is sent.
            if (connection.WeightFactor.HasValue) return connection;
            var data = HttpGet<List<double?>>("/getConnectionByName?name=" + Uri.EscapeDataString(connection.Name));
            if (data == null) throw new InvalidOperationException($"No connection found with name '{connection.Name}'.");
            connection.WeightFactor = data[0];
            return connection;
        }

        public SingleVehicle GetVehicleDataByName(SingleVehicle vehicle)
        {
            var data = HttpGet<List<double?>>("/getVehicleByName?name=" + Uri.EscapeDataString(vehicle.Name));
            if (data == null) throw new InvalidOperationException($"No vehicle found with name '{vehicle.Name}'.");

            // Index 0 is cost per km and index 1 is emission per km.
            if (!vehicle.CostPerKm.HasValue) vehicle.CostPerKm = data[0];
            if (!vehicle.EmissionPerKm.HasValue) vehicle.EmissionPerKm = data[1];
            return vehicle;
        }
    }
}
