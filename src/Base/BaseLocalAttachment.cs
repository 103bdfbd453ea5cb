using System;
using System.IO;
using System.Drawing;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 绝大多数附件内容相同
    /// </summary>
    public class BaseLocalAttachment<T> : BaseAttachment<T>, IAttachment, IFileMedia, IThumbnailMedia, IThumbnailImage
        where T : BaseLocalAttachmentRecord, new()
    {
        public BaseLocalAttachment(){}
        public BaseLocalAttachment(T record) : base(record) { }
        public BaseLocalAttachment(string title, string fileName, string mimeType, MediaType mediaType)
        {
            Record.From(title, fileName, mimeType, mediaType);
        }

        /// <summary>
        /// Reads the local file when it exists and otherwise falls back to the stored data, which
        /// may return null.
        /// </summary>
        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            if (!File.Exists(LocalPath))
            {
                return OpenData(mode, options);
            }

            var helper = new FileMediaHelper(this.FileName, LocalPath, MimeType);
            return helper.Open(mode, options);
        }

        #region IFileMedia 成员

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            IAsyncTask task;
            // The same priority as Open: the local file first, then the data, which may return a
            // null task.
            if (File.Exists(Record.localpath))
            {
                var helper = new FileMediaHelper(Record.localpath, Record.mimeType);
                task = helper.Get(storage, completed, userState);
            }
            else
            {
                task = GetData(storage, completed, userState);
            }
            return task;
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            string destPath = LocalPath;
            var helper = new FileMediaHelper(this.FileName, destPath, Record.mimeType);
            // OnPut is combined ahead of the caller's handler, so it runs first and the file size
            // is updated before the caller sees completion.
            return helper.PutSync(source, new SyncCompletedHandler(OnPut) + completed, userState);
        }

        private void OnPut(object sender, SyncCompletedEventArgs e)
        {
            if (e.IsSuccessCompleted)
            {
                // OnPut reads Record.localpath, while Put writes to LocalPath; a subclass
                // overriding LocalPath can make these two paths differ.
                var fileinfo = new FileInfo(Record.localpath);
                if (fileinfo.Exists)
                {
                    Record.fileSize = fileinfo.Length;
                }
            }
        }

        #endregion

        #region IThumbnailMedia 成员

        public virtual IAsyncTask GetThumbnail(IFileConsumer destStream, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Returns null when neither the thumbnail nor the local file exists.
            if (File.Exists(Record.localthumb))
            {
                // 优先使用缩略图，然后使用原始图
                var helper = new FileMediaHelper(Record.localthumb, Record.mimeType);
                return helper.GetThumbnail(destStream, resolution, completed, userState);
            }
            else if (File.Exists(Record.localpath))
            {
                var helper = new FileMediaHelper(Record.fileName, Record.localpath, Record.mimeType);
                return helper.GetThumbnail(destStream, resolution, completed, userState);
            }
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider sourceStream, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tries the thumbnail file, then the original, but only for pictures. Returns null
        /// otherwise.
        /// </summary>
        public virtual System.Drawing.Image GetThumbnailImage(Size resolution)
        {
            System.Drawing.Image image = null;
            if (image == null && File.Exists(Record.localthumb))
            {
                var helper = new FileMediaHelper(Record.localthumb, Record.mimeType);
                image = helper.GetThumbnailImage(resolution);
            }

            if (File.Exists(Record.localpath) && image == null && MediaType == MediaType.Picture)
            {
                var helper = new FileMediaHelper(Record.fileName, Record.localpath, Record.mimeType);
                image = helper.GetThumbnailImage(resolution);
            }
            return image;
        }

        #endregion
        
        /// <summary>
        /// 获取本地的路径
        /// </summary>
        public virtual string LocalPath
        {
            get
            {
                return Record.localpath;
            }
            set
            {
                // Only a changed, non-empty path that exists refreshes fileSize; otherwise the old
                // size is kept.
                if (value != Record.localpath)
                {
                    Record.localpath = value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        var fileinfo = new FileInfo(value);
                        if (fileinfo.Exists)
                        {
                            Record.fileSize = fileinfo.Length;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取预览路径
        /// </summary>
        public string PreviewPath
        {
            get
            {
                return Record.previewPath;
            }
            set
            {
                Record.previewPath = value;
            }
        }

        public virtual string LocalPreviewPath
        {
            get
            {
                return Record.localthumb;
            }
            set
            {
                Record.localthumb = value;
            }
        }

        /// <summary>
        /// False for a null or empty path without touching the file system.
        /// </summary>
        public bool Exists
        {
            get
            {
                return !string.IsNullOrEmpty(LocalPath) && File.Exists(LocalPath);
            }
        }
    }
}
