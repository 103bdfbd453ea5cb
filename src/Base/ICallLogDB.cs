using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// GetDeletedItems is separate from GetItems; UpdateCallItem needs the country code for number
    /// formatting.
    /// </summary>
    internal interface ICallLogDB : IDisposable
    {
        bool Exists { get; }
        int GetCallCount();
        IEnumerable<BaseCalllogRecord> GetItems();
        IEnumerable<BaseCalllogRecord> GetDeletedItems();
        int UpdateCallItem(ICallItem item, string countryCode);
        int ClearAll();
        void Commit();
    }
}
