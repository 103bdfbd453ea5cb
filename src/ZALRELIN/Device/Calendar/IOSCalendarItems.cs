/*
 * Wraps the calendar store's calendar, event and alarm records as the items the Device interfaces
 * expose, and gives each kind a list type. Each event owns one alarm list, made empty along with
 * the event.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A calendar read by CalendarDB.GetCalendars, as SaveCalendar takes it.
	/// </summary>
	class IOSCalendar : BaseCalendar<BaseCalendarRecord>, ICalendar
	{
		public IOSCalendar(BaseCalendarRecord record) : base(record)
		{
		}
	}

	/// <summary>
	/// An event read by CalendarDB.GetEvents with its alarms (GetEventReminders).
	/// </summary>
	class IOSCalendarEvent : BaseCalendarEvent<BaseCalendarEventRecord>, ICalendarEvent
	{
		/// <summary>
		/// Readonly and made once per event, so every read of Reminders returns this same list
		/// object.
		/// </summary>
		readonly IOSCalendarReminderItemList reminders = new IOSCalendarReminderItemList();

		public IOSCalendarEvent(BaseCalendarEventRecord record) : base(record)
		{
		}

		public IList<ICalendarReminderItem> Reminders
		{
			get { return reminders; }
		}
	}

	class IOSCalendarReminderItem : BaseReminderItem<BaseReminderItemRecord>
	{
		public IOSCalendarReminderItem(BaseReminderItemRecord record)
		{
			// The base is built through its parameterless constructor, so the record is set here
			// afterwards.
			Record = record;
		}
	}

	class IOSCalendarList : DataItemList<IOSCalendar, ICalendar>, ICalendarList
	{
	}

	class IOSCalendarEventList : DataItemList<IOSCalendarEvent, ICalendarEvent>, ICalendarEventList
	{
	}

	class IOSCalendarReminderItemList : DataItemList<IOSCalendarReminderItem, ICalendarReminderItem>
	{
	}
}
