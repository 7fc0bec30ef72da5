using System.IO;

namespace Telvevan.Core
{
    /// <summary>
    /// The service's workspace under one root folder: configuration and licence, database, exam contents,
    /// raw backups, the client's publish folder, reports, and the folder monitored for exam files.
    /// </summary>
    public class ServerWorkspace : IServerWorkspace
    {
        private readonly ILogger _log;
        private readonly DirectoryInfo _root;

        public ServerWorkspace(ILogger log, string rootPath)
        {
            _log = log;
            _root = Directory.CreateDirectory(rootPath);
            _log.Info($"Server workspace at '{_root.FullName}'.");
        }

        public DirectoryInfo ConfigRoot => GetFolder("Config");
        public DirectoryInfo DatabaseRoot => GetFolder("Database");
        public DirectoryInfo ContentRoot => GetFolder("Content");
        public DirectoryInfo BackupRoot => GetFolder("Backup");
        public DirectoryInfo PublishRoot => GetFolder("Publish");
        public DirectoryInfo ReportRoot => GetFolder("Reports");
        public DirectoryInfo MonitoringRoot => GetFolder("Monitoring");

        public DirectoryInfo GetFolder(string name) => Directory.CreateDirectory(Path.Combine(_root.FullName, name));

        public void EnsureDirectory(string path) => Directory.CreateDirectory(path);
    }

    /// <summary>
    /// The desktop's workspace under one root folder: settings, report templates, and the viewer's images ("us").
    /// </summary>
    public class ClientWorkspace : IClientWorkspace
    {
        private readonly DirectoryInfo _root;

        public ClientWorkspace(string rootPath)
        {
            _root = Directory.CreateDirectory(rootPath);
        }

        public DirectoryInfo ConfigRoot => GetFolder("Config");
        public DirectoryInfo TemplateRoot => GetFolder("Templates");

        public DirectoryInfo GetFolder(string name) => Directory.CreateDirectory(Path.Combine(_root.FullName, name));

        public void EnsureDirectory(string path) => Directory.CreateDirectory(path);
    }
}
