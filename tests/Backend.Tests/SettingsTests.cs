using System;
using System.Data.SQLite;
using System.IO;
using Xunit;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class SettingsTests
	{
		// iOS 12 on: the clock app's list, each alarm wrapped as {"$MTAlarm": {...}}.
		static void WriteMTAlarms(string path)
		{
			var plist = new NSDictionary();
			// The outer and inner keys are both MTAlarms.
			NSArray alarms = plist.AddDict("MTAlarms").AddArray("MTAlarms");
			NSDictionary alarm = alarms.AddDict().AddDict("$MTAlarm");
			alarm["MTAlarmID"] = "A1";
			alarm["MTAlarmTitle"] = "Wake up";
			alarm["MTAlarmHour"] = 7;
			alarm["MTAlarmMinute"] = 5;
			// 1 | 16 = 17. Bit 0 prints as Monday and bit 4 as Friday.
			alarm["MTAlarmRepeatSchedule"] = 1 | 16;
			alarm["MTAlarmAllowsSnooze"] = true;
			alarm["MTAlarmEnabled"] = true;
			NSDictionary sound = alarm.AddDict("MTAlarmSound").AddDict("$MTSound");
			sound["MTSoundToneID"] = "system:Radar";
			sound["MTSoundVibrationID"] = "synchronizedvibration:Radar";
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			plist.Save(path, NSPropertyListFormat.Binary);
		}

		// Before iOS 12: the clock app's list, and the application-state store whose pending
		// notifications (a keyed archive) name the enabled alarms.
		static void WriteOldAlarms(string library, params string[] enabledIds)
		{
			var plist = new NSDictionary();
			NSArray alarms = plist.AddArray("Alarms");
			foreach (string id in new[] { "A1", "B2" })
			{
				NSDictionary alarm = alarms.AddDict();
				alarm["alarmId"] = id;
				alarm["title"] = "alarm " + id;
				alarm["hour"] = 6;
				alarm["minute"] = 30;
				// 64 is bit 6, which prints as Sunday.
				alarm["daySetting"] = 64;
				alarm["sound"] = "system:Radar";
				alarm["vibe"] = "Alert";
			}
			Directory.CreateDirectory(Path.Combine(library, "Preferences"));
			plist.Save(Path.Combine(library, "Preferences", "com.apple.mobiletimer.plist"), NSPropertyListFormat.Xml);

			var archive = new NSDictionary();
			// A keyed archive's $objects array begins with "$null". Each enabled alarm adds one
			// prefix-plus-id string.
			NSArray objects = archive.AddArray("$objects", "$null");
			foreach (string id in enabledIds)
				objects.Add("AlarmFiredNotificationNamePrefix" + id);
			string db = Path.Combine(library, "FrontBoard", "applicationState.db");
			Directory.CreateDirectory(Path.GetDirectoryName(db));
			using (var connection = new SQLiteConnection("Data Source=" + db + ";Pooling=False"))
			{
				connection.Open();
				using (var command = new SQLiteCommand(@"
CREATE TABLE application_identifier_tab (id INTEGER PRIMARY KEY, application_identifier TEXT);
CREATE TABLE key_tab (id INTEGER PRIMARY KEY, key TEXT);
CREATE TABLE kvs (id INTEGER PRIMARY KEY, application_identifier INTEGER, key INTEGER, value BLOB);
INSERT INTO application_identifier_tab VALUES (1, 'com.apple.mobiletimer');
INSERT INTO key_tab VALUES (1, 'PendingNotificationRecords'), (2, 'SBApplicationLocalNotificationsLastFireDate');
INSERT INTO kvs (application_identifier, key, value) VALUES (1, 1, @value), (1, 2, NULL);", connection))
				{
					// The stored blob is the archive as a binary plist.
					command.Parameters.AddWithValue("@value", new NSPropertyList(archive.GetBytes(NSPropertyListFormat.Binary)).GetBytes(NSPropertyListFormat.Binary));
					command.ExecuteNonQuery();
				}
			}
		}

		[Fact]
		public void AlarmsPrintsTheIOS12List()
		{
			using (var library = new TestBackup())
			{
				WriteMTAlarms(library.Local("Preferences/com.apple.mobiletimerd.plist"));
				string output;
				// The folder is not a backup, so the iOS version is passed on the command line.
				Assert.Equal(0, TestBackup.Run(out output, "alarms", library.Dir, "12.1"));
				Assert.Equal("alarm A1: 07:05 | repeat Monday, Friday | Wake up | sound system:Radar | snooze yes | vibrate yes | enabled yes", output.Trim());
			}
		}

		[Fact]
		public void RestoreAlarmsCreatesTheIOS12List()
		{
			using (var from = new TestBackup())
			using (var to = new TestBackup())
			{
				WriteMTAlarms(from.Local("Preferences/com.apple.mobiletimerd.plist"));
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "alarms", from.Dir, to.Dir));
				Assert.Equal(0, TestBackup.Run(out output, "alarms", to.Dir, "12.1"));
				// A restored alarm gets a new id.
				Assert.Matches(@"^alarm [0-9A-F-]{36}: 07:05 \| repeat Monday, Friday \| Wake up \| sound system:Radar \| snooze yes \| vibrate yes \| enabled yes$", output.Trim());
			}
		}

		[Fact]
		public void AlarmsBeforeIOS12AreEnabledWhenTheApplicationStateNamesThem()
		{
			using (var library = new TestBackup())
			{
				// Only A1 is named, so B2 must print as disabled.
				WriteOldAlarms(library.Dir, "A1");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "alarms", library.Dir, "10.3"));
				// The old list has no snooze key, and it prints as no.
				Assert.Contains("alarm A1: 06:30 | repeat Sunday | alarm A1 | sound system:Radar | snooze no | vibrate yes | enabled yes", output);
				Assert.Contains("alarm B2: 06:30 | repeat Sunday | alarm B2 | sound system:Radar | snooze no | vibrate yes | enabled no", output);
			}
		}

		[Fact]
		public void AlarmsBeforeIOS93ReadTheEnabledStateFromABinaryApplicationStatePlist()
		{
			using (var library = new TestBackup())
			{
				// No ids are given to the database here, so A1 can only be enabled through the
				// plist written below.
				WriteOldAlarms(library.Dir);
				var archive = new NSDictionary();
				archive.AddArray("$objects", "$null", "AlarmFiredNotificationNamePrefixA1");
				var state = new NSDictionary();
				// Before iOS 9.3 the archive sits in applicationState.plist under the app id,
				// stored as binary plist bytes.
				state.AddDict("com.apple.mobiletimer")["SBApplicationLocalNotifications"] = archive.GetBytes(NSPropertyListFormat.Binary);
				state.Save(library.Local("FrontBoard/applicationState.plist"), NSPropertyListFormat.Binary);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "alarms", library.Dir, "9.2"));
				Assert.Contains("alarm A1: 06:30 | repeat Sunday | alarm A1 | sound system:Radar | snooze no | vibrate yes | enabled yes", output);
				Assert.Contains("alarm B2: 06:30 | repeat Sunday | alarm B2 | sound system:Radar | snooze no | vibrate yes | enabled no", output);
			}
		}

		[Fact]
		public void RestoreAlarmsBeforeIOS12WritesTheEnabledStateToTheApplicationState()
		{
			using (var from = new TestBackup())
			using (var to = new TestBackup())
			{
				// The source enables B2. The target has the same two alarms with none enabled.
				WriteOldAlarms(from.Dir, "B2");
				WriteOldAlarms(to.Dir);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "alarms", from.Dir, to.Dir));
				Assert.Equal(0, TestBackup.Run(out output, "alarms", to.Dir, "10.3"));
				string[] lines = output.Trim().Split('\n');
				// The restore updates the two alarms rather than adding copies.
				Assert.Equal(2, lines.Length);
				Assert.EndsWith("| alarm A1 | sound system:Radar | snooze no | vibrate yes | enabled no", lines[0].Trim());
				Assert.EndsWith("| alarm B2 | sound system:Radar | snooze no | vibrate yes | enabled yes", lines[1].Trim());
			}
		}

		static void WriteBlockedList(string path)
		{
			var plist = new NSDictionary();
			NSDictionary top = plist.AddDict("__kCMFBlockListStoreTopLevelKey");
			top["__kCMFBlockListStoreVersionKey"] = 1;
			// The restored list does not keep this revision; the restore test checks the value it
			// gets instead.
			top["__kCMFBlockListStoreRevisionKey"] = 5;
			NSArray items = top.AddArray("__kCMFBlockListStoreArrayKey");
			NSDictionary number = items.AddDict();
			number["__kCMFItemPhoneNumberUnformattedKey"] = "+15551234567";
			number["__kCMFItemPhoneNumberCountryCodeKey"] = "us";
			// Type 0 prints as Number and type 1 as Email. Entries are numbered from 1.
			number["__kCMFItemTypeKey"] = 0;
			number["__kCMFItemVersionKey"] = 1;
			NSDictionary email = items.AddDict();
			email["__kCMFItemEmailUnformattedKey"] = "spam@example.com";
			email["__kCMFItemTypeKey"] = 1;
			email["__kCMFItemVersionKey"] = 1;
			plist.Save(path, NSPropertyListFormat.Binary);
		}

		[Fact]
		public void BlockedPrintsNumbersAndEmails()
		{
			using (var folder = new TestBackup())
			{
				string path = folder.Local("com.apple.cmfsyncagent.storedata.plist");
				WriteBlockedList(path);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "blocked", path, "13.0"));
				Assert.Equal(new[] { "blocked 1: +15551234567 | Number | country us", "blocked 2: spam@example.com | Email" },
					output.Trim().Replace("\r", "").Split('\n'));
			}
		}

		[Fact]
		public void RestoreBlockedWritesANewListWithTheNextRevision()
		{
			using (var folder = new TestBackup())
			{
				string from = folder.Local("from.plist");
				string to = folder.Local("to/com.apple.cmfsyncagent.storedata.plist");
				WriteBlockedList(from);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "blocked", from, to));
				Assert.Equal(0, TestBackup.Run(out output, "blocked", to, "13.0"));
				Assert.Contains("+15551234567 | Number | country us", output);
				Assert.Contains("spam@example.com | Email", output);
				// A new store starts at revision 128 and each save advances it.
				Assert.Equal(129, NSDictionary.FromFile(to).TryGetDict("__kCMFBlockListStoreTopLevelKey", null)["__kCMFBlockListStoreRevisionKey"]);
			}
		}

		[Fact]
		public void BlockedWithoutTheFileSaysSoAndFails()
		{
			string output;
			// On failure the output names the missing path.
			Assert.Equal(1, TestBackup.Run(out output, "blocked", "/nonexistent/blocked.plist", "13.0"));
			Assert.Contains("/nonexistent/blocked.plist", output);
		}

		[Fact]
		public void RingtonesPrintsBothListsOfTheBackup()
		{
			using (var backup = new TestBackup("10.3"))
			{
				// Each list is written at its own backup file id, and the command reads both.
				string[] ids = { "5e95bc577c6bbd26b76d23faac9233507f12fc27", "7e827c94bd01f970a963078e2f9d6f5182c2d31e" };
				for (int i = 0; i < 2; i++)
				{
					var plist = new NSDictionary();
					NSDictionary tone = plist.AddDict("Ringtones").AddDict("TONE" + i + ".m4r");
					tone["Name"] = "Tone " + i;
					tone["GUID"] = "GUID" + i;
					tone["PID"] = 42L;
					// 30500 ms prints as 30.5 s.
					tone["Total Time"] = 30500;
					// Only tone 1 is protected, which prints as purchased.
					tone["Protected Content"] = i == 1;
					string path = backup.Storage.GetBackupFilePath(ids[i]);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					plist.Save(path, NSPropertyListFormat.Binary);
				}
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "ringtones", backup.Dir));
				Assert.Equal(new[] { "ringtone Tone 0: TONE0.m4r | GUID GUID0 | 30.5 s | not purchased", "ringtone Tone 1: TONE1.m4r | GUID GUID1 | 30.5 s | purchased" },
					output.Trim().Replace("\r", "").Split('\n'));
			}
		}

		static void WriteRingtonePrefs(string path)
		{
			var plist = new NSDictionary();
			plist["ringtone"] = "itunes:ABC";
			plist["sms-sound-identifier"] = "texttone:Bamboo";
			plist["calendaralert-sound-identifier"] = "system:Chord";
			plist["ring-vibrate"] = true;
			// An unrelated key, which the settings output does not print.
			plist["keep-me"] = "x";
			plist.Save(path, NSPropertyListFormat.Binary);
		}

		[Fact]
		public void RingtonePrefsPrintsTheTones()
		{
			using (var folder = new TestBackup())
			{
				string path = folder.Local("com.apple.springboard.plist");
				WriteRingtonePrefs(path);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "ringtone-prefs", path));
				Assert.Contains("ringtone: itunes:ABC", output);
				Assert.Contains("text tone: texttone:Bamboo", output);
				Assert.Contains("calendar alert: system:Chord", output);
				Assert.Contains("ring vibrate: yes", output);
				// A vibrate key the file lacks reads as off.
				Assert.Contains("silent vibrate: no", output);
			}
		}

		[Fact]
		public void RestoreRingtonesCopiesTheSettingsKeepingTheTargetsOtherKeys()
		{
			using (var folder = new TestBackup())
			{
				string from = folder.Local("from.plist");
				string to = folder.Local("to.plist");
				WriteRingtonePrefs(from);
				var target = new NSDictionary();
				target["ringtone"] = "system:Old";
				// The restore must leave this key as it was while replacing "ringtone".
				target["other"] = 7;
				target.Save(to, NSPropertyListFormat.Binary);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "ringtones", from, to));
				Assert.Equal(0, TestBackup.Run(out output, "ringtone-prefs", to));
				Assert.Contains("ringtone: itunes:ABC", output);
				Assert.Contains("text tone: texttone:Bamboo", output);
				Assert.Equal(7, NSDictionary.FromFile(to)["other"]);
			}
		}
	}
}
