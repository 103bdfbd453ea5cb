using System.Drawing;
using System.IO;
using System.Security.Authentication;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's file system. Paths are full device paths.
    /// </summary>
    public interface IFileManager
    {
        Stream Open(string path, FileStreamAccess access, FileOptions options);

        bool Exists(string path);

        void Delete(string path);

        IAsyncTask PutFile(string destPath, IFileProvider source, SyncCompletedHandler completed, object userState);

        IAsyncTask GetFile(string deviceFile, IFileConsumer dest, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// Unlike GetFile, GetThumbnail takes the destination before the device file.
        /// </summary>
        IAsyncTask GetThumbnail(IFileConsumer dest, string deviceFile, Size resolution, SyncCompletedHandler completed, object userState);

        string GetFileHash(string path, HashAlgorithmType algorithm);
    }

    /// <summary>
    /// A file on the device as the file manager reports it.
    /// </summary>
    public interface IDeviceFileInfo
    {
        string Name { get; }
        string Path { get; }
        long Length { get; }
        System.DateTime CreationTime { get; }
        System.DateTime LastWriteTime { get; }
    }

    /// <summary>
    /// An entry of a device file listing.
    /// </summary>
    public interface IDeviceFileSystemInfo : IFileSystemInfo, IMobileItemSync
    {
    }

    /// <summary>
    /// IDeviceFileInfo2 and IDeviceDirectoryInfo add no members; only their type tells files from
    /// directories.
    /// </summary>
    public interface IDeviceFileInfo2 : IDeviceFileSystemInfo
    {
    }

    public interface IDeviceDirectoryInfo : IDeviceFileSystemInfo
    {
    }

    /// <summary>
    /// The Add methods return the entry they added.
    /// </summary>
    public interface IDeviceFileInfoList : System.Collections.Generic.IList<IDeviceFileSystemInfo>, IMobileListSync
    {
        IDeviceFileInfo2 AddFile(string fullFileName);

        IDeviceDirectoryInfo AddDirectory(string fullDirectoryName);

        IDeviceFileSystemInfo AddLink(string name, string target, FileSystemType fileType, FileLinkType linkType);

        IDeviceFileSystemInfo Find(string path);
    }
}
