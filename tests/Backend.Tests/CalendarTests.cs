using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace ZALRELIN.Tests
{
	public class CalendarTests
	{
		// The calendar store (it keeps the reminders too before iOS 13); {0} is the alarm's owner
		// column: owner_id before iOS 9, calendaritem_owner_id from 9.
		const string CalendarSchema = @"
CREATE TABLE Store (ROWID INTEGER PRIMARY KEY, name TEXT);
CREATE TABLE Calendar (ROWID INTEGER PRIMARY KEY, store_id INTEGER, title TEXT, flags INTEGER, supported_entity_types INTEGER, external_id TEXT, UUID TEXT, color TEXT, color_is_display INTEGER);
CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY, summary TEXT, location_id INTEGER, client_location_id INTEGER, description TEXT, start_date REAL, start_tz TEXT, end_date REAL, all_day INTEGER, calendar_id INTEGER, orig_item_id INTEGER, organizer_id INTEGER, self_attendee_id INTEGER, status INTEGER, availability INTEGER, privacy_level INTEGER, url TEXT, sequence_num INTEGER, birthday_id INTEGER, modified_properties INTEGER, external_tracking_status INTEGER, unique_identifier TEXT, hidden INTEGER, has_recurrences INTEGER, has_attendees INTEGER, UUID TEXT, entity_type INTEGER, priority INTEGER, due_date REAL, due_tz TEXT, due_all_day INTEGER, completion_date REAL, orig_date REAL, creation_date REAL, last_modified REAL, can_forward INTEGER);
CREATE TABLE Location (ROWID INTEGER PRIMARY KEY, title TEXT, address TEXT, item_owner_id INTEGER, alarm_owner_id INTEGER);
CREATE TABLE Recurrence (ROWID INTEGER PRIMARY KEY, frequency INTEGER, interval INTEGER, week_start INTEGER, count INTEGER, end_date REAL, specifier TEXT, owner_id INTEGER, UUID TEXT);
CREATE TABLE Participant (ROWID INTEGER PRIMARY KEY, status INTEGER);
CREATE TABLE Alarm (ROWID INTEGER PRIMARY KEY, trigger_date REAL, trigger_interval INTEGER, type INTEGER, {0} INTEGER, external_id TEXT, UUID TEXT, proximity INTEGER, disabled INTEGER, location_id INTEGER);
CREATE TABLE OccurrenceCache (day REAL, event_id INTEGER, calendar_id INTEGER, store_id INTEGER, occurrence_date REAL, occurrence_start_date REAL, occurrence_end_date REAL);
CREATE TABLE OccurrenceCacheDays (day REAL);
CREATE TABLE AlarmChanges (id INTEGER);
CREATE TABLE CalendarItemChanges (id INTEGER);
CREATE TABLE RecurrenceChanges (id INTEGER);
CREATE TABLE CalendarChanges (id INTEGER);
INSERT INTO Store VALUES (1, 'Default');";

		// The iOS 13 reminders store: lists, reminders and alarms are all rows of ZREMCDOBJECT.
		const string RemindersSchema = @"
CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER, Z_NAME TEXT);
CREATE TABLE ZREMCKCLOUDSTATE (Z_PK INTEGER PRIMARY KEY);
CREATE TABLE ZREMCDOBJECT (Z_PK INTEGER PRIMARY KEY, ZTYPE INTEGER, ZNAME TEXT, ZNAME1 TEXT, ZDADISPLAYORDER INTEGER, ZPARENTACCOUNT INTEGER, Z_FOK_PARENTACCOUNT INTEGER, ZDAISREADONLY INTEGER, ZISGROUP INTEGER,
 ZTITLE TEXT, ZTITLE1 TEXT, ZNOTES TEXT, ZPRIORITY INTEGER, ZDACALENDARITEMUNIQUEIDENTIFIER TEXT, ZIDENTIFIER BLOB, ZLATITUDE REAL, ZLONGITUDE REAL, ZRADIUS REAL, ZFLAGGED INTEGER, ZLIST INTEGER,
 ZADDRESS TEXT, ZADDRESS1 TEXT, ZCREATIONDATE REAL, ZLASTMODIFIEDDATE REAL, ZDUEDATE REAL, ZENDDATE REAL, ZCOMPLETIONDATE REAL, ZSTARTDATE REAL, ZFREQUENCY INTEGER, ZINTERVAL INTEGER, ZALLDAY INTEGER,
 ZMARKEDFORDELETION INTEGER, ZREMINDER INTEGER, ZREMINDER1 INTEGER, ZREMINDER2 INTEGER, ZREMINDER3 INTEGER, ZEVENT INTEGER, ZALARM INTEGER);
INSERT INTO ZREMCDOBJECT (Z_PK, ZNAME1) VALUES (1, 'Groceries');";

		static void MakeStore(string path, string schema, string rows)
		{
			using (var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False"))
			{
				connection.Open();
				using (var command = new SQLiteCommand(schema + rows, connection))
					command.ExecuteNonQuery();
			}
		}

		static object Scalar(string path, string sql)
		{
			using (var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False"))
			{
				connection.Open();
				using (var command = new SQLiteCommand(sql, connection))
					return command.ExecuteScalar();
			}
		}

		static void MakeCalendarBackup(TestBackup backup, string ownerColumn, string rows)
		{
			MakeStore(backup.FilePath("HomeDomain", "Library/Calendar/Calendar.sqlitedb"), string.Format(CalendarSchema, ownerColumn), rows);
		}

		// A calendar with two events, the first with its place, an every-two-weeks recurrence, the
		// owner's accepted invitation, notes (and a URL-encoded URL) and an alarm 15 minutes before,
		// the second weekly with no until date; and a reminder with its alarm in a reminders list (entity_type 3, no event).
		const string CalendarRows = @"
INSERT INTO Calendar (ROWID, store_id, title, flags, supported_entity_types) VALUES (1, 1, 'Work', 0, 4), (2, 1, 'Errands', 0, 8);
INSERT INTO Participant VALUES (1, 2);
INSERT INTO CalendarItem (ROWID, summary, description, start_date, start_tz, end_date, all_day, calendar_id, url, self_attendee_id, entity_type)
 VALUES (1, 'Standup', 'sync', 600000000, 'Europe/Paris', 600003600, 0, 1, '50%25%20off%20%2B%20more', 1, 2);
INSERT INTO CalendarItem (ROWID, summary, start_date, end_date, calendar_id, entity_type) VALUES (2, 'Lunch', 600010000, 600013600, 1, 2), (3, 'Call Bob', 0, 0, 2, 3);
INSERT INTO Location (title, item_owner_id) VALUES ('Room 4', 1);
INSERT INTO Recurrence (frequency, interval, count, end_date, owner_id) VALUES (2, 2, 0, 631152000, 1), (2, 1, 0, NULL, 2);
INSERT INTO Alarm (trigger_interval, owner_id) VALUES (-900, 1), (0, 3);";

		[Fact]
		public void CalendarPrintsCalendarsEventsAndAlarmsBeforeIOS9()
		{
			using (var backup = new TestBackup("8.4"))
			{
				MakeCalendarBackup(backup, "owner_id", CalendarRows);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "calendar", backup.Dir));
				Assert.Contains("calendar 1: Work (account Default)", output);
				Assert.Contains("event 1: Standup | at Room 4 | 2020-01-06 10:40Z - 2020-01-06 11:40Z | all-day False | repeat EveryTwoWeeks until 2021-01-01 00:00Z | calendar Work | invite Accepted | notes sync", output);
				Assert.Contains("  alarm 1: -15 min", output);
				Assert.Equal(2, TestBackup.Lines(output).Count(line => line.StartsWith("event ")));
				Assert.DoesNotContain("Call Bob", output);
			}
		}

		[Fact]
		public void CalendarWithoutStoreSaysSo()
		{
			using (var backup = new TestBackup("10.3"))
			{
				string output;
				Assert.Equal(1, TestBackup.Run(out output, "calendar", backup.Dir));
				Assert.Contains("no calendar store", output);
			}
		}

		// Into an iOS 10 store: the alarm must be written under calendaritem_owner_id (where iOS 9 on
		// reads it), the notes so that they read back as they were; the source's reminder is no
		// event, and the target's reminder keeps its list and alarm; a zoned event keeps its zone, a
		// floating one its stored seconds, whatever the machine's zone.
		[Fact]
		public void RestoreCalendarCopiesIntoIOS9Store()
		{
			using (var from = new TestBackup("8.4"))
			using (var to = new TestBackup("10.3"))
			{
				MakeCalendarBackup(from, "owner_id", CalendarRows);
				MakeCalendarBackup(to, "calendaritem_owner_id", @"INSERT INTO Calendar (ROWID, title, supported_entity_types) VALUES (1, 'Old', 4), (2, 'Home', 8);
INSERT INTO CalendarItem (ROWID, summary, calendar_id, entity_type) VALUES (1, 'Old', 1, 2), (2, 'Buy milk', 2, 3);
INSERT INTO Alarm (trigger_interval, calendaritem_owner_id) VALUES (0, 2);");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "calendar", from.Dir, to.Dir));
				Assert.Contains("1 calendars, 2 events restored", output);
				Assert.Equal(0, TestBackup.Run(out output, "calendar", to.Dir));
				Assert.DoesNotContain("Old", output);
				Assert.DoesNotContain("Buy milk", output);
				Assert.Contains(": Standup | at Room 4 | 2020-01-06 10:40Z - 2020-01-06 11:40Z | all-day False | repeat EveryTwoWeeks", output);
				Assert.Contains("| calendar Work | invite Unknown | notes sync", output);
				Assert.Contains(": -15 min", output);
				string store = to.FilePath("HomeDomain", "Library/Calendar/Calendar.sqlitedb");
				Assert.Equal(0, TestBackup.Run(out output, "reminders", store));
				Assert.Contains("reminder 2: Buy milk | ", output);
				Assert.Contains("| list Home", output);
				Assert.Equal(1L, Scalar(store, "select count(*) from Alarm where calendaritem_owner_id = 2"));
				Assert.Equal(600010000.0, Scalar(store, "select start_date from CalendarItem where summary = 'Lunch'"));
				// A weekly event with no until date keeps none, and gets its weeks up to two years
				// ahead, not one.
				Assert.Equal(DBNull.Value, Scalar(store, "select end_date from Recurrence where owner_id = (select ROWID from CalendarItem where summary = 'Lunch')"));
				Assert.True((long)Scalar(store, "select count(*) from OccurrenceCache where event_id = (select ROWID from CalendarItem where summary = 'Lunch')") > 300);
			}
		}

		[Fact]
		public void RemindersReadsIOS13Store()
		{
			using (var folder = new TestBackup())
			{
				string path = folder.Local("Data.sqlite");
				MakeStore(path, RemindersSchema, @"
INSERT INTO ZREMCDOBJECT (Z_PK, ZTITLE1, ZNOTES, ZPRIORITY, ZFLAGGED, ZLIST, ZMARKEDFORDELETION) VALUES (2, 'Milk', '2 litres', 1, 1, 1, 0);
INSERT INTO ZREMCDOBJECT (Z_PK, ZTITLE1, ZMARKEDFORDELETION) VALUES (3, 'Gone', 1);");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "reminders", path, "13.2"));
				Assert.Contains("reminder 2: Milk | notes 2 litres | due ", output);
				Assert.Contains("| priority High | completed no | flagged True | list Groceries", output);
				Assert.DoesNotContain("Gone", output);
			}
		}

		// Before iOS 13 the reminder is inserted with its priority and recurrence flag, into its list
		// by that list's row id (a list the store lacks is added), its floating due time with its
		// stored seconds, whatever the machine's zone; the store's old reminders go.
		[Fact]
		public void RestoreRemindersCopiesIntoCalendarStore()
		{
			using (var folder = new TestBackup())
			{
				string from = folder.Local("from.sqlitedb"), to = folder.Local("to.sqlitedb");
				MakeStore(from, string.Format(CalendarSchema, "calendaritem_owner_id"), @"
INSERT INTO Calendar (ROWID, store_id, title, supported_entity_types) VALUES (2, 1, 'Work', 8);
INSERT INTO CalendarItem (summary, description, calendar_id, entity_type, priority, due_date, due_tz, has_recurrences, creation_date, last_modified) VALUES ('Call Bob', 'the trip', 2, 3, 1, 600000000, '_float', 1, 599990000, 599990000);
INSERT INTO Recurrence (frequency, interval, owner_id) VALUES (2, 1, 1);");
				MakeStore(to, string.Format(CalendarSchema, "calendaritem_owner_id"), @"
INSERT INTO Calendar (ROWID, store_id, title, supported_entity_types) VALUES (1, 1, 'Default', 8);
INSERT INTO CalendarItem (summary, calendar_id, entity_type) VALUES ('Old', 1, 3);");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "reminders", from, to));
				Assert.Equal(0, TestBackup.Run(out output, "reminders", to));
				Assert.DoesNotContain("Old", output);
				Assert.Contains(": Call Bob | notes the trip | due 2020-01-06 10:40Z | priority High | completed no | flagged False | list Work", output);
				Assert.Equal(1L, Scalar(to, "select has_recurrences from CalendarItem"));
			}
		}

		// The write path writes only the calendar-store layout, so an iOS 13 store is refused untouched.
		[Fact]
		public void RestoreRemindersRefusesIOS13Store()
		{
			using (var folder = new TestBackup())
			{
				string from = folder.Local("from.sqlite"), to = folder.Local("to.sqlite");
				MakeStore(from, RemindersSchema, "");
				MakeStore(to, RemindersSchema, "INSERT INTO ZREMCDOBJECT (Z_PK, ZTITLE1, ZLIST, ZMARKEDFORDELETION) VALUES (2, 'Milk', 1, 0);");
				byte[] before = File.ReadAllBytes(to);
				string output;
				Assert.Equal(1, TestBackup.Run(out output, "restore", "reminders", from, to));
				Assert.Contains("cannot write an iOS 13+ reminders store", output);
				Assert.Equal(before, File.ReadAllBytes(to));
			}
		}
	}
}
