/*
 * Basic checks on the shared service: its fresh database, the ping, app info and login page
 * routes, and the hub's Ping. A second service on its own port shows that Stop closes the
 * listener.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace Program.Tests.Service
{
    [Collection("Service")]
    public class ServiceTests
    {
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task StartsOnAFreshWorkspaceWithTheSchema()
        {
            Assert.True(File.Exists(Path.Combine(_service.Workspace, "Database", "fibroviewlite.db")));
            // The patient list is expected to be an empty JSON array.
            Assert.Equal("[]", await _service.Client.GetStringAsync("allpatients"));
        }

        [Fact]
        public async Task AnswersPingAndAppInfo()
        {
            // The reply is a JSON string, so its quotes are part of the text.
            Assert.Equal("\"Welcome\"", await _service.Client.GetStringAsync("ping"));
            Assert.Contains("\"AsmTitle\":\"Telvevan FibroViewLite Service\"", await _service.Client.GetStringAsync("appinfo"));
        }

        [Fact]
        public async Task ServesTheLoginPage()
        {
            var response = await _service.Client.GetAsync("");
            Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            // The page at the root is expected to post to the sign-in route.
            Assert.Contains("api/Login/SignIn", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task MessageHubAnswersPing()
        {
            using (var connection = new HubConnection(_service.Url))
            {
                var hub = connection.CreateHubProxy("MessageHub");
                var time = new TaskCompletionSource<string>();
                // Registered before Start; the hub's Ping is expected to answer on
                // ServerTimeCallback with a time string.
                hub.On<string>("ServerTimeCallback", t => time.TrySetResult(t));
                await connection.Start();
                await hub.Invoke("Ping");
                Assert.Same(time.Task, await Task.WhenAny(time.Task, Task.Delay(10000)));
                // Result does not block here: the assert above proved the task had completed.
                Assert.True(DateTime.TryParse(time.Task.Result, out _));
            }
        }

        [Fact]
        public async Task StopClosesTheService()
        {
            var url = $"http://127.0.0.1:{ServiceFixture.FreePort()}/";
            // A separate service on a free port, so stopping it leaves the shared one running.
            var app = ServiceFixture.Start(url);
            using (var client = new HttpClient())
            {
                Assert.True((await client.GetAsync(url + "ping")).IsSuccessStatusCode);
                app.Stop();
                // After Stop nothing listens on the port, so the request fails.
                await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync(url + "ping"));
            }
        }
    }
}
