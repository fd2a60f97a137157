// Stand-in for the cost-data web service, not the real service: a small HTTP server on a loopback
// address that answers the ten paths the plug-in's client calls from a JSON data file.
//   /get{Kind}Names          the names of that kind, as a JSON array
//   /get{Kind}ByName?name=   that entry's numbers in the order the client reads them, or null
// The data file maps each kind (Material, Tool, Job, Vehicle, Connection) to its entries by name;
// it is read on every request, so an edit shows at once, as in a live database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace CostApi
{
    public sealed class CostApiServer : IDisposable
    {
        readonly string dataFile;
        readonly HttpListener listener = new HttpListener();

        /// <param name="baseUrl">A loopback address such as http://127.0.0.1:5077</param>
        public CostApiServer(string baseUrl, string dataFile)
        {
            this.dataFile = dataFile;
            listener.Prefixes.Add(baseUrl.TrimEnd('/') + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // the listener was stopped
                using (var response = context.Response)
                {
                    string path = context.Request.Url.AbsolutePath;
                    if (!TryAnswer(path, context.Request.QueryString["name"], out object answer))
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        bool TryAnswer(string path, string name, out object answer)
        {
            answer = null;
            var data = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, List<double?>>>>(File.ReadAllText(dataFile));
            if (!path.StartsWith("/get")) return false;
            if (path.EndsWith("Names") && data.TryGetValue(path.Substring(4, path.Length - 9), out var entries))
                answer = entries.Keys;
            else if (path.EndsWith("ByName") && data.TryGetValue(path.Substring(4, path.Length - 10), out entries))
                answer = name != null && entries.TryGetValue(name, out var values) ? values : null;
            else
                return false;
            return true;
        }

        public void Dispose() => listener.Close();

        /// <summary>CostApi.exe BASE_URL [DATA_FILE]: serves until the process is stopped.</summary>
        static void Main(string[] args)
        {
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            new CostApiServer(args[0], dataFile);
            Console.WriteLine($"Cost-data stand-in serving {dataFile} on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
