/*
 * Presents a single photo as a read-only file. Names and timestamps come from the IPhoto, while
 * length, MIME type, read-only flag and the content come from the wrapped IFileInfo. OpenRead
 * either returns a direct stream, or, when buffering is enabled, builds one fully buffered
 * StreamProvider on first use and serves every later read from it. That shared provider is created
 * under a lock and released by Dispose or the finalizer. Setters for times and attributes throw
 * NotSupportedException, and Delete acts on the IPhoto rather than on the file system.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Localization;
namespace ZALRELIN.Device.Base.Photos
{
    //------------------------------------------------------------------------------
    // class IOSPhotoFileProvider
    //------------------------------------------------------------------------------
    internal class IOSPhotoFileProvider : IFileProvider
    {
        private IPhoto sourceMedia;
        private IFileInfo fileInfo;
        private IFileManager fileManager;
        /// <summary>
        /// When true, and the first read's options allow it, OpenRead caches the whole content in
        /// one shared buffered provider; BufferedLevel reports this flag.
        /// </summary>
        private bool buffered;
        /// <summary>
        /// Guards creation of bufferedSource so concurrent OpenRead calls end up sharing a single
        /// provider.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Created lazily by the first buffered OpenRead and owned by this object; it is null until
        /// then and again after disposal.
        /// </summary>
        private StreamProvider bufferedSource;

        public IOSPhotoFileProvider(IPhoto media,
            IFileManager fileManager,
            IFileInfo fileInfo,
            bool buffered = false)
        {
            sourceMedia = media;
            this.fileInfo = fileInfo;
            this.buffered = buffered;
            this.fileManager = fileManager;
        }

        ~IOSPhotoFileProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the shared provider if one was created. The field is cleared before disposing
        /// it, so a second call does nothing. The disposing flag is not checked, so the finalizer
        /// takes the same path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            var source = bufferedSource;
            if (source != null)
            {
                bufferedSource = null;
                source.Dispose();
            }
        }
        #region IFileInfo Members

        public string Title
        {
            get { return sourceMedia.Title; }
        }

        public string Name
        {
            get
            {
                // Builds a display file name from the photo title, with characters invalid in a
                // file name replaced by spaces, followed by a dot and Extension.
                return
                    PathUtils.ReplaceFileNameInvalidChars(sourceMedia.Title, ' ') +
                    '.' +
                    Extension;
            }
        }

        public string FullName
        {
            get { return fileInfo.FullName; }
        }

        public string LinkTarget
        {
            get { return sourceMedia.Path; }
        }

 
        public string Extension
        {
            // Prefers the underlying file's extension and falls back to the photo's own when that
            // one is null or empty.
            get { return string.IsNullOrEmpty(fileInfo.Extension) ? sourceMedia.Extension : fileInfo.Extension; }
        }

        public long Length
        {
            get { return fileInfo.Length; }
        }

        public string MimeType
        {
            get { return fileInfo.MimeType; }
        }

        public DateTime CreationTime
        {
            get { return sourceMedia.AddedTime; }
            set { throw new NotSupportedException(); }
        }

        public DateTime LastWriteTime
        {
            get { return sourceMedia.ModifiedTime; }
            set { throw new NotSupportedException(); }
        }

        public DateTime LastAccessTime
        {
            get
            {
                // A modification time of DateTime.MinValue is treated as unset, so the added time
                // is reported instead.
                var modifiedTime = sourceMedia.ModifiedTime;
                if (modifiedTime == DateTime.MinValue)
                    modifiedTime = sourceMedia.AddedTime;
                return modifiedTime;
            }
            set { throw new NotSupportedException(); }
        }

        public FileAttributes Attributes
        {
            get { return FileAttributes.Normal; }
            set { throw new NotSupportedException(); }
        }

        public bool Exists
        {
            get
            {
                // Only photos in the Read or Fake state count. For those, the photo's path is also
                // checked through the file manager, so a null photo or any other state reports
                // false without touching storage.
                bool exists = (sourceMedia != null) &&
                    ((sourceMedia.ItemState == DataItemState.Read) || (sourceMedia.ItemState == DataItemState.Fake));
                if (exists)
                    exists = fileManager.Exists(sourceMedia.Path);

                return exists;
            }
        }

        public bool IsHosted
        {
            get { return fileInfo.IsHosted; }
        }

        public Stream OpenRead(FileOptions options)
        {
            lock (syncRoot)
            {
                var source = bufferedSource;
                if (source == null)
                {
                    var stream = fileInfo.Open(FileStreamAccess.Read, options);
                    // Only the call that creates the provider checks these flags. Once
                    // bufferedSource exists, every later call reads through it, whatever options
                    // it passes.
                    if (buffered && ((options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) == 0))
                    {
                        var fullBufferedStream = FullBufferedStream.Buffered(stream, options);
                        // Progress reported by the buffered stream is re-raised through
                        // BufferedProgressChanged with its original sender.
                        IBufferedStreamHelper.AddBufferedProgressHandler(fullBufferedStream, OnBufferedProgressChanged);
                        // Stored so that later reads reuse the same buffered data instead of
                        // opening the file again.
                        bufferedSource = source = new StreamProvider(fullBufferedStream, true);
                    }
                    else
                    {
                        // Direct reads get a 4096-byte BufferedStream unless write-through or
                        // sequential access was requested, in which case the raw stream is
                        // returned.
                        if ((options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) == 0)
                            return new BufferedStream(stream, 4096);
                        return stream;
                    }
                }

                return source.OpenRead(options);
            }
        }


        protected void OnBufferedProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The delegate is copied to a local so an unsubscribe between the check and the call
            // cannot cause a null invocation.
            var handler = BufferedProgressChanged;
            if (handler != null)
                handler(sender, e);
        }

        public event ProgressChangedEventHandler BufferedProgressChanged;

        public void Refresh()
        {
        }

        public void Delete()
        {
            // Deletion goes through the photo object: it is marked deleted and then saved with
            // null arguments.
            sourceMedia.Delete();
            sourceMedia.Save(null, null);
        }
        #endregion

        #region IFileSystemInfo Members

        public IPathService PathUtils
        {
            // Paths are handled with Unix rules regardless of the host platform.
            get { return UnixPathUtilsBase.Instance; }
        }

        #endregion
        #region IBufferedStream Members

        public StreamBufferedLevel BufferedLevel
        {
            get { return buffered ? StreamBufferedLevel.Full : StreamBufferedLevel.None; }
        }

        #endregion
        #region IFileSystemObject Members

        public FileSystemType FileType
        {
            get { return FileSystemType.File; }
        }

        #endregion
        #region IMutableFileInfo Members


        public IDirectoryInfo Parent
        {
            get { throw new NotSupportedException(); }
        }

        public IDirectoryInfo Directory
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsReadOnly
        {
            get { return fileInfo.IsReadOnly; }
        }

        public void CopyTo(IMutableFileInfo destFileInfo, bool overwrite)
        {
            // Throws if the destination exists and overwrite is false. The copy uses a
            // SequentialScan read, which skips full buffering unless a buffered provider was
            // already created by an earlier read.
            if (!overwrite && destFileInfo.Exists)
                throw new IOException("The destination file already exists.");
            using (var destStream = destFileInfo.Create())
            using (var sourceStream = this.OpenRead(FileOptions.SequentialScan))
                StreamHelper.CopyTo(sourceStream, destStream);
        }
        #endregion
    }
}
