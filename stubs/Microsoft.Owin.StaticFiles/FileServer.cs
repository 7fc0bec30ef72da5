// Stand-in for Microsoft.Owin.StaticFiles (Katana, not served): FileServerOptions, UseFileServer and its middleware,
// which serves the files below RequestPath from a file system, with default files and directory listings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace Microsoft.Owin.StaticFiles
{
    public class FileServerOptions
    {
        public FileServerOptions()
        {
            RequestPath = PathString.Empty;
            DefaultFilesOptions = new DefaultFilesOptions();
            StaticFileOptions = new StaticFileOptions();
        }

        public PathString RequestPath { get; set; }
        public IFileSystem FileSystem { get; set; }
        public bool EnableDefaultFiles { get; set; }
        public bool EnableDirectoryBrowsing { get; set; }
        public DefaultFilesOptions DefaultFilesOptions { get; private set; }
        public StaticFileOptions StaticFileOptions { get; private set; }
    }

    public class DefaultFilesOptions
    {
        public DefaultFilesOptions()
        {
            DefaultFileNames = new List<string> { "default.htm", "default.html", "index.htm", "index.html" };
        }

        /// <summary>Files tried, in order, for a request to a folder.</summary>
        public IList<string> DefaultFileNames { get; set; }
    }

    public class StaticFileOptions
    {
        public StaticFileOptions()
        {
            ContentTypeProvider = new FileExtensionContentTypeProvider();
        }

        public IContentTypeProvider ContentTypeProvider { get; set; }

        /// <summary>When true, files of unknown type are sent as DefaultContentType; else they are not served.</summary>
        public bool ServeUnknownFileTypes { get; set; }
        public string DefaultContentType { get; set; }
    }

    public class FileServerMiddleware : OwinMiddleware
    {
        private readonly FileServerOptions _options;
        private readonly IFileSystem _fileSystem;

        public FileServerMiddleware(OwinMiddleware next, FileServerOptions options) : base(next)
        {
            _options = options;
            _fileSystem = options.FileSystem ?? new PhysicalFileSystem(".");
        }

        public override async Task Invoke(IOwinContext context)
        {
            var request = context.Request;
            PathString subpath;
            if ((request.Method == "GET" || request.Method == "HEAD") && request.Path.StartsWithSegments(_options.RequestPath, out subpath))
            {
                IEnumerable<IFileInfo> contents;
                IFileInfo file;
                if (_fileSystem.TryGetDirectoryContents(subpath.Value, out contents))
                {
                    var defaultFile = !_options.EnableDefaultFiles ? null : _options.DefaultFilesOptions.DefaultFileNames
                        .Select(name => contents.FirstOrDefault(c => !c.IsDirectory && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
                        .FirstOrDefault(c => c != null);
                    if (defaultFile != null || _options.EnableDirectoryBrowsing)
                    {
                        if (!request.Path.Value.EndsWith("/", StringComparison.Ordinal))
                        {
                            context.Response.StatusCode = 301;
                            context.Response.Headers.Set("Location", request.PathBase.Add(request.Path).ToUriComponent() + "/" + request.QueryString.ToUriComponent());
                            return;
                        }
                        if (defaultFile != null && await TrySendFile(context, defaultFile))
                            return;
                        if (_options.EnableDirectoryBrowsing)
                        {
                            await SendListing(context, contents);
                            return;
                        }
                    }
                }
                else if (_fileSystem.TryGetFileInfo(subpath.Value, out file) && await TrySendFile(context, file))
                {
                    return;
                }
            }
            await Next.Invoke(context);
        }

        private async Task<bool> TrySendFile(IOwinContext context, IFileInfo file)
        {
            var staticOptions = _options.StaticFileOptions;
            string contentType;
            if (!staticOptions.ContentTypeProvider.TryGetContentType(file.Name, out contentType))
            {
                if (!staticOptions.ServeUnknownFileTypes)
                    return false;
                contentType = staticOptions.DefaultContentType ?? "application/octet-stream";
            }
            // No ETag and no conditional or Range handling, so every GET gets a full 200, where
            // Katana's StaticFileMiddleware can answer 304 or 206.
            var response = context.Response;
            response.StatusCode = 200;
            response.ContentType = contentType;
            response.ContentLength = file.Length;
            response.Headers.Set("Last-Modified", file.LastModified.ToString("r", CultureInfo.InvariantCulture));
            if (context.Request.Method == "HEAD")
                return true;
            using (var stream = file.CreateReadStream())
                await stream.CopyToAsync(response.Body);
            return true;
        }

        private static Task SendListing(IOwinContext context, IEnumerable<IFileInfo> contents)
        {
            var path = WebUtility.HtmlEncode(context.Request.PathBase.Add(context.Request.Path).Value);
            var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Index of " + path + "</title></head><body><h1>Index of " + path + "</h1><ul>");
            foreach (var item in contents.OrderBy(c => !c.IsDirectory).ThenBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
            {
                var name = item.Name + (item.IsDirectory ? "/" : "");
                html.Append("<li><a href=\"" + Uri.EscapeDataString(item.Name) + (item.IsDirectory ? "/" : "") + "\">" + WebUtility.HtmlEncode(name) + "</a>");
                if (!item.IsDirectory)
                    html.Append(" " + item.Length.ToString(CultureInfo.InvariantCulture) + " bytes, " + item.LastModified.ToString("u", CultureInfo.InvariantCulture));
                html.Append("</li>");
            }
            html.Append("</ul></body></html>");
            var data = Encoding.UTF8.GetBytes(html.ToString());
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.ContentLength = data.Length;
            return context.Request.Method == "HEAD" ? Task.CompletedTask : context.Response.WriteAsync(data);
        }
    }
}

namespace Owin
{
    public static class FileServerExtensions
    {
        /// <summary>
        /// Registers this single middleware, where Katana's UseFileServer chains
        /// DefaultFilesMiddleware, DirectoryBrowserMiddleware and StaticFileMiddleware.
        /// </summary>
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            return app.Use(typeof(FileServerMiddleware), options);
        }
    }
}
