using System.IO;
using System.Drawing;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Attachment whose thumbnail comes from the image bytes embedded in its record, falling back
    /// to the base behaviour when those bytes are absent or unreadable.
    /// </summary>
    internal class BaseKikAttachment<T> : BaseLocalAttachment<T>, IAttachment
        where T : BaseKikMsgAttachmentRecord, new()
    {
        public BaseKikAttachment()
            : base() { }

        public BaseKikAttachment(T record)
            : base(record) { }

        public BaseKikAttachment(string title, string fileName, string mimeType, MediaType mediaType)
            : base()
        {
            Record.From(title, fileName, mimeType, mediaType);
        }

        /// <summary>
        /// When embedded data exists a worker task writes it; otherwise the base method's task is
        /// returned.
        /// </summary>
        public override IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            if (this.Record.data != null)
                return AsyncTask.NewTask(string.Empty, this.GetThumbnailWorker, storage, resolution, completed, userState).Start(ExpectTaskState.Start);

            return base.GetThumbnail(storage, resolution, completed, userState);
        }

        private bool GetThumbnailWorker(AsyncTask task, IFileConsumer storage, Size resolution)
        {
            if (this.Record.data != null)
            {
                Image image = ImageUtils.ImageFromData(this.Record.data.Data);
                if (image != null)
                {
                    // Saving in the image's own raw format keeps the embedded encoding; the
                    // requested resolution is ignored.
                    using (Stream tnstream = IFileConsumerHelper.Create(storage))
                        image.Save(tnstream, image.RawFormat);
                }
            }

            return true;
        }

        public override Image GetThumbnailImage(Size resolution)
        {
            Image img = null;

            // The img null check always passes here because img was just set to null.
            if (img == null && this.Record.data != null)
                img = ImageUtils.ImageFromData(this.Record.data.Data);

            if (img != null)
                return img;

            return base.GetThumbnailImage(resolution);
        }
    }
}
