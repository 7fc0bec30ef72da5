using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Telvevan.Core;
using Telvevan.Core.Logging;
using Telvevan.FibroViewLite;
using Xunit;

namespace Program.Tests.Service
{
    /// <summary>
    /// The service as its start joins it, on a free loopback port and a fresh workspace; the one-shot
    /// "workspace" file of the program's folder points it there.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public ServiceFixture()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Workspace = Path.Combine(Path.GetTempPath(), "fvl-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText("workspace", Workspace);
            var port = FreePort();
            Url = $"http://127.0.0.1:{port}/";
            // The machine's settings: the service calls its own routes on its port, and backs its database up at once.
            var config = new HybridConfiguration(@"C:\telvevan\fibroscanconnect\server\conf\config.json", "config.json");
            config.SetValue("Server.EndPoint", $"127.0.0.1:{port}");
            config.SetValue("Server.DbBackup.Check", new[] { 0, 0 });
            config.Save();
            App = Start(Url);
            Client = new HttpClient { BaseAddress = new Uri(Url) };
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public string Workspace { get; }
        public string Url { get; }
        public WebApp App { get; }
        public HttpClient Client { get; }

        public static WebApp Start(string url)
        {
            var app = new WebApp { Logger = new ESLogger(LogManager.GetLogger("Program.Tests")) };
            app.Start(url);
            return app;
        }

        public static StringContent Json(object body) =>
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>The task's result, which must come within 30 seconds.</summary>
        public static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(30))));
            return await task;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Client.Dispose();
            App.Stop();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
