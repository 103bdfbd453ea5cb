using System;
using System.IO;
using System.Drawing;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 绝大多数附件内容相同
    /// </summary>
    public class BaseAttachment<T> : DataItem<T>, IAttachment, IMobileAssignable
        where T : BaseAttachmentRecord, new()
    {
        /// <summary>
        /// Uses the Record supplied by the DataItem base constructor.
        /// </summary>
        public BaseAttachment(){}
        public BaseAttachment(T record) : base(record) { }
        public BaseAttachment(string title, string fileName, string mimeType, MediaType mediaType)
        {
            Record.From(title, fileName, mimeType, mediaType);
        }

        /// <summary>
        /// Copies fields from any IAttachment, then the data payload if the source also implements
        /// IAttachment2; a source implementing neither leaves this attachment unchanged.
        /// </summary>
        public virtual void Assign(object src)
        {
            var attach = src as IAttachment;
            if (attach != null)
            {
                // A recording keeps its own title when the source title is null or empty, so
                // copying a recording over does not clear a title set here; every other media
                // type always takes the source title.
                if (attach.MediaType != MediaType.Recording || (attach.MediaType == MediaType.Recording && !string.IsNullOrEmpty(attach.Title)))
                {
                    Record.title = attach.Title;
                }
                
                // These fields are copied even when the title was kept, so a recording still picks
                // up the file details.
                Record.fileName = attach.FileName;
                Record.extension = attach.Extension;
                Record.mediaType = attach.MediaType;
                Record.mimeType = attach.MimeType;
                Record.fileSize = attach.Size;
                Record.createTime = attach.AddedTime;
                Record.modifiedTime = attach.ModifiedTime;
            }

            var attach2 = src as IAttachment2;
            if (attach2 != null)
            {
                // The data is cloned rather than shared, so later changes to the source data do
                // not reach this record.
                Record.data = BaseAttachmentData.Clone(attach2.Data);
            }

        }

        /// <summary>
        /// Returns the id from whichever int-key interface the concrete type also implements; a
        /// type implementing neither throws on access.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get
            {
                var iri = this as IIntIdKeyDataItem;
                if (iri != null)
                {
                    return iri.Id;
                }

                var riri = this as IRWIntIdKeyDataItem;
                if (riri != null)
                {
                    return riri.Id;
                }
                
                throw new NotImplementedException();
            }
        }


        #region IThumbnailImage 成员

        System.Drawing.Image IThumbnailImage.GetThumbnailImage(Size resolution)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IAttachment 成员

        public string FileName
        {
            get
            {
                return Record.fileName;
            }
            set
            {
                Record.fileName = value;
            }
        }

        public string Path
        {
            get
            {
                return Record.path;
            }
            set
            {
                Record.path = value;
            }
        }

        public string Extension
        {
            get
            {
                return Record.extension;
            }
            set
            {
                Record.extension = value;
            }
        }

        public string MimeType
        {
            get
            {
                return Record.mimeType;
            }
            set
            {
                Record.mimeType = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return Record.storeMedium;
            }
            set
            {
                Record.storeMedium = value;
            }
        }

        public MediaAttributes Attributes
        {
            get
            {
                return Record.attributes;
            }
            set
            {
                Record.attributes = value;
            }
        }

        public MediaType MediaType
        {
            get
            {
                return Record.mediaType;
            }
            set
            {
                Record.mediaType = value;
            }
        }

        public long Size
        {
            get
            {
                return Record.fileSize;
            }
            set
            {
                Record.fileSize = value;
            }
        }

        public string Title
        {
            get
            {
                return Record.title;
            }
            set
            {
                Record.title = value;
            }
        }

        public IAttachmentData Data
        {
            get
            {
                return Record.data;
            }
            set
            {
                // The setter stores a clone, so the caller's object is not held by this record.
                Record.data = BaseAttachmentData.Clone(value);
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return Record.createTime;
            }
            set
            {
                Record.createTime = value;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return Record.modifiedTime;
            }
            set
            {
                
                Record.modifiedTime = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return Record.duration;
            }
            set
            {
                Record.duration = value;
            }
        }


        #endregion

        #region IFileMedia 成员

        Stream IFileMedia.Open(FileStreamAccess mode, FileOptions options)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null when there is no data or it does not exist; callers must check for null
        /// before using the stream.
        /// </summary>
        protected System.IO.Stream OpenData(FileStreamAccess mode, FileOptions options)
        {
            if (Record.data != null && Record.data.Exists)
            {
                return Record.data.Open(mode, options);
            }
            return null;
        }

        /// <summary>
        /// Returns null instead of a task when there is no data, so no completed callback fires in
        /// that case.
        /// </summary>
        protected IAsyncTask GetData(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            if (Record.data != null && Record.data.Exists)
            {
                return Record.data.Get(storage, completed, userState);
            }
            return null;
        }

        IAsyncTask IFileMedia.Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        IAsyncTask IFileMedia.Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IMobileItemSync 成员

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IThumbnailMedia 成员

        IAsyncTask IThumbnailMedia.GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        IAsyncTask IThumbnailMedia.SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
