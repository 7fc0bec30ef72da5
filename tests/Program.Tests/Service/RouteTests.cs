/*
 * Integration tests that drive the running service over HTTP through the shared fixture's client.
 * Each test creates patients, exams, worklists or reports under fresh GUID-based codes, so lookups
 * return exactly the rows it made even though every test shares one database. It reads those rows
 * back through the various lookup routes, changes them, and deletes them. Tests that watch device
 * commands register SignalR handlers before starting the hub, then wait for each command with the
 * fixture's 30-second limit. Two tests reach past HTTP: one inserts a subject row straight into
 * SQLite, and one calls the exam controller's private licence check by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;
using Telvevan.Core.Data.Sqlite;
using Telvevan.Core.Licensing.License;
using Telvevan.Core.Pagination;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Controllers;
using Xunit;
using static Program.Tests.Service.ServiceFixture;

namespace Program.Tests.Service
{
    /// <summary>The patient, exam, configuration, report and statistics routes, through HTTP on the running service.</summary>
    [Collection("Service")]
    public class RouteTests
    {
        /// <summary>
        /// One fixture instance serves every class in the "Service" collection, so all tests talk
        /// to the same service, workspace and HttpClient.
        /// </summary>
        private readonly ServiceFixture _service;

        public RouteTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// The body is read as text before the status check, so a failing response puts the
        /// server's error text into the assertion message; JSON deserialization only runs on
        /// success.
        /// </summary>
        public static async Task<T> Read<T>(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, text);
            return JsonConvert.DeserializeObject<T>(text);
        }

        public static async Task<T> Get<T>(HttpClient client, string path) => await Read<T>(await client.GetAsync(path));

        /// <summary>Create, read (by id, ids, code, predicate, page), update and delete a patient.</summary>
        internal static async Task PatientRoundTrip(HttpClient client)
        {
            // The "N" format gives 32 hex digits without dashes; a fresh code per call is what
            // lets the code-based lookups below expect exactly one match.
            var code = Guid.NewGuid().ToString("N");
            var patient = await Read<Patient>(await client.PostAsync("createpatient",
                Json(new Patient { Code = code, FirstName = "Li", LastName = "Wang", Gender = Gender.Male })));
            Assert.True(patient.ID > 0);
            Assert.False(string.IsNullOrEmpty(patient.DsPatientUid));
            Assert.Equal(code, (await Get<Patient[]>(client, $"patientbyid/{patient.ID}")).Single().Code);
            Assert.Equal(code, (await Read<Patient[]>(await client.PostAsync("patientbyids", Json(new[] { patient.ID })))).Single().Code);
            Assert.Equal(patient.ID, (await Get<Patient[]>(client, $"patientbycode/{code}")).Single().ID);
            // The serialized expression goes out as plain StringContent, not through Json, and
            // must match on both the code and the first-name prefix.
            var predicate = new StringContent(ExpressionSerializer.Serialize<Patient>(p => p.Code == code && p.FirstName.StartsWith("L")));
            Assert.Equal(patient.ID, (await Read<Patient[]>(await client.PostAsync("patientquery", predicate))).Single().ID);
            // The filter combines the name prefix "L" with the unique code, so the single-item
            // page can only be this patient.
            var page = await Read<PaginationResponse<Patient>>(await client.PostAsync("querypatientswithpagination/10/0",
                Json(new PatientFilter { PatientName = "L", PatientCode = code })));
            Assert.Equal(1, page.ItemsCount);
            Assert.Equal(patient.ID, page.Data.Single().ID);

            patient.FirstName = "Lei";
            Assert.True(await Read<bool>(await client.PostAsync("updatepatient", Json(patient))));
            Assert.Equal("Lei", (await Get<Patient[]>(client, $"patientbyid/{patient.ID}")).Single().FirstName);

            // After deletepatientbyid the patient is gone from allpatients, yet deletepatient
            // still reports one affected row, so the first route does not remove the row that the
            // second one deletes.
            Assert.True(await Get<bool>(client, $"deletepatientbyid/{patient.ID}"));
            Assert.DoesNotContain(await Get<Patient[]>(client, "allpatients"), p => p.ID == patient.ID);
            Assert.Equal(1, await Read<int>(await client.DeleteAsync($"deletepatient/{patient.ID}")));
            // Only after deletepatient does the by-id lookup come back empty.
            Assert.Empty(await Get<Patient[]>(client, $"patientbyid/{patient.ID}"));
        }

        [Fact]
        public Task PatientRoutes() => PatientRoundTrip(_service.Client);

        [Fact]
        public async Task ConfigurationKeysAreSetSavedAndReadBack()
        {
            var client = _service.Client;
            var name = Guid.NewGuid().ToString("N");
            // Only the success status of the set call is checked; the nested object becomes the
            // keys Tests.Name and Tests.Count.
            await Read<JObject>(await client.PostAsync("api/config/set/Tests", Json(new { Tests = new { Name = name, Count = 3 } })));
            Assert.True(await Read<bool>(await client.PostAsync("api/config/setbool/Tests.On", Json(true))));
            // The setdouble route answers with the value it stored, here 0.5.
            Assert.Equal(0.5, await Read<double>(await client.PostAsync("api/config/setdouble/Tests.Ratio", Json(0.5))));

            // Dotted paths address nested keys, both when reading a single key and in SelectToken
            // on the full dump.
            Assert.Equal(name, await Get<string>(client, "api/config/Tests.Name"));
            var all = await Get<JObject>(client, "api/configall");
            Assert.Equal(3, (int)all.SelectToken("Tests.Count"));
            Assert.True((bool)all.SelectToken("Tests.On"));
            // Reading the file on disk shows that setting a key also saves it, at the same path
            // where the fixture writes the server settings.
            var saved = JObject.Parse(File.ReadAllText(Path.Combine("C:", "telvevan", "fibroscanconnect", "server", "conf", "config.json")));
            Assert.Equal(name, (string)saved.SelectToken("Tests.Name"));
        }

        /// <summary>
        /// Posts the exam and returns the server's copy, which carries server-filled fields such as
        /// Timestamp, after checking that the UID survived the round trip.
        /// </summary>
        private async Task<Exam> Create(Exam exam)
        {
            var created = await Read<Exam>(await _service.Client.PostAsync("createexam", Json(exam)));
            Assert.Equal(exam.ExamUID, created.ExamUID);
            return created;
        }

        /// <summary>Waits for the device command about the exam that the service hands its hub's clients.</summary>
        private static Task<FsConnectCommand> Command(HubConnection hub, string examUid, string name)
        {
            // TrySetResult completes the task on the first matching command and ignores later
            // duplicates instead of throwing.
            var command = new TaskCompletionSource<FsConnectCommand>();
            // The ASP.NET SignalR client needs hub proxies and their handlers created before the
            // connection starts, so callers must call this before hub.Start.
            hub.CreateHubProxy("MessageHub").On<FsConnectCommand>("Command", c =>
            {
                if (c.ExamUid == examUid && c.CommandName == name) command.TrySetResult(c);
            });
            return command.Task;
        }

        [Fact]
        public async Task ExamIsCreatedAssignedUpdatedCommentedAndDeleted()
        {
            var client = _service.Client;
            var code = Guid.NewGuid().ToString("N");
            var patient = await Read<Patient>(await client.PostAsync("createpatient", Json(new Patient
            {
                Code = code, FirstName = "Mei", LastName = "Chen", DateOfBirth = new DateTimeOffset(2000, 1, 11, 0, 0, 0, TimeSpan.Zero)
            })));
            var uid = Guid.NewGuid().ToString("N");
            using (var hub = new HubConnection(_service.Url))
            {
                // Both awaiters exist before Start so that neither command can arrive unobserved.
                var created = Command(hub, uid, "ExamCreated");
                var assigned = Command(hub, uid, "PatientAssigned");
                await hub.Start();
                // A non-null Timestamp shows the server stamps exams on creation.
                Assert.NotNull((await Create(new Exam { ExamUID = uid, DeviceSerialNumber = uid, CAPMedian = 230 })).Timestamp);
                await Within(created);
                // Json(null) sends the literal JSON null as the body; the route takes its data
                // from the path.
                Assert.True(await Read<bool>(await client.PostAsync($"assign/{uid}/{patient.ID}", Json(null))));
                await Within(assigned);
            }

            var exam = (await Get<Exam[]>(client, $"exambyid/{uid}")).Single();
            // The tuple compares four fields in one assertion; after assignment the exam carries
            // the patient's first name, code and ID.
            Assert.Equal(("Mei", code, 10, patient.ID), (exam.FirstName, exam.Code, exam.DateOfBirthValue, exam.Patient.ID));
            Assert.Equal(uid, (await Get<Exam[]>(client, $"exambyids?id={uid}")).Single().ExamUID);
            Assert.Equal(uid, (await Get<Exam[]>(client, $"exambypatient/{patient.ID}")).Single().ExamUID);
            Assert.Equal(uid, (await Get<Exam[]>(client, $"exambypatientcode/{code}")).Single().ExamUID);
            // The from parameter is sent empty and still finds the exam by its device serial,
            // which was set to the UID.
            Assert.Equal(uid, (await Get<Exam[]>(client, $"exambydevicce/{uid}?from=")).Single().ExamUID);
            // The CAPMedian of 230 given at creation comes back as CAP in the historical summary.
            Assert.Equal(230, (await Get<ExamBasic[]>(client, $"historicalexamsbypatient/{patient.ID}")).Single().CAP);
            Assert.Contains(await Get<Exam[]>(client, "allexams"), e => e.ExamUID == uid && e.Patient.ID == patient.ID);

            exam.Operator = "Lin";
            Assert.True(await Read<bool>(await client.PostAsync("updateexam", Json(exam))));
            // The comment update carries only the UID and Comments, and the reread below shows the
            // operator set just before is kept.
            Assert.True(await Read<bool>(await client.PostAsync("updatecomment", Json(new Exam { ExamUID = uid, Comments = "F1" }))));
            exam = (await Get<Exam[]>(client, $"exambyid/{uid}")).Single();
            Assert.Equal(("Lin", "F1"), (exam.Operator, exam.Comments));

            Assert.True(await Read<bool>(await client.DeleteAsync($"deleteexam/{uid}")));
            Assert.Empty(await Get<Exam[]>(client, $"exambypatient/{patient.ID}"));
            Assert.True(await Get<bool>(client, $"deletepatientbyid/{patient.ID}"));
        }

        [Fact]
        public async Task ExamsOfAStudyAreThoseOfItsSubjects()
        {
            var patient = await Read<Patient>(await _service.Client.PostAsync("createpatient", Json(new Patient { FirstName = "Study" })));
            var uid = Guid.NewGuid().ToString("N");
            await Create(new Exam { ExamUID = uid, PatientId = patient.ID.ToString() });
            // Next's upper bound is exclusive, so the study ID falls in [1000000, int.MaxValue).
            var study = new Random().Next(1000000, int.MaxValue);
            // No route enrols subjects: the row goes straight into the database.
            using (var db = new SQLiteDBProvider("Data Source=" + Path.Combine(_service.Workspace, "Database", "fibroviewlite.db")).CreateConnection())
                await db.ExecuteAsync("INSERT INTO fsconnect_subject (ID, StudyID) VALUES (@ID, @StudyID)", new { patient.ID, StudyID = study });

            // The exam is found through the subject row whose ID is the patient's ID and whose
            // StudyID is the random study.
            Assert.Equal(uid, (await Get<Exam[]>(_service.Client, $"exambystudy/{study}")).Single().ExamUID);
            // Passing the patient ID as a study ID finds nothing, so the route matches on StudyID.
            Assert.Empty(await Get<Exam[]>(_service.Client, $"exambystudy/{patient.ID}"));
            Assert.True(await Get<bool>(_service.Client, $"deletepatientbyid/{patient.ID}"));
        }

        [Fact]
        public async Task QRCodeOfAnExamCarriesItsData()
        {
            var uid = Guid.NewGuid().ToString("N");
            await Create(new Exam { ExamUID = uid, FirstName = "Qiu" });
            // The exam UID is passed in both the path and the body's id field.
            var qr = await Read<JObject>(await _service.Client.PostAsync($"api/qr/{uid}?options=None", Json(new { id = uid })));
            // Content holds JSON as a string, so it is parsed a second time to reach
            // Message.FirstName.
            Assert.Equal("Qiu", (string)JObject.Parse((string)qr["Content"]).SelectToken("Message.FirstName"));
            Assert.Contains("<svg", (string)qr["Svg"]);

            // Without an id in the body the route fails with status 500.
            var noId = await _service.Client.PostAsync($"api/qr/{uid}?options=None", Json(new { }));
            Assert.Equal(HttpStatusCode.InternalServerError, noId.StatusCode);
        }

        [Fact]
        public async Task ExamQueriesRefuseWithoutAValidLicence()
        {
            var client = _service.Client;
            var predicate = new StringContent(ExpressionSerializer.Serialize<Exam>(e => e.FirstName == "Mei"));
            // The refusal comes back with a success status and an error field, since Read asserts
            // success before the field is checked.
            foreach (var answer in new[]
                     {
                         await client.PostAsync("examquery?details=true", predicate),
                         await client.PostAsync("searchexam", Json(new ExamFilter { Name = "Mei" })),
                         await client.GetAsync("fussyquery?name=Mei&code=")
                     })
                Assert.Equal("no valid license", (string)(await Read<JObject>(answer))["error"]);

            // Behind the gate, an exam's serial must be a whole entry of the licence's device list.
            var check = typeof(ExamApiController).GetMethod("CheckLicense", BindingFlags.NonPublic | BindingFlags.Instance);
            // The device list is a comma-separated string of serials.
            var licence = new FibroViewLiteLicense { FibroScanDevices = "1234,56" };
            // "12" is a prefix of "1234" yet is refused, so a serial must equal a whole entry;
            // GetUninitializedObject builds the controller without running its constructor, and
            // Invoke's boxed booleans are compared element by element.
            Assert.Equal(new object[] { false, true, true }, new[] { "12", "1234", "56" }
                .Select(serial => check.Invoke(FormatterServices.GetUninitializedObject(typeof(ExamApiController)), new object[] { serial, licence })));
        }

        [Fact]
        public async Task StatisticsCountExamsByDayAndGiveStiffnessInKPa()
        {
            // Both exams share one date and differ only in the hour, so CAPMedian comes out as 258
            // and 259.
            Exam At(int hour) => new Exam
            {
                ExamUID = Guid.NewGuid().ToString("N"),
                Date = new DateTimeOffset(2001, 2, 3, hour, 0, 0, TimeSpan.Zero),
                StiffnessMedianValue = 75,
                CAPMedian = 250 + hour
            };
            await Create(At(8));
            await Create(At(9));

            var days = await Get<ExamStatistic[]>(_service.Client, "report/statistics/exam");
            // That date is used only here and the workspace is new for each fixture, so its day
            // holds exactly these two exams.
            Assert.Equal(2, days.Single(d => d.ExamDate == new DateTime(2001, 2, 3)).ExamCount);
            // A StiffnessMedianValue of 75 comes back as 7.5, divided by ten on the way to kPa.
            Assert.Contains(7.5, await Get<double[]>(_service.Client, "report/statistics/stiffness"));
            var caps = await Get<double[]>(_service.Client, "report/statistics/cap");
            Assert.Contains(258, caps);
            Assert.Contains(259, caps);
        }

        [Fact]
        public async Task ReportIsPublishedToTheDeviceAndRecalled()
        {
            var client = _service.Client;
            var exam = await Create(new Exam { ExamUID = Guid.NewGuid().ToString("N"), FirstName = "Report" });
            // The worklist is tied to the exam's UID, so publishing and recalling the report
            // change its status.
            var worklist = await Read<Worklist>(await client.PostAsync("api/worklist/create", Json(new Worklist { ExamUid = exam.ExamUID })));
            var pdf = new byte[] { 0x25, 0x50, 0x44, 0x46, 1, 2, 3 };
            using (var hub = new HubConnection(_service.Url))
            {
                var command = Command(hub, exam.ExamUID, "PublishExamReport");
                await hub.Start();

                // Publishing answers with a viewer URL and sends the device a PublishExamReport
                // command.
                var url = await Read<string>(await client.PostAsync("api/report/publish",
                    Json(new Report { ExamId = exam.ExamUID, Format = ".pdf", ReportBinary = pdf })));
                Assert.StartsWith("/reportviewer?reportId=", url);
                // The command parameter is the format without its dot, a colon, then the Base64 of
                // the binary, here "pdf:" followed by the encoded bytes.
                Assert.Equal("pdf:" + Convert.ToBase64String(pdf), (await Within(command)).Parameter);
            }

            // Unused filters are sent empty; at least one must be set, or the route answers 400 as
            // the last test shows.
            var report = (await Get<Report[]>(client, $"api/report?examId={exam.ExamUID}&reportId=&patientId=&patientCode=")).Single();
            Assert.Equal(ReportStatus.Published, report.Status);
            Assert.Equal(ReportStatus.Published, report.Exam.ReportStatus);
            Assert.Equal(WorklistStatus.ReportReady, (await Get<Worklist>(client, $"api/worklist/getbyid/{worklist.Uid}")).Status);
            // report.Path starts with a slash and is relative to the workspace, so it is appended
            // directly.
            Assert.Equal(pdf, File.ReadAllBytes(_service.Workspace + report.Path));
            // The leading slash is trimmed so the path resolves relative to the client's base
            // address.
            Assert.Equal(pdf, await client.GetByteArrayAsync(report.Path.TrimStart('/')));

            // Recalling hides the report from the query and marks both the worklist and the exam
            // as recalled.
            Assert.True(await Read<bool>(await client.PostAsync($"api/report/recall/{exam.ExamUID}", Json(null))));
            Assert.Empty(await Get<Report[]>(client, $"api/report?examId={exam.ExamUID}&reportId=&patientId=&patientCode="));
            Assert.Equal(WorklistStatus.ReportRecalled, (await Get<Worklist>(client, $"api/worklist/getbyid/{worklist.Uid}")).Status);
            Assert.Equal(ReportStatus.Recalled, (await Get<Exam[]>(client, $"exambyid/{exam.ExamUID}")).Single().ReportStatus);

            // A report saved before its notification fails (here, for want of a format) is answered as published.
            Assert.StartsWith("/reportviewer?reportId=", await Read<string>(await client.PostAsync("api/report/publish",
                Json(new Report { ExamId = exam.ExamUID, ReportBinary = pdf }))));
        }

        [Fact]
        public async Task RefusesUnknownIdsMissingBodiesAndQueriesWithoutFilter()
        {
            var client = _service.Client;
            // A non-numeric ID fails with 500 and "Invalid ID", while the unknown numeric ID below
            // just gives an empty array.
            var unknown = await client.GetAsync("patientbyid/abc");
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
            Assert.Contains("Invalid ID", await unknown.Content.ReadAsStringAsync());
            Assert.Empty(await Get<Patient[]>(client, "patientbyid/987654321"));
            Assert.Empty(await Get<Exam[]>(client, "exambyid/unknown"));
            // Assigning to an unknown patient reports "No patient found" in the body.
            Assert.Contains("No patient found", await (await client.PostAsync("assign/unknown/987654321", Json(null))).Content.ReadAsStringAsync());

            // A null report fails with 500 and a message naming report; a report without
            // ReportBinary names that field.
            var noBody = await client.PostAsync("api/report/publish", Json(null));
            Assert.Equal(HttpStatusCode.InternalServerError, noBody.StatusCode);
            Assert.Contains("report", await noBody.Content.ReadAsStringAsync());
            var noBinary = await client.PostAsync("api/report/publish", Json(new Report { ExamId = "none", Format = ".pdf" }));
            Assert.Contains("ReportBinary", await noBinary.Content.ReadAsStringAsync());

            // With every filter empty the report query is refused with 400 rather than returning
            // all reports.
            var noFilter = await client.GetAsync("api/report?examId=&reportId=&patientId=&patientCode=");
            Assert.Equal(HttpStatusCode.BadRequest, noFilter.StatusCode);
        }
    }
}
