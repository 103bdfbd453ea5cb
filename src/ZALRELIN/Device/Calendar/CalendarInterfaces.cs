using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	/// <summary>
	/// The account an item belongs to (a calendar store's name).
	/// </summary>
	public interface IAccount
	{
		string AccountName { get; set; }
		string AccountType { get; set; }
	}

	/// <summary>
	/// A calendar's fields (see Base.BaseCalendar&lt;T&gt;).
	/// </summary>
	public interface ICalendarData
	{
		string AccountName { get; set; }
		string AccountType { get; set; }
		string Title { get; set; }
		int Id { get; set; }
	}

	/// <summary>
	/// A calendar that CalendarDB.SaveCalendar writes; its Id is the one it had in its source.
	/// </summary>
	public interface ICalendar : ICalendarData
	{
	}

	public interface ICalendarList : IEnumerable<ICalendar>
	{
	}

	/// <summary>
	/// An event's fields (see Base.BaseCalendarEvent&lt;T&gt;).
	/// </summary>
	public interface ICalendarEventData
	{
		int Id { get; set; }
		string SyncId { get; set; }
		string Title { get; set; }
		string Description { get; set; }
		string Place { get; set; }
		DateTime StartTime { get; set; }
		DateTime EndTime { get; set; }
		CalendarEventRepeatType Repeat { get; set; }
		int Interval { get; set; }
		DateTime RepeatUntilTime { get; set; }
		int RepeatCount { get; set; }
		string Notes { get; set; }
		int CalendarId { get; set; }
		string CalendarName { get; set; }
		CalendarEventStatus Status { get; set; }
		bool HasAlarm { get; set; }
		CalendarEventVisibility Visibility { get; set; }
		TimeSpan Duration { get; set; }
		bool AllDay { get; set; }
		CalendarEventTransparency IsTransparency { get; set; }
		int OriginID { get; set; }
		DateTime OriginDate { get; set; }
		CalendarEventInviteStatus InviteStatus { get; set; }
	}

	/// <summary>
	/// An event with its alarms, as CalendarDB.SaveCalendar writes it.
	/// </summary>
	public interface ICalendarEvent : ICalendarEventData
	{
		IList<ICalendarReminderItem> Reminders { get; }
	}

	public interface ICalendarEventList : IEnumerable<ICalendarEvent>
	{
	}

	/// <summary>
	/// An event's alarm: minutes relative to the event's start (negative = before).
	/// </summary>
	public interface ICalendarReminderItem
	{
		long Minutes { get; set; }
		int Id { get; set; }
	}
}
