/*
 * Calls the worklist, HIS, device, dictionary and disk routes of the shared service and checks
 * their JSON answers. Post and Get return parsed tokens, so a test can index fields or treat the
 * reply as an array. Post also fails the test on any non-success status and shows the body. The
 * worklist tests chain their steps on one item, so each call depends on the state the previous one
 * left. The dictionary test writes straight into the workspace's SQLite file before querying it
 * through the routes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dapper.Contrib.Extensions;
using HISServer;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;
using Telvevan.Core.Data.Sqlite;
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
            // A string body is sent as it stands, being JSON already (serialized expressions, a
            // quoted config value); null becomes an empty object, and anything else is serialized.
            var content = new StringContent(body as string ?? JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json");
            var response = await _service.Client.PostAsync(path, content);
            var text = await response.Content.ReadAsStringAsync();
            // The response text is the assert message, so a server error shows its body.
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
                // Registered before Start so the notice for the create below is not missed.
                hub.On<JToken>("OnWorklistChanged", c => changed.TrySetResult(c));
                await connection.Start();

                // From lies a minute before the create, so the new item falls inside the range.
                var from = DateTime.UtcNow.AddMinutes(-1);
                var uid = (string)(await Post("api/worklist/create", new { CheckupPatientNo = "C-1" }))["Uid"];
                Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(10000)));
                // The hub message names the field "UID", while the route's JSON uses "Uid".
                Assert.Equal(uid, (string)(await changed.Task)["UID"]);

                // A new item has status 0, not 7; 7 is the status cancel sets, as checked at the
                // end.
                Assert.Contains(await Post("api/worklist/getbyrange", new { From = from, Statuses = new[] { 0 } }), w => (string)w["Uid"] == uid);
                Assert.Empty(await Post("api/worklist/getbyrange", new { From = from, Statuses = new[] { 7 } }));
                Assert.Equal("C-1", (string)(await Get("api/worklist/getbyid/" + uid))["CheckupPatientNo"]);

                var time = new DateTimeOffset(2030, 1, 2, 9, 0, 0, TimeSpan.Zero);
                // The appointment sets status 1 and the target device, and the item is found by
                // its begin time within an hour either side.
                Assert.True((bool)await Post("api/worklist/makeappointment/" + uid, new { Time = time, SerialNumber = "F50001" }));
                Assert.Contains(await Post("api/worklist/getbyrangetimebegin", new { From = time.AddHours(-1), To = time.AddHours(1) }),
                    w => (string)w["Uid"] == uid && (int)w["Status"] == 1 && (string)w["TargetDevice"] == "F50001");

                Assert.True((bool)await Post("api/worklist/patientarrived/" + uid, new { Time = time, Arrived = true, SerialNumber = "F50002" }));
                var arrived = await Get("api/worklist/getbyid/" + uid);
                Assert.True((bool)arrived["IsArrived"] && (bool)arrived["Active"]);
                // Once the patient has arrived, a new appointment is refused.
                Assert.False((bool)await Post("api/worklist/makeappointment/" + uid, new { Time = time }));

                Assert.True((bool)await Post("api/worklist/cancel/" + uid));
                // Cancel keeps the item with status 7, and arrival is refused after it.
                Assert.Equal(7, (int)(await Get("api/worklist/getbyid/" + uid))["Status"]);
                Assert.False((bool)await Post("api/worklist/patientarrived/" + uid, new { Time = time, Arrived = true }));
            }
        }

        [Fact]
        public async Task AnAppointmentTheDesktopCreatesIsInItsDefaultListAndScheduleAndArrives()
        {
            var from = DateTime.UtcNow.AddMinutes(-1);
            var time = new DateTimeOffset(2030, 2, 3, 10, 0, 0, TimeSpan.Zero);
            // Created already Pending, with a begin time and a device.
            var uid = (string)(await Post("api/worklist/create", new { Status = WorklistStatus.Pending, TimeBegin = time, TargetDevice = "F50003" }))["Uid"];
            var statuses = new[] { (int)WorklistStatus.ReportWaiting, (int)WorklistStatus.In };
            // The pending item is expected among the results for these two statuses.
            Assert.Contains(await Post("api/worklist/getbyrange", new { From = from, Statuses = statuses }), w => (string)w["Uid"] == uid);

            // Arrival is expected to move the item to In and keep it Active.
            Assert.True((bool)await Post("api/worklist/patientarrived/" + uid, new { Time = time, Arrived = true, SerialNumber = "F50003" }));
            Assert.Contains(await Post("api/worklist/getbyrangetimebegin", new { From = time.AddHours(-1), To = time.AddHours(1) }),
                w => (string)w["Uid"] == uid && (WorklistStatus)(int)w["Status"] == WorklistStatus.In && (bool)w["Active"]);
        }

        [Fact]
        public async Task TheHISOrdersOfAPatientJoinTheWorklistAndACallReachesTheHIS()
        {
            using (var his = new StandInHIS(ServiceFixture.FreePort()))
            using (var client = new HttpClient())
            {
                // Started before its URL is stored as HIS.Url, so the service's HIS calls find it
                // listening.
                his.Start();
                // The URL is serialized to a JSON string and passed as text, so Post sends it
                // unchanged.
                await Post("api/config/setstring/HIS.Url", JsonConvert.SerializeObject(his.Url));
                var order = new { Uid = "H-100", CheckupPatientNo = "K-7", Patient = new { Code = "PC-7", LastName = "Wang" } };
                // The order goes to the HIS directly; the service sees it only through queryhis.
                Assert.True((await client.PostAsync(his.Url + "worklist", new StringContent(JsonConvert.SerializeObject(order)))).IsSuccessStatusCode);

                var found = (await Get("api/worklist/queryhis/PC-7")).Single();
                Assert.Equal("H-100", (string)found["Uid"]);
                Assert.Equal("Wang", (string)found["Patient"]["LastName"]);
                // The same order is found by its checkup number, and its PatientId equals the ID
                // of the patient found by code.
                Assert.Equal((int)found["Patient"]["ID"], (int)(await Get("api/worklist/queryhis/K-7")).Single()["PatientId"]);

                // The queued call is expected to be passed on to the HIS and show up in its Calls.
                Assert.True((bool)await Post("api/hiscalling/queue", new { Name = "Wang", Code = "PC-7", WorklistUid = "H-100", Location = "Room 1" }));
                Assert.Contains(his.Calls, c => (string)c["Code"] == "PC-7" && (string)c["Location"] == "Room 1");
            }
        }

        [Fact]
        public async Task TheDeviceOfANewExamIsListed()
        {
            // An exam carrying a serial is expected to register its device, with the model text as
            // Model.
            await Post("createexam", new { ExamUID = "F60010-1", DeviceSerialNumber = "F60010", DeviceModel = "FibroScan 630" });
            // Polls up to 100 times, 100 ms apart, about 10 seconds in all; Single below fails if
            // the device is still missing or listed twice.
            for (var wait = 0; wait < 100 && !(await Get("api/device/getall")).Any(d => (string)d["SerialNumber"] == "F60010"); wait++)
                await Task.Delay(100);
            var device = (await Get("api/device/getall")).Single(d => (string)d["SerialNumber"] == "F60010");
            Assert.Equal("FibroScan 630", (string)device["Model"]);
            Assert.True((bool)device["Active"]);
        }

        [Fact]
        public async Task DictionariesAndTheirItemsAreQueried()
        {
            // Written straight into the workspace's SQLite file, so the query routes are tested on
            // a row they did not create.
            var db = new SQLiteDBProvider("Data Source=" + Path.Combine(_service.Workspace, "Database", "fibroviewlite.db"));
            using (var connection = db.CreateConnection())
                await connection.InsertAsync(new DictionaryItem { DictionaryID = 4, DisplayValue = "Dr Li", ExternalID = "U-17" });

            // The filter is an expression serialized by ExpressionSerializer and sent as raw JSON
            // text.
            var items = await Post("api/dictionaryitem/query",
                ExpressionSerializer.Serialize<DictionaryItem>(i => i.DictionaryID == 4 && i.DisplayValue == "Dr Li"));
            Assert.Equal("U-17", (string)items.Single()["ExternalID"]);
            var dictionary = (await Post("api/dictionary/query", ExpressionSerializer.Serialize<Dictionary>(d => d.Name == "UserDictionary"))).Single();
            // Dictionary 4 is expected to be the one named UserDictionary, and its Items to
            // include the row inserted above.
            Assert.Equal(4, (int)dictionary["ID"]);
            Assert.Contains(dictionary["Items"], i => (string)i["ExternalID"] == "U-17");
        }

        [Fact]
        public async Task DiskInfoAnswers()
        {
            var disk = await Post("api/servermanagement/diskinfo");
            Assert.False(string.IsNullOrEmpty((string)disk["DiskName"]));
            Assert.Contains("GB", (string)disk["DiskSpace"]);
            // Percentage must lie between 0 and 100 inclusive.
            Assert.InRange((double)disk["Percentage"], 0, 100);
        }
    }
}
