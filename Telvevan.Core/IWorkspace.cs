using System.IO;

namespace Telvevan.Core
{
    /// <summary>
    /// The folder a program keeps its files in.
    /// </summary>
    public interface IWorkspace
    {
        /// <summary>
        /// The named sub-folder of the workspace, created when missing.
        /// </summary>
        DirectoryInfo GetFolder(string name);

        void EnsureDirectory(string path);
    }

    /// <summary>
    /// The service's workspace and its folders.
    /// </summary>
    public interface IServerWorkspace : IWorkspace
    {
        DirectoryInfo ConfigRoot { get; }
        DirectoryInfo DatabaseRoot { get; }
        DirectoryInfo ContentRoot { get; }
        DirectoryInfo BackupRoot { get; }
        DirectoryInfo PublishRoot { get; }
        DirectoryInfo ReportRoot { get; }
        DirectoryInfo MonitoringRoot { get; }
    }

    /// <summary>
    /// The desktop's workspace: its settings and its report templates.
    /// </summary>
    public interface IClientWorkspace : IWorkspace
    {
        DirectoryInfo ConfigRoot { get; }
        DirectoryInfo TemplateRoot { get; }
    }
}
