/*
 * A file-monitor plugin. For an exam whose Source names a file in the server workspace's
 * monitoring folder, it streams that file over FTP to the configured server under the same name,
 * using the configured credentials. It then reads the server's response before logging and calling
 * back.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.FibroViewLite.Plugin;

namespace FTPUploadPlugin
{
    /// <summary>
    /// Uploads each exam archive saved into the monitoring folder to the FTP server of the settings
    /// "Plugin.FTPUpload.*".
    /// </summary>
    public class FTPUpload : IPlugin, IPluginMetaDataProvider
    {
        public static PluginMetaData Meta => new PluginMetaData
        {
            ID = "FTPUpload",
            Description = "Upload exam files to an FTP server",
            Enabled = true,
            EventType = PluginEventType.Exam_FileMonitor
        };

        public PluginMetaData Get() => Meta;

        public async Task OnExecute(PluginContext context, Action<object> callback)
        {
            var config = context.Configuration;
            // A disabled setting or an exam without a Source returns with no upload and no
            // callback.
            if (!config.GetValue<bool>("Plugin.FTPUpload.Enabled") || string.IsNullOrEmpty(context.Exam?.Source))
                return;

            var file = Path.Combine(context.Container.Resolve<IServerWorkspace>().MonitoringRoot.FullName, context.Exam.Source);
            var request = (FtpWebRequest)WebRequest.Create($"{config.GetStringValue("Plugin.FTPUpload.Server").TrimEnd('/')}/{context.Exam.Source}");
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(config.GetStringValue("Plugin.FTPUpload.Username"),
                config.GetStringValue("Plugin.FTPUpload.Password"), config.GetStringValue("Plugin.FTPUpload.Domain"));
            // The request stream is closed before the response is awaited, which lets
            // FtpWebRequest finish the transfer.
            using (var source = File.OpenRead(file))
            using (var target = await request.GetRequestStreamAsync())
                await source.CopyToAsync(target);
            // A failed transfer throws here and out of OnExecute, so the callback is skipped.
            using (await request.GetResponseAsync())
                context.Log.Info($"FTPUpload: {file} uploaded.");
            callback?.Invoke(null);
        }
    }
}
