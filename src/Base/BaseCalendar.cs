/*
 * Holds one calendar row as a record and exposes its account, title and id through
 * BaseCalendar<T>, whose properties read and write that record's fields.
 */
using System.Data.SQLite;
using System.Security;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Field names match the aliases in CalendarDB's calendar query, where accountName and
    /// accountType both hold the store's name.
    /// </summary>
    public class BaseCalendarRecord : DataRecord
    {
        [System.Reflection.Obfuscation]
        public string accountName;
        [System.Reflection.Obfuscation]
        public string accountType;
        [System.Reflection.Obfuscation]
        public string title;
        [System.Reflection.Obfuscation]
        public int id;
        [System.Reflection.Obfuscation]
        public string external_id;
        [System.Reflection.Obfuscation]
        public string syncId;
    }

    /// <summary>
    /// Id is the Calendar ROWID; external_id and syncId have no property here.
    /// </summary>
    public abstract class BaseCalendar<T> : DataItem<T>, ICalendarData, IRenamableTitledObject, ITitledObject, IDataItem, IRecoveryDataItem, IIntIdKeyDataItem where T : BaseCalendarRecord, new()
    {
        public BaseCalendar() : base() { }
        public BaseCalendar(T record) : base(record) 
        { }
        #region ICalendarData Members

        public string AccountName
        {
            get { return Record.accountName; }
            set { Record.accountName = value; }
        }

        public string AccountType
        {
            get { return Record.accountType; }
            set { Record.accountType = value; }
        }

        public string Title
        {
            get { return Record.title; }
            set { Record.title = value; }
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }
        #endregion
    }
}
