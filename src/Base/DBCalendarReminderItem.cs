/*
 * Reminder record extended with id, trigger date, trigger interval, owner id and disabled flag,
 * all stored as raw number types.
 */
using System.Reflection;

namespace ZALRELIN.Device.Base
{
    class DBCalendarReminderItem : BaseReminderItemRecord
    {
        [Obfuscation]
        public int ID;
        [Obfuscation]
        public double Trigger_Date;
        [Obfuscation]
        public int Trigger_interval;
        [Obfuscation]
        public int Owner_Id;
        [Obfuscation]
        public int Disabled;
    }
}
