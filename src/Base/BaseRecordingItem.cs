using System;
using System.IO;
using System.Drawing;

namespace ZALRELIN.Device.Base
{
    public abstract class BaseRecordingItem<T> : DataItem<T>, IRecordingMedia
        where T : BaseIOSRecordingRecord, new()
    {
        public BaseRecordingItem()
        {
        }

        public BaseRecordingItem(T record) : base(record) { }

        public int FolderId
        {
            get
            {
                return Record.FolderId;
            }
            set
            {
                Record.FolderId = value;
            }
        }

        public double Duration
        {
            get
            {
                return Record.Duration;
            }
        }

        public MediaCategoryType Category
        {
            get { return MediaCategoryType.IOS; }
        }

        public string FileName
        {
            // The path is split as a Unix path, using forward slashes.
            get { return System.IO.UnixPath.GetFileName(Record.Path); }
        }

        public string Path
        {
            get { return Record.Path; }
        }

        public string Extension
        {
            get { return System.IO.PathUtils.GetExtensionWithoutDot(Record.Path); }
        }

        /// <summary>
        /// Always empty; no MIME type is worked out from the extension.
        /// </summary>
        public string MimeType
        {
            get { return string.Empty; }
        }

        public StoreMedium StoreMedium
        {
            get { return StoreMedium.Mobile; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.Device | MediaAttributes.File | MediaAttributes.Compilation; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        /// <summary>
        /// A fixed 3 MB, that is 1024 x 1024 x 3 = 3145728 bytes, not the real file size.
        /// </summary>
        public long Size
        {
            get { return 1024 * 1024 * 3; }
        }

        public string Title
        {
            get
            {
                return Record.Title;
            }
            set
            {
                Record.Title = value;
            }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
        }

        /// <summary>
        /// Returns AddedTime, because no separate modified time is stored.
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return Record.AddedTime; }
        }

        #region IBaseMetaInfo 成员

        public string Artist
        {
            get;
            set;
        }

        public string Album
        {
            get;
            set;
        }

        public string Genre
        {
            get;
            set;
        }

        public int Year
        {
            get;
            set;
        }

        #endregion

        public object Id
        {
            get { return Record.Id; }
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            // FileMode.OpenOrCreate with the default access opens the file for reading and
            // writing, whatever mode is passed in. Returns null when the file is missing.
            if (File.Exists(Path))
            {
                return new FileStream(Path, FileMode.OpenOrCreate);
            }
            return null;
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #region IMobileItemSync 成员

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
