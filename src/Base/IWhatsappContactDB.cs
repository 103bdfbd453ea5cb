using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Unlike the other readers, GetItems returns an IList, so the whole result is in memory.
    /// </summary>
    public interface IWhatsappContactDB : IDisposable
    {
        bool Exists { get; }

        int GetWhatsappContactsCount();
        IList<BaseWhatsappContactRecord> GetItems();
        int UpdateItem(BaseWhatsappContactItem<BaseWhatsappContactRecord> item);
        int ClearAll();

        void BeginUpdate();
        void EndUpdate();
    }
}
