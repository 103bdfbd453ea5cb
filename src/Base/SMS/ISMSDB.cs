using System;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base.SMS
{
    /// <summary>
    /// GetItems with no argument reads every message; the overload reads one thread. Writes go
    /// between BeginUpdate and EndUpdate.
    /// </summary>
    internal interface ISMSDB : IDisposable
    {
        bool Exists { get; }
        int GetThreadCount();
        int GetMsgCount();
        IEnumerable<IOSThreadRecord> GetThreads();
        IEnumerable<IOSSmsRecord> GetItems();
        IEnumerable<IOSSmsRecord> GetItems(IBaseIOSSmsThread thread);
        IEnumerable<IOSAttachmentRecord> GetAttachments(IBaseIOSSmsItem item, string smsRootPath, bool useHashFileName);
        int UpdateThread(IBaseIOSSmsThread thread);
        int UpdateMsg(IBaseIOSSmsItem item);
        int UpdateAttachment(IBaseIOSAttachment attachment);
        int ClearAll();

        IList<string> GetAllAttachmentFileFullNameList();
        long GetTotalAttachmentSize();

        void BeginUpdate();
        void EndUpdate();
    }
}
