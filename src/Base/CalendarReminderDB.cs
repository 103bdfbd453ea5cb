/*
 * Holds one event alarm as a record and exposes its Id and Minutes through BaseReminderItem<T>;
 * CalendarDB's GetEventReminders fills these records, and UpdateAlarm writes Minutes × 60 as the
 * trigger interval.
 */
using System;

namespace ZALRELIN.Device.Base
{
    public class BaseReminderItemRecord : DataRecord
    {
        [System.Reflection.Obfuscation]
        public int id;

        /// <summary>
        /// Owner_Id of the alarm row, the CalendarItem it belongs to.
        /// </summary>
        [System.Reflection.Obfuscation]
        public int eventId;
        [System.Reflection.Obfuscation]
        public long minutes;

        [System.Reflection.Obfuscation]
        public DateTime triggerDate;

        [System.Reflection.Obfuscation]
        public string SyncId;
    }

    public abstract class BaseReminderItem<T> : DataItem<T>, ICalendarReminderItem, IDataItem, IRecoveryDataItem, IIntIdKeyDataItem where T : BaseReminderItemRecord, new()
    {
        public long Minutes
        {
            get
            {
                return Record.minutes;
            }
            set
            {
                Record.minutes = value;
            }
        }

        public int Id
        {
            get
            {
                return this.Record.id;
            }
            set
            {
                this.Record.id = value;
            }
        }

    }

}
