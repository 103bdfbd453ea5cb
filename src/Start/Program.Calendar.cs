using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterCalendar()
		{
			Commands["calendar"] = Calendar;
			Commands["reminders"] = Reminders;
			Restorers["calendar"] = RestoreCalendar;
			Restorers["reminders"] = RestoreReminders;
		}

		/// <summary>
		/// calendar &lt;backup&gt;: the calendars, then each event and its alarms (CalendarDB).
		/// </summary>
		static int Calendar(string[] args)
		{
			if (args.Length < 2)
				return Usage("calendar <backup>");
			using (var db = OpenCalendarDB(args[1]))
			{
				if (db == null)
					return 1;
				foreach (var calendar in db.GetCalendars())
					Console.WriteLine("calendar " + calendar.id + ": " + calendar.title + " (account " + calendar.accountName + ")");
				foreach (var e in db.GetEvents().ToList())
				{
					Console.WriteLine("event " + e.Id + ": " + e.Title + " | at " + e.Place + " | " + CalendarTime(e.StartTime) + " - " + CalendarTime(e.EndTime)
						+ " | all-day " + e.AllDay + " | repeat " + e.Repeat + (e.Repeat == CalendarEventRepeatType.None ? "" : " until " + CalendarTime(e.RepeatUtilTime))
						+ " | calendar " + e.CalendarName + " | invite " + e.InviteStatus + " | notes " + e.Description);
					foreach (var alarm in db.GetEventReminders(e.Id))
						Console.WriteLine("  alarm " + alarm.id + ": " + alarm.minutes + " min");
				}
			}
			return 0;
		}

		/// <summary>
		/// reminders &lt;file&gt; [iOS version]: the reminders of a calendar store (before iOS 13) or a
		/// reminders store (from 13). Without a version, the store's layout tells it (see
		/// ReminderStoreVersion).
		/// </summary>
		static int Reminders(string[] args)
		{
			if (args.Length < 2)
				return Usage("reminders <file> [iOS version]");
			if (!File.Exists(args[1]))
			{
				Console.WriteLine("reminders: no such file: " + args[1]);
				return 1;
			}
			Version version = args.Length > 2 ? new Version(args[2].Contains(".") ? args[2] : args[2] + ".0") : ReminderStoreVersion(args[1]);
			using (var db = new ReminderDB(args[1], version))
			{
				foreach (var r in db.GetItems(version.Major >= 13))
				{
					Console.WriteLine("reminder " + r.id + ": " + r.title + " | notes " + r.description + " | due " + CalendarTime(r.duetime)
						+ " | priority " + r.priority + " | completed " + (r.completiontime > DateTime.MinValue ? CalendarTime(r.completiontime) : "no")
						+ " | flagged " + r.isflag + " | list " + r.list);
				}
			}
			return 0;
		}

		/// <summary>
		/// restore calendar &lt;from&gt; &lt;to&gt;: clears the calendar store of backup &lt;to&gt; and writes
		/// &lt;from&gt;'s calendars, events and alarms into it (CalendarDB.ClearAll, SaveCalendar).
		/// </summary>
		static int RestoreCalendar(string from, string to)
		{
			var calendars = new IOSCalendarList();
			var events = new IOSCalendarEventList();
			using (var source = OpenCalendarDB(from))
			{
				if (source == null)
					return 1;
				foreach (var record in source.GetCalendars())
					calendars.Add(new IOSCalendar(record));
				foreach (var record in source.GetEvents().ToList())
				{
					var e = new IOSCalendarEvent(record);
					foreach (var alarm in source.GetEventReminders(record.Id))
						e.Reminders.Add(new IOSCalendarReminderItem(alarm));
					events.Add(e);
				}
			}
			using (var target = OpenCalendarDB(to))
			{
				if (target == null)
					return 1;
				if (!target.ClearAll() || !target.SaveCalendar(calendars, events))
				{
					Console.WriteLine("calendar: cannot write the calendar store of " + to);
					return 1;
				}
			}
			Console.WriteLine("calendar: " + calendars.Count + " calendars, " + events.Count + " events restored");
			return 0;
		}

		/// <summary>
		/// restore reminders &lt;from&gt; &lt;to&gt;: clears store &lt;to&gt; (ReminderDB.ClearAll) and adds
		/// &lt;from&gt;'s reminders to it (UpdateItem, Commit). The store written keeps reminders in
		/// CalendarItem, as before iOS 13; an iOS 13+ reminders store is refused untouched.
		/// </summary>
		static int RestoreReminders(string from, string to)
		{
			foreach (string path in new[] { from, to })
			{
				if (!File.Exists(path))
				{
					Console.WriteLine("reminders: no such file: " + path);
					return 1;
				}
			}
			if (ReminderStoreVersion(to).Major >= 13)
			{
				Console.WriteLine("reminders: cannot write an iOS 13+ reminders store: " + to);
				return 1;
			}
			Version fromVersion = ReminderStoreVersion(from);
			List<BaseIOSReminderRecord> records;
			using (var source = new ReminderDB(from, fromVersion))
				records = source.GetItems(fromVersion.Major >= 13).ToList();
			using (var target = new ReminderDB(to, ReminderStoreVersion(to)))
			{
				target.ClearAll();
				// Items added to a list read as new (DataItemState.Add), which UpdateItem inserts.
				var items = new DataItemList<BaseIOSReminder, IIOSReminder>();
				foreach (var record in records)
				{
					var item = new BaseIOSReminder(record);
					items.Add(item);
					target.UpdateItem(item);
				}
				target.Commit();
			}
			Console.WriteLine("reminders: " + records.Count + " reminders restored");
			return 0;
		}

		/// <summary>
		/// The calendar store of a backup, or null (with a line saying so) where it has none.
		/// </summary>
		static CalendarDB OpenCalendarDB(string backup)
		{
			var db = new CalendarDB(new IOSBackupStorage(backup));
			if (db.Exists)
				return db;
			Console.WriteLine("calendar: no calendar store in " + backup);
			return null;
		}

		/// <summary>
		/// The iOS version a reminders store's layout belongs to: 15 or 13 for the ZREMCDOBJECT store
		/// (list names in ZNAME2 from 15), else 9 where alarms point at their item through
		/// calendaritem_owner_id, else 7.1.2.
		/// </summary>
		static Version ReminderStoreVersion(string path)
		{
			using (var helper = new SqliteHelper(path))
			{
				if (helper.TableExists("ZREMCDOBJECT"))
					return HasColumn(helper, "ZREMCDOBJECT", "ZNAME2") ? new Version(15, 0) : new Version(13, 0);
				return HasColumn(helper, "Alarm", "calendaritem_owner_id") ? new Version(9, 0) : new Version(7, 1, 2);
			}
		}

		static bool HasColumn(SqliteHelper helper, string table, string column)
		{
			return helper.ExecuteIntScalar("select count(*) from pragma_table_info(@table) where name = @column",
				new SQLiteParameter("@table", table), new SQLiteParameter("@column", column)) > 0;
		}

		static string CalendarTime(DateTime time)
		{
			return time.ToString("yyyy-MM-dd HH:mm") + (time.Kind == DateTimeKind.Utc ? "Z" : "");
		}
	}
}
