using System.Diagnostics;
using System.IO;

namespace FibxManager
{
    /// <summary>
    /// Renders PDF through the Ghostscript program ("gs", or the program named by the environment variable GHOSTSCRIPT).
    /// </summary>
    public static class GhostScript
    {
        /// <summary>
        /// The first page of the PDF as a PNG image at 150 dpi.
        /// </summary>
        public static Stream Pdf2Png(Stream pdf)
        {
            var start = new ProcessStartInfo(System.Environment.GetEnvironmentVariable("GHOSTSCRIPT") ?? "gs",
                "-q -dSAFER -dBATCH -dNOPAUSE -dFirstPage=1 -dLastPage=1 -sDEVICE=png16m -r150 -sOutputFile=- -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                var png = new MemoryStream();
                var read = process.StandardOutput.BaseStream.CopyToAsync(png);
                pdf.CopyTo(process.StandardInput.BaseStream);
                process.StandardInput.Close();
                read.Wait();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException($"Ghostscript ended with {process.ExitCode}.");
                png.Position = 0;
                return png;
            }
        }
    }
}
