// Stand-in for Microsoft.Owin.StaticFiles.ContentTypes (Katana, not served): the content type of a file by its
// extension, from a table that derived providers may extend.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    public interface IContentTypeProvider
    {
        bool TryGetContentType(string subpath, out string contentType);
    }

    public class FileExtensionContentTypeProvider : IContentTypeProvider
    {
        public FileExtensionContentTypeProvider()
        {
            // Only a short table: Katana's provider maps far more extensions, so types it knows,
            // such as .mp3 or .webm, give false here.
            Mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { ".htm", "text/html" }, { ".html", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
                { ".json", "application/json" }, { ".map", "application/json" }, { ".xml", "text/xml" }, { ".txt", "text/plain" },
                { ".log", "text/plain" }, { ".csv", "text/csv" }, { ".png", "image/png" }, { ".jpg", "image/jpeg" },
                { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" }, { ".bmp", "image/bmp" }, { ".svg", "image/svg+xml" },
                { ".ico", "image/x-icon" }, { ".pdf", "application/pdf" }, { ".zip", "application/zip" },
                { ".woff", "application/font-woff" }, { ".woff2", "font/woff2" }, { ".ttf", "application/octet-stream" },
                { ".eot", "application/vnd.ms-fontobject" }, { ".mp4", "video/mp4" }, { ".exe", "application/octet-stream" },
                { ".dll", "application/x-msdownload" }, { ".msi", "application/octet-stream" }, { ".sql", "text/plain" },
                { ".db", "application/octet-stream" }
            };
        }

        /// <summary>Extension (with its dot) to content type.</summary>
        public IDictionary<string, string> Mappings { get; private set; }

        public virtual bool TryGetContentType(string subpath, out string contentType)
        {
            var extension = Path.GetExtension(subpath ?? "");
            contentType = null;
            return extension.Length > 0 && Mappings.TryGetValue(extension, out contentType);
        }
    }
}
