using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A local file to read. Name may be given apart from the path (a display name); the extension
    /// and MIME type follow the name.
    /// </summary>
    public class FileProvider : MarshalByRefObject, IFileInfo
    {
        protected readonly FileInfo fileInfo;
        private readonly string name;

        public FileProvider(string fileName)
            : this(new FileInfo(fileName), null)
        {
        }

        public FileProvider(string fileName, string name)
            : this(new FileInfo(fileName), name)
        {
        }

        public FileProvider(FileInfo fileInfo, string name = null)
        {
            this.fileInfo = fileInfo;
            // A null or empty name falls back to the file's own name. Title, Extension and
            // MimeType follow this name, not the path. For new FileProvider("a.tmp", "photo.jpg"),
            // Extension and MimeType come from photo.jpg while FullName still ends in a.tmp.
            this.name = string.IsNullOrEmpty(name) ? fileInfo.Name : name;
        }

        public static IFileProvider FromFile(string fileName)
        {
            return new FileProvider(fileName);
        }

        public string Title { get { return Path.GetFileNameWithoutExtension(this.name); } }
        public string Name { get { return this.name; } }
        public string FullName { get { return this.fileInfo.FullName; } }
        /// <summary>
        /// A plain file links to itself.
        /// </summary>
        public string LinkTarget { get { return this.fileInfo.FullName; } }
        public string Extension { get { return UnixPath.GetExtensionWithoutDot(this.name); } }
        public string MimeType { get { return MimeTypes.MimeTypeByFileName(this.name); } }

        public long Length
        {
            // Gives 0 for a missing file instead of letting FileInfo.Length throw.
            get { return this.Exists ? this.fileInfo.Length : 0; }
        }

        /// <summary>
        /// Asks the file system each time, so a file made after this object is seen.
        /// </summary>
        public bool Exists
        {
            get
            {
                this.fileInfo.Refresh();
                return this.fileInfo.Exists;
            }
        }

        public DateTime CreationTime
        {
            get { return this.fileInfo.CreationTime; }
            set { this.fileInfo.CreationTime = value; }
        }

        public DateTime LastWriteTime
        {
            get { return this.fileInfo.LastWriteTime; }
            set { this.fileInfo.LastWriteTime = value; }
        }

        public DateTime LastAccessTime
        {
            get { return this.fileInfo.LastAccessTime; }
            set { this.fileInfo.LastAccessTime = value; }
        }

        public FileAttributes Attributes
        {
            get { return this.fileInfo.Attributes; }
            set { this.fileInfo.Attributes = value; }
        }

        public FileSystemType FileType { get { return FileSystemType.File; } }
        public bool IsHosted { get { return false; } }
        public virtual bool IsReadOnly { get { return true; } }
        /// <summary>
        /// A provider has no parent or directory; both are always null.
        /// </summary>
        public IDirectoryInfo Parent { get { return null; } }
        public IDirectoryInfo Directory { get { return null; } }
        public IPathService PathUtils { get { return UnixPathUtilsBase.Instance; } }

        public void Refresh()
        {
            this.fileInfo.Refresh();
        }

        public void Delete()
        {
            this.fileInfo.Delete();
        }

        /// <summary>
        /// Nothing is held open here; streams from Open and OpenRead belong to the caller.
        /// </summary>
        public void Dispose()
        {
        }

        public Stream OpenRead(FileOptions options)
        {
            // FileShare.ReadWrite lets the file be read while another writer has it open.
            return new FileStream(this.fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, options);
        }

        /// <summary>
        /// Write creates or truncates the file, ReadWrite needs it to exist.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            switch (access)
            {
                case FileStreamAccess.Write:
                    // FileMode.Create truncates an existing file. While it is open, others may
                    // only read it.
                    return new FileStream(this.fileInfo.FullName, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, options);
                case FileStreamAccess.ReadWrite:
                    return new FileStream(this.fileInfo.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 4096, options);
                // Any other access value opens the file for reading.
                default:
                    return OpenRead(options);
            }
        }
    }

    /// <summary>
    /// A local file to write, and to read back.
    /// </summary>
    public class FileConsumer : FileProvider, IMutableFileInfo
    {
        public FileConsumer(string fileName)
            : base(new FileInfo(fileName))
        {
        }

        public FileConsumer(FileInfo fileInfo)
            : base(fileInfo)
        {
        }

        public override bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Create always truncates or creates, as Open with Write does.
        /// </summary>
        public Stream Create(FileOptions options)
        {
            return Open(FileStreamAccess.Write, options);
        }
    }

    public static class IFileProviderHelper
    {
        public static Stream OpenRead(this IFileProvider This)
        {
            return This.OpenRead(FileOptions.None);
        }

        /// <summary>
        /// A task, not yet started, that copies the file into dest.
        /// </summary>
        public static AsyncTask CopyToAsync(this IFileProvider This, IFileConsumer dest, SyncCompletedHandler completed, object userState)
        {
            // Both streams are closed even when the copy throws. The task returns true only after
            // the whole copy.
            return AsyncTask.NewTask<IFileConsumer>(string.Empty, (task, storage) =>
            {
                using (Stream source = This.OpenRead(FileOptions.SequentialScan))
                using (Stream target = storage.Create(FileOptions.SequentialScan))
                {
                    StreamHelper.CopyTo(source, target);
                }
                return true;
            }, dest, completed, userState);
        }
    }

    public static class IFileConsumerHelper
    {
        public static Stream Create(this IFileConsumer This)
        {
            return This.Create(FileOptions.None);
        }
    }
}
