using System;
using System.ComponentModel;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A read-only file view of a file on the phone. When buffered, the first open reads the file
    /// into one shared buffer that later opens reuse.
    /// </summary>
    public class DeviceFileInfoProvider : MarshalByRefObject, IFileProvider, IBufferedStream, IDisposable
    {
        private IFileManager fileManager;
        private IDeviceFileInfo fileInfo;
        private readonly object syncRoot = new object();
        private bool buffered;
        private StreamProvider bufferedSource;

        public DeviceFileInfoProvider(IFileManager fileManager, IDeviceFileInfo fileInfo, bool buffered = false)
        {
            this.fileManager = fileManager;
            this.fileInfo = fileInfo;
            this.buffered = buffered;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            var b = bufferedSource;
            if (b != null)
            {
                bufferedSource = null;
                b.Dispose();
            }
        }

        public string Title
        {
            get { return fileInfo.Name; }
        }

        public string Name
        {
            get { return fileInfo.Name; }
        }

        public string FullName
        {
            get { return fileInfo.Path; }
        }

        public string LinkTarget
        {
            get { return this.fileInfo.Path; }
        }

        public string Extension
        {
            get
            {
                return UnixPath.GetExtensionWithoutDot(this.fileInfo.Name);
            }
        }

        public long Length
        {
            get { return this.fileInfo.Length; }
        }

        public string MimeType
        {
            get
            {
                return MimeTypes.MimeTypeByFileName(this.fileInfo.Name);
            }
        }

        public DateTime CreationTime
        {
            get { return this.fileInfo.CreationTime; }
            // The setters do nothing, because the device file cannot be changed through this view.
            set { }
        }

        public DateTime LastWriteTime
        {
            get { return this.fileInfo.LastWriteTime; }
            set { }
        }

        public DateTime LastAccessTime
        {
            get 
            {
                var ret = this.LastWriteTime;
                // MinValue means the device reported no write time, so the creation time is used
                // in its place.
                if (ret == DateTime.MinValue)
                {
                    ret = this.CreationTime;
                }

                return ret;
            }
            set { }
        }

        public FileAttributes Attributes
        {
            get { return FileAttributes.Normal; }
            set { }
        }

        public bool Exists
        {
            get { return this.fileInfo != null; }
        }

        public Stream OpenRead(FileOptions options)
        {
            // The lock ensures concurrent first reads create only one shared buffer.
            lock(this.syncRoot)
            {
                StreamProvider buffer = this.bufferedSource;
                if (buffer == null)
                {
                    Stream sourceStream = this.fileManager.Open(this.fileInfo.Path, FileStreamAccess.Read, options);

                    // Write-through or sequential-scan requests skip the full buffer. Sequential
                    // and write-through requests get the raw device stream, and other unbuffered
                    // opens get a 4 KB read buffer.
                    if (!this.buffered ||
                        (options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) != 0)
                    {
                        return (options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) != 0 ? 
                            sourceStream :
                            new BufferedStream(sourceStream, 4096);
                    }

                    Stream s = FullBufferedStream.Buffered(sourceStream, options);
                    IBufferedStreamHelper.AddBufferedProgressHandler(s, OnBufferedProgressChanged);
                    // The provider owns the buffer, and Dispose releases it.
                    this.bufferedSource = buffer = new StreamProvider(s, true);
                }

                // Each call gets its own stream over the shared buffer.
                return buffer.OpenRead(options);
            }
        }

        protected void OnBufferedProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressChangedEventHandler handler = this.BufferedProgressChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public void Refresh()
        {
        }

        public void Delete()
        {
            this.fileManager.Delete(this.fileInfo.Path);
        }

        public IPathService PathUtils
        {
            get { return UnixPathUtilsBase.Instance; }
        }


        public event ProgressChangedEventHandler BufferedProgressChanged;

        public StreamBufferedLevel BufferedLevel
        {
            get
            {
                return this.buffered ? StreamBufferedLevel.Full : StreamBufferedLevel.None;
            }
        }


        public FileSystemType FileType
        {
            get { return FileSystemType.File; }
        }

        public IDirectoryInfo Parent
        {
            get { return null; }
        }

        public IDirectoryInfo Directory
        {
            get { return null; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsHosted
        {
            get { return false; }
        }

        public void CopyTo(IMutableFileInfo destFileInfo, bool overwrite)
        {
            if (!overwrite && destFileInfo.Exists)
            {
                throw new IOException("The destination file already exists.");
            }

            using (Stream wrStream = IFileConsumerHelper.Create(destFileInfo))
            using (Stream rdStream = this.OpenRead(FileOptions.SequentialScan))
            {
                // The read uses SequentialScan, so copying streams straight from the device and
                // never fills the shared buffer.
                StreamHelper.CopyTo(rdStream, wrStream);
            }
        }
    }
}
