using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Reads go in order folder, then note, then attachment, then thumbnail. GetMaxPK returns the
    /// highest primary key, so the next new key can be derived from it.
    /// </summary>
    public interface INotesDB : IDisposable
    {
        bool Exists { get; }

        int GetNotesCount();
        int GetNotesAttachmentsCount();

        IEnumerable<BaseIOSNoteAttachmentRecord> GetAttachments(INoteItem item);
        IEnumerable<BaseIOSNoteFolderRecord> GetFolders();
        IEnumerable<BaseNoteRecord> GetItems(INoteFolder folder);
        IEnumerable<BaseIOSNoteAttachmentThumbnailRecord> GetThumbnails(BaseIOSNoteAttachmentRecord item);

        int UpdateFolder(INoteFolder folder);
        int UpdateItem(INoteItem item);
        int UpdateAttachment(BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord> attachment);
        
        int ClearAll();
        void Commit();

        int GetMaxPK();
    }
}
