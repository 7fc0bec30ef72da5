/*
 * Imports one exam archive: it opens the zip, takes the entries it knows by file name, turns the
 * QR code image into text, parses that text into an exam record, saves cropped report images to
 * disk and stores the record through the exam service. Load runs the steps in a fixed order:
 * LoadFibx2Assets fills a Fibx2Assets holder, QRCodeToExam builds the exam from its QR text,
 * SaveReportAssets writes the images, and PersistExam creates or restores the record. Any failure
 * along this path is logged and rethrown, and an exception before SaveReportAssets leaves no files
 * written.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Service;
using ICSharpCode.SharpZipLib.Zip;
using ZXing;

namespace Telvevan.FibroViewLite
{
    public class Fibx2Loader : IExamLoader
    {
        /// <summary>
        /// Holds what one archive yields: re-encoded or cropped image bytes and the decoded QR
        /// text. Each property stays null until a matching entry is read, and a later entry
        /// overwrites an earlier one, so when an archive holds several report sources (image, PDF,
        /// anonymous PDF) the last one in zip order wins. The constants are matched against entry
        /// file names, and some also name the files that SaveTo writes.
        /// </summary>
        private class Fibx2Assets
        {
            internal const string File_ImageReportFile = "ImageReportFile.png";
            internal const string File_ImageReport = "ImageReport.png";
            internal const string File_LegalMention = "LegalMention.png";
            internal const string File_Mesures = "mesures.png";
            internal const string File_ReportPdf = "Report.pdf";
            internal const string File_BModeCapture = "capture.png";
            internal const string File_AnonymousReportPdf = "AnonymousReport.pdf";
            internal const string File_QRCode = "qrcode.png";
            internal const string File_AnonymousQRCode = "anonymousqrcode.png";
            /// <summary>
            /// Only the presence of this entry matters: it enables the anonymous QR code and
            /// anonymous PDF entries, and its content is never read.
            /// </summary>
            internal const string File_AnonymousForm = "ANONYMIZED_FROM";
            internal const string File_Elasto = "elasto.png";

            public byte[] ImageReport { get; internal set; }
            public byte[] BModeCapture { get; internal set; }
            public byte[] Elasto { get; internal set; }
            public byte[] LegalMention { get; internal set; }
            public byte[] Mesures { get; internal set; }
            /// <summary>
            /// Set from qrcode.png or anonymousqrcode.png; when both are read, whichever comes
            /// later in the archive wins.
            /// </summary>
            public string QRCodeContent { get; set; }

            /// <summary>
            /// Creates the folder if needed and writes each non-null image under its fixed name,
            /// replacing any file of that name; a null image writes nothing and leaves a file from
            /// an earlier import in place.
            /// </summary>
            public void SaveTo(string baseDir)
            {
                if (!Directory.Exists(baseDir))
                    Directory.CreateDirectory(baseDir);

                if (ImageReport != null)
                {
                    var f = Path.Combine(baseDir, File_ImageReport);
                    File.WriteAllBytes(f, ImageReport);
                }
                if (LegalMention != null)
                {
                    var f = Path.Combine(baseDir, File_LegalMention);
                    File.WriteAllBytes(f, LegalMention);
                }
                if (Mesures != null)
                {
                    var f = Path.Combine(baseDir, File_Mesures);
                    File.WriteAllBytes(f, Mesures);
                }
                if (BModeCapture != null)
                {
                    var f = Path.Combine(baseDir, File_BModeCapture);
                    File.WriteAllBytes(f, BModeCapture);
                }
                if (Elasto != null)
                {
                    var f = Path.Combine(baseDir, File_Elasto);
                    File.WriteAllBytes(f, Elasto);
                }
            }
        }

        private IServerWorkspace _workspace;
        private Telvevan.FibroViewLite.Client.IExamService _examService;
        private IConfiguration _config;
        private Common.QRCoder.IQRCodeService _qrcoderService;

        private ILogger _log;

        /// <summary>
        /// The workspace, exam service, QR service and configuration are required, and each one
        /// passed as null makes the constructor throw ArgumentNullException.
        /// </summary>
        public Fibx2Loader(ILogger logger, IServerWorkspace workspace, Telvevan.FibroViewLite.Client.IExamService examService, Common.QRCoder.IQRCodeService qrCodeService, IConfiguration config)
        {
            _log = logger;
            _workspace = workspace ?? throw new ArgumentNullException("workspace");
            _examService = examService ?? throw new ArgumentNullException("examService");
            _config = config ?? throw new ArgumentNullException("config");
            _qrcoderService = qrCodeService ?? throw new ArgumentNullException("qrCodeService");
        }

        /// <summary>
        /// Returns the exam built from the archive's QR code, with Source set to the archive's file
        /// name; the bare throw below keeps the original stack trace for the caller after logging.
        /// </summary>
        public async Task<Telvevan.Core.Data.Exam> Load(string fibxFile, string password = null)
        {
            Telvevan.Core.Data.Exam exam = null;
            try
            {
                var assets = LoadFibx2Assets(fibxFile);
                exam = QRCodeToExam(assets.QRCodeContent);

                exam.Source = Path.GetFileName(fibxFile);
                // Prefixes the serial only when there is one and the UID does not already contain it,
                // so importing the same archive twice gives the same key. Example: serial "123", UID
                // "X9" becomes "123_X9".
                if (exam.DeviceSerialNumber != null && !exam.ExamUID.Contains(exam.DeviceSerialNumber))
                    exam.ExamUID = $"{exam.DeviceSerialNumber}_{exam.ExamUID}";


                // HasBModeCaptured is only ever set here, to true when a capture.png entry was
                // read; otherwise it is left untouched.
                if (assets?.BModeCapture != null)
                {
                    exam.HasBModeCaptured = true;
                }

                // The images are saved first, and the record is awaited, so that both are there when
                // the exam is announced and before the import handlers run.
                SaveReportAssets(fibxFile, assets);
                await PersistExam(exam);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                throw;
            }

            return exam;
        }

        /// <summary>
        /// Doubles the slash before each run of digits enclosed in slashes before parsing, so
        /// "a/12/b" becomes "a//12/b". The version reported for that text picks the parser: "3"
        /// gives EsQRCodeV3 and anything else EsQRCode. A null content makes Regex.Replace throw
        /// ArgumentNullException.
        /// </summary>
        private Telvevan.Core.Data.Exam QRCodeToExam(string qrcodeContent)
        {
            var qrcontent = System.Text.RegularExpressions.Regex.Replace(qrcodeContent, @"\/(\d+)\/", @"//$1/");
            if (_qrcoderService.GetVersion(qrcontent) == "3")
            {
                var qrcode3 = _qrcoderService.Parse<Service.EsQRCodeV3>(qrcontent);
                return EsQRCodeV3ToExam(qrcode3);

            }
            else
            {
                var qrcode = _qrcoderService.Parse<Service.EsQRCode>(qrcontent);
                return EsQRCodeToExam(qrcode);
            }
        }

        /// <summary>
        /// Reads the archive once, entry by entry, and fills a Fibx2Assets; throws
        /// FileNotFoundException when the path does not exist. The file is opened read-only with
        /// FileShare.ReadWrite, so it can be read while another process still has it open for
        /// writing. The elasto image is kept only when Server.FibxLoader.SaveMesurementElasto is
        /// true in the configuration.
        /// </summary>
        private Fibx2Assets LoadFibx2Assets(string fibx2File)
        {
            if (!File.Exists(fibx2File))
                throw new FileNotFoundException("fibx file not found: " + fibx2File);

            var saveElasto = _config.GetValue<bool>("Server.FibxLoader.SaveMesurementElasto");

            var assets = new Fibx2Assets();
            using (var stream = new FileStream(fibx2File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var zipFile = new ZipFile(stream);
                // Looked up once before the loop against the full entry name, ignoring case,
                // unlike the switch below, which compares file names exactly; the marker is
                // therefore found even when it comes after the entries it gates.
                var containAnonymousForm = zipFile.FindEntry(Fibx2Assets.File_AnonymousForm, true) > 0;
                foreach (ZipEntry entry in zipFile)
                {
                    if (!entry.IsFile) continue;
                    Stream entryStream = zipFile.GetInputStream(entry);

                    // Manage by file names
                    var file = Path.GetFileName(entry.Name);
                    // Directory entries are skipped and unknown names are ignored; only the file
                    // part of each name is compared, case-sensitively, so "sub/qrcode.png" matches
                    // while "QRCode.png" does not.
                    switch (file)
                    {
                        case Fibx2Assets.File_Elasto:
                            if (!saveElasto || assets.Elasto != null) continue; // only save single elasto
                            assets.Elasto = StreamToBytes(entryStream);
                            break;
                        case Fibx2Assets.File_QRCode:
                            assets.QRCodeContent = ReadQRCodeContent(entryStream, fibx2File);
                            break;
                        case Fibx2Assets.File_AnonymousQRCode:
                            // Without the marker entry the anonymous QR code is skipped, and only
                            // qrcode.png can supply the QR text.
                            if (!containAnonymousForm)
                                continue;
                            assets.QRCodeContent = ReadQRCodeContent(entryStream, fibx2File);
                            break;
                        case Fibx2Assets.File_ImageReportFile:
                        case Fibx2Assets.File_ImageReport:
                            assets.ImageReport = CropImageAsReport(entryStream);
                            // One report image gives two crops; the first Bitmap has consumed the
                            // entry stream, so a fresh input stream is opened for the legal
                            // mention.
                            entryStream = zipFile.GetInputStream(entry);
                            assets.LegalMention = CropImageAsLegalMention(entryStream);
                            break;
                        case Fibx2Assets.File_Mesures:
                            assets.Mesures = CropImageAsReport(entryStream);
                            break;
                        case Fibx2Assets.File_ReportPdf:
                            // The PDF is rendered to an image stream that, unlike the zip entry
                            // stream, can be rewound to 0 for the second crop.
                            var reportPdfStream = FibxManager.GhostScript.Pdf2Png(entryStream);
                            assets.ImageReport = CropImageAsReport(reportPdfStream);
                            reportPdfStream.Position = 0;
                            assets.LegalMention = CropImageAsLegalMention(reportPdfStream);
                            break;
                        case Fibx2Assets.File_AnonymousReportPdf:
                            if (!containAnonymousForm)
                                continue;

                            var anonymousReportPdfStream = FibxManager.GhostScript.Pdf2Png(entryStream);
                            assets.ImageReport = CropImageAsReport(anonymousReportPdfStream);
                            anonymousReportPdfStream.Position = 0;
                            assets.LegalMention = CropImageAsLegalMention(anonymousReportPdfStream);
                            break;
                        case Fibx2Assets.File_BModeCapture:
                            assets.BModeCapture = StreamToBytes(entryStream);
                            break;
                    }
                }
            }

            return assets;
        }

        /// <summary>
        /// Decodes any image format Bitmap accepts and re-encodes it as PNG; an entry that is not a
        /// readable image makes the Bitmap constructor throw, which aborts the whole load.
        /// </summary>
        private byte[] StreamToBytes(Stream input)
        {
            using (var capture = new Bitmap(input))
            using (var ms = new MemoryStream())
            {
                capture.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Uses ExamUID as the key. When a record already exists, the values from this archive are
        /// not written, and the existing record is updated only to clear a deleted mark. Otherwise
        /// the new exam is created.
        /// </summary>
        private async Task PersistExam(Telvevan.Core.Data.Exam exam)
        {
            var existExam = await _examService.GetById(exam.ExamUID);
            if (existExam != null)
            {
                _log.Warning("Duplicated exam found [" + exam.ExamUID + "]");
                if (existExam.IsDeleted == true)
                {
                    _log.Warning("Original exam was deleted, bring it back. [" + exam.ExamUID + "]");
                    // The flag is cleared to null rather than false.
                    existExam.IsDeleted = null;
                    await _examService.Update(existExam);
                }
            }
            else
                await _examService.Create(exam);
        }

        /// <summary>
        /// Builds an exam from a parsed QR code, or returns null for a null code. Text fields have
        /// trailing NUL characters trimmed. The gender letters F and M map to female and male, and
        /// any other letter gives UnSpecified. An exam type text that names no ExamType member
        /// leaves the default value. CAP values are copied only when CAP is enabled, and probe
        /// calibration becomes "OK", "NOT OK", or null when unknown.
        /// </summary>
        private Telvevan.Core.Data.Exam EsQRCodeToExam(EsQRCode esQRCode)
        {
            if (esQRCode == null)
                return null;

            var gender = Gender.UnSpecified;

            if (esQRCode.Gender == 'F')
                gender = Gender.Female;
            else if (esQRCode.Gender == 'M')
                gender = Gender.Male;
            else if (esQRCode.Gender == 'U')
                gender = Gender.UnSpecified;

            ExamType examType;
            Enum.TryParse(TrimZeroEnd(esQRCode.ExamType), out examType);

            var examUID = TrimZeroEnd(esQRCode.ExamUID) ?? string.Empty;
            // ESUID drops every '-' and then turns each '_' into '-': "A1-2_B" becomes "A12-B".
            var esuid = examUID?.Replace("-", string.Empty)?.Replace("_", "-");

            string deviceSerialNumber = null;
            // The serial number is taken only when the UID has more than one character and starts
            // with the device model character: with model 'F', "F123_X" gives "123", the text
            // between the first character and the first '_'.
            if ((examUID?.Length > 1) && (examUID[0] == esQRCode.DeviceModel))
                deviceSerialNumber = examUID.Substring(1).Split(new[] { '_' }).FirstOrDefault();

            var examDate = DateTimeOffset.MinValue;
            // The first run shaped as eight digits, '_', then hh-mm-ss is read as local time in
            // the current culture and converted to UTC; when there is no such run or it is not a
            // valid time, Date stays at DateTimeOffset.MinValue.
            DateTimeOffset.TryParseExact(System.Text.RegularExpressions.Regex.Match(examUID, @"(\d{8}_\d{2}-\d{2}-\d{2})").Value, "yyyyMMdd_HH-mm-ss",
                                        CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal,
                                        out examDate);

            var exam = new Telvevan.Core.Data.Exam
            {
                Code = TrimZeroEnd(esQRCode.Code),
                FirstName = TrimZeroEnd(esQRCode.FirstName),
                LastName = TrimZeroEnd(esQRCode.LastName),
                Gender = gender,
                Height = esQRCode.Height,
                Weight = esQRCode.Weight,
                DateOfBirthValue = TryParseDaysSince2000(esQRCode.BirthDate),
                ExamUID = examUID,
                ESUID = esuid,
                Date = examDate,
                ExamType = examType,
                DeviceSerialNumber = deviceSerialNumber,
                DeviceModel = esQRCode.DeviceModel.ToString(),
                InstitutionName = TrimZeroEnd(esQRCode.Inistitution),
                NumberOfMeasureTotal = esQRCode.TotalMeasureNum,
                NumberOfMeasureValid = esQRCode.ValidMeasureNum,
                ProbeCalibrationStatus = esQRCode.IsProbleCalibrated.HasValue ? (esQRCode.IsProbleCalibrated == true ? "OK" : "NOT OK") : null,
                Operator = TrimZeroEnd(esQRCode.Operator),
                ReferringPhysician = TrimZeroEnd(esQRCode.RefPhysician),
                CAPIQR = esQRCode.IsCapEnabled == true ? esQRCode.CapIQR : null,
                CAPMedian = esQRCode.IsCapEnabled == true ? esQRCode.CapMedian : null,
                StiffnessIQRValue = esQRCode.StiffIQR,
                StiffnessMedianValue = esQRCode.StiffMedian,
                ShearWaveSpeedMedian = esQRCode.SwSpeedMedian.HasValue ? (double?)esQRCode.SwSpeedMedian.Value : null,
                Indication = esQRCode.Indication
            };
            return exam;
        }

        /// <summary>
        /// Uses the same mapping as EsQRCodeToExam for the shared fields, so the two must be kept
        /// in step; the V3 code adds four enhanced-algorithm fields, copied unchanged.
        /// </summary>
        private Telvevan.Core.Data.Exam EsQRCodeV3ToExam(EsQRCodeV3 esQRCode)
        {
            if (esQRCode == null)
                return null;

            var gender = Gender.UnSpecified;

            if (esQRCode.Gender == 'F')
                gender = Gender.Female;
            else if (esQRCode.Gender == 'M')
                gender = Gender.Male;
            else if (esQRCode.Gender == 'U')
                gender = Gender.UnSpecified;

            ExamType examType;
            Enum.TryParse(TrimZeroEnd(esQRCode.ExamType), out examType);

            var examUID = TrimZeroEnd(esQRCode.ExamUID) ?? string.Empty;
            var esuid = examUID?.Replace("-", string.Empty)?.Replace("_", "-");

            string deviceSerialNumber = null;
            if ((examUID?.Length > 1) && (examUID[0] == esQRCode.DeviceModel))
                deviceSerialNumber = examUID.Substring(1).Split(new[] { '_' }).FirstOrDefault();

            var examDate = DateTimeOffset.MinValue;
            DateTimeOffset.TryParseExact(System.Text.RegularExpressions.Regex.Match(examUID, @"(\d{8}_\d{2}-\d{2}-\d{2})").Value, "yyyyMMdd_HH-mm-ss",
                                        CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal,
                                        out examDate);

            var exam = new Telvevan.Core.Data.Exam
            {
                Code = TrimZeroEnd(esQRCode.Code),
                FirstName = TrimZeroEnd(esQRCode.FirstName),
                LastName = TrimZeroEnd(esQRCode.LastName),
                Gender = gender,
                Height = esQRCode.Height,
                Weight = esQRCode.Weight,
                DateOfBirthValue = TryParseDaysSince2000(esQRCode.BirthDate),
                ExamUID = examUID,
                ESUID = esuid,
                Date = examDate,
                ExamType = examType,
                DeviceSerialNumber = deviceSerialNumber,
                DeviceModel = esQRCode.DeviceModel.ToString(),
                InstitutionName = TrimZeroEnd(esQRCode.Inistitution),
                NumberOfMeasureTotal = esQRCode.TotalMeasureNum,
                NumberOfMeasureValid = esQRCode.ValidMeasureNum,
                ProbeCalibrationStatus = esQRCode.IsProbleCalibrated.HasValue ? (esQRCode.IsProbleCalibrated == true ? "OK" : "NOT OK") : null,
                Operator = TrimZeroEnd(esQRCode.Operator),
                ReferringPhysician = TrimZeroEnd(esQRCode.RefPhysician),
                CAPIQR = esQRCode.IsCapEnabled == true ? esQRCode.CapIQR : null,
                CAPMedian = esQRCode.IsCapEnabled == true ? esQRCode.CapMedian : null,
                StiffnessIQRValue = esQRCode.StiffIQR,
                StiffnessMedianValue = esQRCode.StiffMedian,
                ShearWaveSpeedMedian = esQRCode.SwSpeedMedian.HasValue ? (double?)esQRCode.SwSpeedMedian.Value : null,
                Indication = esQRCode.Indication,
                IsEnhancedAlgorithm = esQRCode.IsEnhancedAlgorithm,
                EnhancedCapMean = esQRCode.EnhancedCapMean,
                EnhancedCapSD = esQRCode.EnhancedCapSD,
                EnhancedCapProgress = esQRCode.EnhancedCapProgress
            };
            return exam;
        }

        /// <summary>
        /// The folder is named after the archive file without its extension, under the workspace
        /// content root: "exam42.fibx" gives ContentRoot/exam42. The name comes from the file, not
        /// from ExamUID, so two archives with the same name write into one folder.
        /// </summary>
        private void SaveReportAssets(string fibxFile, Fibx2Assets assets)
        {
            var contentRoot = _workspace.ContentRoot.FullName;
            var examId = Path.GetFileNameWithoutExtension(fibxFile);
            var baseDir = Path.Combine(contentRoot, examId);
            _workspace.EnsureDirectory(baseDir);

            assets.SaveTo(baseDir);
        }


        /// <summary>
        /// Crops the legal mention strip from a report image and returns it as JPEG bytes. Images
        /// wider than 2360 pixels give a 2330 by 200 strip from (30, 2170). Widths from 1600 to
        /// 2360 give a 1598 by 140 strip from (1, 1455). Narrower images give null. Each rectangle
        /// must fit inside the image, or Clone throws.
        /// </summary>
        private static byte[] CropImageAsLegalMention(Stream input)
        {
            const int FibroScanWidth = 2360;
            using (var original = new Bitmap(input))
            {
                var size = original.Size;

                Bitmap cropped = null;
                if (size.Width > FibroScanWidth)
                    cropped = original.Clone(new Rectangle(30, 2170, 2330, 200), original.PixelFormat);
                else if (size.Width >= 1600)
                    cropped = original.Clone(new Rectangle(1, 1455, 1598, 140), original.PixelFormat);

                if (cropped == null)
                    return null;

                using (var stream = new MemoryStream())
                {
                    cropped.Save(stream, ImageFormat.Jpeg);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Crops the report area, choosing the layout by width: over 2360, 1600 to 2360, 831 to
        /// 1599, or 800 to 830 pixels. Narrower images give null.
        /// </summary>
        private static byte[] CropImageAsReport(Stream input)
        {
            const int FibroScanWidth = 2360;
            using (var original = new Bitmap(input))
            {
                var size = original.Size;

                Bitmap cropped = null;
                if (size.Width > FibroScanWidth)
                {
                    // In the wide layout, a 1000 by 350 block at (1200, 820) inside the crop is
                    // then painted white; because the crop starts at (10, 950), that block is the
                    // area from (1210, 1770) of the original.
                    cropped = original.Clone(new Rectangle(10, 950, 2350, 1200), original.PixelFormat);
                    using (var g = Graphics.FromImage(cropped))
                    {
                        g.SetClip(new Rectangle(1200, 820, 1000, 350));
                        g.Clear(Color.White);
                    }
                }
                else if (size.Width >= 1600)
                    cropped = original.Clone(new Rectangle(1, 550, 1598, 816), original.PixelFormat);
                else if (size.Width >= 831)
                    cropped = original.Clone(new Rectangle(1, 1, 831, 290), original.PixelFormat);
                else if (size.Width >= 800)
                    cropped = original.Clone(new Rectangle(1, 280, 798, 400), original.PixelFormat);

                if (cropped == null)
                    return null;

                using (var stream = new MemoryStream())
                {
                    // The output is always JPEG, whatever format the input had.
                    cropped.Save(stream, ImageFormat.Jpeg);
                    return stream.ToArray();
                }
            }
        }

        private string ReadQRCodeContent(Stream input, string file)
        {
            // The entry is read into memory once, so that Spire can read it again after ZXing.
            var image = new MemoryStream();
            input.CopyTo(image);
            image.Position = 0;
            var qrcode = ReadQRCodeWithZXing(image, file);
            image.Position = 0;
            // Spire is tried only when ZXing returns null, which also covers a ZXing exception;
            // null comes back when both fail.
            return qrcode ?? ReadQRCodeWithSpire(image, file);
        }

        /// <summary>
        /// Never throws: a failed decode and an exception are both logged and give null.
        /// </summary>
        private string ReadQRCodeWithZXing(Stream input, string file)
        {
            string qrcode = default;
            try
            {
                using (Bitmap barcodeBitmap = new Bitmap(input))
                {
                    var reader = new BarcodeReader();
                    var decoded = reader.Decode(barcodeBitmap);
                    qrcode = decoded?.Text;
                }
                if (qrcode != null)
                    _log.Info($"Fibx2Loader: QRCode read successfully with ZXing for {file}.");
                else
                    _log.Warning($"Fibx2Loader: cannot read QRCode (null content) with ZXing for {file}.");
            }
            catch (Exception ex)
            {
                _log.Error($"Fibx2Loader: error read QRCode with ZXing for {file}.", ex);
            }

            return qrcode;
        }

        /// <summary>
        /// Returns the first QR code text Spire finds, or null when it finds none or throws.
        /// </summary>
        private string ReadQRCodeWithSpire(Stream input, string file)
        {
            string qrcode = default;
            try
            {
                using (Bitmap barcodeBitmap = new Bitmap(input))
                {
                    var result = Spire.Barcode.BarcodeScanner.Scan(barcodeBitmap, Spire.Barcode.BarCodeType.QRCode);
                    qrcode = result?.FirstOrDefault();
                }
                if (qrcode != null)
                    _log.Info($"Fibx2Loader: QRCode read successfully with Spire.Barcode for {file}.");
                else
                    _log.Warning($"Fibx2Loader: cannot read QRCode (null content) with Spire.Barcode for {file}.");
            }
            catch (Exception ex)
            {
                _log.Error($"Fibx2Loader: error read QRCode with Spire.Barcode for {file}.", ex);
            }

            return qrcode;
        }

        /// <summary>
        /// Removes only trailing NUL characters and maps null to an empty string, so it never
        /// returns null: "AB" followed by two NULs becomes "AB", while NULs inside the text stay.
        /// </summary>
        public string TrimZeroEnd(string str)
        {
            return System.Text.RegularExpressions.Regex.Replace(str ?? string.Empty, @"(\0)+$", string.Empty);
        }

        /// <summary>
        /// Reads the integer's decimal digits as yyyyMMdd and returns the whole days from
        /// Exam._2000, negative for earlier dates; null, or digits that are not a valid date such
        /// as month 13, give null.
        /// </summary>
        private int? TryParseDaysSince2000(int? date)
        {
            DateTime dt;
            if (date != null && DateTime.TryParseExact(date.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return (int)(dt - Exam._2000).TotalDays;
            return null;
        }
    }
}
