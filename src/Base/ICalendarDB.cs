using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// SaveCalendar writes calendars and events together; both ClearAll and SaveCalendar report
    /// success as a bool.
    /// </summary>
    public interface ICalendarDB : IDisposable
    {
        string DBPath { get; }
        int GetEventCount();
        IEnumerable<BaseCalendarRecord> GetCalendars();
        IEnumerable<BaseCalendarEventRecord> GetEvents();
        IEnumerable<BaseReminderItemRecord> GetEventReminders(int eventId);
        bool ClearAll();
        bool SaveCalendar(ICalendarList calendarList, ICalendarEventList calendarEventList);
    }
}
