/*
 * Drives the plugins of the running service from the shared fixture. Each test switches plugin
 * settings through the config API, raises an event by a notification, a plugin-manager call, an
 * exam upload or a file drop, and polls with a deadline for the effect. Services come from the web
 * app's own Autofac scope, so tests reach the same instances the service uses. The finally blocks
 * switch plugins off again, since the fixture and the static ReportProcessor.PrintedReports
 * outlive a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ESCloudServer;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using MsgPack.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Program.Tests.Service;
using Telerik.Reporting.Processing;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Plugin;
using Telvevan.FibroViewLite.Service;
using Xunit;

namespace Program.Tests.Plugins
{
    /// <summary>
    /// The plugins as the running service joins them, on its own moments, with the ES Cloud and FTP stand-ins on loopback.
    /// </summary>
    [Collection("Service")]
    public class PluginTests
    {
        /// <summary>
        /// This is the upper bound for each polling loop; the loops stop at the deadline without
        /// failing and leave the check to the assertions after them.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        private readonly ServiceFixture _service;

        public PluginTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task AutoPrintPrintsOnTheEventsItsSettingsAllow()
        {
            var template = Path.Combine(_service.Workspace, "exam.trdp");
            File.WriteAllText(template, "template");
            var notification = Resolve<INotificationService>();
            string created = Uid(), published = Uid(), disabled = Uid();
            try
            {
                // With new exams on and published reports off, only the Created event should
                // print.
                await Set(("Plugin.AutoPrint.Enabled", true), ("ReportTemplate", template),
                    ("Plugin.AutoExport.OptionsNewExam", true), ("Plugin.AutoExport.OptionsReportPublished", false));
                await notification.Notify(new ExamChange { Type = ExamChange.ExamChangeType.Created, Exam = new Exam { ExamUID = created } });
                await notification.Notify(new ExamChange { Type = ExamChange.ExamChangeType.ReportPublished, ExamUID = published });
                // Only created is awaited here; that the published event did not print is checked
                // by the sequence at the end.
                await Printed(created);

                // With the options swapped, the ReportPublished event prints and the Created one
                // for the same uid must not.
                await Set(("Plugin.AutoExport.OptionsNewExam", false), ("Plugin.AutoExport.OptionsReportPublished", true));
                await notification.Notify(new ExamChange { Type = ExamChange.ExamChangeType.Created, Exam = new Exam { ExamUID = published } });
                await notification.Notify(new ExamChange { Type = ExamChange.ExamChangeType.ReportPublished, ExamUID = published });
                await Printed(published);

                await Set(("Plugin.AutoPrint.Enabled", false));
                await notification.Notify(new ExamChange { Type = ExamChange.ExamChangeType.ReportPublished, ExamUID = disabled });
                await Set(("Plugin.AutoPrint.Enabled", true));
                await notification.Notify(new ExamChange { Type = ExamChange.ExamChangeType.ReportPublished, ExamUID = published });
                // Waits for a second report of published, which only the last event can give, as
                // the disabled phase must print nothing.
                await Printed(published, 2);
                // PrintedReports is static and holds other tests' reports too, so it is filtered
                // to this test's uids; a third published entry or any disabled entry fails here.
                Assert.Equal(new[] { created, published, published }, ReportProcessor.PrintedReports
                    .Select(p => (string)p.ReportSource.Parameters.Single(a => a.Name == "ExamUid").Value)
                    .Where(uid => uid == created || uid == published || uid == disabled));
                // The report source is a UriReportSource pointing at the template file set under
                // ReportTemplate.
                Assert.Equal(template, ((Telerik.Reporting.UriReportSource)ReportProcessor.PrintedReports.Last().ReportSource).Uri);
            }
            finally
            {
                await Set(("Plugin.AutoPrint.Enabled", false));
            }
        }

        [Fact]
        public async Task AnExamSyncCallsTheUploadUrl()
        {
            using (var cloud = new StandInESCloud(ServiceFixture.FreePort()))
            {
                var uploadUrl = $"{cloud.Url}upload?exam={Uid()}";
                var results = new List<object>();
                try
                {
                    await Set(("Plugin.ESCloud.Enabled", true));
                    await Resolve<IPluginManager>().ExecuteEventType(PluginEventType.ExamSync, new Exam(), results.Add,
                        new Dictionary<string, object> { ["uploadUrl"] = uploadUrl });
                }
                finally
                {
                    await Set(("Plugin.ESCloud.Enabled", false));
                }
                Assert.Equal(new[] { uploadUrl.Substring(cloud.Url.Length - 1) }, cloud.Requests);
                // The plugin reports the call's outcome through the callback as one ApiResponse
                // whose Value is true.
                Assert.Equal(true, ((ApiResponse<object>)results.Single()).Value);
            }
        }

        [Fact]
        public async Task AnImportedExamWhoseCodeTheESCloudKnowsGetsItsPatientCreatedAndAssigned()
        {
            var code = "ES" + Uid();
            using (var cloud = new StandInESCloud(ServiceFixture.FreePort()))
            {
                cloud.Add(new JObject { ["ID"] = 7001, ["FirstName"] = "王小明", ["ReferenceCode"] = code });
                Exam exam, again;
                try
                {
                    await Set(("Plugin.ESCloud.Enabled", true), ("Plugin.ESCloud.UrlPatientInfo", cloud.Url + "patientinfo"));
                    exam = await Import(code, e => e.PatientId != null);
                    // The cloud's record changed: a later exam of the code updates the same patient.
                    cloud.Add(new JObject { ["ID"] = 7001, ["FirstName"] = "Wang Ming", ["ReferenceCode"] = code });
                    // Waits for an exam with the new first name, which shows that the second
                    // lookup's record reached the service.
                    again = await Import(code, e => e.PatientId != null && e.FirstName == "Ming");
                }
                finally
                {
                    await Set(("Plugin.ESCloud.Enabled", false));
                }
                // The patient is found by ESCloudID and deleted before the assertions, so a
                // failing assertion still leaves no test patient behind.
                var patient = JsonConvert.DeserializeObject<Patient[]>(await _service.Client.GetStringAsync("allpatients")).Single(p => p.ESCloudID == code);
                await _service.Client.GetStringAsync($"deletepatientbyid/{patient.ID}");
                // An earlier test's import may still ask for its own code.
                Assert.Equal(2, cloud.Requests.Count(r => r == "/patientinfo/" + code));
                // The cloud ID becomes the patient code, and Wang Ming is split into last and
                // first name; both exams name the one patient, so the second import updated it
                // rather than adding another.
                Assert.Equal(new object[] { "7001", "Wang", "Ming", patient.ID.ToString(), patient.ID.ToString() },
                    new object[] { patient.Code, patient.LastName, patient.FirstName, exam.PatientId, again.PatientId });
            }
        }

        [Fact]
        public async Task BindExamPatientAssignsAStoredExamToThePatientOfItsCode()
        {
            var code = "B" + Uid();
            // The patient is created through the API first, so the plugin has a stored patient to
            // find by its code.
            var created = await _service.Client.PostAsync("createpatient", ServiceFixture.Json(new Patient { Code = code, FirstName = "Bea" }));
            var patient = JsonConvert.DeserializeObject<Patient>(await created.Content.ReadAsStringAsync());
            try
            {
                await Set(("Plugin.BindExamPatient.Enabled", true));
                Assert.Equal(patient.ID.ToString(), (await Import(code, e => e.PatientId != null)).PatientId);
            }
            finally
            {
                await Set(("Plugin.BindExamPatient.Enabled", false));
                await _service.Client.GetStringAsync($"deletepatientbyid/{patient.ID}");
            }
        }

        [Fact]
        public async Task WithTheESCloudDisabledNothingIsAskedAndThePatientSearchEndsWithoutAResult()
        {
            using (var cloud = new StandInESCloud(ServiceFixture.FreePort()))
            {
                await Set(("Plugin.ESCloud.Enabled", false), ("Plugin.ESCloud.UrlPatientInfo", cloud.Url + "patientinfo"));
                var results = new List<object>();
                // With the plugin disabled, the call must end without a callback, so results stays
                // empty.
                await Resolve<IPluginManager>().ExecuteFirstEventType(PluginEventType.Exam_QueryDataSerivce, new Exam { Code = "C1" },
                    results.Add, new Dictionary<string, object> { ["ESCloudID"] = "C1" });
                Assert.Empty(results);
                Assert.Empty(cloud.Requests);
            }
        }

        [Fact]
        public async Task AnArchiveSavedIntoTheMonitoredFolderIsUploadedToTheFtpServer()
        {
            // An in-process FTP server on loopback serves this folder to anonymous users, so each
            // upload lands in a file the test can read.
            var root = Directory.CreateDirectory(Path.Combine(_service.Workspace, "ftp")).FullName;
            var port = ServiceFixture.FreePort();
            var services = new Microsoft.Extensions.DependencyInjection.ServiceCollection()
                .Configure<DotNetFileSystemOptions>(o => o.RootPath = root)
                .Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = port; })
                .AddFtpServer(builder => builder.UseDotNetFileSystem().EnableAnonymousAuthentication());
            // The provider is left undisposed: disposing it races with the server's closing connections.
            var ftp = services.BuildServiceProvider().GetRequiredService<IFtpServerHost>();
            await ftp.StartAsync(CancellationToken.None);
            var name = Uid() + ".fibx2";
            try
            {
                await Set(("Plugin.FTPUpload.Enabled", true), ("Plugin.FTPUpload.Server", $"ftp://127.0.0.1:{port}/"),
                    ("Plugin.FTPUpload.Username", "anonymous"), ("Plugin.FTPUpload.Password", "test@example.org"));
                var file = Path.Combine(_service.Workspace, name);
                File.WriteAllText(file, "exam archive");
                // Writing elsewhere and moving the file in lets the monitored folder see it whole
                // rather than part-written.
                File.Move(file, Path.Combine(_service.Workspace, "Monitoring", name));
                var uploaded = Path.Combine(root, name);
                var deadline = DateTime.UtcNow + Wait;
                // Polls until the upload exists with all 12 bytes of "exam archive", since the
                // file may appear before its content is complete.
                while (!(File.Exists(uploaded) && new FileInfo(uploaded).Length == 12) && DateTime.UtcNow < deadline)
                    await Task.Delay(200);
                Assert.Equal("exam archive", File.ReadAllText(uploaded));
            }
            finally
            {
                await Set(("Plugin.FTPUpload.Enabled", false));
                await ftp.StopAsync(CancellationToken.None);
            }
        }

        /// <summary>Uploads an archive of a new exam with the code, and waits until the stored exam is as asked.</summary>
        private async Task<Exam> Import(string code, Func<Exam, bool> until)
        {
            // The X prefix and a fresh GUID give each import its own exam uid.
            var uid = "X" + Uid();
            var qr = new EsQRCode { FirstName = "Bo", ExamUID = uid, DeviceModel = 'F', Code = code, Gender = 'M' };
            // The archive carries the QR record, packed with MessagePack, in its QR text and adds
            // a 1600 by 1600 ImageReport.png.
            var archive = ExamImportTests.Archive(ExamImportTests.QRText("2", MessagePackSerializer.Get<EsQRCode>().PackSingleObject(qr)),
                new Dictionary<string, byte[]> { ["ImageReport.png"] = ExamImportTests.Png(1600, 1600) });
            (await _service.Client.PostAsync($"uploadexamfile/{uid}.fibx2", new ByteArrayContent(archive))).EnsureSuccessStatusCode();
            var deadline = DateTime.UtcNow + Wait;
            while (true)
            {
                var exam = JsonConvert.DeserializeObject<Exam[]>(await _service.Client.GetStringAsync("exambyid/" + uid)).SingleOrDefault();
                // && binds before ||, so the loop returns once a matching exam is stored, or at
                // the deadline with whatever was read, which may be null.
                if (exam != null && until(exam) || DateTime.UtcNow > deadline)
                    return exam;
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// This gives 32 hex digits without hyphens.
        /// </summary>
        private static string Uid() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// Reads the WebApp's private _scope field by reflection and resolves from that Autofac
        /// scope.
        /// </summary>
        private T Resolve<T>() =>
            ((ILifetimeScope)typeof(WebApp).GetField("_scope", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service.App)).Resolve<T>();

        /// <summary>Sets the service's settings as its clients do.</summary>
        private async Task Set(params (string Key, object Value)[] settings)
        {
            // The tuples become one JSON object of keys and values; a repeated key makes
            // ToDictionary throw.
            var response = await _service.Client.PostAsync("api/config/set/plugins", ServiceFixture.Json(settings.ToDictionary(s => s.Key, s => s.Value)));
            // Any non-success status throws, so a rejected setting fails the test at once.
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Polls the static PrintedReports until count reports carry examUid as a parameter value,
        /// or the deadline passes; it never fails by itself.
        /// </summary>
        private static async Task Printed(string examUid, int count = 1)
        {
            var deadline = DateTime.UtcNow + Wait;
            while (ReportProcessor.PrintedReports.Count(p => p.ReportSource.Parameters.Any(a => examUid.Equals(a.Value))) < count && DateTime.UtcNow < deadline)
                await Task.Delay(100);
        }
    }
}
