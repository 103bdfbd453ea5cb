/*
 * Models a media file on a device and keeps file name, title, extension, path, MIME type, media
 * type, times and size in a record typed by the subclass. Constructors fill the record from a path
 * string or an IFileInfo. The Extension setter keeps MIME type and media type in step, and
 * FileName fills in a missing extension. Assign copies file metadata from another IFileMedia,
 * while transfer, open and thumbnail operations throw NotSupportedException.
 */
using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    /*
     * 对应表 Device.FileMedia
     */
    public abstract class BaseFileMedia<T> : BaseDeviceObject<T>, IFileMedia
        where T : BaseFileMediaRecord, new()
    {
        /// <summary>
        /// Kept outside the record and starts as None on every construction path, including the
        /// record constructor.
        /// </summary>
        protected MediaAttributes attrs = MediaAttributes.None;

        public BaseFileMedia()
            : base()
        {
            // Only this constructor and those chaining to it mark the media as stored on the
            // device. The record constructor keeps the record's own StoreMedium.
            Record.StoreMedium = StoreMedium.Device;
        }
        public BaseFileMedia(T record)
            : base(record)
        {
        }

        public BaseFileMedia(string fullName)
            : this()
        {
            // Example: /x/song.mp3 gives FileName song.mp3, Title song and Extension mp3, then
            // MIME and media type by lookup. Fields are written straight into the record, so the
            // side effects of the FileName and Extension setters do not run.
            if (!String.IsNullOrEmpty(fullName))
            {
                Record.FileName = UnixPath.GetFileName(fullName);
                Record.Title = UnixPath.GetFileNameWithoutExtension(Record.FileName);
                Record.Extension = UnixPath.GetExtensionWithoutDot(Record.FileName);
                Record.Path = fullName;
                Record.MimeType = MimeTypes.MimeTypeByExtension(Record.Extension);
                Record.MediaType = MediaTypeHelper.MediaTypeByMimeType(Record.MimeType);
            }
            // Both times are set to now even when fullName is null or empty.
            Record.ModifiedTime = Record.AddedTime = DateTime.Now;
        }

        public BaseFileMedia(IFileInfo fileInfo)
            : this()
        {
            if (fileInfo != null)
            {
                Record.FileName = fileInfo.Name;
                Record.Title = UnixPath.GetFileNameWithoutExtension(Record.FileName);
                Record.Extension = fileInfo.Extension;
                Record.Path = fileInfo.FullName;
                Record.MimeType = fileInfo.MimeType;
                Record.MediaType = MediaTypeHelper.MediaTypeByMimeType(Record.MimeType);
                Record.AddedTime = fileInfo.CreationTime;
                Record.ModifiedTime = fileInfo.LastWriteTime;
                // Size is taken only from an existing file and otherwise keeps its default. A null
                // fileInfo leaves every field except StoreMedium at its default.
                if (fileInfo.Exists)
                {
                    Record.Size = fileInfo.Length;
                }
            }
        }

        #region IAssignable

        /// <summary>
        /// Sources that are not IFileMedia are ignored. FileName, Path, MimeType and StoreMedium
        /// are not copied. Extension is written into the record directly, so MIME type is not
        /// recomputed.
        /// </summary>
        public virtual void Assign(object source)
        {
            IFileMedia item = source as IFileMedia;
            if (item != null)
            {
                Record.Size = item.Size;
                Record.MediaType = item.MediaType;
                Record.Title = item.Title;
                Record.Extension = item.Extension;
                // DateTime.MinValue marks an unset time in the source, so it never overwrites a
                // time already stored here.
                if (item.AddedTime != DateTime.MinValue)
                {
                    Record.AddedTime = item.AddedTime;
                }
                if (item.ModifiedTime != DateTime.MinValue)
                {
                    Record.ModifiedTime = item.ModifiedTime;
                }
            }
        }
        #endregion

        public MediaType MediaType
        {
            get { return Record.MediaType; }
            set { Record.MediaType = value; }
        }

        /// <summary>
        /// 显示名
        /// </summary>
        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        #region IFileSystemObject

        /// <summary>
        /// filename，只带扩展名
        /// </summary>
        public string FileName
        {
            get { return Record.FileName; }
            set
            {
                // Only a changed name has any effect, and the extension is derived from it only
                // when none is set yet. Example: with no extension, FileName a.jpg sets Extension
                // jpg and, through that setter, MIME and media type. If Extension is already mp3,
                // the same name leaves mp3 in place.
                if (value != Record.FileName)
                {
                    Record.FileName = value;
                    if (String.IsNullOrEmpty(Extension))
                    {
                        this.Extension = UnixPath.GetExtensionWithoutDot(value);
                    }
                }
            }
        }

        /// <summary>
        /// /private/var/mobile/Media/test.mp3
        /// </summary>
        public string Path
        {
            get { return Record.Path; }
            set { Record.Path = value; }
        }

        /// <summary>
        /// 不带 .
        /// </summary>
        public string Extension
        {
            get { return Record.Extension; }
            set
            {
                // An extension with no known MIME type still changes Extension but leaves the old
                // MimeType and MediaType.
                if (value != Record.Extension)
                {
                    Record.Extension = value;
                    string mimeType = MimeTypes.MimeTypeByExtension(value);
                    if (!String.IsNullOrEmpty(mimeType))
                    {
                        Record.MimeType = mimeType;
                        Record.MediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
                    }
                }
            }
        }

        /// <summary>
        /// audio/mpeg
        /// </summary>
        public string MimeType
        {
            get { return Record.MimeType; }
            set
            {
                // Unlike the Extension setter, this does not recompute MediaType.
                Record.MimeType = value;
            }
        }
        #endregion

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
            set { Record.StoreMedium = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        public long Size
        {
            get { return Record.Size; }
            set { Record.Size = value; }
        }

        /// <summary>
        /// 附加属性
        /// </summary>
        public MediaAttributes Attributes
        {
            get { return this.attrs; }
            set { this.attrs = value; }
        }

        #region IFileMedia

        IAsyncTask IFileMedia.Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        IAsyncTask IThumbnailMedia.GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        Stream IFileMedia.Open(FileStreamAccess mode, FileOptions options)
        {
            throw new NotSupportedException();
        }

        IAsyncTask IFileMedia.Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #region IMobileItemSync Members

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        IAsyncTask IThumbnailMedia.SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
