using System;
using System.ComponentModel;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    public interface IFileSystemInfoExists
    {
        bool Exists { get; }
    }

    public interface IFileSystemInfoLength
    {
        long Length { get; }
    }

    /// <summary>
    /// A file or folder: its names, times and attributes. Paths are joined and cleaned by PathUtils.
    /// </summary>
    public interface IFileSystemInfo : IFileSystemInfoExists
    {
        string Title { get; }
        string Name { get; }
        string FullName { get; }
        string LinkTarget { get; }
        string Extension { get; }
        DateTime CreationTime { get; set; }
        DateTime LastWriteTime { get; set; }
        DateTime LastAccessTime { get; set; }
        FileAttributes Attributes { get; set; }
        FileSystemType FileType { get; }
        bool IsHosted { get; }
        IDirectoryInfo Parent { get; }
        IPathService PathUtils { get; }
        void Refresh();
        void Delete();
    }

    public interface IDirectoryInfo : IFileSystemInfo
    {
    }

    public interface IMutableDirectoryInfo : IDirectoryInfo
    {
    }

    /// <summary>
    /// A file that can be read. Dispose lets go of what the provider holds (a buffer, a stream).
    /// </summary>
    public interface IFileProvider : IFileSystemInfo, IFileSystemInfoLength, IDisposable
    {
        string MimeType { get; }
        bool IsReadOnly { get; }
        IDirectoryInfo Directory { get; }
        Stream OpenRead(FileOptions options);
    }

    /// <summary>
    /// A file that can be written: Create makes or truncates it.
    /// </summary>
    public interface IFileConsumer : IFileSystemInfo
    {
        Stream Create(FileOptions options);
    }

    /// <summary>
    /// A file of a file system, which opens both ways.
    /// </summary>
    public interface IFileInfo : IFileProvider
    {
        Stream Open(FileStreamAccess access, FileOptions options);
    }

    public interface IMutableFileInfo : IFileInfo, IFileConsumer
    {
    }

    /// <summary>
    /// Path rules of a file system.
    /// </summary>
    public interface IPathService
    {
        string CombineExtension(string name, string extension);
        string ReplaceFileNameInvalidChars(string fileName, char replacement);
    }
}

namespace ZALRELIN.Common
{
    /// <summary>
    /// A stream or file read whole into memory first; progress tells how much is buffered.
    /// </summary>
    public interface IBufferedStream
    {
        StreamBufferedLevel BufferedLevel { get; }
        event ProgressChangedEventHandler BufferedProgressChanged;
    }
}
