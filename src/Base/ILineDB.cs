using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Only threads have an update method here; messages are written through UpdateItem with the
    /// thread. Writes go between BeginUpdate and EndUpdate.
    /// </summary>
    public interface ILineDB : IDisposable
    {
        bool Exists { get; }
        int GetAttachmentCount();
        int GetMsgCount();
        int GetChatCount();
        int GetChatMsgCount(int chatid);
        IEnumerable<BaseLineChatRecord> GetThreads();
        IEnumerable<BaseLineMessageRecord> GetItems(ILineThread thread);
        IEnumerable<BaseLineAttachmentRecord> GetAttachments(ILineMsgItem item);
        int UpdateItem(ILineThread item);
        int ClearAll();

        void BeginUpdate();
        void EndUpdate();
    }
}
