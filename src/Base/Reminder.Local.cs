/*
 * Reads, adds, deletes and clears reminders in a SQLite reminder store whose schema depends on the
 * OS version passed in. Below 13, reminders live in CalendarItem and Calendar tables; from 13,
 * reminders, lists, alarms and addresses all share ZREMCDOBJECT. ReminderDB opens one SqliteHelper
 * in its constructor and runs all its queries through it until Dispose. Reading goes from GetItems
 * through a version-specific query in RemindersSql into RemindersDBItem rows; on the 13 path,
 * GetReminderTriggers and GetReminderAddress add alarm data to each row first. Fill then turns
 * each row into a BaseIOSReminderRecord, using the cached list rows to resolve list names.
 */
using System;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;

using System.Data.SQLite;

using ZALRELIN.Common.Data;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Wraps one reminder database file. Every query branches on version, so the version given to
    /// the constructor must match the schema of the file at dbPath.
    /// </summary>
    internal class ReminderDB : IReminderDB, IDisposable
    {
        /// <summary>
        /// Path of the database file; Exists checks this path again on every call.
        /// </summary>
        protected string dbPath;
        /// <summary>
        /// OS version of the database; its Major part chooses between the CalendarItem schema
        /// (below 13) and the ZREMCDOBJECT schema (13 and above).
        /// </summary>
        protected Version version;

        /// <summary>
        /// Single connection wrapper used by every query and disposed with this object.
        /// </summary>
        protected SqliteHelper helper;
        // primary key
        private int accountEnt;
        /// <summary>
        /// Z_ENT numbers read from Z_PRIMARYKEY by InitPrimarykey; each stays 0 until it is loaded,
        /// and reminderEnt being 0 is what makes InitPrimarykey load them.
        /// </summary>
        private int reminderEnt;
        private int recurrenceRuleEnt;
        private int alarmEnt;
        private int alarmTriggerEnt;
        private int alarmDateTriggerEnt;
        private int alarmLocationTriggerEnt;
        private int cloudstateEnt;
        private int listEnt;
        private int alarmvehicleTriggerEnt;

        /// <summary>
        /// List rows cached by GetItems on the 13 path; it is reloaded only while it is null or
        /// empty.
        /// </summary>
        private List<RemindersListItem> reminderslist = null;

        private bool bOldDB = false;



        /// <summary>
        /// Only opens the helper and does not check that the file exists; GetItems and
        /// GetRemindersList check Exists before reading.
        /// </summary>
        public ReminderDB(string dbPath, Version version)
        {
            this.version = version;
            this.dbPath = dbPath;

            // Dates are read and written as Unix epoch values with UTC kind, and the connection
            // uses WAL journaling.
            helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
        }

        /// <summary>
        /// The finalizer and Dispose both dispose the shared helper.
        /// </summary>
        ~ReminderDB()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if(this.helper != null)
            {
                this.helper.Dispose();
            }
        }

        /// <summary>
        /// Classifies a 13+ store by reading ZTYPE from a row that has ZNAME set. Type 2 or 3
        /// counts as iCloud only when ZREMCDOBJECT holds more than one row; type 1 is Local; any
        /// other type, and any version below 13, gives None.
        /// </summary>
        public ReminderDBType GetReminderDBType()
        {
            if(version.Major >= 13)
            {
                int type = helper.ExecuteIntScalar("select ZTYPE from ZREMCDOBJECT where ZNAME is not null");
                if(type ==  2  || type == 3)
                {
                    // A store of type 2 or 3 with a single object row is reported as None, not
                    // iCloud.
                    if(helper.ExecuteIntScalar("select count(*) from ZREMCDOBJECT") > 1)
                        return ReminderDBType.iCloud;

                    return ReminderDBType.None;
                }
                else if(type == 1)
                {
                    return ReminderDBType.Local;
                }
                else
                    return ReminderDBType.None;
            }
            else
                return ReminderDBType.None;
        }

        /// <summary>
        /// Highest row key in the table that holds reminder items for this version's schema.
        /// </summary>
        int GetMaxPK()
        {
            if (version.Major < 13)
                return helper.ExecuteIntScalar("SELECT max(ROWID) FROM CalendarItem");
            else                
                return helper.ExecuteIntScalar("SELECT max(Z_PK) FROM ZREMCDOBJECT");
        }

        /// <summary>
        /// Below 13 this counts CalendarItem rows of entity_type 3. From 13 it counts every row
        /// with a non-null ZTITLE1, without the length and deletion filters that SelectReminders13
        /// applies.
        /// </summary>
        public int GetCount()
        {
            if (version.Major < 13)
                return helper.ExecuteIntScalar("select count(*) from CalendarItem where entity_type = 3");
            else 
                return helper.ExecuteIntScalar("select count(*) from ZREMCDOBJECT where ZTITLE1 is not null");
        }

        /// <summary>
        /// An iterator, so nothing runs until the result is enumerated, and Exists is checked at
        /// that point. A missing file yields an empty sequence. Each row is read, enriched with
        /// alarm data and filled into a new record before it is yielded.
        /// </summary>
        public IEnumerable<BaseIOSReminderRecord> GetItems(bool isiOS13ReminderDB = false)
        {
            if (Exists)
            {
                // Loads the Z_ENT numbers only when the caller marks the store as a 13+ store.
                InitPrimarykey(isiOS13ReminderDB);

                string sqlText;

                // Picks the query by version. For 13+ with the flag set it uses SelectReminders13.
                // Otherwise 7.1 gives SelectReminders711, because 7.1 has Build -1, which is below
                // 7.1.2; 7.1.2 and 8.4 give SelectReminders712; 9.0 and later give
                // SelectReminders9. This includes 13.x when the flag is false.
                if (version >= new Version(13, 0) && isiOS13ReminderDB)
                {                    
                    sqlText = RemindersSql.SelectReminders13;
                    // Lists are loaded once, before any row is read, so Fill can map each listid
                    // to a title.
                    if(reminderslist == null || reminderslist.Count <= 0)
                        reminderslist = GetRemindersList();                    
                }
                else if(version < new Version(7,1,2))
                {
                    sqlText = RemindersSql.SelectReminders711;
                }
                else if(version < new Version(9, 0))
                {
                    sqlText = RemindersSql.SelectReminders712;
                }
                else
                {
                    sqlText = RemindersSql.SelectReminders9;
                }
                foreach(RemindersDBItem item in helper.ExecuteDataReader<RemindersDBItem>(sqlText))
                {
                    // Must run before Fill because it overwrites the row's location, repeat and
                    // end-time fields with values from linked alarm rows.
                    GetReminderTriggers(item, isiOS13ReminderDB);
                    BaseIOSReminderRecord record = new BaseIOSReminderRecord();
                    // Receives the cached list even on the pre-13 paths whenever an earlier 13
                    // call has filled it.
                    item.Fill(version, record, reminderslist);

                    yield return record;
                }
            }
        }

        /// <summary>
        /// Returns null when the file is missing or the version is below 13. From 15 the list title
        /// is read from ZNAME2 instead of ZNAME1.
        /// </summary>
        List<RemindersListItem> GetRemindersList()
        {
            if (Exists && version.Major >= 13)
            {
                string selectText = RemindersSql.SelectRemindersList13;
                if (version.Major >= 15)
                    selectText = RemindersSql.SelectRemindersList15;

                InitPrimarykey();

                return helper.ExecuteDataList<RemindersListItem>(selectText);
            }

            return null;
        }

        /// <summary>
        /// Only Add and Delete do work. Add writes one CalendarItem row, creating its Calendar list
        /// first if needed, and returns what ExecuteNonQuery returns for that insert. Delete
        /// returns DeleteItem's result. Every other state returns 0.
        /// </summary>
        public int UpdateItem(IIOSReminder item)
        {
            int newid = 0;

            switch (item.ItemState)
            {
                case DataItemState.Add:
                    {
                        string ins = RemindersSql.InsertRemindersItem;
                        // The item's list is a title; the row takes the list's ROWID, and a list
                        // missing from the store is added.
                        object listid = helper.ExecuteScalar(RemindersSql.SelectReminderList, new SQLiteParameter("@title", item.List));
                        if (listid == null)
                        {
                            // A new list gets a fresh upper-case GUID as its UUID, and its ROWID
                            // becomes the item's calendar_id.
                            helper.ExecuteNonQuery(RemindersSql.InsertRemindersList, new SQLiteParameter("@title", item.List), new SQLiteParameter("@uuid", Guid.NewGuid().ToString().ToUpper()));
                            listid = helper.GetLastInsertRowId();
                        }

                        // Both start and creation time come from AddedTime. all_day is always
                        // false, and has_recurrences is true for any Repeat other than None. A due
                        // time of kind Local is relabeled as Utc without shifting its clock value,
                        // so 09:00 local is passed on as 09:00 UTC.
                        newid = helper.ExecuteNonQuery(ins,
                            new SQLiteParameter("@title", item.Title),
                            new SQLiteParameter("@description", item.Description),
                            new SQLiteParameter("@creationtime", DateTimeUtils.ToEpoch2001(item.AddedTime)),
                            new SQLiteParameter("@modifiedtime", DateTimeUtils.ToEpoch2001(item.ModifiedTime)),
                            new SQLiteParameter("@starttime", DateTimeUtils.ToEpoch2001(item.AddedTime)),
                            new SQLiteParameter("@endtime", DateTimeUtils.ToEpoch2001(item.EndRepeatTime)),
                            new SQLiteParameter("@duetime", DateTimeUtils.ToEpoch2001(item.DueTime.Kind == DateTimeKind.Local ? DateTime.SpecifyKind(item.DueTime, DateTimeKind.Utc) : item.DueTime)),
                            new SQLiteParameter("@allday", false),
                            new SQLiteParameter("@uid", item.UID),
                            new SQLiteParameter("@uuid", item.UUID),
                            new SQLiteParameter("@reminderlistid", listid),
                            new SQLiteParameter("@recurrences", item.Repeat != ReminderRepeatType.None),
                            new SQLiteParameter("@priority", (int)item.Priority));
                    }
                    break;
                case DataItemState.Update:
                    {
                    }
                    break;
                // Delete returns directly, bypassing the newid result of the Add branch.
                case DataItemState.Delete:
                    return this.DeleteItem(item);
            }

            return newid;
        }

        public int ClearAll()
        {
            // From 13, the whole object table and its cloud state are emptied, which includes
            // lists, alarms and accounts. Other versions delete only reminder items and custom
            // lists. The method always returns 0.
            if (version.Major >= 13)
            {
                helper.ExecuteNonQuery("delete from ZREMCDOBJECT");
                helper.ExecuteNonQuery("delete from ZREMCKCLOUDSTATE");
            }
            else
            {
                helper.ExecuteNonQuery(RemindersSql.ClearRemindersItem);
                // Delete custom reminder lists, keeping the default one
                helper.ExecuteNonQuery(RemindersSql.ClearRemindersList);
            }

            return 0;
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Uses the item's Id as the row key. Below 13 the entity_type 3 filter stops a
        /// non-reminder row with the same ROWID from being deleted. From 13, any ZREMCDOBJECT row
        /// with that Z_PK is removed, whatever kind of object it holds.
        /// </summary>
        int DeleteItem(IIOSReminder Item)
        {
            if (version.Major < 13)
            {
                return helper.ExecuteNonQuery("delete from CalendarItem where ROWID=@id and entity_type = 3",
                    new SQLiteParameter("@id", Item.Id));
            }
            else
            {
                return helper.ExecuteNonQuery("delete from ZREMCDOBJECT where Z_PK = @id",
                    new SQLiteParameter("@id", Item.Id));
            }
        }

        /// <summary>
        /// Casts the helper's last inserted row id to int so it can be stored in an int Id.
        /// </summary>
        private int GetLastInsertRowId()
        {
            return (int)helper.GetLastInsertRowId();
        }

        internal int UpdateTableByDataItem(string tableName, IDataItem dataItem, object currentObj)
        {
            return this.UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }

        /// <summary>
        /// After a successful Add, the new row's id is written back to the item when it implements
        /// IRWIntIdKeyDataItem. This must run right after the insert on the same connection, or
        /// another insert would supply the id instead.
        /// </summary>
        internal int UpdateTableByDataItem(string tableName, IDataItem dataItem, object originalObj, object currentObj)
        {
            int num = SqliteHelperHelper.UpdateTableByDataItem(helper, tableName, dataItem.ItemState, originalObj, currentObj);
            // num greater than 0 is taken as proof that the insert happened; updates and deletes
            // never change the id.
            if (num > 0 && dataItem.ItemState == DataItemState.Add)
            {
                IRWIntIdKeyDataItem idItem = dataItem as IRWIntIdKeyDataItem;
                if (idItem != null)
                {
                    idItem.Id = this.GetLastInsertRowId();
                }
            }
            return num;
        }

        /// <summary>
        /// Resolves Core Data entity numbers by name from Z_PRIMARYKEY for a 13+ store. The
        /// reminderEnt == 0 check makes this a one-time load, but if the REMCDReminder lookup
        /// yields 0, the queries run again on every call.
        /// </summary>
        private void InitPrimarykey(bool biOS13DB = true)
        {
            try
            {
                // The default of true lets GetRemindersList and GetReminderTriggers load the
                // numbers without passing a flag.
                if (version.Major >= 13 && reminderEnt == 0 && biOS13DB)
                {
                    accountEnt = helper.ExecuteIntScalar("select Z_ENT as accountEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDAccount'");
                    reminderEnt = helper.ExecuteIntScalar("select Z_ENT as reminderEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDReminder'");
                    recurrenceRuleEnt = helper.ExecuteIntScalar("select Z_ENT as recurrenceRuleEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDRecurrenceRule'");
                    alarmEnt = helper.ExecuteIntScalar("select Z_ENT as alarmEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDAlarm'");
                    alarmTriggerEnt = helper.ExecuteIntScalar("select Z_ENT as alarmTiggerEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDAlarmTrigger'");
                    alarmDateTriggerEnt = helper.ExecuteIntScalar("select Z_ENT as alarmDateTriggerEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDAlarmDateTrigger'");
                    alarmLocationTriggerEnt = helper.ExecuteIntScalar("select Z_ENT as alarmLocationTriggerEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDAlarmLocationTrigger'");
                    cloudstateEnt = helper.ExecuteIntScalar("select Z_ENT as cloudstateEnt from Z_PRIMARYKEY where Z_NAME = 'REMCKCloudState'");
                    listEnt = helper.ExecuteIntScalar("select Z_ENT as listEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDList'");
                    alarmvehicleTriggerEnt = helper.ExecuteIntScalar("select Z_ENT as vehicleTriggerEnt from Z_PRIMARYKEY where Z_NAME = 'REMCDAlarmVehicleTrigger'");
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so fields set before the failing query keep
                // their values and the rest stay 0.
                Loger.WriteLine("DB path is: " + dbPath, LogLevel.Warning);
                Loger.WriteLine("InitPrimarykey failed: ", e);
            }
        }

        /// <summary>
        /// Hits the file system on each access instead of caching the result.
        /// </summary>
        public bool Exists { get { return System.IO.File.Exists(dbPath); } }

        /// <summary>
        /// Parses a recurrence specifier made of ';'-separated "X=" parts. It returns null when
        /// recurrences is false or the specifier is empty, and otherwise returns an array, which
        /// may be empty. The out values default to Sunday and First and change only for a "D="
        /// entry of the week-of-month form. For example, "D=MO,WE" gives [1,3], and "M=1,15;O=2"
        /// gives [1,15,2].
        /// </summary>
        public static int[] ParseRepeatDays(bool recurrences, string specifier, out DayOfWeek repeatweekday, out ReminderRepeatWeekOfMonth repeatweekofmonth)
        {
            repeatweekday = DayOfWeek.Sunday;
            repeatweekofmonth = ReminderRepeatWeekOfMonth.First;
            if (recurrences && !string.IsNullOrEmpty(specifier))
            {
                List<int> repeatDays = new List<int>();
                // D, O and M parts all add to the same result array, in the order they appear.
                string[] tmps = specifier.Split(';');
                foreach (string str in tmps)
                {
                    // Parts of two characters or fewer, such as "D=", are skipped.
                    if (str.Length > 2)
                    {
                        string prefix = str.Substring(0, 2);
                        string suffix = str.Substring(2, str.Length - 2);
                        switch (prefix)
                        {
                            case "D=": // by day
                                string[] days = suffix.Split(',');
                                foreach (string by in days)
                                {
                                    // Plain day codes are stored as their DayOfWeek number.
                                    // DayOfWeekFromString returns -1 for anything else, and that
                                    // fails the Sunday (0) check.
                                    DayOfWeek repeatday = DayOfWeekFromString(by);
                                    if (repeatday >= DayOfWeek.Sunday)
                                    {
                                        repeatDays.Add((int)repeatday);
                                    }
                                    else if (by.Length >= 4)
                                    {
                                        // Week-of-month form: for "02TU", leading zeros are
                                        // trimmed to "2TU", which is not a day code. The digits
                                        // "02" then give week 2 and "TU" gives Tuesday, and
                                        // nothing is added to the array. "-1TU" parses as week -1,
                                        // because NumberStyles.Number allows a leading sign.
                                        int weekofmonth = 0;
                                        if (Int32.TryParse(by.Substring(0, 2), NumberStyles.Number, CultureInfo.InvariantCulture, out weekofmonth))
                                        {
                                            repeatweekofmonth = (ReminderRepeatWeekOfMonth)weekofmonth;
                                        }
                                        // The weekday is set even when the week number fails to
                                        // parse; in that case repeatweekofmonth keeps its last
                                        // value.
                                        repeatweekday = DayOfWeekFromString(by.Substring(2, 2));
                                    }
                                }
                                break;
                            // O and M parts hold plain integers; entries that fail to parse are
                            // skipped.
                            case "O=":
                                string[] Os = suffix.Split(',');
                                foreach (string by in Os)
                                {
                                    int number = 0;
                                    if (Int32.TryParse(by, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                                    {
                                        repeatDays.Add(number);
                                    }
                                }
                                break;
                            case "M=":
                                string[] Ms = suffix.Split(',');
                                foreach (string m in Ms)
                                {
                                    int number = 0;
                                    if (Int32.TryParse(m, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                                    {
                                        repeatDays.Add(number);
                                    }
                                }
                                break;
                        }
                    }
                }
                return repeatDays.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Matching is case-sensitive after leading '0' characters are trimmed, so "0MO" gives
        /// Monday but "mo" does not. A null value throws.
        /// </summary>
        public static DayOfWeek DayOfWeekFromString(string value)
        {
            switch (value.TrimStart(new char[] { '0' }))
            {
                case "MO": return DayOfWeek.Monday;
                case "TU": return DayOfWeek.Tuesday;
                case "WE": return DayOfWeek.Wednesday;
                case "TH": return DayOfWeek.Thursday;
                case "FR": return DayOfWeek.Friday;
                case "SA": return DayOfWeek.Saturday;
                case "SU": return DayOfWeek.Sunday;
            }
            // Out of range for DayOfWeek; callers test for a value of at least Sunday to detect
            // it.
            return (DayOfWeek)(-1);
        }


        /// <summary>
        /// Query text for each schema version. Adding 978307200 moves seconds counted from
        /// 2001-01-01 to the Unix epoch, so DATETIME can render local-time text. The due date in
        /// the pre-13 queries is left as raw seconds next to its time zone, and Fill converts it.
        /// </summary>
        static class RemindersSql
        {
            /// <summary>
            /// Used before 7.1.2. The location title is returned as both addresstitle and address,
            /// and no all-day column is read. The where filter on the joined calendar drops items
            /// without a matching calendar, and group by keeps one row per item when several alarms
            /// or recurrences join.
            /// </summary>
            public static string SelectReminders711 = @"select distinct c.ROWID as id, c.summary as title, c.description  as description, c.unique_identifier as uid, c.UUID as uuid,  DATETIME(c.creation_date + 978307200, 'unixepoch', 'localtime') as createtime, DATETIME(c.last_modified + 978307200, 'unixepoch', 'localtime') as modifytime, c.due_date as duetime, c.due_tz as due_tz, DATETIME(c.completion_date + 978307200, 'unixepoch', 'localtime') as completiontime, c.has_recurrences as recurrences, c.priority as priority, b.title as listtitle, l.title as addresstitle, l.title as address, r.[interval] as [interval], r.frequency as frequency, r.week_start as week_start, r.specifier as specifier, DATETIME(r.[end_date] + 978307200, 'unixepoch', 'localtime') as endrepeattime from CalendarItem as c left join  Alarm as a on a.owner_id = c.ROWID left join Location as l on a.location_id = l.ROWID left join Calendar as b on c.calendar_id = b.ROWID left join recurrence as r on c.ROWID=r.owner_id where b.[supported_entity_types] = 8 and c.[entity_type] = 3 group by c.[ROWID]";
            /// <summary>
            /// Used from 7.1.2 up to 9.0. It adds due_all_day and reads the real location address.
            /// </summary>
            public static string SelectReminders712 = @"select distinct c.ROWID as id, c.summary as title, c.description  as description, c.unique_identifier as uid, c.UUID as uuid, DATETIME(c.creation_date + 978307200, 'unixepoch', 'localtime') as createtime, DATETIME(c.last_modified + 978307200, 'unixepoch', 'localtime') as modifytime, c.due_date as duetime, c.due_tz as due_tz, DATETIME(c.completion_date + 978307200, 'unixepoch', 'localtime') as completiontime, c.has_recurrences as recurrences, c.priority as priority, c.due_all_day as isallday,  b.title as listtitle,  l.title as addresstitle, l.address as address, r.[interval] as [interval], r.frequency as frequency, r.week_start as week_start, r.specifier as specifier, DATETIME(r.[end_date] + 978307200, 'unixepoch', 'localtime') as endrepeattime from CalendarItem as c left join  Alarm as a on a.owner_id = c.ROWID left join Location as l on a.location_id = l.ROWID left join Calendar as b on c.calendar_id = b.ROWID  left join recurrence as r on c.ROWID=r.owner_id where b.[supported_entity_types] = 8 and c.[entity_type] = 3 group by c.[ROWID]";
            /// <summary>
            /// Same as the 7.1.2 query except that alarms are joined through calendaritem_owner_id
            /// instead of owner_id.
            /// </summary>
            public static string SelectReminders9 = @"select distinct c.ROWID as id, c.summary as title, c.description as description, c.unique_identifier as uid, c.UUID as uuid, DATETIME(c.creation_date + 978307200, 'unixepoch', 'localtime') as createtime, DATETIME(c.last_modified + 978307200, 'unixepoch', 'localtime') as modifytime, c.due_date as duetime, c.due_tz as due_tz, DATETIME(c.completion_date + 978307200, 'unixepoch', 'localtime') as completiontime, c.has_recurrences as recurrences, c.priority as priority, c.due_all_day as isallday, b.title as listtitle, l.title as addresstitle, l.address as address, r.[interval] as [interval], r.frequency as frequency, r.week_start as week_start, r.specifier as specifier, DATETIME(r.[end_date] + 978307200, 'unixepoch', 'localtime') as endrepeattime from CalendarItem as c left join  Alarm as a on a.calendaritem_owner_id = c.ROWID left join Location as l on a.location_id = l.ROWID left join Calendar as b on c.calendar_id = b.ROWID left join recurrence as r on c.ROWID=r.owner_id where b.[supported_entity_types] = 8 and c.[entity_type] = 3 group by c.[ROWID]";

            /// <summary>
            /// List rows for 13 and 14 are the objects whose ZNAME1 is set, ordered by
            /// Z_FOK_PARENTACCOUNT.
            /// </summary>
            public static string SelectRemindersList13 = @"select Z_PK as id, ZNAME1 as title, ZDADISPLAYORDER as ordernum, ZPARENTACCOUNT as accountid, ZIDENTIFIER as uid, ZDAISREADONLY as isreadonly, ZISGROUP as isgroup  from ZREMCDOBJECT where ZNAME1 is not null order by Z_FOK_PARENTACCOUNT";
            /// <summary>
            /// Same as SelectRemindersList13 but reads titles from ZNAME2, as used from 15 on.
            /// </summary>
            public static string SelectRemindersList15 = @"select Z_PK as id, ZNAME2 as title, ZDADISPLAYORDER as ordernum, ZPARENTACCOUNT as accountid, ZIDENTIFIER as uid, ZDAISREADONLY as isreadonly, ZISGROUP as isgroup  from ZREMCDOBJECT where ZNAME2 is not null order by Z_FOK_PARENTACCOUNT";

            /// <summary>
            /// Reminders for 13+ are objects with a non-empty ZTITLE1 that are not marked for
            /// deletion. The due date comes back as dduetime, and no specifier column is selected,
            /// so ParseRepeatDays returns null for these rows.
            /// </summary>
            public static string SelectReminders13 = @"select Z_PK as id, ZTITLE1 as title, ZNOTES as description, ZPRIORITY as priority, ZDACALENDARITEMUNIQUEIDENTIFIER as uuid,  ZIDENTIFIER as byuid, ZLATITUDE as latitude, ZLONGITUDE as longitude, ZFLAGGED as isflaged,  ZLIST as listid, ZADDRESS as address, DATETIME(ZCREATIONDATE + 978307200, 'unixepoch', 'localtime') as createtime, DATETIME(ZLASTMODIFIEDDATE + 978307200, 'unixepoch', 'localtime') as modifytime,  DATETIME(ZDUEDATE + 978307200, 'unixepoch', 'localtime') as dduetime, DATETIME(ZENDDATE + 978307200, 'unixepoch', 'localtime') as endrepeattime, DATETIME(ZCOMPLETIONDATE + 978307200, 'unixepoch', 'localtime') as completiontime,  ZADDRESS1 as addresstitle,ZDACALENDARITEMUNIQUEIDENTIFIER as uid, ZFREQUENCY as frequency, ZINTERVAL as interval,  ZALLDAY as isallday,DATETIME(ZSTARTDATE + 978307200, 'unixepoch', 'localtime') as startrepeattime  from ZREMCDOBJECT where length(ZTITLE1) > 0 and ZMARKEDFORDELETION = 0";

            public static string ClearRemindersItem = "DELETE FROM CalendarItem where entity_type = 3";
            /// <summary>
            /// Keeps the two default list titles that Fill also shows as "Reminders".
            /// </summary>
            public static string ClearRemindersList = "DELETE FROM Calendar where supported_entity_types = 8 and title <> 'Default' and title <> 'DEFAULT_TASK_CALENDAR_NAME'";
            public static string SelectReminderList = "select ROWID, title from Calendar where supported_entity_types = 8 and title = @title";
            /// <summary>
            /// New lists are written with store_id 1, flags 0 and supported_entity_types 8, so
            /// SelectReminderList finds them by title afterwards.
            /// </summary>
            public static string InsertRemindersList = "insert into Calendar(store_id, title, flags, supported_entity_types, UUID) values(1, @title, 0, 8, @uuid)";

            /// <summary>
            /// Pre-13 insert. Location ids are fixed at 0, entity_type is fixed at 3 so reads and
            /// deletes match it, and can_forward is fixed at 1.
            /// </summary>
            public static string InsertRemindersItem = "insert into " +
        "CalendarItem" +
        "(summary, location_id, client_location_id, description, start_date, end_date, all_day, " +
        "calendar_id, last_modified, unique_identifier, " +
        " has_recurrences, UUID, entity_type, priority, " +
        "due_date, creation_date, can_forward" + ")" +
        " values" +
        "(@title, 0, 0, @description, @starttime, @endtime, " +
        " @allday, @reminderlistid, @modifiedtime, @uid, @recurrences, @uuid, 3, @priority, @duetime, @creationtime, 1)";
        }

        /// <summary>
        /// Receives one row from GetReminderAddress; the query aliases match these field names.
        /// </summary>
        class ReminderAddress
        {
            [Obfuscation]
            public int reminderid;
            [Obfuscation]
            public int alarmid;
            [Obfuscation]
            public string addresstitle;
            [Obfuscation]
            public string address;
            [Obfuscation]
            public double latitude;
            [Obfuscation]
            public double longitude;
            [Obfuscation]
            public double radius;
            [Obfuscation]
            public Vehicle vehicleevent;
        }

        private class Trigger
        {
            public int triggerid;
            public int triggerEnt;
        }

        /// <summary>
        /// Values stored in the vehicleevent fields of ReminderAddress and Alarm.
        /// </summary>
        public enum Vehicle
        {
            Up = 1,
            Down = 2,
        }

        /// <summary>
        /// Alarm row linked to a reminder; GetReminderTriggers reads its coordinates, end date and
        /// recurrence values.
        /// </summary>
        class Alarm
        {
            [Obfuscation]
            public int alarmid;
            [Obfuscation]
            public Vehicle vehicleevent;
            [Obfuscation]
            public double latitude;
            [Obfuscation]
            public double longitude;
            [Obfuscation]
            public double radius;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public DateTime endtime;
            [Obfuscation]
            public int frequency;
            [Obfuscation]
            public int interval;

        }

        /// <summary>
        /// One list row from SelectRemindersList13 or SelectRemindersList15; id is compared with a
        /// reminder's listid.
        /// </summary>
        class RemindersListItem
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public byte[] uid;
            [Obfuscation]
            public bool isreadonly;
            [Obfuscation]
            public bool isgroup;
        }

        /// <summary>
        /// Holds the columns of every reminder query; each query fills only the fields it selects.
        /// </summary>
        class RemindersDBItem
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public string description;
            [Obfuscation]
            public string uid;
            [Obfuscation]
            public string uuid;
            [Obfuscation]
            public DateTime createtime;
            [Obfuscation]
            public DateTime modifytime;
            /// <summary>
            /// Raw due seconds from the pre-13 queries, read together with due_tz; the 13 query
            /// fills dduetime instead.
            /// </summary>
            [Obfuscation]
            public double duetime;
            [Obfuscation]
            public DateTime completiontime;
            [Obfuscation]
            public string due_tz;
            [Obfuscation]
            public bool recurrences;
            [Obfuscation]
            public int priority;
            [Obfuscation]
            public int listid;
            [Obfuscation]
            public string listtitle;
            [Obfuscation]
            public string addresstitle;
            [Obfuscation]
            public string address;
            [Obfuscation]
            public int interval;
            [Obfuscation]
            public int frequency;
            [Obfuscation]
            public int week_start;
            [Obfuscation]
            public string specifier;
            [Obfuscation]
            public DateTime endrepeattime;
            [Obfuscation]
            public DateTime startrepeattime;
            [Obfuscation]
            public bool isdeleted;
            [Obfuscation]
            public DateTime dduetime;
            [Obfuscation]
            public double latitude;
            [Obfuscation]
            public double longitude;
            [Obfuscation]
            public double radius;
            [Obfuscation]
            public byte[] byuid;
            [Obfuscation]
            public bool iscompleted;
            [Obfuscation]
            public bool isflaged;

            /// <summary>
            /// Copies the row into the record and converts the fields whose meaning differs between
            /// schemas: due time, list name and repeat type. repeatdays and the weekday values come
            /// from ParseRepeatDays.
            /// </summary>
            public void Fill(Version osver, BaseIOSReminderRecord item, List<RemindersListItem> reminderslist = null)
            {
                item.id = id;
                item.uid = uid;
                item.addedTime = createtime;
                item.modifiedtime = modifytime;
                item.completiontime = completiontime;

                // A dduetime later than MinValue only comes from the 13 query. Otherwise the raw
                // seconds are converted, with kind Local when due_tz is "_float" and Utc for any
                // other zone.
                if (dduetime > DateTime.MinValue)
                {
                    item.duetime = dduetime;
                }
                else
                {
                    DateTimeKind kind = DateTimeKind.Utc;
                    if (String.Equals(due_tz, "_float"))
                        kind = DateTimeKind.Local;

                    item.duetime = DateTimeUtils.DateTimeFrom2001(duetime, kind);
                }

                item.description = description;
                item.location = address;
                item.locationtitle = addresstitle;
                // With a list given, the title is looked up by listid and replaces any listtitle
                // read by the query.
                if(reminderslist != null)
                    listtitle = GetListName(listid, reminderslist);

                item.list = listtitle;
                // An empty title or either default title, compared case-insensitively, is shown as
                // "Reminders". A listid missing from the list also ends here, because GetListName
                // returns an empty string.
                if (String.IsNullOrEmpty(listtitle) || String.Equals(listtitle, "Default", StringComparison.OrdinalIgnoreCase) ||
                    String.Equals(listtitle, "DEFAULT_TASK_CALENDAR_NAME", StringComparison.OrdinalIgnoreCase))
                    item.list = "Reminders";


                item.priority = (ReminderPriorityLevel)priority;
                item.title = title;
                item.uuid = uuid;
                item.repeatinterval = interval;
                // From 13 the stored frequency is shifted by one: frequency 1 becomes repeat type
                // 2. A frequency of 0 counts as Daily when an interval is set and None otherwise.
                // Below 13 the value is cast unchanged.
                if (osver.Major >= 13)
                {
                    if (frequency == 0)
                    {
                        if (interval > 0)
                            item.repeat = ReminderRepeatType.Daily;
                        else
                            item.repeat = ReminderRepeatType.None;
                    }
                    else
                    {
                        item.repeat = (ReminderRepeatType)(frequency + 1);
                    }
                }
                else
                {
                    item.repeat = (ReminderRepeatType)frequency;
                }

                item.endrepeattime = endrepeattime;

                item.IsRecovered = isdeleted;

                item.repeatdays = ParseRepeatDays(recurrences, specifier, out item.repeatweekday, out item.repeatweekofmonth);

                item.isflag = isflaged;

            }

            /// <summary>
            /// Linear search that returns the title of the first list with a matching id, or an
            /// empty string when there is none.
            /// </summary>
            string GetListName(int listid, List<RemindersListItem> reminderslist)
            {
                string ret = string.Empty;

                if(reminderslist != null && reminderslist.Count > 0)
                {
                    foreach(RemindersListItem remindersListItem in reminderslist)
                    {
                        if(remindersListItem.id == listid)
                        {
                            ret = remindersListItem.title;
                            break;
                        }
                    }
                }

                return ret;
            }

        }

        /// <summary>
        /// For a 13+ row, copies data from every object linked to the reminder through any of
        /// ZREMINDER to ZREMINDER3 into the row, with later alarms overriding earlier ones. Each
        /// alarm costs another query for its address. Errors are logged and swallowed, leaving
        /// whatever was copied so far.
        /// </summary>
        void GetReminderTriggers(RemindersDBItem reminder, bool biOS13DB = false)
        {
            try
            {
                if (version.Major >= 13 && biOS13DB)
                {
                    int reminderid = reminder.id;
                    InitPrimarykey();

                    IEnumerable<Alarm> alarmevents = helper.ExecuteDataReader<Alarm>("select Z_PK as alarmid, ZFREQUENCY as frequency, ZINTERVAL as interval, " +
                        "ZEVENT as event, ZLATITUDE as latitude, ZLONGITUDE as longitude, " +
                        "ZRADIUS as radius, ZTITLE as title," +
                        "DATETIME(ZENDDATE + 978307200, 'unixepoch', 'localtime') as endtime from ZREMCDOBJECT " +
                        "where ZREMINDER = @id or ZREMINDER1 = @id or ZREMINDER2 = @id or ZREMINDER3 = @id",
                        new SQLiteParameter("@id", reminderid));

                    if (alarmevents != null)
                    {
                        foreach (Alarm alarmevent in alarmevents)
                        {
                            if (alarmevent != null)
                            {
                                // Coordinates, radius, frequency and interval are copied only when
                                // greater than zero; zero or negative values leave the row
                                // unchanged.
                                if (alarmevent.latitude > 0)
                                    reminder.latitude = alarmevent.latitude;
                                if (alarmevent.longitude > 0)
                                    reminder.longitude = alarmevent.longitude;
                                if (alarmevent.radius > 0)
                                    reminder.radius = alarmevent.radius;

                                // An alarm end date sets the repeat end, and it also stands in for
                                // the completion time when the row has none.
                                if (alarmevent.endtime > DateTime.MinValue)
                                {
                                    reminder.endrepeattime = alarmevent.endtime;
                                    if (reminder.completiontime <= DateTime.MinValue)
                                    {
                                        reminder.completiontime = reminder.endrepeattime;
                                    }
                                }

                                if (alarmevent.frequency > 0)
                                    reminder.frequency = alarmevent.frequency;
                                if (alarmevent.interval > 0)
                                    reminder.interval = alarmevent.interval;

                                // An address row linked by ZALARM replaces the coordinates and
                                // radius unconditionally, even with zeros, but only when its
                                // address is not empty.
                                ReminderAddress location = GetReminderAddress(alarmevent.alarmid);
                                if (location != null && !String.IsNullOrEmpty(location.address))
                                {
                                    if (!String.IsNullOrEmpty(location.addresstitle))
                                        reminder.addresstitle = location.addresstitle;

                                    if (!String.IsNullOrEmpty(location.address))
                                    {
                                        reminder.address = location.address;

                                        reminder.latitude = location.latitude;
                                        reminder.longitude = location.longitude;
                                        reminder.radius = location.radius;

                                    }
                                } 
                            }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                Loger.WriteLine("GetReminderTriggers failed: ", e);
            }
        }

        /// <summary>
        /// Returns the object whose ZALARM equals the alarm id; the caller treats null as no
        /// address.
        /// </summary>
        ReminderAddress GetReminderAddress(int alarmid)
        {
            string sqltxt = "select ZALARM as alarmid,  ZTITLE as addresstitle, ZADDRESS as address, ZLATITUDE as latitude, ZLONGITUDE as longitude, ZRADIUS as radius from ZREMCDOBJECT where ZALARM = @id";

            return helper.ExecuteDataItem<ReminderAddress>(sqltxt, new SQLiteParameter("@id", alarmid));
        }
    }
}
