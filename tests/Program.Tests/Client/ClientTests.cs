using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Program.Tests.Service;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Client;
using Telvevan.QRCode;
using Telvevan.Scores;
using Xunit;
using static Program.Tests.Service.ServiceFixture;

namespace Program.Tests.Client
{
    /// <summary>
    /// The desktop's jobs through its service layer, against the service on loopback.
    /// </summary>
    [Collection("Service")]
    public class ClientTests
    {
        private readonly ServiceFixture _service;
        private readonly IConfiguration _config;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder and
        /// configuration, while the one WebClient serves every proxy of that test.
        /// </summary>
        private readonly IWebClient _web = new WebClient();

        public ClientTests(ServiceFixture service)
        {
            _service = service;
            // A fresh folder per instance, so a config.json written by one test is never read by
            // another.
            var folder = Path.Combine(service.Workspace, "desktop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            _config = new HybridConfiguration(Path.Combine(folder, "config.json"), Path.Combine(folder, "defaults.json"));
            // Every proxy below is given this configuration, which points at the fixture's
            // service.
            _config.SetValue("Server.EndPoint", service.Url);
        }

        [Fact]
        public async Task PingsAndConnects()
        {
            var manager = new ClientServiceManager(_web, _config, new NotificationServiceProxy());
            var connected = new TaskCompletionSource<bool>();
            manager.ServiceConnected += (s, e) => connected.TrySetResult(true);

            Assert.True(await manager.PingAsync(_service.Url + "ping"));
            // An unknown path makes the ping answer false rather than throw.
            Assert.False(await manager.PingAsync(_service.Url + "nothing-here"));
            await manager.Connect(_service.Url);

            // ServiceConnected may be raised after Connect returns, so the test waits on the event
            // instead of checking it at once.
            Assert.True(await Within(connected.Task));
            Assert.True(manager.IsConnected);
            // The stored endpoint loses the trailing slash of the fixture URL.
            Assert.Equal(_service.Url.TrimEnd('/'), manager.GetServiceEndpoint());
        }

        [Fact]
        public async Task LoginIsRefusedAsUnlicensed()
        {
            var users = new UserManager(_web, _config);
            var manager = new ClientServiceManager(_web, _config, new NotificationServiceProxy());

            // The right password is still answered Unlicensed, the wrong one Refused, and neither
            // sets CurrentUser.
            Assert.Equal(AuthStatus.Unlicensed, await users.Login(_service.Url, "admin", "admin"));
            Assert.Equal(AuthStatus.Refused, await users.Login(_service.Url, "admin", "wrong"));
            Assert.Null(users.CurrentUser);
            Assert.False((await manager.GetActivationInfoAsync()).IsActivated);
            // Text that is not a licence comes back as not activated rather than as an exception.
            Assert.False((await manager.ApplyLicense("not a licence")).IsActivated);
        }

        [Fact]
        public async Task APatientIsCreatedPagedAndDeleted()
        {
            var patients = new PatientServiceProxy(_web, _config);
            // A name unique to this run, so the filter matches only this patient on a service the
            // whole collection shares.
            var name = "Paged" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var patient = await patients.Create(new Patient { FirstName = name, LastName = "Li", Code = name, Gender = Gender.F });

            var page = await patients.QueryPatientsWithPagination(10, 0, new PatientFilter { PatientName = name });
            Assert.Equal(patient.ID, page.Data.Single().ID);
            Assert.Equal(1, page.ItemsCount);
            Assert.Equal(name, (await patients.GetByIds(new[] { patient.ID.ToString() })).Single().FirstName);

            Assert.True(await patients.DeleteById(patient.ID));
            Assert.Empty((await patients.QueryPatientsWithPagination(10, 0, new PatientFilter { PatientName = name })).Data);
        }

        [Fact]
        public async Task StatisticsAreRead()
        {
            var exams = new ExamServiceProxy(_web, _config);
            await exams.Create(new Exam { ExamUID = Guid.NewGuid().ToString("N"), Date = DateTimeOffset.Now, StiffnessMedianValue = 55, CAPMedian = 250 });
            var reporting = new ReportingServiceProxy(_web, _config);

            // Statistics hold one row per day, and other tests add exams today too, so the count
            // is at least one, not exactly one.
            Assert.True((await reporting.GetExamStatistics()).Single(s => s.ExamDate.Date == DateTime.Now.Date).ExamCount >= 1);
            // A stiffness median of 55 is reported as 5.5, while the CAP of 250 comes back
            // unscaled.
            Assert.Contains(5.5, await reporting.GetStiffnessStatistics());
            Assert.Contains(250.0, await reporting.GetCapStatistics());
        }

        [Fact]
        public async Task AnExamQueriedByPredicateReachesTheLicenceGate()
        {
            var exams = new ExamServiceProxy(_web, _config);
            var since = DateTimeOffset.Now.AddDays(-7);

            var refusal = await Assert.ThrowsAsync<HttpRequestException>(() => exams.Query(e => e.Date > since && e.IsDeleted == null, true));
            // Without a licence the serialized predicate query is refused, and the refusal text is
            // compared exactly.
            Assert.Equal("no valid license", refusal.Message);
        }

        [Fact]
        public async Task AnExamIsAssignedAndItsChangeArrives()
        {
            var notifications = new NotificationServiceProxy();
            var manager = new ClientServiceManager(_web, _config, notifications);
            var exams = new ExamServiceProxy(_web, _config);
            var uid = Guid.NewGuid().ToString("N");
            var assigned = new TaskCompletionSource<ExamChange>();
            notifications.OnExamChanged += (s, e) =>
            {
                // Other tests change exams on the same service, so only this exam's assignment
                // completes the task.
                if (e.ExamChange.Type == ExamChange.ExamChangeType.PatientAssigned && e.ExamChange.ExamUID == uid)
                    assigned.TrySetResult(e.ExamChange);
            };
            // Connect before assigning, or the change could arrive before anyone is listening.
            await manager.Connect(_service.Url);
            var patients = new PatientServiceProxy(_web, _config);
            var patient = await patients.Create(new Patient { FirstName = "Wang", LastName = "Fang", Code = uid });
            await exams.Create(new Exam { ExamUID = uid, Date = DateTimeOffset.Now, DeviceSerialNumber = "F60001" });

            Assert.True(await exams.AssignToPatient(uid, patient.ID));

            Assert.Equal(patient.ID, (await Within(assigned.Task)).PatientId);
            // The exam was created without a Code and now carries the patient's Code (uid), so
            // assignment copies it onto the exam.
            Assert.Equal(uid, (await exams.GetById(uid)).Code);
            Assert.True(await patients.DeleteById(patient.ID));
        }

        [Fact]
        public async Task ServerSettingsAreSetAndRead()
        {
            var settings = new ConfigurationServiceProxy(_web, _config);
            await settings.Set("Desktop", new System.Collections.Generic.Dictionary<string, object> { ["Reporting.Standard.InstitutionId"] = "H-7" });

            Assert.Equal("H-7", await settings.Get<string>("Reporting.Standard.InstitutionId"));
            // A setting that does not exist reads as default(int), 0, not as an error.
            Assert.Equal(0, await settings.Get<int>("NoSuchSetting"));
        }

        [Fact]
        public async Task AWorklistIsCreatedAndFoundByRange()
        {
            var worklists = new WorklistServiceProxy(_web, _config);
            var created = await worklists.Create(new Worklist { Active = true, TargetDevice = "F60001" });

            var found = await worklists.GetByRange(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), null);

            Assert.Contains(created.Uid, found.Select(w => w.Uid));
            // With only a lower bound an hour ahead, the worklist created now is left out, so the
            // open upper end does not widen the range backwards.
            Assert.DoesNotContain(created.Uid, (await worklists.GetByRange(DateTime.UtcNow.AddHours(1), null, null)).Select(w => w.Uid));
        }

        [Fact]
        public void ARegistrationCodeIsRead()
        {
            var code = new QRCode { Content = "https://ap.clinic-qr.example/r?Id=W42&Name=%E6%9D%8E%E5%9B%9B&Gender=2&BirthDate=1990-05-02&ESPass=P7" };

            // Gender and ESPass are in the URL but come back null: fields outside the chosen
            // options are not filled.
            var payload = new QRCodeService<ParticipationPayload>().ParseMessage(code, QRCodeParseOptions.Participation | QRCodeParseOptions.Name | QRCodeParseOptions.Birth);

            Assert.Equal("W42", payload.Id);
            Assert.Equal("李四", payload.Name);
            Assert.Equal(new DateTime(1990, 5, 2), payload.BirthDate.Value.Date);
            Assert.Null(payload.Gender);
            Assert.Null(payload.ESPass);
        }

        [Fact]
        public void TheFastScoreOfAKnownCase()
        {
            // x = -1.65 + 1.07 ln 50 + 2.66e-8 * 300^3 - 63.3 / 10 = -3.0759; e^x / (1 + e^x) = 0.0441
            Assert.Equal(0.0441, ScoreCaculator.Fast(10, 300, 50).FAST, 4);
        }
    }
}
