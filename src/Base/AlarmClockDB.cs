using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
	class AlarmClockDB : IAlarmClockDB
	{
		#region 本类成员定义

		private class AlarmPlistContent
		{
			[System.Reflection.Obfuscation]
			public int AlarmTableScrollPoint;
			
			[System.Reflection.Obfuscation]
			public AlarmsListItem[] Alarms;

			[System.Reflection.Obfuscation]
			public DateTime AlarmsLastModified;
		}

		private class AlarmsListItem
		{
			[System.Reflection.Obfuscation]
			public string alarmId;
			
			[System.Reflection.Obfuscation]
			public bool allowsSnooze;
			
			[System.Reflection.Obfuscation]
			public int daySetting;
			
			[System.Reflection.Obfuscation]
			public int hour;
			
			[System.Reflection.Obfuscation]
			public DateTime lastModified;
			
			[System.Reflection.Obfuscation]
			public int minute;
			
			[System.Reflection.Obfuscation]
			public int revision;
			
			[System.Reflection.Obfuscation]
			public string sound;
			
			[System.Reflection.Obfuscation]
			public int soundType;
			
			[System.Reflection.Obfuscation]
			public string title;
			
			[System.Reflection.Obfuscation]
			public string vibe;
		}

		private enum DBAlarmRepeats
		{
			Nerver = 0,
			Monday = 1 << 0,
			Tuesday = 1 << 1,
			Wednesday = 1 << 2,
			Thursday = 1 << 3,
			Friday = 1 << 4,
			Saturday = 1 << 5,
			Sunday = 1 << 6
		}

		#region iOS新格式

		private class MTAlarmsPlistContent
		{
			[System.Reflection.Obfuscation]
			public DateTime MTAlarmLastTriggerDate;
			
			[System.Reflection.Obfuscation]
			public DateTime MTAlarmModifiedDate;
			
			[System.Reflection.Obfuscation]
			public DateTime MTTimerModifiedDate;
			
			[System.Reflection.Obfuscation]
			public double MTTimerStorageVersion;
			
			[System.Reflection.Obfuscation]
			public double MTAlarmStorageVersion;

			[System.Reflection.Obfuscation]
			public string MTDefaultAlarmVibrationID;

			[System.Reflection.Obfuscation]
			public double MTTimerDefaultDuration;

			[System.Reflection.Obfuscation]
			public int MTDefaultAlarmSoundType;
			
			[System.Reflection.Obfuscation]
			public MTAlarmsParent MTAlarms;
		}

		private class MTAlarmsParent
		{
			[System.Reflection.Obfuscation]
			public MTAlarmsChild[] MTAlarms;

			[System.Reflection.Obfuscation]
			public MTAlarmsChild MTSleepAlarm;

		}

		private class MTAlarmsChild
		{
			[System.Reflection.Obfuscation]
			[XmlElement("$MTAlarm")]
			public MTAlarmItem MTAlarm;
		}

		private class MTAlarmItem
		{
			[System.Reflection.Obfuscation]
			public int MTAlarmActive;
			
			[System.Reflection.Obfuscation]
			public bool MTAlarmAllowsSnooze;

			[System.Reflection.Obfuscation]
			public bool MTAlarmBedtimeDoNotDisturb;
			
			[System.Reflection.Obfuscation]
			public int MTAlarmBedtimeHour;
			
			[System.Reflection.Obfuscation]
			public int MTAlarmBedtimeMinute;
			
			[System.Reflection.Obfuscation]
			public int MTAlarmBedtimeReminderMinutes;
			
			[System.Reflection.Obfuscation]
			public double MTAlarmDataVersion;
			
			[System.Reflection.Obfuscation]
			public bool MTAlarmEnabled;
			
			[System.Reflection.Obfuscation]
			public int MTAlarmHour;
			
			[System.Reflection.Obfuscation]
			public string MTAlarmID;
			
			[System.Reflection.Obfuscation]
			public bool MTAlarmIsSleep;
			
			[System.Reflection.Obfuscation]
			public int MTAlarmMinute;
			
			[System.Reflection.Obfuscation]
			public int MTAlarmRepeatSchedule;

			[System.Reflection.Obfuscation]
			public MTAlarmSoundItem MTAlarmSound;

			[System.Reflection.Obfuscation]
			public string MTAlarmTitle;
		}

		private class MTAlarmSoundItem
		{
			[System.Reflection.Obfuscation]
			[XmlElement("$MTSound")]
			public MTSoundItem MTSound;
		}

		private class MTSoundItem
		{
			[System.Reflection.Obfuscation]
			public string MTSoundToneID;
			
			[System.Reflection.Obfuscation]
			public int MTSoundType;
			
			[System.Reflection.Obfuscation]
			public string MTSoundVibrationID;
		}

		#endregion

		#endregion

		static readonly string[] notificationKeyNames = new string[]
		{
			"AppNotificationMessage",
			"RequestDate",
			"ToneAlertType",
			"BadgeApplicationIcon",
			"ToneIdentifier",
			"TriggerRemainingRepeatCount",
			"AppNotificationIdentifier",
			"DarwinSnoozedNotificationName",
			"DarwinNotificationName",
			"TriggerRepeats",
			"AppNotificationMessageLocazationKey",
			"UNNotificationUserInfo",
			"SoundMaximumDuration",
			"ShouldLockDevice",
			"ShouldPauseMedia",
			"Snoozeable",
			"SoundShouldRepeat",
			"TriggerTimeZone",
			"SoundShouldIgnoreRingerSwitch",
			"TriggerTotalRepeatCount",
			"HasDefaultActionKey",
			"ShouldPresentAlert",
			"ShouldPlaySound",
			"VibrationIdentifier",
			"TriggerTimeInterval",
			"ToneMediaLibraryItemIdentifier",
			"SchemaVersion",
			"ShouldAlertWhileAppIsForeground",
			"TriggerDate",
			"UNNotificationTransient",
			"AppNotificationTitle",
			"UNNotificationTriggerType",
			"TriggerRepeatCalendar",
			"FromSnooze",
			"TriggerRepeatInterval",
		};

		static readonly string[] alarmInfoKeyNames = new string[]
		{
			"minute", "hour", "revision", "alarmId", "isSleepAlarm", "soundType", "repeatDay", "lastModified"
		};

		private string dbPath;//配置文件路径
		private string applicationStatePath;//保留闹钟枚举标志位的文件
		private readonly List<BaseAlarmClockRecord> items = new List<BaseAlarmClockRecord>();
		private Version version;
		private string timezone;
		bool loaded;
		readonly bool needCheckCreate;
		private long dbSize;
		private NSDictionary notificationsRecords;

		public AlarmClockDB(string dbDir, Version version, string timezone, bool needCheckCreate)
		{
			this.version = version;
			this.needCheckCreate = needCheckCreate;

			this.dbPath = PathUtils.Combine(dbDir, "Preferences", @"com.apple.mobiletimer.plist");
            // Version 12 and later use a different plist and have no application state file, so
            // applicationStatePath stays null.
            if (version.Major >= 12)
            {
                this.dbPath = PathUtils.Combine(dbDir, "Preferences", @"com.apple.mobiletimerd.plist");
            }
            else if (version >= new Version(9, 3, 0))
			{
				this.applicationStatePath = PathUtils.Combine(dbDir, "FrontBoard", @"applicationState.db");
			}
			else if (version.Major >= 9)
			{
				this.applicationStatePath = PathUtils.Combine(dbDir, "FrontBoard", @"applicationState.plist");
			}
			else if (version.Major >= 7)
			{
				this.applicationStatePath = PathUtils.Combine(dbDir, "BackBoard", @"applicationState.plist");
			}
			else
			{
				this.applicationStatePath = PathUtils.Combine(dbDir, "SpringBoard", @"applicationState.plist");
			}
		}

		public AlarmClockDB(string dbPath, string applicationStatePath, Version version, bool needCheckCreate)
		{
			this.dbPath = dbPath;
			this.applicationStatePath = applicationStatePath;
			this.version = version;
			this.needCheckCreate = needCheckCreate;
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		public bool Exists
		{
			get
			{
				// When creation is allowed, the store reports that it exists even if the file is
				// missing, so Save can create it.
				return needCheckCreate || File.Exists(this.dbPath);
			}
		}

		void Load()
		{
			if (!this.loaded)
			{
				// The flag is set before reading, so a failed or empty load is not retried. The
				// list stays empty until a new instance is created.
				this.loaded = true;
				this.items.Clear();
				var info = new FileInfo(this.dbPath);
				// A missing or zero-length file leaves the list empty and is only logged.
				if (info.Exists && info.Length > 0)
				{
					this.dbSize = info.Length;
					var plistTool = new PlistHelper();
                    if (version.Major >= 12)
                    {
                        var mtAlarmsPlistContent = plistTool.LoadPList<MTAlarmsPlistContent>(this.dbPath);
                        if (mtAlarmsPlistContent != null
                            && mtAlarmsPlistContent.MTAlarms != null
                            && mtAlarmsPlistContent.MTAlarms.MTAlarms != null)
                        {
                            foreach (var alarmItem in mtAlarmsPlistContent.MTAlarms.MTAlarms)
                            {
                                if (alarmItem.MTAlarm != null)
                                {
                                    BaseAlarmClockRecord record = new BaseAlarmClockRecord();
                                    record.uid = alarmItem.MTAlarm.MTAlarmID;
                                    record.label = alarmItem.MTAlarm.MTAlarmTitle;
                                    record.hour = alarmItem.MTAlarm.MTAlarmHour;
                                    record.minutes = alarmItem.MTAlarm.MTAlarmMinute;
                                    record.repeat = ConvertAlarmRepeats((DBAlarmRepeats)alarmItem.MTAlarm.MTAlarmRepeatSchedule);
                                    record.snooze = alarmItem.MTAlarm.MTAlarmAllowsSnooze;
                                    // This assumes every alarm has a sound entry. A null
                                    // MTAlarmSound or MTSound throws while loading.
                                    record.vibrate = string.Equals(alarmItem.MTAlarm.MTAlarmSound.MTSound.MTSoundVibrationID, "synchronizedvibration:Radar", StringComparison.OrdinalIgnoreCase);
                                    record.enabled = alarmItem.MTAlarm.MTAlarmEnabled;
                                    record.ringTone = alarmItem.MTAlarm.MTAlarmSound.MTSound.MTSoundToneID;
                                    this.items.Add(record);
                                }
                            }
                        }
                        // Version 12 and later keep the enabled state in the plist itself, so no
                        // notification records are read.
                        return;
                    }
                    var plistContent = plistTool.LoadPList<AlarmPlistContent>(this.dbPath);
					if (plistContent != null && plistContent.Alarms != null)
					{
						notificationsRecords = LoadNotificationRecords(applicationStatePath);
						foreach (var alarmItem in plistContent.Alarms)
						{
							BaseAlarmClockRecord record = new BaseAlarmClockRecord();
							record.uid = alarmItem.alarmId;
							record.label = alarmItem.title;
							record.hour = alarmItem.hour;
							record.minutes = alarmItem.minute;
							record.repeat = ConvertAlarmRepeats((DBAlarmRepeats)alarmItem.daySetting);
							record.snooze = alarmItem.allowsSnooze;
							record.vibrate = string.Equals(alarmItem.vibe, "Alert", StringComparison.OrdinalIgnoreCase);							
							record.ringTone = alarmItem.sound;
							record.enabled = GetAlarmClockEnabled(notificationsRecords, alarmItem.alarmId);
							this.items.Add(record);
						}
					}
				}
				else
				{
					Loger.Error("<IOSAlarmClockPlistLoad> alarmClockPlistPath not Exists:" + dbPath); 
				}
			}
		}

		void Save()
		{
			DateTime now = DateTime.Now;
			PlistHelper plistTool = new PlistHelper();
            if (version.Major >= 12)
            {
                if (File.Exists(this.dbPath))
                {
                    NSDictionary plistDict = NSDictionary.FromFile(this.dbPath);
                    plistDict["MTAlarmLastTriggerDate"] = now;
                    PListSerializer s = new PListSerializer();
                    // Only the MTAlarms array is rewritten. Other keys in the existing file,
                    // including MTSleepAlarm, are kept as they were.
                    NSArray mtAlarmsDictArray = plistDict.CheckAddDict("MTAlarms").CheckAddArray("MTAlarms");
                    mtAlarmsDictArray.Clear();
                    foreach (var record in this.items)
                    {
                        // Each alarm is wrapped as {"$MTAlarm": {...}}, the same shape that
                        // MTAlarmsChild reads.
                        var mtAlarmDict = mtAlarmsDictArray.AddDict().AddDict("$MTAlarm");
                        mtAlarmDict["MTAlarmActive"] = 2;
                        mtAlarmDict["MTAlarmDataVersion"] = 1.6d;
                        mtAlarmDict["MTAlarmID"] = string.IsNullOrEmpty(record.uid) ? GuidHelper.ToUUIDString(Guid.NewGuid()) : record.uid;
                        mtAlarmDict["MTAlarmTitle"] = record.label;
                        mtAlarmDict["MTAlarmHour"] = record.hour;
                        mtAlarmDict["MTAlarmMinute"] = record.minutes;
                        mtAlarmDict["MTAlarmRepeatSchedule"] = (int)ConvertAlarmRepeats(record.repeat);
                        mtAlarmDict["MTAlarmAllowsSnooze"] = record.snooze;
                        mtAlarmDict["MTAlarmEnabled"] = record.enabled;
                        mtAlarmDict["MTAlarmLastModifiedDate"] = now;
                        mtAlarmDict["MTAlarmFireDate"] = now;
                        mtAlarmDict["MTAlarmDismissDate"] = now;
                        var mtSoundDic = mtAlarmDict.CheckAddDict("MTAlarmSound").CheckAddDict("$MTSound");
                        mtSoundDic["MTSoundToneID"] = record.ringTone ?? string.Empty;
                        mtSoundDic["MTSoundType"] = 2;
                        mtSoundDic["MTSoundVibrationID"] = record.vibrate ? @"synchronizedvibration:Radar" : string.Empty;
                    }

                    plistDict.Save(this.dbPath, NSPropertyListFormat.XmlFormat_v1_0);
                }
                else
                {
                    MTAlarmsPlistContent plistContent = new MTAlarmsPlistContent();
                    plistContent.MTTimerStorageVersion = 2d;
                    plistContent.MTAlarmStorageVersion = 2.7f;
                    plistContent.MTTimerModifiedDate = now;
                    plistContent.MTAlarmModifiedDate = now;
                    plistContent.MTDefaultAlarmVibrationID = @"synchronizedvibration:Radar";
                    plistContent.MTTimerDefaultDuration = 900d;
                    plistContent.MTDefaultAlarmSoundType = 2;
                    plistContent.MTAlarms = new MTAlarmsParent();
                    List<MTAlarmsChild> alarmList = new List<MTAlarmsChild>();
                    foreach (BaseAlarmClockRecord item in this.items)
                    {
                        MTAlarmsChild alarmChild = new MTAlarmsChild();
                        MTAlarmItem alarmItem;
                        alarmChild.MTAlarm = alarmItem = new MTAlarmItem();
                        alarmItem.MTAlarmActive = 2;
                        alarmItem.MTAlarmDataVersion = 1.6d;
                        alarmItem.MTAlarmID = string.IsNullOrEmpty(item.uid) ? GuidHelper.ToUUIDString(Guid.NewGuid()) : item.uid;
                        alarmItem.MTAlarmTitle = item.label;
                        alarmItem.MTAlarmHour = item.hour;
                        alarmItem.MTAlarmMinute = item.minutes;
                        alarmItem.MTAlarmRepeatSchedule = (int)ConvertAlarmRepeats(item.repeat);
                        alarmItem.MTAlarmAllowsSnooze = item.snooze;
                        alarmItem.MTAlarmEnabled = item.enabled;
                        MTSoundItem mtSoundItem;
                        alarmItem.MTAlarmSound = new MTAlarmSoundItem();
                        alarmItem.MTAlarmSound.MTSound = mtSoundItem = new MTSoundItem();
                        mtSoundItem.MTSoundToneID = item.ringTone;
                        mtSoundItem.MTSoundVibrationID = item.vibrate ? "synchronizedvibration:Radar" : string.Empty;
                        alarmList.Add(alarmChild);
                    }

                    plistContent.MTAlarms.MTAlarms = alarmList.ToArray();
                    MutableFileInfo fileInfo = new MutableFileInfo(dbPath);
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }
                    plistTool.SavePList(this.dbPath, plistContent, NSPropertyListFormat.XmlFormat_v1_0);
                }
                return;
            } 

			// Records are loaded here when Save runs without a prior Load, for example when
			// Commit is called on a fresh instance. They are always cleared before the enabled
			// alarms are written.
			if (notificationsRecords == null)
			{
				notificationsRecords = LoadNotificationRecords(applicationStatePath);
			}
			ClearNotificationRecords(notificationsRecords);

			if (File.Exists(this.dbPath))
			{
				NSDictionary plistDict = NSDictionary.FromFile(this.dbPath);
				NSArray itemList = plistDict.CheckAddArray("Alarms");
				itemList.Clear();
				foreach (var record in this.items)
				{
					NSDictionary itemDict = GetItemDict(record, now);
					itemList.Add(itemDict);
					if (record.enabled)
					{
						SetAlarmClockEnabled(notificationsRecords, record, itemDict);
					}
				}
				plistDict["AlarmsLastModified"] = now;
                plistDict.Save(this.dbPath, NSPropertyListFormat.XmlFormat_v1_0);
			}
			else
			{
				AlarmPlistContent plistContent = new AlarmPlistContent();
				plistContent.AlarmsLastModified = now;
				List<AlarmsListItem> alarmsList = new List<AlarmsListItem>();
				foreach (BaseAlarmClockRecord record in this.items)
				{
					AlarmsListItem alarmItem = new AlarmsListItem();
					if (string.IsNullOrEmpty(record.uid))
					{
						record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
					}
					alarmItem.sound = !string.IsNullOrEmpty(record.ringTone) ? record.ringTone : @"system:Radar";
					alarmItem.soundType = 1;
					// GetItemDict sets the same fields. Both places must stay in step, because the
					// dictionary is embedded in the notification as user info.
					alarmItem.revision = 1;
					alarmItem.alarmId = record.uid;
					alarmItem.title = record.label;
					alarmItem.hour = record.hour;
					alarmItem.minute = record.minutes;
					alarmItem.allowsSnooze = record.snooze;
					alarmItem.vibe = record.vibrate ? @"Alert" : string.Empty;
					alarmItem.lastModified = now;
					alarmItem.daySetting = (int)ConvertAlarmRepeats(record.repeat);
					alarmsList.Add(alarmItem);
					if (record.enabled)
					{
						// The file is new, so the dictionary is built only to serve as the
						// notification's user info.
						SetAlarmClockEnabled(notificationsRecords, record, GetItemDict(record, now));
					}
				}
				plistContent.Alarms = alarmsList.ToArray();
				plistTool.SavePList(this.dbPath, plistContent, NSPropertyListFormat.XmlFormat_v1_0);
			}
			SaveNotificationRecords(applicationStatePath, notificationsRecords);
		}

		NSDictionary GetItemDict(BaseAlarmClockRecord item, DateTime now)
		{
			NSDictionary itemDict = new NSDictionary();
			// This also writes the generated id back to the record, so the notification that is
			// set later uses the same id.
			if (string.IsNullOrEmpty(item.uid))
			{
				item.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
			}
			itemDict["sound"] = !string.IsNullOrEmpty(item.ringTone) ? item.ringTone : @"system:Radar";
			itemDict["soundType"] = 1;
			itemDict["revision"] = 1;
			itemDict["alarmId"] = item.uid;
			itemDict["title"] = item.label ?? string.Empty;
			itemDict["hour"] = item.hour;
			itemDict["minute"] = item.minutes;
			itemDict["allowsSnooze"] = item.snooze;
			itemDict["vibe"] = item.vibrate ? @"Alert" : string.Empty;
			itemDict["lastModified"] = now;
			itemDict["daySetting"] = (int)ConvertAlarmRepeats(item.repeat);
			return itemDict;
		}

		public long GetDBSize()
		{
			if (!string.IsNullOrEmpty(dbPath))
			{
				var info = new FileInfo(this.dbPath);
				if (info.Exists)
				{
					this.dbSize = info.Length;
				}
			}
			// This returns the last known size when the path is empty or the file is gone.
			return this.dbSize;
		}

		#region IAlarmClockDB Members

		/// <summary>
		/// Only the in-memory list is cleared. The file changes when Commit runs. Load is called
		/// first, so the count covers the stored items.
		/// </summary>
		public int ClearAll()
		{
			this.Load();
			int rs = this.items.Count;
			this.items.Clear();
			return rs;
		}

		public void Commit()
		{
			this.Save();
		}

		public int GetCount()
		{
			this.Load();
			return this.items.Count;
		}

		public IEnumerable<BaseAlarmClockRecord> GetItems()
		{
			this.Load();
			return this.items;
		}

		public int DeleteItem(IAlarmClock item)
		{
			this.Load();
			int rs = 0;
			// The loop runs backwards so that RemoveAt does not skip items. Every record with a
			// matching uid is removed, and the method returns how many were removed.
			for (int index = this.items.Count - 1; index >= 0; index--)
			{
				if (this.items[index].uid == item.UID)
				{
					this.items.RemoveAt(index);
					rs++;
				}
			}
			return rs;
		}

		public int UpdateItem(IAlarmClock item)
		{
			this.Load();
			int rs = 0;
			switch (item.ItemState)
			{
				case DataItemState.Delete:
					rs = this.DeleteItem(item);
					break;
				case DataItemState.Modify:
					BaseAlarmClockRecord baseNode = this.Find(item);
					if (baseNode != null)
					{
						this.Assign(item, baseNode);
					}
					// The count goes up even when no record matches the uid.
					rs++;
					break;
				// An insert whose uid already exists overwrites that record, so it does not add a
				// duplicate.
				case DataItemState.Insert:
					baseNode = this.Find(item);
					if (baseNode != null)
					{
						this.Assign(item, baseNode);
					}
					else
					{
						baseNode = new BaseAlarmClockRecord();
						this.Assign(item, baseNode);
						this.items.Add(baseNode);
					}
					rs++;
					break;
			}
			return rs;
		}

		#endregion

		BaseAlarmClockRecord Find(IAlarmClock item)
		{
			foreach (var record in this.items)
			{
				if (record.uid == item.UID)
				{
					return record;
				}
			}
			return null;
		}

		/// <summary>
		/// The uid is not copied. A new record keeps a null uid until Save generates one.
		/// </summary>
		void Assign(IAlarmClock source, BaseAlarmClockRecord dest)
		{
			dest.label = source.Label;
			dest.hour = source.Hour;
			dest.minutes = source.Minutes;
			dest.repeat = source.Repeat;
			dest.snooze = source.Snooze;
			dest.vibrate = source.Vibrate;
			dest.ringTone = source.RingTone;
			dest.enabled = source.Enabled;
		}

		/// <summary>
		/// 读取闹钟状态
		/// </summary>
		/// <param name="applicationStatePath">保些闹钟状态的的文件</param>
		NSDictionary LoadNotificationRecords(string applicationStatePath)
		{
			NSDictionary rs = null;
			if (File.Exists(applicationStatePath))
			{
				rs = GetNotificationRecords(applicationStatePath);
			}
			else
			{
				Loger.Error("<IOSAlarmClockPlistLoad> not find:" + applicationStatePath);
			}
			return rs;
		}

		void SaveNotificationRecords(string applicationStatePath, NSDictionary notificationsRecords)
		{
			if (File.Exists(applicationStatePath) && notificationsRecords != null)
			{
				// Version 9.3 and later always write through SQLite, even when the path has no .db
				// extension.
				if (string.Equals(applicationStatePath.GetExtensionWithoutDot(), "db", StringComparison.OrdinalIgnoreCase)
					|| version >= new Version(9, 3, 0))
				{
					using (SqliteHelper helper = new SqliteHelper(applicationStatePath, System.Data.SQLite.SQLiteDateFormats.UnixEpoch, System.DateTimeKind.Utc))
					{
						string sql = "update kvs set value=@value where kvs.application_identifier=(select id from application_identifier_tab where application_identifier='com.apple.mobiletimer') and kvs.key=(select id from key_tab where key='PendingNotificationRecords')";
                        // The value is serialized twice, first to binary bytes and then as a plist
                        // wrapping those bytes, before it is written to the kvs row.
                        var value = new NSPropertyList(notificationsRecords.GetBytes(NSPropertyListFormat.Binary)).GetBytes(NSPropertyListFormat.Binary);
						helper.ExecuteNonQuery(sql, 
							new System.Data.SQLite.SQLiteParameter("@value", value));
						sql = "update kvs set value=@value where kvs.application_identifier=(select id from application_identifier_tab where application_identifier='com.apple.mobiletimer') and kvs.key=(select id from key_tab where key='SBApplicationLocalNotificationsLastFireDate')";
						helper.ExecuteNonQuery(sql, 
							new System.Data.SQLite.SQLiteParameter("@value", DateTime.Now.ToEpoch2001()));
					}
				}
				else
				{
                    NSDictionary stateDict = NSDictionary.FromFile(applicationStatePath, NSPropertyListFormat.XmlFormat_v1_0);
					NSDictionary nodeDict = stateDict.TryGetDict("com.apple.mobiletimer", null); ;
					if (nodeDict != null)
					{
                        nodeDict["SBApplicationLocalNotifications"] = notificationsRecords.GetBytes(NSPropertyListFormat.Binary);
						nodeDict["SBApplicationLocalNotificationsLastFireDate"] = DateTime.Now;
					}
                    stateDict.Save(applicationStatePath, NSPropertyListFormat.XmlFormat_v1_0);
				}
			}
		}

		NSDictionary GetNotificationRecords(string applicationStatePath)
		{
			NSDictionary rs = null;
            // A .db file is read through SQLite; errors there are logged and swallowed, so a read
            // failure falls through to the empty archive below. A .plist state file, binary or
            // XML, is read as a property list.
            if (string.Equals(applicationStatePath.GetExtensionWithoutDot(), "db", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					using (SqliteHelper helper = new SqliteHelper(applicationStatePath, System.Data.SQLite.SQLiteDateFormats.UnixEpoch, System.DateTimeKind.Utc))
					{
						string sql = "select value from kvs where kvs.application_identifier=(select id from application_identifier_tab where application_identifier='com.apple.mobiletimer') and kvs.key=(select id from key_tab where key='PendingNotificationRecords')";
                        var binaryData = helper.ExecuteScalar(sql) as byte[];
                        if (binaryData != null)
						{
                            NSPropertyList list = NSPropertyList.FromData(binaryData, NSPropertyListFormat.Binary);
                            // The stored value may wrap the archive as a data blob, or it may be
                            // the dictionary itself.
                            if (list.ContectType == NSDataType.Data)
                            {
                                rs = NSDictionary.FromData((byte[])list.ContentObject, NSPropertyListFormat.Binary);
                            }
                            else
                            {
                                rs = list.ContentDict;
                            }   
						}
					}
				}
				catch (Exception ex)
				{
					Loger.Error("Load applicationState.db error:", ex.Message);
				}
			}
			else
			{
                NSDictionary stateDict = NSDictionary.FromFile(applicationStatePath, NSPropertyListFormat.XmlFormat_v1_0);
                NSDictionary item = stateDict.TryGetValue("com.apple.mobiletimer", (NSDictionary)null);
				if (item != null && item.Count > 0)
				{
                    byte[] data = item.TryGetValue("SBApplicationLocalNotifications", (byte[])null);
                    if (data != null)
                    {
                        rs = NSDictionary.FromData(data, NSPropertyListFormat.Binary);
                    }
				}
			}
			// When no records exist, this builds the same empty keyed archive. Its root UID 1
			// points at the array record and its $class UID 2 points at the class record.
			if (rs == null)
			{
				rs = new NSDictionary();
				rs.Add("$archiver", "NSKeyedArchiver");
				NSArray objects = rs.AddArray("$objects");
				objects.Add("$null");
				NSDictionary dictItem = objects.AddDict();
				dictItem["$class"] = new NSUID(2);
				dictItem.AddArray("NS.object");
				dictItem = objects.AddDict();
				dictItem.AddArray("$classes", "NSMutableArray", "NSArray", "NSObject");
				dictItem["$classname"] = "NSMutableArray";

				NSDictionary topDict = rs.AddDict("$top");
                topDict.Add("root", new NSUID(1));

                rs.Add("$version", 100000);
			}
			return rs;
		}
				
		/// <summary>
		/// An alarm counts as enabled when any string in $objects contains its id. This is a
		/// substring test, so an id that is contained in another string also matches. When records
		/// are missing or the id is empty, the alarm is treated as enabled.
		/// </summary>
		bool GetAlarmClockEnabled(NSDictionary plistData, string alarmId)
		{
			if (plistData != null && !string.IsNullOrEmpty(alarmId))
			{
				NSArray objects = plistData.TryGetArray("$objects", null);
				// If the records lack $objects, TryGetArray returns null, and this loop needs it
				// to be non-null.
				foreach (object item in objects)
				{
					string value = item as string;
					if (!string.IsNullOrEmpty(value) && value.Contains(alarmId))
					{
						return true;
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// This resets the archive to an empty NSMutableArray: "$null", the array record whose
		/// class UID is 2, and the class record. Save then re-adds only the alarms that are
		/// enabled, so disabled ones drop out.
		/// </summary>
		void ClearNotificationRecords(NSDictionary notificationsRecords)
		{
			if (notificationsRecords != null)
			{
				NSArray objectList = notificationsRecords.TryGetArray("$objects", null);
				objectList.Clear();
				objectList.Add("$null");
                var arrayRecord = (Dictionary<string, object>)objectList.AddDict();
                arrayRecord["$class"] = new NSUID(2);
                arrayRecord["NS.objects"] = new NSArray();
				NSDictionary dictItem = objectList.AddDict();
				dictItem.AddArray("$classes", "NSMutableArray", "NSArray", "NSObject");
				dictItem["$classname"] = "NSMutableArray"; ;
			}
		}

		void SetAlarmClockEnabled(NSDictionary plistData, BaseAlarmClockRecord item, NSDictionary itemDict)
		{
			string alarmId = item.uid;
			if (plistData != null && !string.IsNullOrEmpty(alarmId))
			{
				NSArray objects = plistData.TryGetArray("$objects", null);
				bool exists = false;
				foreach (object val in objects)
				{
					string objValue = val as string;
					if (!string.IsNullOrEmpty(objValue) && objValue.Contains(alarmId))
					{
						exists = true;
						break;
					}
				}
				int count = objects.Count;
				// Two objects are required, "$null" and the array record at index 1, before a
				// notification can be appended. An alarm whose id already appears in any string
				// object is skipped, which prevents duplicate records.
				if (!exists && count >= 2)
				{
					if (this.version >= new Version(9, 3))
					{
						AddClockStateNewer93(item, itemDict, objects, alarmId);
					}
					else
					{
						AddClockStateOlder93(item, itemDict, objects, alarmId);
					}
					// The add methods remove the trailing class record, so it is appended again
					// here to keep it last.
					NSDictionary dictItem = objects.AddDict();
					dictItem.AddArray("$classes", "NSMutableArray", "NSArray", "NSObject");
					dictItem["$classname"] = "NSMutableArray"; 
				}
			}
		}

		void AddClockStateNewer93(BaseAlarmClockRecord item, NSDictionary itemDict, NSArray objects, string alarmId)
		{
			NSDictionary classDict = objects[1] as NSDictionary;
			if (classDict == null)
			{
				return;
			}
			// The trailing class record in $objects is removed here and the new objects go in its
			// place. Its index, notificationUid, becomes the UID of the new notification, and the
			// class record is appended again by SetAlarmClockEnabled.
			int notificationUid = objects.Count - 1;
			objects.RemoveAt(notificationUid);
			((NSUID)classDict["$class"]).Value += 74;
			((NSArray)classDict["NS.objects"]).Add(new NSUID(notificationUid));
			// All UIDs in this method are offsets from the archive's base layout, shifted by
			// uidOffset. For example, an archive with 5 objects gives notificationUid = 4 and
			// uidOffset = 2, so the offset 0x2a refers to object 0x2c.
			int uidOffset = notificationUid - 2;
			// nextUid tracks the index that the next appended object will get. Each
			// AddUID(nextUid++) must be followed by exactly one objects.Add, or every later
			// reference will point one slot off.
			int nextUid = 0x02 + uidOffset;

			NSDictionary notificationDict = objects.AddDict();
			notificationDict["$class"] = new NSUID(0x4b + uidOffset);
			NSArray notificationKeys = notificationDict.AddArray("NS.keys");
			NSArray notificationValues = notificationDict.AddArray("NS.objects");

			// This skips the slot of notificationDict itself, which was appended just above.
			nextUid++;
			for (int i = 0; i < notificationKeyNames.Length; i++)
			{
				notificationKeys.AddUID(nextUid++);
				objects.Add(notificationKeyNames[i]);
			}
			notificationValues.AddUID(nextUid++);
			objects.Add("Alarm");
			notificationValues.AddUID(nextUid++);


			var requestDateDict = objects.AddDict();
			requestDateDict["$class"] = new NSUID(0x28 + uidOffset);
			requestDateDict["NS.time"] = DateTime.Now.ToEpoch2001();
			NSDictionary dateClassDict = objects.AddDict();
			dateClassDict.AddArray("$classes", "NSDate", "NSObject");
			dateClassDict["$classname"] = "NSDate";
			// This skips the NSDate class record appended just above, which no key or value refers
			// to directly.
			nextUid++;

			notificationValues.AddUID(nextUid++);
			objects.Add(17);
			notificationValues.AddUID(nextUid++);
			objects.Add(false);
			notificationValues.AddUID(nextUid++);
			objects.Add(item.ringTone);
			notificationValues.AddUID(nextUid++);
			objects.Add(1);
			notificationValues.AddUID(nextUid++);
			objects.Add(alarmId);
			notificationValues.AddUID(nextUid++);
			objects.Add(string.Format("AlarmSnoozedNotificationNamePrefix{0}", alarmId));
			notificationValues.AddUID(nextUid++);
			objects.Add(string.Format("AlarmFiredNotificationNamePrefix{0}", alarmId));
			notificationValues.AddUID(nextUid++);
			objects.Add(true);
			notificationValues.AddUID(nextUid++);
			if (!string.IsNullOrEmpty(item.label))
			{
				objects.Add(item.label);
			}
			else
			{
				objects.Add("ALARM_DEFAULT_TITLE");
			}
			notificationValues.AddUID(nextUid++);

			NSDictionary alarmInfoDict = objects.AddDict();
			alarmInfoDict["$class"] = new NSUID(0x40 + uidOffset);
			NSArray alarmInfoKeys = alarmInfoDict.AddArray("NS.keys");
			NSArray alarmInfoValues = alarmInfoDict.AddArray("NS.objects");

			for (int i = 0; i < alarmInfoKeyNames.Length; i++)
			{
				alarmInfoKeys.AddUID(nextUid++);
				objects.Add(alarmInfoKeyNames[i]);
			}

			alarmInfoValues.AddUID(nextUid++);
			objects.Add(item.hour);
			alarmInfoValues.AddUID(nextUid++);
			objects.Add(item.minutes);
			// This is a back-reference to an object added earlier in this archive, reused here
			// instead of appending a duplicate.
			alarmInfoValues.AddUID(0x2c + uidOffset);
			alarmInfoValues.AddUID(nextUid++);
			objects.Add(alarmId);
			alarmInfoValues.AddUID(0x2a + uidOffset);
			alarmInfoValues.AddUID(0x2c + uidOffset);
			alarmInfoValues.AddUID(nextUid++);
			objects.Add((int)ConvertAlarmRepeats(item.repeat));
			alarmInfoValues.AddUID(nextUid++);
			var lastModifiedDict = objects.AddDict();
			lastModifiedDict["$class"] = new NSUID(0x28 + uidOffset);
			lastModifiedDict["NS.time"] = DateTime.Now.ToEpoch2001();

			NSDictionary dictionaryClassDict = objects.AddDict();
			dictionaryClassDict.AddArray("$classes", "NSDictionary", "NSObject");
			dictionaryClassDict["$classname"] = "NSDictionary";
			// This skips the NSDictionary class record so that nextUid again matches
			// objects.Count.
			nextUid++;

			notificationValues.AddUID(nextUid++);
			objects.Add(0d);
			notificationValues.AddUID(0x2a + uidOffset);
			notificationValues.AddUID(0x2a + uidOffset);
			notificationValues.AddUID(0x30 + uidOffset);
			notificationValues.AddUID(0x2a + uidOffset);
			notificationValues.AddUID(nextUid++);
			if (string.IsNullOrEmpty(timezone))
			{
				timezone = TimeZoneHelper.CurrentTimeZoneId;
			}
			objects.Add(timezone);
			notificationValues.AddUID(0x2a + uidOffset);
			notificationValues.AddUID(0x2c + uidOffset);
			notificationValues.AddUID(0x30 + uidOffset);
			notificationValues.AddUID(0x2a + uidOffset);
			notificationValues.AddUID(0x2a + uidOffset);
			notificationValues.AddUID(nextUid++);
			objects.Add(item.vibrate ? @"Alert" : string.Empty);
			notificationValues.AddUID(0x41 + uidOffset);
			notificationValues.AddUID(nextUid++);
			objects.Add(0);
			notificationValues.AddUID(nextUid++);
			objects.Add(6);
			notificationValues.AddUID(0x30 + uidOffset);
			notificationValues.AddUID(nextUid++);
			var triggerDateDict = objects.AddDict();
			triggerDateDict["$class"] = new NSUID(0x28 + uidOffset);
			triggerDateDict["NS.time"] = 410595660d;
			notificationValues.AddUID(0x30 + uidOffset);
			notificationValues.AddUID(nextUid++);
			objects.Add(string.Empty);
			notificationValues.AddUID(nextUid++);
			objects.Add("Local");
			notificationValues.AddUID(nextUid++);
			objects.Add("gregorian");
			notificationValues.AddUID(0x2a + uidOffset);
			notificationValues.AddUID(nextUid++);
			objects.Add(16);
			NSDictionary mutableDictionaryClassDict = objects.AddDict();
			mutableDictionaryClassDict.AddArray("$classes", "NSMutableDictionary", "NSDictionary", "NSObject");
			mutableDictionaryClassDict["$classname"] = "NSMutableDictionary";
			// This accounts for the trailing NSMutableDictionary class record. After this step
			// nextUid should equal objects.Count.
			nextUid++;
		}

		void AddClockStateOlder93(BaseAlarmClockRecord item, NSDictionary itemDict, NSArray objects, string alarmId)
		{
			NSDictionary classDict = objects[1] as NSDictionary;
			if (classDict == null)
			{
				return;
			}
			int notificationUid = objects.Count - 1;
			objects.RemoveAt(notificationUid);
			((NSUID)classDict["$class"]).Value += 21;
			((NSArray)classDict["NS.objects"]).Add(new NSUID(notificationUid));
			// uidOffset = notificationUid - 2 is the base that every hard-coded UID below is
			// shifted by. For example, fireDateDict is 3 + uidOffset, which is notificationUid + 1,
			// the slot right after the notification object.
			int uidOffset = notificationUid - 2;
			var notificationDict = objects.AddDict();
			notificationDict["$class"] = new NSUID(0x16 + uidOffset);
			notificationDict["_UILocalNotificationAlertAction"] = new NSUID(0);
			notificationDict["_UILocalNotificationAlertBody"] = new NSUID(0x10 + uidOffset);
			notificationDict["_UILocalNotificationAlertLaunchImage"] = new NSUID(0);
			notificationDict["_UILocalNotificationAllowSnooze"] = true;
			notificationDict["_UILocalNotificationApplicationIconBadgeNumber"] = 0;
			notificationDict["_UILocalNotificationCategoryKey"] = new NSUID(0);
			notificationDict["_UILocalNotificationCustomLockSliderLabel"] = new NSUID(0x13 + uidOffset);
			notificationDict["_UILocalNotificationFireDate"] = new NSUID(3 + uidOffset);
			notificationDict["_UILocalNotificationFiredNotificationNameKey"] = new NSUID(20 + uidOffset);
			notificationDict["_UILocalNotificationFireNotificationsWhenAppRunning"] = true;
			notificationDict["_UILocalNotificationHasAction"] = false;
			notificationDict["_UILocalNotificationHideAlertTitle"] = true;
			notificationDict["_UILocalNotificationInterruptAudioAndLockDevice"] = false;
			notificationDict["_UILocalNotificationIsTransient"] = true;
			notificationDict["_UILocalNotificationRegionKey"] = new NSUID(0);
			notificationDict["_UILocalNotificationRegionTriggersOnceKey"] = true;
			notificationDict["_UILocalNotificationRemainingRepeatCount"] = 1;
			notificationDict["_UILocalNotificationRepeatCalendar"] = new NSUID(10 + uidOffset);
			notificationDict["_UILocalNotificationRepeatInterval"] = 0x10;
			notificationDict["_UILocalNotificationResumeApplicationInBackground"] = false;
			notificationDict["_UILocalNotificationShowAlarmStatusBarItem"] = true;
			notificationDict["_UILocalNotificationSnoozedNotificationNameKey"] = new NSUID(0x15 + uidOffset);
			notificationDict["_UILocalNotificationSoundName"] = new NSUID(0x11 + uidOffset);
			notificationDict["_UILocalNotificationSoundType"] = 1;
			notificationDict["_UILocalNotificationTimeZone"] = new NSUID(5 + uidOffset);
			notificationDict["_UILocalNotificationTotalRepeatCount"] = 1;
			notificationDict["_UILocalNotificationUserInfoData"] = new NSUID(0x12 + uidOffset);

			var fireDateDict = objects.AddDict();
			fireDateDict["$class"] = new NSUID(4 + uidOffset);
			fireDateDict["NS.time"] = 410575500d;
			NSDictionary dateClassDict = objects.AddDict();
			NSArray dateClasses = dateClassDict.CheckAddArray("$classes");
			dateClasses.Add("NSDate");
			dateClasses.Add("NSObject");
			dateClassDict["$classname"] = "NSDate";

			var timeZoneDict = objects.AddDict();
			timeZoneDict["$class"] = new NSUID(9 + uidOffset);
			timeZoneDict["NS.data"] = new NSUID(7 + uidOffset);
			timeZoneDict["NS.name"] = new NSUID(6 + uidOffset);
			if (string.IsNullOrEmpty(timezone))
			{
				timezone = TimeZoneHelper.CurrentTimeZoneId;
			}
			objects.Add(timezone);

			var timeZoneDataDict = objects.AddDict();
			timeZoneDataDict["$class"] = new NSUID(8 + uidOffset);
			// The NS.data bytes are copied into the archive unchanged, and the code never builds
			// or changes them from the timezone string added above.
			timeZoneDataDict["NS.data"] = Convert.FromBase64String("VFppZgAAAAAAAAAAAAAAAAAAAAAAAAACAAAAAgAAAAAAAAAQAAAAAgAAAAjIXAGAyPoncMnVDoDK21rwHro2AB9pf3AgfmiAIUlhcCJeSoAjKUNwJEdnACUSX/AmJ0kAJvJB8CgHKwAo0iPwAAEAAQABAAEAAQABAAEAAQAAfpABAAAAcIAABENEVABDU1QAAAAAAA==");
			NSDictionary mutableDataClassDict = objects.AddDict();
			mutableDataClassDict.AddArray("$classes", "NSMutableData", "NSData", "NSObject");
			mutableDataClassDict["$classname"] = "NSMutableData";

			NSDictionary timeZoneClassDict = objects.AddDict();
			NSArray timeZoneClasses = timeZoneClassDict.CheckAddArray("$classes");
			timeZoneClasses.Add("NSTimeZone");
			timeZoneClasses.Add("NSObject");
			timeZoneClassDict["$classname"] = "NSTimeZone";

			var calendarDict = objects.AddDict();
			calendarDict["$class"] = new NSUID(0x0f + uidOffset);
			calendarDict["NS.firstwkdy"] = 1;
			calendarDict["NS.gstartdate"] = new NSUID(0);
			calendarDict["NS.identifier"] = new NSUID(11 + uidOffset);
			calendarDict["NS.locale"] = new NSUID(12 + uidOffset);
			calendarDict["NS.mindays"] = 1;
			calendarDict["NS.timezone"] = new NSUID(5 + uidOffset);
			objects.Add("gregorian");

			var localeDict = objects.AddDict();
			localeDict["$class"] = new NSUID(14 + uidOffset);
			localeDict["NS.identifier"] = new NSUID(13 + uidOffset);
			objects.Add(string.Empty);
			NSDictionary localeClassDict = objects.AddDict();
			NSArray localeClasses = localeClassDict.CheckAddArray("$classes");
			localeClasses.Add("NSLocale");
			localeClasses.Add("NSObject");
			localeClassDict["$classname"] = "NSLocale";

			var calendarClassDict = objects.AddDict();
			NSArray calendarClasses = calendarClassDict.CheckAddArray("$classes");
			calendarClasses.Add("NSCalendar");
			calendarClasses.Add("NSObject");
			calendarClassDict["$classname"] = "NSCalendar";

			if (!string.IsNullOrEmpty(item.label))
			{
				objects.Add(item.label);
			}
			else
			{
				objects.Add("ALARM_DEFAULT_TITLE");
			}
			objects.Add(item.ringTone);

			var userInfoDict = objects.AddDict();
			userInfoDict["$class"] = new NSUID(8 + uidOffset);
			userInfoDict["NS.data"] = itemDict.GetBytes(NSPropertyListFormat.XmlFormat_v1_0);

			objects.Add("ALARM_LOCK_LABEL");
			objects.Add(string.Format("AlarmFiredNotificationNamePrefix{0}", alarmId));
			objects.Add(string.Format("AlarmSnoozedNotificationNamePrefix{0}", alarmId));

			var notificationClassDict = objects.AddDict();
			NSArray notificationClasses = new NSArray();
			notificationClassDict["$classes"] = notificationClasses;
			notificationClasses.Add("UIConcreteLocalNotification");
			notificationClasses.Add("UILocalNotification");
			notificationClasses.Add("NSObject");
			notificationClassDict["$classname"] = "UIConcreteLocalNotification";
		}

		/// <summary>
		/// These map bit by bit between the two day-flag enums, and any bit outside the seven days
		/// is dropped. They match by name, not value, so the enums may differ in layout.
		/// </summary>
		private DBAlarmRepeats ConvertAlarmRepeats(AlarmRepeats value)
		{
			DBAlarmRepeats rs = DBAlarmRepeats.Nerver;
			if ((value & AlarmRepeats.Monday) == AlarmRepeats.Monday)
			{
				rs |= DBAlarmRepeats.Monday;
			}
			if ((value & AlarmRepeats.Tuesday) == AlarmRepeats.Tuesday)
			{
				rs |= DBAlarmRepeats.Tuesday;
			}
			if ((value & AlarmRepeats.Wednesday) == AlarmRepeats.Wednesday)
			{
				rs |= DBAlarmRepeats.Wednesday;
			}
			if ((value & AlarmRepeats.Thursday) == AlarmRepeats.Thursday)
			{
				rs |= DBAlarmRepeats.Thursday;
			}
			if ((value & AlarmRepeats.Friday) == AlarmRepeats.Friday)
			{
				rs |= DBAlarmRepeats.Friday;
			}
			if ((value & AlarmRepeats.Saturday) == AlarmRepeats.Saturday)
			{
				rs |= DBAlarmRepeats.Saturday;
			}
			if ((value & AlarmRepeats.Sunday) == AlarmRepeats.Sunday)
			{
				rs |= DBAlarmRepeats.Sunday;
			}
			return rs;
		}

		private AlarmRepeats ConvertAlarmRepeats(DBAlarmRepeats value)
		{
			AlarmRepeats rs = AlarmRepeats.Nerver;
			if ((value & DBAlarmRepeats.Monday) == DBAlarmRepeats.Monday)
			{
				rs |= AlarmRepeats.Monday;
			}
			if ((value & DBAlarmRepeats.Tuesday) == DBAlarmRepeats.Tuesday)
			{
				rs |= AlarmRepeats.Tuesday;
			}
			if ((value & DBAlarmRepeats.Wednesday) == DBAlarmRepeats.Wednesday)
			{
				rs |= AlarmRepeats.Wednesday;
			}
			if ((value & DBAlarmRepeats.Thursday) == DBAlarmRepeats.Thursday)
			{
				rs |= AlarmRepeats.Thursday;
			}
			if ((value & DBAlarmRepeats.Friday) == DBAlarmRepeats.Friday)
			{
				rs |= AlarmRepeats.Friday;
			}
			if ((value & DBAlarmRepeats.Saturday) == DBAlarmRepeats.Saturday)
			{
				rs |= AlarmRepeats.Saturday;
			}
			if ((value & DBAlarmRepeats.Sunday) == DBAlarmRepeats.Sunday)
			{
				rs |= AlarmRepeats.Sunday;
			}
			return rs;
		}

		public string Path
		{
			get { return this.dbPath; }
		}
	}
}
