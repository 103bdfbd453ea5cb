using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Counts can be taken for the whole store or per chat id. Writes go between BeginUpdate and
    /// EndUpdate.
    /// </summary>
    public interface IKikDB : IDisposable
    {
        bool Exists { get; }
        int GetMsgCount();
        int GetChatCount();
        int GetChatMsgCount(int chatid);
        int GetAttachmentCount();
        KikAccountRecord GetAccount();
        IEnumerable<BaseKikChatRecord> GetThreads();
        IEnumerable<BaseKikMessageRecord> GetItems(IKikThread thread);
        IEnumerable<BaseKikMsgAttachmentRecord> GetAttachments(IKikMsgItem item);
        int UpdateThread(IKikThread thread);
        int UpdateItem(IKikMsgItem item);
        int ClearAll();

        void BeginUpdate();
        void EndUpdate();
    }
}
