using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Type of reminder store; None is the default value, 0.
    /// </summary>
    public enum ReminderDBType
    {
        None,
        Local,
        iCloud
    }
    public interface IReminderDB : IDisposable
    {
        int GetCount();
        /// <summary>
        /// Set the flag when the store uses the iOS 13 reminder layout.
        /// </summary>
        IEnumerable<BaseIOSReminderRecord> GetItems(bool isiOS13ReminderDB = false);
        int UpdateItem(IIOSReminder item);
        int ClearAll();
        void Commit();

        bool Exists { get; }
        ReminderDBType GetReminderDBType();
    }
}
