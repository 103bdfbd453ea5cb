using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Also serves call logs and contact lookups by integer contact id. Writes go between
    /// BeginUpdate and EndUpdate.
    /// </summary>
    public interface IViberDB : IDisposable
    {
        bool Exists { get; }
        int GetAttachmentCount();
        int GetMsgCount();
        int GetChatCount();
        int GetChatMsgCount(int chatid);
        int GetCalllogCount();
        IEnumerable<BaseViberChatRecord> GetThreads();
        IEnumerable<BaseViberMessageRecord> GetItems(IViberThread thread);
        IEnumerable<BaseViberAttachmentRecord> GetAttachments(IViberMsgItem item);

        IEnumerable<BaseViberCallLog> GetCallLogs();
        int UpdateCallItem(ICallItem item);

        int UpdateItem(IViberThread item);

        int ClearAll();

        void BeginUpdate();
        void EndUpdate();

        ViberContactItem GetContactInfo(int contactid);

        IEnumerable<ViberContactPropertyItem> GetNormalProperties(ViberContactItem contactItem);
    }
}
