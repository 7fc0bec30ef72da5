// Stand-in for Microsoft.Owin.FileSystems (Katana, not served): IFileSystem, IFileInfo and PhysicalFileSystem, which
// looks up request sub-paths below one folder and refuses paths that leave it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Owin.FileSystems
{
    public interface IFileInfo
    {
        long Length { get; }
        string PhysicalPath { get; }
        string Name { get; }
        DateTime LastModified { get; }
        bool IsDirectory { get; }
        Stream CreateReadStream();
    }

    public interface IFileSystem
    {
        bool TryGetFileInfo(string subpath, out IFileInfo fileInfo);
        bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents);
    }

    public class PhysicalFileSystem : IFileSystem
    {
        /// <param name="root">The folder served; a relative path is taken from the current directory.</param>
        public PhysicalFileSystem(string root)
        {
            // A relative root is resolved against the process's current directory here, while
            // Katana's PhysicalFileSystem resolves it against the AppDomain's application base.
            Root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public string Root { get; }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            var path = FullPath(subpath);
            fileInfo = path != null && File.Exists(path) ? new PhysicalFileInfo(new FileInfo(path)) : null;
            return fileInfo != null;
        }

        public bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents)
        {
            var path = FullPath(subpath);
            contents = null;
            if (path == null || !Directory.Exists(path))
                return false;
            contents = new DirectoryInfo(path).EnumerateFileSystemInfos().Select(i => (IFileInfo)new PhysicalFileInfo(i)).ToList();
            return true;
        }

        private string FullPath(string subpath)
        {
            try
            {
                var path = Path.GetFullPath(Path.Combine(Root, (subpath ?? "").TrimStart('/', '\\')));
                return (path + Path.DirectorySeparatorChar).StartsWith(Root, StringComparison.Ordinal) ? path : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private class PhysicalFileInfo : IFileInfo
        {
            private readonly FileSystemInfo _info;

            public PhysicalFileInfo(FileSystemInfo info)
            {
                _info = info;
            }

            public long Length { get { return (_info as FileInfo)?.Length ?? -1; } }
            public string PhysicalPath { get { return _info.FullName; } }
            public string Name { get { return _info.Name; } }
            public DateTime LastModified { get { return _info.LastWriteTimeUtc; } }
            public bool IsDirectory { get { return _info is DirectoryInfo; } }

            public Stream CreateReadStream()
            {
                return new FileStream(_info.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 64 * 1024, true);
            }
        }
    }
}
