using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Message counts can be taken for the whole store or per chat id; GetTotalAttachmentSize
    /// returns a long.
    /// </summary>
    public interface IWhatsappMsgDB : IDisposable
    {
        bool Exists { get; }

        long GetTotalAttachmentSize();
        int GetMsgCount();
        int GetChatCount();
        int GetMsgCount(int chatid);
        int GetAttachmentCount();
        IEnumerable<BaseWhatsappMsgThreadRecord> GetThreads();
        IEnumerable<BaseWhatsappMessageRecord> GetItems(IWhatsappThread thread);
        IEnumerable<BaseWhatsappMsgAttachmentRecord> GetAttachments(IWhatsappMsgItem msgItem);
        int UpdateThread(IWhatsappThread item);
        int UpdateItem(IWhatsappMsgItem item);
        int UpdateAttachment(IWhatsappAttachment attachment);

        int ClearAll();

        void BeginUpdate();
        void EndUpdate();
    }
}
