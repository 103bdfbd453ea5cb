using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// UpdateItem takes a country code so numbers can be stored in a region-aware form; Commit ends
    /// the batch.
    /// </summary>
    internal interface IBlockedListDB
    {
        bool Exists { get; }
        int GetCount();
        long GetDBSize();
        IEnumerable<IOSBlockedCallItemRecord> GetItems();
        int UpdateItem(IIOSBlockedCallItem item, string countryCode);
        int ClearAll();
        void Commit();
    }
}
