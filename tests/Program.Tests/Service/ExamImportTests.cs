/*
 * Drives the running service through its exam import paths and checks the result over HTTP and on
 * disk. Each test builds a zip in memory with Archive, which renders the text from QRText into a
 * QR PNG entry beside the given images. The archive is then handed over either by the upload route
 * or by writing it into the Monitoring folder of the fixture's workspace. Import ends after the
 * request returns, so Stored, the log check and the backup check each poll for up to Wait.
 * LogErrors runs once, when the class is first used, and collects the error-level log events that
 * the corrupt-archive test searches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Microsoft.AspNet.SignalR.Client;
using MsgPack.Serialization;
using Newtonsoft.Json;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Service;
using Xunit;
using ZXing;

namespace Program.Tests.Service
{
    /// <summary>
    /// Exam archives as a device writes them: a zip with the QR code of the exam (its data packed with MessagePack,
    /// in Base32, behind the version in a link) and the report images, reaching the running service.
    /// </summary>
    [Collection("Service")]
    public class ExamImportTests
    {
        /// <summary>
        /// One limit for every poll in this class: the exam lookup, the log events, the hub notice
        /// and the backup files.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(90);
        /// <summary>
        /// A static initializer, so the appender is attached once, on first use of the class, and
        /// keeps events from all tests; readers must therefore filter by their own upload name.
        /// </summary>
        private static readonly MemoryAppender Errors = LogErrors();
        private readonly ServiceFixture _service;

        public ExamImportTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task AnUploadedArchiveBecomesAnExamWithItsReportImages()
        {
            // A random six-digit serial keeps this UID and upload name apart from those of other
            // tests sharing the service.
            var serial = new Random().Next(100000, 999999).ToString();
            // The UID joins the model letter, the serial, a date and a time; the asserts below
            // expect the service to take the serial and the exam date from it.
            var uid = $"F{serial}_20240131_14-05-09";
            // The trailing NUL characters of FirstName are expected back as plain "Ann", and
            // BirthDate packs year, month and day as decimal digits.
            var qr = new EsQRCodeV3
            {
                FirstName = "Ann\0\0", LastName = "Lee", Gender = 'F', BirthDate = 19800302, Code = "P-1", ExamUID = uid,
                StiffMedian = 75, StiffIQR = 9, CapMedian = 250, IsCapEnabled = true, EnhancedCapMean = 240,
                IsEnhancedAlgorithm = true, DeviceModel = 'F', IsProbleCalibrated = true, ExamType = "Liver"
            };
            var name = "upload-" + serial;
            // Version "3" in the text goes with the EsQRCodeV3 serializer; the PDF is the only
            // report entry, and the asserts expect the service to render images from it.
            var archive = Archive(QRText("3", MessagePackSerializer.Get<EsQRCodeV3>().PackSingleObject(qr)),
                new Dictionary<string, byte[]> { ["Report.pdf"] = Pdf(768, 768) });

            // The upload name with its extension becomes the exam's Source and names its folder
            // under Content, as the asserts show.
            var response = await _service.Client.PostAsync($"uploadexamfile/{name}.fibx2", new ByteArrayContent(archive));
            // The route answers the literal text true on acceptance; the stored exam is only
            // looked for afterwards.
            Assert.Equal("true", await response.Content.ReadAsStringAsync());

            var exam = await Stored(uid);
            // One array comparison shows every field on failure: 'F' maps to Gender.Female, the
            // serial comes from the UID, and IsProbleCalibrated true gives the status "OK".
            Assert.Equal(new object[] { "Ann", "Lee", Gender.Female, "P-1", serial, "F", 75, 250, 240, true, "OK", name + ".fibx2" },
                new object[] { exam.FirstName, exam.LastName, exam.Gender, exam.Code, exam.DeviceSerialNumber, exam.DeviceModel,
                    exam.StiffnessMedianValue, exam.CAPMedian, exam.EnhancedCapMean, exam.IsEnhancedAlgorithm, exam.ProbeCalibrationStatus, exam.Source });
            // The birth date is stored as whole days from Exam._2000; the int cast drops any
            // fraction.
            Assert.Equal((int)(new DateTime(1980, 3, 2) - Exam._2000).TotalDays, exam.DateOfBirthValue);
            Assert.Equal(new DateTimeOffset(new DateTime(2024, 1, 31, 14, 5, 9, DateTimeKind.Local)), exam.Date);
            var content = Path.Combine(_service.Workspace, "Content", name);
            Assert.True(File.Exists(Path.Combine(content, "ImageReport.png")));
            Assert.True(File.Exists(Path.Combine(content, "LegalMention.png")));
            // A 768 by 768 point page is expected to give a report image of 1598 by 816 pixels;
            // the bitmap is disposed so the file is not left open.
            using (var report = new Bitmap(Path.Combine(content, "ImageReport.png")))
                Assert.Equal(new Size(1598, 816), report.Size);
        }

        [Fact]
        public async Task AnArchiveDroppedIntoTheMonitoredFolderIsStoredAndTheClientsAreTold()
        {
            // An older (version 2) code whose UID does not begin with the device model: the exam has no serial.
            var uid = "X" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var qr = new EsQRCode { FirstName = "Bo", ExamUID = uid, DeviceModel = 'F', StiffMedian = 51, Gender = 'M' };
            var archive = Archive(QRText("2", MessagePackSerializer.Get<EsQRCode>().PackSingleObject(qr)),
                new Dictionary<string, byte[]> { ["ImageReport.png"] = Png(1600, 1600), ["mesures.png"] = Png(400, 300) });

            using (var connection = new HubConnection(_service.Url))
            {
                var changed = new TaskCompletionSource<ExamChange>();
                // The filter on the UID ignores notices from other imports on the shared service,
                // and TrySetResult keeps the first match without throwing on repeats.
                connection.CreateHubProxy("MessageHub").On<ExamChange>("OnExamChanged", c =>
                {
                    if (c.Exam?.ExamUID == uid)
                        changed.TrySetResult(c);
                });
                await connection.Start();
                // Written only after Start has returned, so the notice for this file cannot arrive
                // before the handler listens.
                File.WriteAllBytes(Path.Combine(_service.Workspace, "Monitoring", uid + ".fibx2"), archive);

                // WhenAny returns whichever task ends first; if that is the delay, no notice came
                // within Wait.
                Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(Wait)));
                Assert.Equal(ExamChange.ExamChangeType.Created, (await changed.Task).Type);
            }
            var exam = await Stored(uid);
            // A null DeviceSerialNumber is what a UID that does not start with the model letter is
            // expected to give.
            Assert.Equal(new object[] { "Bo", Gender.Male, 51, null }, new object[] { exam.FirstName, exam.Gender, exam.StiffnessMedianValue, exam.DeviceSerialNumber });
            var content = Path.Combine(_service.Workspace, "Content", uid);
            Assert.True(File.Exists(Path.Combine(content, "ImageReport.png")));
            Assert.False(File.Exists(Path.Combine(content, "mesures.png")));
        }

        [Fact]
        public async Task ACorruptArchiveIsReportedAndNotStored()
        {
            // A unique name picks this upload's error out of all collected events and names the
            // Content folder that must not appear.
            var name = "corrupt-" + Guid.NewGuid().ToString("N");
            // Snapshot of the exam list, compared after the failed import to show that nothing was
            // added.
            var before = await _service.Client.GetStringAsync("allexams");
            // The body opens with the zip local-file signature, so it looks like an archive but
            // cannot be read as one.
            await _service.Client.PostAsync($"uploadexamfile/{name}.fibx2", new ByteArrayContent(Encoding.ASCII.GetBytes("PK\u0003\u0004 not a zip")));

            var deadline = DateTime.UtcNow + Wait;
            // Polls every 200 ms until an error names this upload or Wait runs out; the assert
            // below then reports the outcome.
            while (!Errors.GetEvents().Any(e => e.RenderedMessage.Contains(name)) && DateTime.UtcNow < deadline)
                await Task.Delay(200);
            Assert.Contains(Errors.GetEvents(), e => e.RenderedMessage.StartsWith("Import of ") && e.RenderedMessage.Contains(name));
            Assert.Equal(before, await _service.Client.GetStringAsync("allexams"));
            Assert.False(Directory.Exists(Path.Combine(_service.Workspace, "Content", name)));
        }

        [Fact]
        public async Task TheDatabaseIsBackedUpIntoTheRawFolder()
        {
            var backups = Path.Combine(_service.Workspace, "Backup");
            var deadline = DateTime.UtcNow + Wait;
            // Backups appear on their own after start; this waits for the first matching file.
            while (Directory.GetFiles(backups, "fibroviewlite.*.db").Length == 0 && DateTime.UtcNow < deadline)
                await Task.Delay(200);
            // First throws if no backup appeared within Wait, failing the test here.
            var backup = Path.GetFileName(Directory.GetFiles(backups, "fibroviewlite.*.db").First());
            Assert.Contains(backup, await _service.Client.GetStringAsync("raw/"));
            // SQLite database files begin with the text "SQLite format 3", so the first 15 bytes
            // show a real database copy.
            Assert.StartsWith("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(backups, backup)), 0, 15));
        }

        /// <summary>
        /// Polls every 200 ms until exambyid lists exactly one exam; once the deadline passes,
        /// Single throws on zero or several, failing the caller.
        /// </summary>
        private async Task<Exam> Stored(string uid)
        {
            var deadline = DateTime.UtcNow + Wait;
            while (true)
            {
                var exams = JsonConvert.DeserializeObject<Exam[]>(await _service.Client.GetStringAsync("exambyid/" + uid));
                if (exams.Length == 1 || DateTime.UtcNow > deadline)
                    return exams.Single();
                await Task.Delay(200);
            }
        }

        private static MemoryAppender LogErrors()
        {
            // Threshold Error keeps only error-level and higher events; BasicConfigurator attaches
            // the appender to the root logger, so the service's logging in this process reaches it
            // too.
            var appender = new MemoryAppender { Threshold = Level.Error };
            BasicConfigurator.Configure(appender);
            return appender;
        }

        /// <summary>The device's text: a link ending in the version and the Base32 payload.</summary>
        internal static string QRText(string version, byte[] payload)
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            var text = new StringBuilder("http://localhost/api/echo/" + version + "/");
            // Reads the payload as a bit stream, 5 bits at a time, each group indexing the
            // 32-letter alphabet; the last group is padded with zero bits and no '=' is added. For
            // the single byte 0xFF, bits 11111 give 31, letter '7', then 111 padded to 11100 gives
            // 28, letter '4', so the text ends "74".
            for (var bit = 0; bit < payload.Length * 8; bit += 5)
            {
                var value = 0;
                for (var i = bit; i < bit + 5; i++)
                    value = value << 1 | (i < payload.Length * 8 ? payload[i / 8] >> (7 - i % 8) & 1 : 0);
                text.Append(alphabet[value]);
            }
            return text.ToString();
        }

        internal static byte[] Archive(string qrText, Dictionary<string, byte[]> images)
        {
            // A 400 by 400 QR image is stored as exam/qrcode.png in the caller's dictionary,
            // replacing any entry of that name.
            var writer = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = { Width = 400, Height = 400 } };
            using (var qr = writer.Write(qrText))
                images["exam/qrcode.png"] = Png(qr);
            var zip = new MemoryStream();
            using (var output = new ZipOutputStream(zip))
            {
                foreach (var image in images)
                {
                    output.PutNextEntry(new ZipEntry(image.Key));
                    output.Write(image.Value, 0, image.Value.Length);
                }
            }
            // Read after the using block, since the zip is only complete once its stream is
            // disposed; MemoryStream.ToArray still works after the stream is closed.
            return zip.ToArray();
        }

        internal static byte[] Png(int width, int height)
        {
            // A blank bitmap of the given size, encoded as PNG and disposed afterwards.
            using (var image = new Bitmap(width, height))
                return Png(image);
        }

        private static byte[] Png(Bitmap image)
        {
            using (var png = new MemoryStream())
            {
                image.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        /// <summary>A blank one-page PDF of the size in points.</summary>
        private static byte[] Pdf(int width, int height) => Encoding.ASCII.GetBytes(
            "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n" +
            $"3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 {width} {height}]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
    }
}
