using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Service
{
    /// <summary>The routes of the modules the service loads, as the desktop calls them.</summary>
    [Collection("Service")]
    public class ModuleTests
    {
        private readonly ServiceFixture _service;

        public ModuleTests(ServiceFixture service)
        {
            _service = service;
        }

        private async Task<JToken> Post(string path, object body = null)
        {
            var content = new StringContent(body as string ?? JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json");
            var response = await _service.Client.PostAsync(path, content);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, text);
            return JToken.Parse(text);
        }

        private async Task<JToken> Get(string path) => JToken.Parse(await _service.Client.GetStringAsync(path));

        [Fact]
        public async Task AWorklistIsCreatedFoundGivenAnAppointmentMarkedArrivedAndCancelled()
        {
            using (var connection = new HubConnection(_service.Url))
            {
                var hub = connection.CreateHubProxy("MessageHub");
                var changed = new TaskCompletionSource<JToken>();
                hub.On<JToken>("OnWorklistChanged", c => changed.TrySetResult(c));
                await connection.Start();

                var from = DateTime.UtcNow.AddMinutes(-1);
                var uid = (string)(await Post("api/worklist/create", new { CheckupPatientNo = "C-1" }))["Uid"];
                Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(10000)));
                Assert.Equal(uid, (string)(await changed.Task)["UID"]);

                Assert.Contains(await Post("api/worklist/getbyrange", new { From = from, Statuses = new[] { 0 } }), w => (string)w["Uid"] == uid);
                Assert.Empty(await Post("api/worklist/getbyrange", new { From = from, Statuses = new[] { 7 } }));
                Assert.Equal("C-1", (string)(await Get("api/worklist/getbyid/" + uid))["CheckupPatientNo"]);

                var time = new DateTimeOffset(2030, 1, 2, 9, 0, 0, TimeSpan.Zero);
                Assert.True((bool)await Post("api/worklist/makeappointment/" + uid, new { Time = time, SerialNumber = "F50001" }));
                Assert.Contains(await Post("api/worklist/getbyrangetimebegin", new { From = time.AddHours(-1), To = time.AddHours(1) }),
                    w => (string)w["Uid"] == uid && (int)w["Status"] == 1 && (string)w["TargetDevice"] == "F50001");

                Assert.True((bool)await Post("api/worklist/patientarrived/" + uid, new { Time = time, Arrived = true, SerialNumber = "F50002" }));
                var arrived = await Get("api/worklist/getbyid/" + uid);
                Assert.True((bool)arrived["IsArrived"] && (bool)arrived["Active"]);
                Assert.False((bool)await Post("api/worklist/makeappointment/" + uid, new { Time = time }));

                Assert.True((bool)await Post("api/worklist/cancel/" + uid));
                Assert.Equal(7, (int)(await Get("api/worklist/getbyid/" + uid))["Status"]);
                Assert.False((bool)await Post("api/worklist/patientarrived/" + uid, new { Time = time, Arrived = true }));
            }
        }
    }
}
