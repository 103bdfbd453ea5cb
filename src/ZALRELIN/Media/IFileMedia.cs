using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What a media item is: names, type, size and times.
    /// </summary>
    public interface IBaseMedia
    {
        string Title { get; }
        MediaType MediaType { get; }
        string FileName { get; }
        string Path { get; }
        string Extension { get; }
        string MimeType { get; }
        long Size { get; }
        DateTime AddedTime { get; }
        DateTime ModifiedTime { get; }
        StoreMedium StoreMedium { get; }
        MediaAttributes Attributes { get; }
    }

    public interface IThumbnailMedia
    {
        /// <summary>
        /// The thumbnail is written into storage at the asked resolution.
        /// </summary>
        IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState);
        IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState);
    }

    public interface IThumbnailImage : IThumbnailMedia
    {
        Image GetThumbnailImage(Size resolution);
    }

    /// <summary>
    /// A media item whose content is read (Open, Get) and written (Put).
    /// </summary>
    public interface IFileMedia : IBaseMedia, IThumbnailMedia, IDataItem, IMobileItemSync
    {
        Stream Open(FileStreamAccess mode, FileOptions options);
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);
        IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState);
    }

    public interface IMedia : IFileMedia
    {
        MediaCategoryType Category { get; }
    }

    public interface IPlayableMedia : IMedia
    {
        double Duration { get; }
        string Artist { get; }
        string Album { get; }
        string Genre { get; }
        int Year { get; }
    }

    /// <summary>
    /// Content kept with an attachment: a text or bytes.
    /// </summary>
    public interface IAttachmentData
    {
        AttachmentDataType DataType { get; }
        string Text { get; set; }
        /// <summary>
        /// DataType tells which of Text and Data holds the content.
        /// </summary>
        byte[] Data { get; set; }
        string GetText(Encoding encoding);
        Stream Open(FileStreamAccess mode, FileOptions options);
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);
    }

    public interface IAttachment : IFileMedia, IThumbnailImage, IObjectIdKeyDataItem
    {
        /// <summary>
        /// A TimeSpan, while IPlayableMedia.Duration is a double; the two need converting, not
        /// assigning.
        /// </summary>
        TimeSpan Duration { get; }
    }

    public interface IAttachment2 : IAttachment
    {
        /// <summary>
        /// Only IAttachment2 exposes the kept data; code holding an IAttachment has to test for
        /// this type.
        /// </summary>
        IAttachmentData Data { get; }
    }

    /// <summary>
    /// Read-only: entries are listed, counted and found, never added or removed here.
    /// </summary>
    public interface IAttachmentList : IEnumerable<IAttachment>
    {
        int Count { get; }
        IAttachment this[int index] { get; }
        IAttachment Find(object id);
    }
}
