// Stand-in for Telerik Reporting's report processor. Rendering and printing are a renderer and a device, which are
// not rebuilt: the document is one page listing the template and the parameter values (PDF, or a JPEG picture for
// "IMAGE"), and a print is recorded in PrintedReports instead of being sent to a printer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;

namespace Telerik.Reporting.Processing
{
    public delegate Stream CreateStream(string name, string extension, Encoding encoding, string mimeType);

    public class RenderingResult
    {
        public byte[] DocumentBytes { get; set; }
        public Exception[] Errors { get; set; } = new Exception[0];
        public bool HasErrors => Errors.Length > 0;
    }

    /// <summary>A print asked of the processor: the report, the printer settings and the document that would have been printed.</summary>
    public class PrintedReport
    {
        public ReportSource ReportSource { get; set; }
        public PrinterSettings PrinterSettings { get; set; }
        public byte[] Document { get; set; }
    }

    public class ReportProcessor
    {
        private static readonly List<PrintedReport> Printed = new List<PrintedReport>();

        /// <summary>Every print asked of any processor in this process, oldest first.</summary>
        public static IList<PrintedReport> PrintedReports
        {
            get { lock (Printed) return Printed.ToList(); }
        }

        public PrintController PrintController { get; set; }

        /// <summary>Renders the report as "PDF"; an unknown format or a missing template gives a result with errors.</summary>
        public RenderingResult RenderReport(string format, ReportSource reportSource, Hashtable deviceInfo)
        {
            try
            {
                if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException("Rendering format not supported: " + format);
                return new RenderingResult { DocumentBytes = Pdf(Describe(reportSource, out _)) };
            }
            catch (Exception e)
            {
                return new RenderingResult { Errors = new[] { e } };
            }
        }

        /// <summary>Renders the report as "IMAGE" (one JPEG page) into the stream that createStream returns.</summary>
        public bool RenderReport(string format, ReportSource reportSource, Hashtable deviceInfo, CreateStream createStream, out string documentName)
        {
            documentName = null;
            if (!string.Equals(format, "IMAGE", StringComparison.OrdinalIgnoreCase)) return false;
            var lines = Describe(reportSource, out documentName);
            var stream = createStream(documentName, "jpeg", null, "image/jpeg");
            using (var bitmap = new Bitmap(827, 1169))
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 11))
            {
                g.Clear(Color.White);
                for (int i = 0; i < lines.Count; i++) g.DrawString(lines[i], font, Brushes.Black, 50, 50 + 20 * i);
                bitmap.Save(stream, ImageFormat.Jpeg);
            }
            return true;
        }

        /// <summary>Renders the report and records the print; a report that can't be rendered throws.</summary>
        public void PrintReport(ReportSource reportSource, PrinterSettings printerSettings)
        {
            var result = RenderReport("PDF", reportSource, null);
            if (result.HasErrors) throw result.Errors[0];
            lock (Printed) Printed.Add(new PrintedReport { ReportSource = reportSource, PrinterSettings = printerSettings, Document = result.DocumentBytes });
        }

        private static List<string> Describe(ReportSource reportSource, out string name)
        {
            var uri = (reportSource as UriReportSource)?.Uri;
            if (string.IsNullOrEmpty(uri)) throw new ArgumentException("The report source names no template.");
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, uri);
            if (!File.Exists(path)) throw new FileNotFoundException("Report template not found: " + path, path);
            name = Path.GetFileNameWithoutExtension(path);
            var lines = new List<string> { "Report " + name };
            lines.AddRange(reportSource.Parameters.Select(p => p.Name + ": " + p.Value));
            return lines;
        }

        /// <summary>A one-page PDF with the lines in the standard Helvetica font.</summary>
        private static byte[] Pdf(IList<string> lines)
        {
            var text = new StringBuilder("BT /F1 11 Tf 50 790 Td 16 TL");
            foreach (var line in lines)
            {
                var escaped = new string(line.Select(c => c > 255 ? '?' : c).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                text.Append(" (").Append(escaped).Append(") Tj T*");
            }
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.GetEncoding("iso-8859-1").GetBytes(pdf.ToString());
        }
    }
}
