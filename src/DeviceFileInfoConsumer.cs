using System;
using System.ComponentModel;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Exposes a file on a device through a file manager as both provider and consumer. With
    /// buffering on, writes can share one fully buffered stream.
    /// </summary>
    public class DeviceFileInfoConsumer : MarshalByRefObject, IFileConsumer, IFileProvider, IBufferedStream, IDisposable
    {
        private readonly Object syncRoot = new Object();
        private IFileManager fileManager;
        private IDeviceFileInfo fileInfo;
        private Boolean buffered;
        /// <summary>
        /// Created lazily by the first buffered Create and owned by this object until Dispose.
        /// </summary>
        private StreamConsumer bufferedSource = null;

        public DeviceFileInfoConsumer(IFileManager fileManager, IDeviceFileInfo fileInfo, Boolean buffered = false)
        {
            this.fileManager = fileManager;
            this.fileInfo = fileInfo;
            this.buffered = buffered;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The field is read into a local and cleared before disposing, so the stream is
            // disposed once even if Dispose is entered again.
            StreamConsumer source = bufferedSource;
            if (source != null)
            {
                bufferedSource = null;
                source.Dispose();
            }
        }

        #region IFileSystemInfo Members

        public String Title { get { return fileInfo.Name; } }
        public String Name { get { return fileInfo.Name; } }
        public String FullName { get { return fileInfo.Path; } }
        public String LinkTarget { get { return fileInfo.Path; } }

        public String Extension
        {
            get
            {
                return UnixPath.GetExtensionWithoutDot(fileInfo.Name);
            }
        }

        public Int64 Length { get { return fileInfo.Length; } }

        public String MimeType
        {
            get
            {
                return MimeTypes.MimeTypeByFileName(fileInfo.Name);
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return fileInfo.CreationTime;
            }
            set
            { 
                // Cannot Set Value
            }
        }

        public DateTime LastWriteTime
        {
            get
            {
                return fileInfo.LastWriteTime;
            }
            set
            { 
                // Cannot Set Value
            }
        }

        /// <summary>
        /// Falls back to the creation time when the write time is unset, since the device info has
        /// no access time.
        /// </summary>
        public DateTime LastAccessTime
        {
            get
            {
                DateTime time = fileInfo.LastWriteTime;
                if (time == DateTime.MinValue)
                    time = fileInfo.CreationTime;
                return time;
            }
            set
            { 
                // Cannot Set Value
            }
        }

        public FileAttributes Attributes
        {
            get
            {
                return FileAttributes.Normal;
            }
            set
            { 
                // Cannot Set Value
            }
        }

        #endregion

        #region IFileSystemInfoExists Members

        public Boolean Exists
        {
            // Only checks that file info was supplied; it does not ask the device whether the file
            // is present.
            get { return (fileInfo != null); }
        }

        #endregion

        public Stream Create(FileOptions options)
        {
            lock (syncRoot)
            {
                StreamConsumer source = bufferedSource;
                if (source == null)
                {
                    Stream stream = fileManager.Open(fileInfo.Path, FileStreamAccess.Write, options);
                    // WriteThrough or SequentialScan bypass buffering and return the raw device
                    // stream. Other unbuffered writes get a 4096-byte BufferedStream.
                    if (!buffered || ((options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) != 0))
                        return ((options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) != 0) ? stream : new BufferedStream(stream, 4096);
                    // The first buffered Create opens the device stream and wraps it once. Later
                    // calls reuse it through StreamConsumer instead of reopening the path.
                    Stream bufferedStream = FullBufferedStream.Buffered(stream, options);
                    IBufferedStreamHelper.AddBufferedProgressHandler(bufferedStream, OnBufferedProgressChanged);
                    bufferedSource = source = new StreamConsumer(bufferedStream, true);
                }
                return source.Create(options);
            }
        }

        protected void OnBufferedProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler handler = BufferedProgressChanged;
            if (handler != null)
                handler(sender, e);
        }

        public void Refresh()
        {
        }

        public bool IsHosted
        {
            get { return false; }
        }

        public void Delete()
        {
            fileManager.Delete(fileInfo.Path);
        }

        #region IFileSystemObject Members

        public IPathService PathUtils { get { return UnixPathUtilsBase.Instance; } }

        #endregion

        #region IBufferedStream Members

        public event ProgressChangedEventHandler BufferedProgressChanged;

        public StreamBufferedLevel BufferedLevel
        {
            get { return buffered ? StreamBufferedLevel.Full : StreamBufferedLevel.None; }
        }

        #endregion

        #region IFileInfo Members

        public FileSystemType FileType { get { return FileSystemType.File; } }

        public IDirectoryInfo Parent { get { return null; } }

        public IDirectoryInfo Directory { get { return null; } }

        public Boolean IsReadOnly { get { return false; } }

        public Stream OpenRead(FileOptions options)
        {
            return fileManager.Open(fileInfo.Path, FileStreamAccess.Read, options);
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return fileManager.Open(fileInfo.Path, access, options);
        }

        #endregion
    }
}
