/*
 * Adapts a device media item to the file-system interfaces, once as a source and once as a target.
 * DeviceFileProvider is a read-only source: its properties forward to the media and its setters
 * discard values. Its OpenRead either returns the media's own stream or, when buffered, wraps that
 * stream once in a full buffer that later reads share. DeviceFileConsumer is a writable target
 * whose Create, OpenRead and Open all forward to the media's Open with the matching access. Both
 * delete by calling the media's Delete and then Save.
 */
namespace ZALRELIN.Device
{
	using System;
	using System.IO;
	using ZALRELIN.Common;
    using System.ComponentModel;
    using System.Collections.Generic;

    public class DeviceFileProvider: MarshalByRefObject, IFileProvider
    {
        IFileMedia sourceMedia;
        bool buffered;
        /// <summary>
        /// Cached full-buffer provider. It is created by the first buffered OpenRead and reused by
        /// every later call until Dispose clears it; OpenRead reads and sets it under syncRoot.
        /// </summary>
        StreamProvider bufferedSource;
        /// <summary>
        /// Optional directory that Name prefixes with Path.Combine; null or empty leaves Name bare.
        /// </summary>
        string dir;
        private readonly object syncRoot = new object();

        public DeviceFileProvider(IFileMedia media, bool buffered = false)
        {
            this.sourceMedia = media;
            this.buffered = buffered;
        }

        public DeviceFileProvider(IFileMedia media, string dir, bool buffered = false)
        {
            this.sourceMedia = media;
            this.dir = dir;
            this.buffered = buffered;
        }

        ~DeviceFileProvider() {
            Dispose(false);
        }
        
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs from both Dispose and the finalizer; the field is cleared before disposing, so a
        /// second call finds null and does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            StreamProvider s = this.bufferedSource;
            if (s != null) {
                this.bufferedSource = null;
                s.Dispose();
            }
        }

        #region IFileSystemObject interface members

        public string Title
		{
			get { return this.sourceMedia.Title; }
		}

		public string Name
        {
			// Builds a file name from the media title, with characters invalid in file names
			// replaced by spaces. If the title has no extension of its own, or one that differs
			// case-sensitively from Extension, an extension is combined in: the one mapped from
			// MimeType when Extension is empty, otherwise Extension itself. Example: title "a.MP3"
			// with Extension "mp3" differs by case, so "mp3" is combined in. An empty result falls
			// back to FileName, and dir is prefixed last.
			get { 
                string name = string.Empty;
                if (string.IsNullOrEmpty(name)) {
                    string titleExtension = UnixPath.GetExtensionWithoutDot(this.sourceMedia.Title);
                    string mediaExtension= sourceMedia.Extension;
                    if (string.IsNullOrEmpty(titleExtension) || !string.Equals(titleExtension, mediaExtension) )
                    {
                       string ext = Common.MimeTypes.ExtensionByMimeType(sourceMedia.MimeType);
                       if (!string.IsNullOrEmpty(ext) && string.IsNullOrEmpty(mediaExtension) )
                       {
                           name = this.PathUtils.CombineExtension(this.PathUtils.ReplaceFileNameInvalidChars(sourceMedia.Title, ' '), ext);
                       }
                       else {
                           name = this.PathUtils.CombineExtension(this.PathUtils.ReplaceFileNameInvalidChars(sourceMedia.Title, ' '), mediaExtension);
                       }
                    }
                    else
                    {
                       name = this.PathUtils.ReplaceFileNameInvalidChars(sourceMedia.Title,' ');
                    }
                    if (string.IsNullOrEmpty(name))
                        name = this.sourceMedia.FileName;

                   if (!string.IsNullOrEmpty(this.dir))
                       name = Path.Combine(this.dir, name);
                } 
                
                return name; 
            }
		}

        public string FullName
        {
            get { return sourceMedia.Path; }	
        }

        public string LinkTarget
        {
            get { return this.sourceMedia.Path; }
        }

        public string Extension
        {
            get {
                return this.sourceMedia.Extension;
            }
        }

        public long Length
        {
            get { return this.sourceMedia.Size; }
        }

        public string MimeType
        {
            get { return this.sourceMedia.MimeType; }
        }

        public DateTime CreationTime
		{
            get { return sourceMedia.AddedTime; }
            // This setter and the other time and attribute setters discard the value, so
            // assignments never reach the media.
            set { }
		}

        public DateTime LastWriteTime
		{
            get { return sourceMedia.ModifiedTime; }
            set { }
		}

        public DateTime LastAccessTime
        {
            // Falls back to AddedTime when ModifiedTime is DateTime.MinValue, which is treated as
            // unset.
            get {
                DateTime val = sourceMedia.ModifiedTime;
                if (val == DateTime.MinValue)
                    val = sourceMedia.AddedTime;
                return val;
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
            // False for a null media; otherwise ItemExists decides, and a media that also
            // implements IFileSystemInfoExists can turn a true result into false through its own
            // Exists.
            get { 
                bool val = sourceMedia != null && IDataItemHelper.ItemExists(this.sourceMedia);
                if (val) {
                    IFileSystemInfoExists infoExists = this.sourceMedia as IFileSystemInfoExists;
                    if (infoExists != null)
                        val = infoExists.Exists;
                }
                return val;
            }
        }

		public bool IsHosted 
		{
			get { return false; }
		}
        #endregion

        public Stream OpenRead(FileOptions options) {
            // The lock makes sure the shared buffer is created only once under concurrent reads.
            // Once bufferedSource is set, every call reads through it, whatever options it passes.
            lock (this.syncRoot)
            {
                StreamProvider s = this.bufferedSource;
                if (s == null)
                {
                    Stream stream = this.sourceMedia.Open(FileStreamAccess.Read, options);
                    if (stream != null)
                    {
                        // Unbuffered providers, and any request with WriteThrough or
                        // SequentialScan, get a stream that is not cached: the raw media stream
                        // when either flag is set, otherwise the media stream wrapped in a
                        // BufferedStream. Example: a buffered provider opened with SequentialScan
                        // returns the raw stream and leaves bufferedSource null.
                        if (!this.buffered
                            || (options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) != 0)
                        {
                            if ((options & (FileOptions.WriteThrough | FileOptions.SequentialScan)) == 0)
                                return new System.IO.BufferedStream(stream);
                            else
                                return stream;
                        }
                        // Buffered path: the whole media stream is wrapped once, its progress is
                        // relayed through BufferedProgressChanged, and the wrapper is kept so that
                        // later reads share it.
                        Common.FullBufferedStream source = Common.FullBufferedStream.Buffered(stream, options);
                        Common.IBufferedStreamHelper.AddBufferedProgressHandler(source, this.OnBufferedProgressChanged);

                        this.bufferedSource = s = new StreamProvider(source, true);
                    }
                    else
                    {
                        // A media that yields no stream makes OpenRead return null, so callers
                        // must check the result.
                        return null;
                    }
                }

                return s.OpenRead(options);
            }
        }

        protected void OnBufferedProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var h = this.BufferedProgressChanged;
            if (h != null)
                h(sender, e);
        }

		public void Refresh()
		{
            return;
		}

		#region DeleteMethod
		/// <summary>
		/// Deletion takes two calls on the media: Delete, then Save with null arguments.
		/// </summary>
		public void Delete()
		{
            this.sourceMedia.Delete();
            this.sourceMedia.Save(null, null);
		}
		#endregion

		public IPathService PathUtils
		{
			get { return UnixPathUtilsBase.Instance;  }
		}

        /// <summary>
        /// Reflects only the constructor flag, even for reads that bypassed the buffer through
        /// WriteThrough or SequentialScan.
        /// </summary>
        public StreamBufferedLevel BufferedLevel
        {
            get
            {
                if (this.buffered)
                    return StreamBufferedLevel.Full;
                else
                    return StreamBufferedLevel.None;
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

        /// <summary>
        /// Throws IOException when the destination exists and overwrite is false. The destination
        /// is created before the source is opened, and SequentialScan makes the read skip the full
        /// buffer unless one is already cached.
        /// </summary>
        public void CopyTo(IMutableFileInfo destFileInfo, bool overwrite)
        {
            if (!overwrite && destFileInfo.Exists)
                throw new IOException("The destination file already exists.");
            using (Stream destStream = destFileInfo.Create())
            {
                using (Stream refStream = this.OpenRead(FileOptions.SequentialScan))
                {
                    StreamHelper.CopyTo(refStream, destStream);                
                }
            }
        }

        /// <summary>
        /// Raised only for progress of the full buffer built by a buffered OpenRead, with the
        /// buffer's own sender passed on.
        /// </summary>
        public event ProgressChangedEventHandler BufferedProgressChanged;

    }

    /// <summary>
    /// Writable counterpart bound to a destination media. Unlike the provider, its Name is the
    /// media's FileName unchanged.
    /// </summary>
    public class DeviceFileConsumer : MarshalByRefObject, IFileConsumer
    {
        IFileMedia destMedia;

        public DeviceFileConsumer(IFileMedia media)
        {
            this.destMedia = media;
        }

        #region IFileSystemObject interface members
  
        public string Title
        {
            get { return this.destMedia.Title; }
        }

        public string Name
        {
            get { return this.destMedia.FileName; }
        }

        public string FullName
        {
            get { return this.destMedia.Path; }
        }

        public string LinkTarget
        {
            get { return this.destMedia.Path; }
        }

        public string Extension
        {
            get
            {
                return this.destMedia.Extension;
            }
        }

        public long Length
        {
            get { return this.destMedia.Size; }
        }

        public string MimeType
        {
            get { return this.destMedia.MimeType; }
        }

        public DateTime CreationTime
        {
            get { return this.destMedia.AddedTime; }
            set { }
        }

        public DateTime LastWriteTime
        {
            get { return this.destMedia.ModifiedTime; }
            set { }
        }

        public DateTime LastAccessTime
        {
            get
            {
                DateTime val = this.destMedia.ModifiedTime;
                if (val == DateTime.MinValue)
                    val = this.destMedia.AddedTime;
                return val;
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
            get
            {
                // Reports existing only for the NewItem and ExistItem states; any other state, for
                // example RemoveItem, gives false.
                return this.destMedia != null && (this.destMedia.ItemState == DataItemState.NewItem || this.destMedia.ItemState == DataItemState.ExistItem);
            }
        }

        public bool IsHosted
        {
            get { return false; }
        }

        #endregion

        public FileSystemType FileType
        {
            get { return FileSystemType.File; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Explicit implementation lets the interface's IDirectoryInfo Parent and the public
        /// IMutableDirectoryInfo Parent coexist; both return null.
        /// </summary>
        IDirectoryInfo IFileSystemInfo.Parent
        {
            get { return null; }
        }

        public IMutableDirectoryInfo Parent
        {
            get { return null; }
        }

        public IDirectoryInfo Directory
        {
            get { return null; }
        }

        public void Refresh()
        {
        }

        public IPathService PathUtils
        {
            get { return UnixPathUtilsBase.Instance; }
        }

        public void Delete()
        {
            this.destMedia.Delete();
            this.destMedia.Save(null, null);
        }

        /// <summary>
        /// Create, OpenRead and Open differ only in the access they pass to the media's Open.
        /// </summary>
        public Stream Create(FileOptions options)
        {
            return this.destMedia.Open(FileStreamAccess.Write, options);
        }

        public Stream OpenRead(FileOptions options)
        {
            return this.destMedia.Open(FileStreamAccess.Read, options);
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            return this.destMedia.Open(access, options);
        }
    }
}
