using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Writes through UpdateItem and ClearAll are expected to be followed by Commit.
    /// </summary>
    internal interface IAlarmClockDB
    {
        bool Exists { get; }
        int GetCount();
        long GetDBSize();
        string Path { get; }
        IEnumerable<BaseAlarmClockRecord> GetItems();
        int UpdateItem(IAlarmClock item);
        int ClearAll();
        void Commit();
    }
}
