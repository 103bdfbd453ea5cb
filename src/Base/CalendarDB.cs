/*
 * Reads and writes an iOS calendar SQLite database, opened by file path or through a backup,
 * covering calendars, events, alarms, recurrences, locations and occurrence rows. All SQL goes
 * through one SqliteHelper that is created on first use. GetEvents and GetEventReminders are lazy
 * iterators: they join and convert rows only as the caller enumerates them, turning seconds since
 * 2001 into DateTime values. ClearAll deletes most non-reminder data in one batch. SaveCalendar
 * inserts each calendar, then that calendar's events, then each event's recurrence, alarms,
 * occurrence rows and location, linking them by the new row ids. The OS major version picks the
 * alarm owner column for the reads, the writes and the delete batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    public class CalendarDB : ICalendarDB, IDisposable
    {
        /// <summary>
        /// Excludes entity_type 3 rows, so the store's reminders are left out while events inserted
        /// with entity_type 2 are included. Dates are cast to double so they fill the double fields
        /// of DBCalendarEvent. The left joins keep events that have no location, recurrence,
        /// calendar or participant row; those columns then come back empty.
        /// </summary>
        const string SELECT_CALENDAR_ITEM = "select a.RowId as ID,a.summary,a.description,a.start_tz,cast(a.start_date as double) as start_date,cast(a.end_date as double) as end_date,a.all_day,a.calendar_id,a.url,a.birthday_id,a.hidden,a.availability, a.has_recurrences,a.has_attendees,a.priority,cast(a.due_date as double) as due_date,a.due_all_day,cast(a.completion_date as double) as completion_date,a.birthday_id, a.orig_item_id,cast(a.orig_date as double) as orig_date, b.Title as Location,c.Frequency,c.Interval,cast(c.End_date as double) as Recurrence_End_Date,d.title as calendarName,c.count as Recurrence_Cout,c.week_start as weekStart,c.specifier as specifier,p.status as invite_status from CalendarItem a left join location b on a.ROWID=b.item_owner_id left join Recurrence c on a.ROWID=c.owner_id left join Calendar d on a.calendar_id=d.ROWID left join Participant as p on a.self_attendee_id=p.[ROWID] where a.entity_type is not 3";
        /// <summary>
        /// Used before iOS 9, where an alarm names its event through owner_id.
        /// </summary>
        const string SELECT_ALARM = "select ROWID as ID,Trigger_Date,Trigger_interval,Type,Owner_Id,Proximity,Disabled from Alarm where Owner_Id=@Owner_id";
        /// <summary>
        /// Used from iOS 9, where the owner column is calendaritem_owner_id; it is aliased to
        /// Owner_Id so both queries fill the same record shape.
        /// </summary>
        const string SELECT_ALARM_IOS9 = "select ROWID as ID,Trigger_Date,Trigger_interval,Type,calendaritem_owner_id as Owner_Id,Proximity,Disabled from Alarm where calendaritem_owner_id=@Owner_id";
        /// <summary>
        /// Only calendars with supported_entity_types 4 or 0 are listed, and INSERT_CALENDAR writes
        /// 4, so calendars written here are returned.
        /// </summary>
        const string SELECT_CALENDAR = "select a.ROWID as id,a.Title,a.Flags,a.external_id,a.supported_entity_types as types,b.name as accountName,b.name as accountType from Calendar a left join Store as b on b.ROWID==a.store_id where (supported_entity_types=4 or supported_entity_types=0)";

        /// <summary>
        /// New calendars always go to store 1 with type 4, flags 0 and a fixed display colour; only
        /// the title and a fresh upper-case GUID vary.
        /// </summary>
        const string INSERT_CALENDAR = "INSERT INTO Calendar(store_id,title,flags,supported_entity_types,UUID,color,color_is_display) VALUES(1,@title,0,4,@uuid,'#1BADF8',1)";
        const string INSERT_LOCATION = "INSERT INTO Location(title,item_owner_id,alarm_owner_id) VALUES(@title,@item_owner_id,0)";
        /// <summary>
        /// week_start and count are fixed at 7 and 0, so only frequency, interval and the optional
        /// end date carry information from the event.
        /// </summary>
        const string INSERT_RECURRENCE = "INSERT INTO Recurrence(frequency,interval,week_start,count,end_date,owner_id,UUID) " +
            " VALUES(@frequency,@interval,7,0,@end_date,@owner_id,@UUID)";
        /// <summary>
        /// The same fresh GUID fills both external_id and UUID. The alarm type, proximity, disabled
        /// and location_id columns are all written as 0.
        /// </summary>
        const string INSERT_ALARM = "INSERT INTO Alarm(trigger_interval,type,owner_id,external_id,UUID,proximity,disabled,location_id) " +
            " VALUES(@trigger_interval,0,@owner_id,@UUID,@UUID,0,0,0)";
        const string INSERT_ALARM_IOS9 = "INSERT INTO Alarm(trigger_interval,type,calendaritem_owner_id,external_id,UUID,proximity,disabled,location_id) " +
            " VALUES(@trigger_interval,0,@owner_id,@UUID,@UUID,0,0,0)";
        /// <summary>
        /// entity_type 2 keeps the row out of the reminder set that ClearAll preserves. location_id
        /// starts at 0, and SaveCalendar sets it after the location row is inserted.
        /// </summary>
        const string INSERT_EVENT = "INSERT INTO CalendarItem(summary,location_id,description,start_date,start_tz,end_date,all_day,calendar_id,orig_item_id,organizer_id,self_attendee_id, status,availability,privacy_level,url,sequence_num,birthday_id,modified_properties,external_tracking_status,unique_identifier,hidden, has_recurrences,has_attendees,UUID,entity_type,priority,due_all_day,creation_date) values(@summary,0,@description,@start_date,@start_tz,@end_date,@all_day,@calendar_id,0,0,0,0,0,0,@url,0,0,0,0,@unique_identifier,0, @has_recurrences,@has_attendees,@UUID,2,0,@due_all_day,@creation_date)";
        /// <summary>
        /// store_id is fixed at 1, matching the store that INSERT_CALENDAR uses.
        /// </summary>
        const string INSERT_OCCURRENCE = "INSERT INTO OccurrenceCache(day,event_id,calendar_id,store_id,occurrence_date,occurrence_start_date,occurrence_end_date) " +
            " VALUES(@day,@event_id,@calendar_id,1,@occurrence_date,@occurrence_start_date,@occurrence_end_date)";
        /// <summary>
        /// Created lazily by SQLHelper and closed by Dispose, ClearAll and SaveCalendar.
        /// </summary>
        SqliteHelper sqlHelper = null;
        string dbPath = null;
        /// <summary>
        /// Its Major value chooses between the pre-9 and iOS 9 alarm SQL in GetEventReminders,
        /// UpdateAlarm and the delete batch.
        /// </summary>
        Version osVersion = null;
        /// <summary>
        /// Cache for Properties. It is refilled whenever it is null or empty.
        /// </summary>
        Dictionary<string, string> _properties = null;

        /// <summary>
        /// The delete batch that ClearAll runs as a single ExecuteNonQuery call, built once in the
        /// constructor for this OS version.
        /// </summary>
        internal string[] CLEARALLSQLS;

        /// <summary>
        /// Does not open the database; the connection is made on the first SQLHelper access.
        /// </summary>
        public CalendarDB(Version IOSVersion, string calendarDBPath)
        {
            // Order matters for the delete batch: change tables and child rows (alarms, items,
            // locations, recurrences, occurrences) go before calendars. Calendars whose titles
            // contain "default" or "birthday" are kept so the device keeps its built-in calendars.
            // The store's reminders (entity_type 3) stay, with their alarms, the alarms' locations,
            // their recurrences and their lists (supported_entity_types 8).
            string owner = IOSVersion.Major >= 9 ? "calendaritem_owner_id" : "owner_id";
            // The owner column chosen above only affects the Alarm delete; Recurrence always uses
            // owner_id.
            this.CLEARALLSQLS = new string[] { "delete from AlarmChanges", "delete from CalendarItemChanges","delete from RecurrenceChanges",
                "delete from CalendarChanges", "delete from OccurrenceCacheDays", "delete from Alarm where ifnull(" + owner + ",0) not in (select ROWID from CalendarItem where entity_type = 3)", "delete from CalendarItem where entity_type is not 3", 
                "delete from Location where ROWID not in (select location_id from Alarm where location_id is not null)", "delete from Recurrence where ifnull(owner_id,0) not in (select ROWID from CalendarItem where entity_type = 3)","delete from OccurrenceCache", "delete from Calendar where title not like '%default%' and title not like '%birthday%' and supported_entity_types is not 8"};
            this.osVersion = IOSVersion;
            dbPath = calendarDBPath;
        }

        /// <summary>
        /// Takes both the OS version and the calendar database path from the backup storage.
        /// </summary>
        public CalendarDB(IIOSBackupStorage backupInfo)
            : this(backupInfo.ProductVersion, backupInfo.GetBackupFilePath(IOSBackupFileIds.CalendarDB))
        { }

        public bool Exists
        {
            // Checks only that the file exists, not that it holds a calendar database.
            get { return File.Exists(dbPath); }
        }

        SqliteHelper SQLHelper
        {
            get
            {
                // The first access creates the helper for DBPath, and every later access reuses
                // it.
                if (this.sqlHelper == null)
                {
                    this.sqlHelper = new SqliteHelper(this.DBPath);
                }

                return this.sqlHelper;
            }
        }

        Dictionary<string, string> Properties
        {
            get
            {
                // An empty dictionary counts as not loaded, so a table with no rows is queried
                // again on every access.
                if (this._properties == null || this._properties.Count == 0)
                {
                    var dt = this.SQLHelper.ExecuteDataTable("SELECT key,value FROM _SqliteDatabaseProperties");
                    if (dt != null)
                    {
                        this._properties = new Dictionary<string, string>(dt.Rows.Count);
                        // Dictionary.Add throws on a repeated key; the empty catch keeps the first
                        // value for that key and goes on.
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                this._properties.Add(dr[0].ToString(), dr[1].ToString());
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // Null if the query returned no table and nothing was cached before.
                return this._properties;
            }
        }

        public string DBPath
        {
            get { return this.dbPath; }
        }



        public int GetEventCount()
        {
            // Counts every CalendarItem row, reminders included, so it can be larger than the
            // number of records GetEvents yields.
            return this.SQLHelper.ExecuteIntScalar("select count(*) from CalendarItem");
        }


        public IEnumerable<BaseCalendarRecord> GetCalendars()
        {
            return this.SQLHelper.ExecuteDataReader<BaseCalendarRecord>(SELECT_CALENDAR);
        }

        /// <summary>
        /// The query runs only when the caller starts enumerating, and each row becomes one
        /// BaseCalendarEventRecord.
        /// </summary>
        public IEnumerable<BaseCalendarEventRecord> GetEvents()
        {
            foreach (var c in this.SQLHelper.ExecuteDataReader<DBCalendarEvent>(SELECT_CALENDAR_ITEM))
            {
                BaseCalendarEventRecord record = new BaseCalendarEventRecord();
                record.Id = c.ID;
                record.AllDay = (c.all_day == 0) ? false : true;
                record.CalendarId = c.calendar_id;
                record.CalendarName = c.calendarName;
                record.Description = c.description;
                record.Duration = TimeSpan.Zero;
                record.Transparency = CalendarEventTransparency.Opaque;
                record.Notes = c.description;
                record.Place = c.Location;
                // Repeat is derived from the joined frequency, interval and specifier; events
                // without a recurrence row have these columns empty.
                record.Repeat = CalendarCommon.GetCalendarEventRepeatType(c.Frequency, c.Interval, c.specifier);
                record.Interval = c.Interval;
                record.InviteStatus = (CalendarEventInviteStatus)c.invite_status;
                // A time zone name that is present and not "floating" means the stored seconds are
                // absolute, so they are read as UTC; floating or empty zones are read as local
                // wall-clock time, and no time zone is set on the record. A recurrence with no end
                // date (NULL, read as 0) repeats for ever, which the record holds as MinValue.
                if (!string.IsNullOrEmpty(c.start_tz) && !c.start_tz.ToLower().Contains("float"))
                {
                    record.StartTime = DateTimeUtils.DateTimeFrom2001(c.start_date, DateTimeKind.Utc);
                    record.EndTime = DateTimeUtils.DateTimeFrom2001(c.end_date, DateTimeKind.Utc);
                    record.OriginDate = DateTimeUtils.DateTimeFrom2001(c.orig_date, DateTimeKind.Utc);
                    record.RepeatUtilTime = c.Recurrence_End_Date == 0 ? DateTime.MinValue : DateTimeUtils.DateTimeFrom2001(c.Recurrence_End_Date, DateTimeKind.Utc);
                    record.TimeZone = c.start_tz;
                }
                else
                {
                    record.StartTime = DateTimeUtils.DateTimeFrom2001(c.start_date, DateTimeKind.Local);
                    record.EndTime = DateTimeUtils.DateTimeFrom2001(c.end_date, DateTimeKind.Local);
                    record.OriginDate = DateTimeUtils.DateTimeFrom2001(c.orig_date, DateTimeKind.Local);
                    record.RepeatUtilTime = c.Recurrence_End_Date == 0 ? DateTime.MinValue : DateTimeUtils.DateTimeFrom2001(c.Recurrence_End_Date, DateTimeKind.Local);
                }


                record.Status = CalendarEventStatus.Normal;
                record.Title = c.summary;
                record.Visibility = CalendarEventVisibility.Public;
                record.Notes = CalendarCommon.UrlDecode(c.url, System.Text.Encoding.UTF8);
                record.IsBirthDayEvent = (c.birthday_id > 0);
                record.OriginID = c.orig_item_id;
                // Recurrence_Cout is the total number of occurrences, including the first.
                record.RepeatCount = c.Recurrence_Cout;

                // The RepeatUtilTime will be min time if the field value is null
                // and we need set some valid value base on the event start time and repeat count value.
                if (record.RepeatUtilTime.Date == DateTime.MinValue && c.Recurrence_Cout > 0)
                {
                    record.RepeatUtilTime = this.GetRepeatUtilTime(record.StartTime, record.Repeat, c.Recurrence_Cout - 1);
                }

                yield return record;
            }
        }

        /// <summary>
        /// Returns start moved forward by count steps, using fixed step lengths: one day for Daily
        /// and Weekdays, 7 days for Weekly, 31 for Monthly and 365 for Yearly. Any other repeat
        /// type returns start unchanged. For example, Monthly with a count of 2 adds 62 days.
        /// </summary>
        private DateTime GetRepeatUtilTime(DateTime start, CalendarEventRepeatType type, int count)
        {
            DateTime date = start;
            long secondsPerDay = 24 * 60 * 60;
            switch (type)
            {
                case CalendarEventRepeatType.Daily:
                case CalendarEventRepeatType.Weekdays:
                    date = date.AddSeconds(secondsPerDay * count);
                    break;
                case CalendarEventRepeatType.Weekly:
                    date = date.AddSeconds(secondsPerDay * 7 * count);
                    break;
                case CalendarEventRepeatType.Monthly:
                    date = date.AddSeconds(secondsPerDay * 31 * count);
                    break;
                case CalendarEventRepeatType.Yearly:
                    date = date.AddSeconds(secondsPerDay * 365 * count);
                    break;
                default:
                    break;
            }

            return date;
        }

        #region IDisposable Members

        /// <summary>
        /// Closes the helper only if one was ever created; it does not clear the field.
        /// </summary>
        public void Dispose()
        {
            if (this.sqlHelper != null)
            {
                this.sqlHelper.Close();
            }
        }
        #endregion

        #region Calendar DB Writer
        /// <summary>
        /// A lazy iterator; the alarm query runs with eventId as the owner parameter when
        /// enumeration starts.
        /// </summary>
        public IEnumerable<BaseReminderItemRecord> GetEventReminders(int eventId)
        {
            string sql = null;
            // From iOS 9 the owner id is read from calendaritem_owner_id, aliased back to
            // Owner_Id.
            if (osVersion.Major >= 9)
            {
                sql = SELECT_ALARM_IOS9;
            }
            else
            {
                sql = SELECT_ALARM;
            }

            foreach (var c in this.SQLHelper.ExecuteDataReader<DBCalendarReminderItem>(sql, new SQLiteParameter("@Owner_id", eventId)))
            {
                BaseReminderItemRecord record = new BaseReminderItemRecord();
                record.id = c.ID;
                record.eventId = c.Owner_Id;
                // The trigger date is read as UTC whatever the event's zone is.
                record.triggerDate = DateTimeUtils.DateTimeFrom2001(c.Trigger_Date, DateTimeKind.Utc);
                // The stored interval is in seconds and is divided into whole minutes. For
                // example, 900 gives 15. UpdateAlarm writes the reverse, minutes × 60.
                record.minutes = (int)(c.Trigger_interval / 60);
                yield return record;
            }
        }

        public bool ClearAll()
        {
            try
            {
                // All statements in CLEARALLSQLS go to the helper in one call, in array order, so
                // child rows are removed before calendars.
                int affectedRows = SQLHelper.ExecuteNonQuery(CLEARALLSQLS);
                this.SQLHelper.Close();
                // Any count that is not negative counts as success; any exception returns false.
                return (affectedRows > -1);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false only on an exception that escapes the loop. Failures inside the Update
        /// methods come back as 0 or false, and SaveCalendar ignores all of them except the
        /// calendar and event row ids.
        /// </summary>
        public bool SaveCalendar(ICalendarList calendarList, ICalendarEventList calendarEventList)
        {
            try
            {
                // The events are copied once so that each calendar can select its events with
                // FindAll.
                List<ICalendarEvent> eventList = new List<ICalendarEvent>(calendarEventList);
                foreach (ICalendar calendar in calendarList)
                {
                    // Events refer to the caller's calendar id, which does not survive the insert.
                    // The old id selects the events, and the new row id becomes their calendar_id.
                    long oldCalendarId = calendar.Id;
                    long newCalendarId = this.UpdateCalendar(calendar);
                    // If the calendar insert fails, all of its events are skipped. Events whose
                    // CalendarId matches no calendar in calendarList are never written.
                    if (newCalendarId != 0)
                    {
                        foreach (ICalendarEvent cEvent in eventList.FindAll(t => t.CalendarId == oldCalendarId))
                        {
                            long eventId = this.UpdateCalendarEvent(newCalendarId, cEvent);
                            if (eventId != 0)
                            {
                                // Each child row needs the new event row id, so these calls only
                                // run after the event insert succeeds.
                                this.UpdateRecurrence(eventId, cEvent);
                                this.UpdateAlarm(eventId, cEvent);
                                this.UpdateOccurrenceCache(newCalendarId, eventId, cEvent);
                                long locationId = this.UpdateLocation(eventId, cEvent);
                                // The event row was inserted with location_id 0 and is pointed at
                                // its location here.
                                if (locationId > 0)
                                {
                                    SQLHelper.ExecuteNonQuery(string.Format("UPDATE CalendarItem SET location_id={0} WHERE ROWID={1}", locationId, eventId));
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                return false;
            }
            finally
            {
                // The connection is closed whether saving worked or not.
                this.SQLHelper.Close();
            }
        }

        private long UpdateCalendar(ICalendar calendar)
        {
            try
            {
                SQLiteParameter pTitle = new SQLiteParameter("@title", calendar.Title);
                // Each calendar gets a new upper-case GUID as its UUID.
                SQLiteParameter pUuid = new SQLiteParameter("@uuid", Guid.NewGuid().ToString().ToUpper());
                if (SQLHelper.ExecuteNonQuery(INSERT_CALENDAR, pTitle, pUuid) > 0)
                {
                    // Returns the row id of the calendar just inserted, which SaveCalendar uses as
                    // the event's calendar_id.
                    return SQLHelper.GetLastInsertRowId();
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the new CalendarItem row id, or 0 on failure. Times are stored as seconds since
        /// 2001 as GetEvents reads them: a zoned event's UTC time as is, a floating event's (no
        /// zone, start_tz '_float') local wall-clock time as its own seconds.
        /// </summary>
        private long UpdateCalendarEvent(long calendarId, ICalendarEvent cEvent)
        {
            try
            {
                SQLiteParameter pSummary = new SQLiteParameter("@summary", cEvent.Title);
                SQLiteParameter pDescription = new SQLiteParameter("@description", cEvent.Description);
                // SpecifyKind only relabels the kind and does not convert the value. The event's
                // clock value is stored as is, in step with how GetEvents reads it.
                SQLiteParameter pEndDate = new SQLiteParameter("@end_date", DateTime.SpecifyKind(cEvent.EndTime, DateTimeKind.Utc).ToEpoch2001());
                SQLiteParameter pAllDay = new SQLiteParameter("@all_day", cEvent.AllDay ? 1 : 0);
                SQLiteParameter pCalendarId = new SQLiteParameter("@calendar_id", calendarId);
                SQLiteParameter pUrl = new SQLiteParameter("@url", CalendarCommon.UrlEncode(cEvent.Notes, System.Text.Encoding.UTF8));
                SQLiteParameter pUniqueIdentifier = new SQLiteParameter("@unique_identifier", Guid.NewGuid().ToString().ToUpper());
                SQLiteParameter pHasRecurrences = new SQLiteParameter("@has_recurrences", (cEvent.Repeat == CalendarEventRepeatType.None) ? 0 : 1);
                SQLiteParameter pHasAttendees = new SQLiteParameter("@has_attendees", DbType.AnsiString);
                SQLiteParameter pGuid = new SQLiteParameter("@UUID", Guid.NewGuid().ToString().ToUpper());
                SQLiteParameter pDue = new SQLiteParameter("@due_all_day", DbType.AnsiString);
                // The creation date is taken from the current local clock.
                SQLiteParameter pCreationDate = new SQLiteParameter("@creation_date", DateTime.Now.ToEpoch2001());
                SQLiteParameter pStartDate = new SQLiteParameter("@start_date", DateTime.SpecifyKind(cEvent.StartTime, DateTimeKind.Utc).ToEpoch2001());
                // The zone comes from the BaseCalendarEventRecord behind the event, when there is
                // one. Events without such a record or zone become floating with '_float', which
                // GetEvents reads back as local time.
                SQLiteParameter pStartTz = new SQLiteParameter("@start_tz", ((cEvent as IDataItem)?.Record as BaseCalendarEventRecord)?.TimeZone ?? "_float");

                if (SQLHelper.ExecuteNonQuery(INSERT_EVENT, pSummary, pDescription, pEndDate, pAllDay, pCalendarId, pUrl, pUniqueIdentifier, pHasRecurrences, pHasAttendees, pGuid, pDue, pCreationDate, pStartDate, pStartTz) > 0)
                {
                    return SQLHelper.GetLastInsertRowId();
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns true without writing when the event does not repeat. Otherwise it returns
        /// whether the single Recurrence insert affected a row.
        /// </summary>
        private bool UpdateRecurrence(long eventId, ICalendarEvent cEvent)
        {
            try
            {
                int frequency = CalendarCommon.GetCalendarEventRepeatTypeValue(cEvent.Repeat);
                if (frequency > 0)
                {
                    SQLiteParameter pFrequency = new SQLiteParameter("@frequency", frequency);
                    SQLiteParameter pEndDate = new SQLiteParameter("@end_date");
                    // An until time of MinValue means the event repeats for ever and is stored as
                    // NULL.
                    if (cEvent.RepeatUntilTime == DateTime.MinValue)
                    {
                        pEndDate.Value = DBNull.Value;
                    }
                    else
                    {
                        pEndDate.Value = DateTime.SpecifyKind(cEvent.RepeatUntilTime, DateTimeKind.Utc).ToEpoch2001();
                    }
                    SQLiteParameter pGuid = new SQLiteParameter("@UUID", Guid.NewGuid().ToString().ToUpper());
                    SQLiteParameter pOwnerId = new SQLiteParameter("@owner_id", eventId);

                    // EveryTwoWeeks is stored as interval 2; every other repeat type uses interval
                    // 1.
                    int tInterval = cEvent.Repeat == CalendarEventRepeatType.EveryTwoWeeks ? 2 : 1;
                    SQLiteParameter pInterval = new SQLiteParameter("@interval", tInterval);

                    return (SQLHelper.ExecuteNonQuery(INSERT_RECURRENCE, pFrequency, pEndDate, pGuid, pOwnerId, pInterval) > 0);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A Location row is inserted for every saved event, even when Place is empty. The new row
        /// id is returned so SaveCalendar can link the event to it.
        /// </summary>
        private long UpdateLocation(long eventId, ICalendarEvent cEvent)
        {
            try
            {
                SQLiteParameter pTitle = new SQLiteParameter("@title", cEvent.Place);
                SQLiteParameter pOwnerId = new SQLiteParameter("@item_owner_id", eventId);

                if (SQLHelper.ExecuteNonQuery(INSERT_LOCATION, pTitle, pOwnerId) > 0)
                {
                    return SQLHelper.GetLastInsertRowId();
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        private bool UpdateAlarm(long eventId, ICalendarEvent cEvent)
        {
            try
            {
                bool allInserted = true;
                // Events with no reminders insert nothing and report success.
                if (cEvent.Reminders != null && cEvent.Reminders.Count > 0)
                {
                    foreach (ICalendarReminderItem reminder in cEvent.Reminders)
                    {
                        // Minutes are stored as seconds. For example, 15 minutes becomes 900.
                        SQLiteParameter pTrigger = new SQLiteParameter("@trigger_interval", reminder.Minutes * 60);
                        SQLiteParameter pOwnerId = new SQLiteParameter("@owner_id", eventId);
                        SQLiteParameter pGuid = new SQLiteParameter("@UUID", Guid.NewGuid().ToString().ToUpper());
                        // From iOS 9 the alarm's owner is calendaritem_owner_id, as GetEventReminders reads it.
                        int insertedRows = SQLHelper.ExecuteNonQuery(osVersion.Major >= 9 ? INSERT_ALARM_IOS9 : INSERT_ALARM, pTrigger, pOwnerId, pGuid);
                        // A failed insert makes the result false, but the remaining reminders are
                        // still inserted.
                        allInserted = allInserted && (insertedRows > 0);
                    }
                }

                return allInserted;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Calculates and inserts the occurrence dates.
        /// </summary>
        /// <param name="calendarId">Unique identifier for a calendar.</param>
        /// <param name="eventId">Unique identifier of an event (and also the corresponding recurrence).</param>
        /// <param name="cEvent">The event in question.</param>
        /// <returns>True when all occurrences were correctly inserted, false if not.</returns>
        private bool UpdateOccurrenceCache(long calendarId, long eventId, ICalendarEvent cEvent)
        {
            try
            {
                // Events without a recurrence need no occurrence dates.
                int frequency = CalendarCommon.GetCalendarEventRepeatTypeValue(cEvent.Repeat);
                // Events without a recurrence get no OccurrenceCache rows.
                if(frequency == 0)
                {
                    return true;
                }
                
                DateTime start   = cEvent.StartTime;
                DateTime end     = cEvent.EndTime;
                bool success  = true;

                // The occurrence end date is the repeat until date of the event. An event that
                // repeats with no until date repeats for ever, so it runs to the cap below.
                DateTime endDate = cEvent.Repeat == CalendarEventRepeatType.None ? DateTime.MinValue : cEvent.RepeatUntilTime == DateTime.MinValue ? DateTime.MaxValue : cEvent.RepeatUntilTime.Date;
                DateTime occurrenceEndDate = endDate;
                // Occurrence rows are capped at two years from today. For example, a daily event
                // with no end gets about 730 rows, counted from its start date.
                if (endDate > DateTime.Today.AddYears(2))
                {
                    occurrenceEndDate = DateTime.Today.AddYears(2);
                }
                
                // Sets the parameters that stay the same for each occurrence insert query.
                SQLiteParameter pEventId                    = new SQLiteParameter("@event_id", eventId);
                SQLiteParameter pCalendarId                 = new SQLiteParameter("@calendar_id", calendarId);
                // occurrence_start_date is NULL in every row written here.
                SQLiteParameter pOccurrenceStartDate        = new SQLiteParameter("@occurrence_start_date", System.DBNull.Value);

                // Each calculated date gets a row of its own.
                bool done;
                // A do-while always writes at least one row, even when the start is already past
                // the end date.
                do
                {
                    // day is the start's date at midnight, while occurrence_date keeps the time of
                    // day.
                    SQLiteParameter pDay                  = new SQLiteParameter("@day", start.Date.ToEpoch2001());
                    SQLiteParameter pOccurrenceDate       = new SQLiteParameter("@occurrence_date", start.ToEpoch2001());
                    SQLiteParameter pOccurrenceEndDate    = new SQLiteParameter("@occurrence_end_date", end.ToEpoch2001());

                    var result = SQLHelper.ExecuteNonQuery(INSERT_OCCURRENCE, pEventId, pCalendarId, pOccurrenceStartDate, pDay, pOccurrenceDate, pOccurrenceEndDate);
                    // A failed insert makes the result false, but the loop goes on.
                    success = success && (result > 0);

                    // Calculate next occurrence dates for daily, weekly, bi-weekly, monthly and yearly recurrent events.
                    done = false;
                    switch (cEvent.Repeat) {
                        case CalendarEventRepeatType.Daily:
                            start = start.AddDays(1); end = end.AddDays(1);
                            break;
                        case CalendarEventRepeatType.Weekly:
                            start = start.AddDays(7); end = end.AddDays(7);
                            break;
                        case CalendarEventRepeatType.EveryTwoWeeks:
                            start = start.AddDays(14); end = end.AddDays(14);
                            break;
                        case CalendarEventRepeatType.Monthly:
                            // AddMonths clamps to the month's last day. A start on the 31st moves
                            // to a shorter day, and later steps keep that shorter day.
                            start = start.AddMonths(1); end = end.AddMonths(1);
                            break;
                        case CalendarEventRepeatType.Yearly:
                            start = start.AddYears(1); end = end.AddYears(1);
                            break;
                        default:
                            // Other repeat types, such as Weekdays, stop after the first row.
                            done = true;
                            break;
                    }

                // Other repeat types get a single occurrence; the rest stop at the occurrence end date.
                } while (!done && start.Date <= occurrenceEndDate.Date);

                return success;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Row shape for SELECT_CALENDAR_ITEM. Its field names match that query's column names and
    /// aliases, such as ID, calendarName, Location and Recurrence_Cout, and GetEvents reads them to
    /// build each record.
    /// </summary>
    internal class DBCalendarEvent
    {
        [Obfuscation]
        public int ID;
        [Obfuscation]
        public int calendar_id;
        [Obfuscation]
        public string calendarName;
        [Obfuscation]
        public string summary;
        [Obfuscation]
        public string description;
        [Obfuscation]
        public string start_tz;
        /// <summary>
        /// The date fields hold seconds since 2001, selected as double and converted by
        /// DateTimeUtils.DateTimeFrom2001.
        /// </summary>
        [Obfuscation]
        public double start_date;
        [Obfuscation]
        public double end_date;
        [Obfuscation]
        public int all_day;
        [Obfuscation]
        public string url;
        [Obfuscation]
        public int birthday_id;
        [Obfuscation]
        public int hidden;
        [Obfuscation]
        public int has_recurrences;
        [Obfuscation]
        public int has_attendees;
        [Obfuscation]
        public int priority;
        [Obfuscation]
        public double due_date;
        [Obfuscation]
        public int due_all_day;
        [Obfuscation]
        public double completion_date;
        [Obfuscation]
        public string Location;
        [Obfuscation]
        public int Frequency;
        [Obfuscation]
        public int Interval;
        [Obfuscation]
        public double Recurrence_End_Date;
        [Obfuscation]
        public int orig_item_id;
        [Obfuscation]
        public double orig_date;
        /// <summary>
        /// The total number of occurrences; 0 when there is no count. GetEvents passes this value
        /// minus 1 to GetRepeatUtilTime.
        /// </summary>
        [Obfuscation]
        public int Recurrence_Cout;
        [Obfuscation]
        public int weekStart;
        [Obfuscation]
        public string specifier;
        [Obfuscation]
        public string unique_identifier;
        /// <summary>
        /// Cast directly to CalendarEventInviteStatus in GetEvents.
        /// </summary>
        [Obfuscation]
        public int invite_status;

    }

}
