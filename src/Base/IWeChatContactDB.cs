using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Has both BeginUpdate and EndUpdate and a separate Commit.
    /// </summary>
    public interface IWeChatContactDB : IDisposable
    {
        bool Exists { get; }

        int GetContactCount();
        WeChatAccountRecord GetCurrentAccount();
        IEnumerable<BaseWeChatContactRecord> GetItems();
        BaseWeChatContactRecord GetContactInfo(string chatid);
        int UpdateItem(IWeChatContactItem item);
        int ClearAll();

        void BeginUpdate();
        void EndUpdate();

        void Commit();
    }
}
