using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows.Forms;
using Rhino.Geometry;
using Microsoft.Extensions.Configuration;

// This is the library that can be used to retrieve data from the API.
// The classes represent a Material, Tool (and machine), Job and Vehicle.
// They all have a ToString() method that can be used to get a nicely formatted overview of the provided data.
// The APIConnection class is used to retrieve the data from the API.
// It allows you to retrieve all names of materials, tools, jobs and vehicles, as well as the data of a specific entry by name.

namespace KPIsDashboardPlugin
{
    // --------------------
    // Singleton class used to connect to the API
    // --------------------

    public sealed class APIConnection
    {
        /// <summary>
        /// Public property to get the singleton instance.
        /// </summary>
        public static APIConnection Instance => lazy.Value;

        /// <summary>
        /// Generic GET-request.
        /// </summary>
        private T HttpGet<T>(string endpoint)
        {
            // The request blocks the calling thread until it completes; network and HTTP errors
            // propagate as exceptions to the caller.
            var json = client.GetStringAsync(url + endpoint).GetAwaiter().GetResult();
            // A JSON "null" body deserializes to null, which the callers turn into an
            // InvalidOperationException.
            return JsonSerializer.Deserialize<T>(json);
        }

        // --- Names ---
        public List<string> GetMaterialNames()    => HttpGet<List<string>>("/getMaterialNames");
        public List<string> GetToolNames()        => HttpGet<List<string>>("/getToolNames");
        public List<string> GetJobNames()         => HttpGet<List<string>>("/getJobNames");
        public List<string> GetVehicleNames()     => HttpGet<List<string>>("/getVehicleNames");
        public List<string> GetConnectionNames()  => HttpGet<List<string>>("/getConnectionNames");

        // --- Pick data ---

        /// <summary>
        /// Fills null properties in the given SingleMaterial with data from the API, based on its Name.
        /// Only sets properties that are currently null.
        /// </summary>
        /// <param name="material">The SingleMaterial instance to fill.</param>
        /// <returns>The filled SingleMaterial instance.</returns>
        public SingleMaterial GetMaterialDataByName(SingleMaterial material)
        {
            // The response is a positional array, so each index must match the order the endpoint
            // returns values in.
            var data = HttpGet<List<double?>>("/getMaterialByName?name=" + Uri.EscapeDataString(material.Name));
            if (data == null)
                throw new InvalidOperationException($"No material found with name '{material.Name}'.");

            // A user-supplied value always wins over the database value; a null entry in the array
            // leaves the field null.
            if (material.EcocostPerKg == null)  material.EcocostPerKg = data[0];
            if (material.Density == null)       material.Density = data[1];
            if (material.CostPerKg == null)     material.CostPerKg = data[2];
            if (material.EmissionPerKg == null) material.EmissionPerKg = data[3];
            if (material.DisposalCost == null)  material.DisposalCost = data[4];

            return material;
        }

        /// <summary>
        /// Fills null properties in the given SingleTool with data from the API, based on its Name.
        /// Only sets properties that are currently null.
        /// </summary>
        /// <param name="tool">The SingleTool instance to fill.</param>
        /// <returns>The filled SingleTool instance.</returns>
        public SingleTool GetToolsAndMachinesByName(SingleTool tool)
        {
            // Eight values are read, so a shorter array throws ArgumentOutOfRangeException partway
            // through filling.
            var data = HttpGet<List<double?>>("/getToolByName?name=" + Uri.EscapeDataString(tool.Name));
            if (data == null)
                throw new InvalidOperationException($"No tool found with name '{tool.Name}'.");

            if (tool.Price == null)                      tool.Price = data[0];
            if (tool.PowerInWatt == null)                tool.PowerInWatt = data[1];
            if (tool.Voltage == null)                    tool.Voltage = data[2];
            if (tool.DepreciationInYears == null)        tool.DepreciationInYears = data[3];
            if (tool.MaintenanceCostsPerYear == null)    tool.MaintenanceCostsPerYear = data[4];
            if (tool.HoursOfOperationPerYear == null)    tool.HoursOfOperationPerYear = data[5];
            if (tool.Capex == null)                      tool.Capex = data[6];
            if (tool.Opex == null)                       tool.Opex = data[7];

            return tool;
        }

        /// <summary>
        /// Fills null properties in the given SingleJob with data from the API, based on its Name.
        /// Only sets properties that are currently null.
        /// </summary>
        /// <param name="job">The SingleJob instance to fill.</param>
        /// <returns>The filled SingleJob instance.</returns>
        public SingleJob GetJobDataByName(SingleJob job)
        {
            // Returning early skips the HTTP call entirely when the wage is already known.
            if (job.HourlyWage != null) return job;
            var data = HttpGet<List<double?>>("/getJobByName?name=" + Uri.EscapeDataString(job.Name));
            if (data == null)
                throw new InvalidOperationException($"No job found with name '{job.Name}'.");

            job.HourlyWage = data[0];

            return job;
        }

        /// <summary>
        /// Fills null properties in the given SingleConnection with data from the API, based on its Name.
        /// </summary>
        /// <param name="connection">The SingleConnection instance to fill.</param>
        /// <returns>The filled SingleConnection instance.</returns>
        public SingleConnection GetConnectionDataByName(SingleConnection connection)
        {
            // Returning early skips the HTTP call entirely when the weight factor is already
            // known.
            if (connection.WeightFactor != null) return connection;
            var data = HttpGet<List<double?>>("/getConnectionByName?name=" + Uri.EscapeDataString(connection.Name));
            if (data == null)
                throw new InvalidOperationException($"No connection found with name '{connection.Name}'.");

            connection.WeightFactor = data[0];

            return connection;
        }

        /// <summary>
        /// Fills null properties in the given SingleVehicle with data from the API, based on its Name.
        /// </summary>
        /// <param name="vehicle">The SingleVehicle instance to fill.</param>
        /// <returns>The filled SingleVehicle instance.</returns>
        public SingleVehicle GetVehicleDataByName(SingleVehicle vehicle)
        {
            var data = HttpGet<List<double?>>("/getVehicleByName?name=" + Uri.EscapeDataString(vehicle.Name));
            if (data == null)
                throw new InvalidOperationException($"No vehicle found with name '{vehicle.Name}'.");

            if (vehicle.CostPerKm == null) vehicle.CostPerKm = data[0];
            if (vehicle.EmissionPerKm == null) vehicle.EmissionPerKm = data[1];

            return vehicle;
        }


        /// <summary>
        /// Every endpoint path is appended straight onto this base address: the KPI_API_URL
        /// setting (an environment variable), else the service's own address.
        /// </summary>
        private readonly string url =
            new ConfigurationBuilder().AddEnvironmentVariables().Build()["KPI_API_URL"] ?? "https://api.costdata.example";
        /// <summary>
        /// One client is shared by every request made through the singleton.
        /// </summary>
        private readonly HttpClient client = new HttpClient();

        public APIConnection() {}

        /// <summary>
        /// Lazy builds the instance on the first use of Instance, and only once.
        /// </summary>
        private static readonly Lazy<APIConnection> lazy =
            new Lazy<APIConnection>(() => new APIConnection());

    }
}
