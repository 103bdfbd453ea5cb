using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterSettings()
		{
			Commands["alarms"] = Alarms;
			Commands["blocked"] = Blocked;
			Commands["ringtones"] = Ringtones;
			Commands["ringtone-prefs"] = RingtonePrefsCommand;
			Restorers["alarms"] = RestoreAlarms;
			Restorers["blocked"] = RestoreBlocked;
			Restorers["ringtones"] = RestoreRingtonePrefs;
		}

		/// <summary>
		/// alarms &lt;folder&gt; &lt;iOS version&gt;: the alarms of the clock app in the phone's Library
		/// folder.
		/// </summary>
		static int Alarms(string[] args)
		{
			if (args.Length < 3)
				return Usage("alarms <folder> <iOS version>");
			var db = new AlarmClockDB(args[1], Version.Parse(args[2]), null, false);
			if (!db.Exists)
				throw new FileNotFoundException("no alarm clock store: " + db.Path);
			foreach (BaseAlarmClockRecord record in db.GetItems())
			{
				var alarm = new BaseAlarmClockItem<BaseAlarmClockRecord>(record);
				Console.WriteLine("alarm " + alarm.UID + ": " + alarm.Hour.ToString("00") + ":" + alarm.Minutes.ToString("00")
					+ " | repeat " + alarm.Repeat
					+ " | " + alarm.Label
					+ " | sound " + alarm.RingTone
					+ " | snooze " + YesNo(alarm.Snooze)
					+ " | vibrate " + YesNo(alarm.Vibrate)
					+ " | enabled " + YesNo(alarm.Enabled));
			}
			return 0;
		}

		/// <summary>
		/// The iOS version an alarm folder's layout belongs to: 12 where the mobiletimerd list is,
		/// else the version of its application-state store (9.3, 9, 7; before 7 SpringBoard's).
		/// A folder with none of them takes fallback.
		/// </summary>
		static Version AlarmFolderVersion(string folder, Version fallback)
		{
			if (File.Exists(Path.Combine(folder, "Preferences", "com.apple.mobiletimerd.plist")))
				return new Version(12, 0);
			if (File.Exists(Path.Combine(folder, "FrontBoard", "applicationState.db")))
				return new Version(9, 3, 0);
			if (File.Exists(Path.Combine(folder, "FrontBoard", "applicationState.plist")))
				return new Version(9, 0);
			if (File.Exists(Path.Combine(folder, "BackBoard", "applicationState.plist")))
				return new Version(7, 0);
			if (File.Exists(Path.Combine(folder, "SpringBoard", "applicationState.plist")))
				return new Version(6, 0);
			return fallback;
		}

		/// <summary>
		/// restore alarms &lt;from&gt; &lt;to&gt;: replaces the alarms of Library folder &lt;to&gt; with
		/// those of &lt;from&gt; (UpdateItem, Commit), creating the alarm list where it is missing. The
		/// layout of each folder follows from the files it holds; &lt;to&gt; without any takes
		/// &lt;from&gt;'s.
		/// </summary>
		static int RestoreAlarms(string from, string to)
		{
			Version fromVersion = AlarmFolderVersion(from, new Version(12, 0));
			var source = new AlarmClockDB(from, fromVersion, null, false);
			if (!source.Exists)
				throw new FileNotFoundException("no alarm clock store: " + source.Path);
			List<BaseAlarmClockRecord> records = source.GetItems().ToList();
			var target = new AlarmClockDB(to, AlarmFolderVersion(to, fromVersion), null, true);
			target.ClearAll();
			// Items added to a list read as new, which UpdateItem inserts.
			var items = new DataItemList<BaseAlarmClockItem<BaseAlarmClockRecord>, IAlarmClock>();
			int restored = 0;
			foreach (BaseAlarmClockRecord record in records)
			{
				var item = new BaseAlarmClockItem<BaseAlarmClockRecord>((BaseAlarmClockRecord)record.Clone());
				items.Add(item);
				restored += target.UpdateItem(item);
			}
			target.Commit();
			Console.WriteLine("alarms: " + restored + " alarms restored");
			return 0;
		}

		/// <summary>
		/// blocked &lt;file&gt; [iOS version]: each blocked number or email of the blocked list.
		/// </summary>
		static int Blocked(string[] args)
		{
			if (args.Length < 2)
				return Usage("blocked <file> <iOS version>");
			if (!File.Exists(args[1]))
				throw new FileNotFoundException("no such file: " + args[1]);
			var db = new BlockedListDB(args[1], args.Length > 2 ? Version.Parse(args[2]) : new Version(), false);
			int n = 0;
			foreach (IOSBlockedCallItemRecord record in db.GetItems())
			{
				var item = new BaseIOSBlockedCallItem<IOSBlockedCallItemRecord>(record);
				Console.WriteLine("blocked " + (++n) + ": " + item.Number + " | " + item.ItemType
					+ (string.IsNullOrEmpty(item.CountryCode) ? string.Empty : " | country " + item.CountryCode));
			}
			return 0;
		}

		/// <summary>
		/// restore blocked &lt;from&gt; &lt;to&gt;: replaces the entries of blocked list &lt;to&gt; with
		/// those of &lt;from&gt; (UpdateItem, Commit), creating the list where it is missing.
		/// </summary>
		static int RestoreBlocked(string from, string to)
		{
			if (!File.Exists(from))
				throw new FileNotFoundException("no such file: " + from);
			List<IOSBlockedCallItemRecord> records = new BlockedListDB(from, new Version(), false).GetItems().ToList();
			var target = new BlockedListDB(to, new Version(), true);
			target.ClearAll();
			var items = new DataItemList<BaseIOSBlockedCallItem<IOSBlockedCallItemRecord>, IIOSBlockedCallItem>();
			int restored = 0;
			foreach (IOSBlockedCallItemRecord record in records)
			{
				var item = new BaseIOSBlockedCallItem<IOSBlockedCallItemRecord>((IOSBlockedCallItemRecord)record.Clone());
				items.Add(item);
				restored += target.UpdateItem(item, null);
			}
			target.Commit();
			Console.WriteLine("blocked: " + restored + " entries restored");
			return 0;
		}

		/// <summary>
		/// ringtones &lt;backup&gt;: the ringtone list of the backup.
		/// </summary>
		static int Ringtones(string[] args)
		{
			if (args.Length < 2)
				return Usage("ringtones <backup>");
			using (var db = new RingtoneDB(new IOSBackupStorage(args[1])))
			{
				if (!db.Exists)
					throw new FileNotFoundException("no ringtone list in the backup " + args[1]);
				foreach (RingtoneInfo info in db.GetItems())
				{
					Console.WriteLine("ringtone " + info.Name + ": " + info.FileName
						+ " | GUID " + info.GUID
						+ " | " + info.Duration.ToString(System.Globalization.CultureInfo.InvariantCulture) + " s"
						+ " | " + (info.ProtectedContent ? "purchased" : "not purchased"));
				}
			}
			return 0;
		}

		/// <summary>
		/// ringtone-prefs &lt;file&gt;: the tones chosen for calls, messages, mail and alerts, and the
		/// vibrate settings.
		/// </summary>
		static int RingtonePrefsCommand(string[] args)
		{
			if (args.Length < 2)
				return Usage("ringtone-prefs <file>");
			using (RingtonePrefs prefs = RingtonePrefs.FromFile(args[1]))
			{
				if (!prefs.Exits)
					throw new FileNotFoundException("no such file: " + args[1]);
				Console.WriteLine("ringtone: " + prefs.CallRingtone);
				Console.WriteLine("text tone: " + prefs.SmsRingtone);
				Console.WriteLine("voicemail: " + prefs.VoicemailRingtone);
				Console.WriteLine("new mail: " + prefs.NewmailRingtone);
				Console.WriteLine("sent mail: " + prefs.SentMailRingtone);
				Console.WriteLine("calendar alert: " + prefs.CalendarAlartRingtone);
				Console.WriteLine("reminder alert: " + prefs.ReminderAlertRingtone);
				Console.WriteLine("sent tweet: " + prefs.SentTweetRingtone);
				Console.WriteLine("facebook post: " + prefs.FacebookPostRingtone);
				Console.WriteLine("airdrop: " + prefs.AirDropRingtone);
				Console.WriteLine("ring vibrate: " + YesNo(prefs.RingVibrate));
				Console.WriteLine("silent vibrate: " + YesNo(prefs.SilentVibrate));
			}
			return 0;
		}

		/// <summary>
		/// restore ringtones &lt;from&gt; &lt;to&gt;: copies the ringtone settings of file &lt;from&gt;
		/// into file &lt;to&gt; (Commit), creating it where it is missing.
		/// </summary>
		static int RestoreRingtonePrefs(string from, string to)
		{
			using (RingtonePrefs source = RingtonePrefs.FromFile(from))
			using (RingtonePrefs target = RingtonePrefs.FromFile(to))
			{
				if (!source.Exits)
					throw new FileNotFoundException("no such file: " + from);
				target.CallRingtone = source.CallRingtone;
				target.SmsRingtone = source.SmsRingtone;
				target.VoicemailRingtone = source.VoicemailRingtone;
				target.NewmailRingtone = source.NewmailRingtone;
				target.SentMailRingtone = source.SentMailRingtone;
				target.CalendarAlartRingtone = source.CalendarAlartRingtone;
				target.ReminderAlertRingtone = source.ReminderAlertRingtone;
				target.SentTweetRingtone = source.SentTweetRingtone;
				target.FacebookPostRingtone = source.FacebookPostRingtone;
				target.AirDropRingtone = source.AirDropRingtone;
				target.RingVibrate = source.RingVibrate;
				target.SilentVibrate = source.SilentVibrate;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(to)));
				target.Commit();
			}
			Console.WriteLine("ringtones: settings restored");
			return 0;
		}

		static string YesNo(bool value)
		{
			return value ? "yes" : "no";
		}
	}
}
