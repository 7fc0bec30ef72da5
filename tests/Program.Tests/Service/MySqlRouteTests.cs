/*
 * Starts a second service on a MySQL database and runs the shared patient round trip against it.
 * It merges the MySql type and a new database name into the machine settings file, then writes the
 * workspace file for a fresh folder. It starts the service and puts the saved settings back as
 * soon as start returns or throws. The Service collection keeps this from running alongside the
 * fixture's tests that use the same files.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Telvevan.FibroViewLite;
using Xunit;

namespace Program.Tests.Service
{
    /// <summary>
    /// The routes against MySQL: a second service whose machine settings say Server.Db.Type MySql, on the MariaDB
    /// server that .ci/run starts and names in FIBROVIEWLITE_MYSQL (a connection string without a database).
    /// </summary>
    [Collection("Service")]
    public class MySqlRouteTests
    {
        [Fact]
        public async Task PatientRoutesOnMySql()
        {
            var server = Environment.GetEnvironmentVariable("FIBROVIEWLITE_MYSQL");
            // Fails at once, with a hint, when the variable is unset.
            Assert.False(string.IsNullOrEmpty(server), "FIBROVIEWLITE_MYSQL names the MariaDB server of these tests (.ci/run starts one)");
            var machine = Path.Combine("C:", "telvevan", "fibroscanconnect", "server", "conf", "config.json");
            var saved = File.ReadAllText(machine);
            var settings = JObject.Parse(saved);
            // Merge keeps every other setting; the Guid gives each run its own database.
            settings.Merge(JObject.FromObject(new
            {
                Server = new { Db = new { Type = "MySql", ConnectionString = $"{server};Database=fvl{Guid.NewGuid():N}" } }
            }));
            File.WriteAllText(machine, settings.ToString());
            File.WriteAllText("workspace", Path.Combine(Path.GetTempPath(), "fvl-" + Guid.NewGuid().ToString("N")));
            var url = $"http://127.0.0.1:{ServiceFixture.FreePort()}/";
            WebApp app;
            try
            {
                app = ServiceFixture.Start(url);
            }
            finally
            {
                // Restored in finally, so a failed start still leaves the file as it was.
                File.WriteAllText(machine, saved);
            }

            try
            {
                using (var client = new HttpClient { BaseAddress = new Uri(url) })
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    await RouteTests.PatientRoundTrip(client);
                }
            }
            finally
            {
                // Stopped even when the round trip fails, which frees its port.
                app.Stop();
            }
        }
    }
}
