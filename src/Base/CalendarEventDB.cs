/*
 * Holds one calendar event as a plain record and exposes it through BaseCalendarEvent<T>, whose
 * properties read and write the matching record fields. CalendarDB's GetEvents fills these records
 * from the store and UpdateCalendarEvent writes events back, so the field meanings follow those
 * two methods.
 */
using System;


namespace ZALRELIN.Device.Base
{
    public class BaseCalendarEventRecord : DataRecord
    {
        //接口 IIntIdKeyDataItem
        public int Id;


        public string SyncId;

        //接口 IRenamableTitledObject, ITitledObject
        public string Title;


        public string Description;

        public string Place;


        /// <summary>
        /// StartTime and EndTime are UTC-kind for zoned events and Local-kind for floating ones, as
        /// GetEvents reads them.
        /// </summary>
        public DateTime StartTime;


        public DateTime EndTime;


        public CalendarEventRepeatType Repeat;

        /// <summary>
        /// Interval of the recurrence row; UpdateRecurrence writes 2 for EveryTwoWeeks and 1
        /// otherwise.
        /// </summary>
        public int Interval;


        /// <summary>
        /// DateTime.MinValue means the series has no end. GetEvents may instead estimate it from
        /// RepeatCount, and UpdateRecurrence writes MinValue as a NULL end date. BaseCalendarEvent
        /// exposes it as RepeatUntilTime.
        /// </summary>
        public DateTime RepeatUtilTime;

        /// <summary>
        /// Holds the url-decoded url column on read; UpdateCalendarEvent url-encodes it back into
        /// that column.
        /// </summary>
        public string Notes;

        public int OriginID;


        public DateTime OriginDate;
        /// <summary>
        /// Occurrence count from the recurrence row, used with Repeat to estimate RepeatUtilTime
        /// when no end date is stored.
        /// </summary>
        public int RepeatCount;



        /// <summary>
        /// Row id of the owning calendar; SaveCalendar matches events to a calendar's old Id
        /// through it.
        /// </summary>
        public int CalendarId;

        public string CalendarName;


        public CalendarEventStatus Status;

        public bool HasAlarm;

        public CalendarEventVisibility Visibility;

        /// <summary>
        /// 时长
        /// </summary>
        public TimeSpan Duration;
        /// <summary>
        /// 时区
        /// </summary>
        public string TimeZone;
        /// <summary>
        /// 是否为全天
        /// </summary>
        public bool AllDay;
        /// <summary>
        /// 日程中是否穿插一些其它事件
        /// </summary>
        public CalendarEventTransparency Transparency;


        public string AccountName;

        public string AccountType;

        /// <summary>
        /// Set when the store's birthday_id is positive.
        /// </summary>
        public bool IsBirthDayEvent;
        /// <summary>
        /// Cast from the status of the participant row that is the event's own attendee.
        /// </summary>
        public CalendarEventInviteStatus InviteStatus;
        public string unique_identifier;
    }

    /// <summary>
    /// Each property reads or writes Record directly; names mostly match the fields, except
    /// RepeatUntilTime for RepeatUtilTime and IsTransparency for Transparency.
    /// </summary>
    public abstract class BaseCalendarEvent<T> : DataItem<T>, ICalendarEventData, IRenamableTitledObject, ITitledObject, IDataItem, IRecoveryDataItem, IIntIdKeyDataItem, IAccount where T : BaseCalendarEventRecord, new()
    {
        public BaseCalendarEvent() : base() { }
        public BaseCalendarEvent(T record) : base(record)
        { }

        public string SyncId
        {
            get { return Record.SyncId; }
            set { Record.SyncId = value; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public string Description
        {
            get { return Record.Description; }
            set { Record.Description = value; }
        }

        public string Place
        {
            get { return Record.Place; }
            set { Record.Place = value; }
        }

        public DateTime StartTime
        {
            get { return Record.StartTime; }
            set { Record.StartTime = value; }
        }

        public DateTime EndTime
        {
            get { return Record.EndTime; }
            set { Record.EndTime = value; }
        }

        public CalendarEventRepeatType Repeat
        {
            get { return Record.Repeat; }
            set { Record.Repeat = value; }
        }

        /// <summary>
        /// UpdateRecurrence and UpdateOccurrenceCache read this value, and MinValue here means the
        /// series has no end.
        /// </summary>
        public DateTime RepeatUntilTime
        {
            get { return Record.RepeatUtilTime; }
            set { Record.RepeatUtilTime = value; }
        }

        public string Notes
        {
            get { return Record.Notes; }
            set { Record.Notes = value; }
        }

        public int CalendarId
        {
            get { return Record.CalendarId; }
            set { Record.CalendarId = value; }
        }

        public string CalendarName
        {
            get { return Record.CalendarName; }
            set { Record.CalendarName = value; }
        }

        public CalendarEventStatus Status
        {
            get { return Record.Status; }
            set { Record.Status = value; }
        }

        public bool HasAlarm
        {
            get { return Record.HasAlarm; }
            set { Record.HasAlarm = value; }
        }

        public CalendarEventVisibility Visibility
        {
            get { return Record.Visibility; }
            set { Record.Visibility = value; }
        }

        public TimeSpan Duration
        {
            get { return Record.Duration; }
            set { Record.Duration = value; }
        }

        public bool AllDay
        {
            get { return Record.AllDay; }
            set { Record.AllDay = value; }
        }

        public CalendarEventTransparency IsTransparency
        {
            get { return Record.Transparency; }
            set { Record.Transparency = value; }
        }

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public string AccountName
        {
            get { return Record.AccountName; }
            set { Record.AccountName = value; }
        }

        public string AccountType
        {
            get { return Record.AccountType; }
            set { Record.AccountType = value; }
        }

        public int Interval
        {
            get { return Record.Interval; }
            set { Record.Interval = value; }
        }

        public int OriginID
        {
            get { return Record.OriginID; }
            set { Record.OriginID = value; }
        }

        public DateTime OriginDate
        {
            get { return Record.OriginDate; }
            set { Record.OriginDate = value; }
        }

        public int RepeatCount
        {
            get { return Record.RepeatCount; }
            set { Record.RepeatCount = value; }
        }

        public CalendarEventInviteStatus InviteStatus
        {
            get { return Record.InviteStatus; }
            set { Record.InviteStatus = value; }
        }
    }
}
