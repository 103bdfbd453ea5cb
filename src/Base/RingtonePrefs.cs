using System;
using ZALRELIN.Common;
using System.IO;
using ZALRELIN.Serialization;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Reads and writes the device's sound settings held in a binary property list at dbPath.
	/// Setters only mark the object Modified; nothing reaches the file until Commit.
	/// </summary>
	public class RingtonePrefs: IDisposable
	{
		string dbPath;
		NSDictionary dict;
		string newmailSoundIdentifier = string.Empty;
		string callRingtone = string.Empty;
		string smsSoundIdentifier = string.Empty;
		string voicemailSoundIdentifier = string.Empty;
		string sentMailRingtone = string.Empty;
		string calendarAlartRingtone = string.Empty;
		string reminderAlertRingtone = string.Empty;
		string sentWeetRingtone = string.Empty;
		string facebookPostRingtone = string.Empty;
		string airdropInvitationRingtone  = string.Empty;
		bool ringVibrate = true;
		bool silentVibrate = true;
		bool lockSound = true;
		bool keyboardSound = true;
		
		bool loaded;
		bool modified;
		
		/// <summary>
		/// The version argument is not used; loading happens at once in the constructor.
		/// </summary>
		public RingtonePrefs (string dbPath, Version version)
		{
			this.dbPath = dbPath;
			this.Load ();
		}
		
		/// <summary>
		/// Builds settings with a default Version, which the constructor ignores anyway.
		/// </summary>
		public static RingtonePrefs FromFile (string dbPath)
		{
			return new RingtonePrefs (dbPath,new Version());
		}
		
		#region IDisposable Support
		public void Dispose ()
		{			 
		}
		#endregion
		
		/// <summary>
		/// True only when a path was given and a file exists there.
		/// </summary>
		public bool Exits
		{
			get 
			{
				return !string.IsNullOrEmpty (this.dbPath) && File.Exists (this.dbPath);
			}
		}
		
		/// <summary>
		/// Runs at most once: loaded is set before the file check, so a missing or broken file is
		/// not retried. On any parse failure the fields read so far keep their values and the rest
		/// keep their defaults.
		/// </summary>
		void Load ()
		{
			if (!string.IsNullOrEmpty (this.dbPath) && !this.loaded) {
				this.loaded = true;
				if (File.Exists (dbPath)) {
					try {
						// The parsed dictionary is kept so Save can write back keys this class
						// does not manage.
						this.dict = NSDictionary.FromFile (this.dbPath, NSPropertyListFormat.Binary);
						this.newmailSoundIdentifier = this.dict.TryGetValue ("newmail-sound-identifier", string.Empty);
						this.callRingtone = this.dict.TryGetValue ("ringtone", string.Empty);
						this.smsSoundIdentifier = this.dict.TryGetValue ("sms-sound-identifier", string.Empty);
						this.voicemailSoundIdentifier = this.dict.TryGetValue ("voicemail-sound-identifier", string.Empty);
						this.sentMailRingtone = this.dict.TryGetString ("sentmail-sound-identifier", string.Empty);
						this.calendarAlartRingtone = this.dict.TryGetString ("calendaralert-sound-identifier", string.Empty);
						this.reminderAlertRingtone = this.dict.TryGetString ("reminderalert-sound-identifier", string.Empty);
						this.sentWeetRingtone = this.dict.TryGetString ("senttweet-sound-identifier", string.Empty);
						this.facebookPostRingtone = this.dict.TryGetString ("facebookpost-sound-identifier", string.Empty);
						this.airdropInvitationRingtone = this.dict.TryGetString ("airdrop-invitation-sound-identifier", string.Empty);
						// Missing vibrate keys read as false, not the true used when no file is
						// loaded.
						this.ringVibrate = this.dict.TryGetValue ("ring-vibrate", false);
						this.silentVibrate = this.dict.TryGetValue ("silent-vibrate", false);
					} catch (Exception e) {
						Loger.Error ("Parse ringtone settings error", e);
					}
				} else {
					Loger.Warn ($"Ringtone settings file '{dbPath}' not exists");
				}
			}
		}
		
		/// <summary>
		/// Writes every managed key over the loaded dictionary, or a new one when nothing was
		/// loaded. Lock and keyboard sound are never written, so their values stay in memory only.
		/// </summary>
		void Save()
		{
			if (this.dict == null)
				this.dict = new NSDictionary ();
			this.dict["newmail-sound-identifier"] = this.newmailSoundIdentifier;
			this.dict["ringtone"] = this.callRingtone;
			this.dict["sms-sound-identifier"] = this.smsSoundIdentifier;
			this.dict["voicemail-sound-identifier"] = this.voicemailSoundIdentifier;
			this.dict["sentmail-sound-identifier"] = this.sentMailRingtone;
			this.dict["calendaralert-sound-identifier"] = this.calendarAlartRingtone;
			this.dict["reminderalert-sound-identifier"] = this.reminderAlertRingtone;
			this.dict["senttweet-sound-identifier"] = this.sentWeetRingtone;
			this.dict["facebookpost-sound-identifier"] = this.facebookPostRingtone;
			this.dict["airdrop-invitation-sound-identifier"] = this.airdropInvitationRingtone;
			this.dict["ring-vibrate"] = this.ringVibrate;
			this.dict["silent-vibrate"] = this.silentVibrate;
			this.dict.Save (this.dbPath, NSPropertyListFormat.Binary);
		}
		
		/// <summary>
		/// Saves regardless of Modified and does not reset it.
		/// </summary>
		public void Commit ()
		{
			this.Save ();
		}

		public bool Modified => modified;
		
		#region properties

		public string NewmailRingtone
		{
			get
			{
				return this.newmailSoundIdentifier;
			}
			set
			{
				if (value != this.newmailSoundIdentifier) {
					this.newmailSoundIdentifier = value;
					modified = true;				
				}
			}
		}

		public string CallRingtone
		{
			get
			{
				return this.callRingtone;
			}
			set
			{
				if (value != this.callRingtone)
				{
					this.callRingtone = value;
					modified = true;				
				}
			}
		}

		public string SmsRingtone
		{
			get
			{
				return this.smsSoundIdentifier;
			}
			set
			{
				if (value != this.smsSoundIdentifier)
				{
					this.smsSoundIdentifier = value;
					modified = true;				
				}
			}
		}

		public string VoicemailRingtone {
			
			get 
			{
				return this.voicemailSoundIdentifier;
			}
			set
			{
				if (value != this.voicemailSoundIdentifier)
				{
					this.voicemailSoundIdentifier = value;
					modified = true;				
				}
			}
				
		}

		public string SentMailRingtone {
			get 
			{
				return this.sentMailRingtone;
			}
			set
			{
				if (value != this.sentMailRingtone)
				{
					this.sentMailRingtone = value;
					modified = true;				
				}
			}
		}

		public string CalendarAlartRingtone {
			get 
			{
				return this.calendarAlartRingtone;
			}
			set 
			{
				if (value != this.calendarAlartRingtone)
				{
					this.calendarAlartRingtone = value;
					modified = true;				
				}
			}
		}

		public string ReminderAlertRingtone
		{
			get 
			{
				return this.reminderAlertRingtone;
			}
			set 
			{
				if (value != this.reminderAlertRingtone)
				{
					this.reminderAlertRingtone = value;
					modified = true;				
				}
			}
		}

		public string SentTweetRingtone {
			get
			{
				return this.sentWeetRingtone;
			}
			set
			{
				if (value != this.sentWeetRingtone)
				{
					this.sentWeetRingtone = value;
					modified = true;				
				}
			}
		}

		public string FacebookPostRingtone {
			get 
			{
				return this.facebookPostRingtone;
			}
			set 
			{
				if (value != this.facebookPostRingtone)
				{
					this.facebookPostRingtone = value;
					modified = true;				
				}
			}
		}

		public string AirDropRingtone {
			get 
			{
				return this.airdropInvitationRingtone;
			}
			set 
			{
				if (value != this.airdropInvitationRingtone)
				{
					this.airdropInvitationRingtone = value;
					modified = true;				
				}
			}
		}

		public bool RingVibrate {
			get 
			{
				return this.ringVibrate;
			}
			set
			{
				if (value != this.ringVibrate)
				{
					this.ringVibrate = value;
					modified = true;				
				}
			}
		}

		public bool SilentVibrate {
			get 
			{
				return this.silentVibrate;
			}
			set
			{
				if (value != this.silentVibrate)
				{
					this.silentVibrate = value;
					modified = true;				
				}
			}
		}

		public bool LockSound {
			get 
			{
				return this.lockSound;
			}
			set
			{
				if (value != this.lockSound)
				{
					this.lockSound = value;
					modified = true;				
				}
			}
		}

		public bool KeyboardSound {
			get 
			{
				return this.keyboardSound;
			}
			set
			{
				if (value != this.keyboardSound)
				{
					this.keyboardSound = value;
					modified = true;				
				}
			}
		}
		
		#endregion
	}

	/// <summary>
	/// Ringtone info.
	/// </summary>
	public class RingtoneInfo
	{
		/// <summary>
		/// FileName is the key of the entry in the Ringtones dictionary.
		/// </summary>
		public string FileName;
		public string GUID;
		public string Name;
		public long PID;
		public bool ProtectedContent;
		public double Duration;

		/// <summary>
		/// Load ringtone info from itunes_control
		/// </summary>
		/// <returns>The file.</returns>
		/// <param name="filePath">File path.</param>
		public static IEnumerable<RingtoneInfo> FromFile (string filePath)
		{
			// A missing file yields an empty sequence instead of throwing. The file stays open
			// until enumeration ends or is disposed.
			if (File.Exists (filePath))
			{
				using (var stream = File.OpenRead (filePath))
				{
					var dict = NSDictionary.FromStream (stream, NSPropertyListFormat.Binary).TryGetValue ("Ringtones", (NSDictionary)null);
					if (dict != null && dict.Count > 0)
					{
						foreach (var entry in dict)
						{
							RingtoneInfo info = new RingtoneInfo ();
							info.FileName = entry.Key;
							var ringtone = entry.Value as NSDictionary;
							info.PID = ringtone.TryGetValue ("PID", (long)0);
							// "Total Time" is in milliseconds; 30500 gives a Duration of 30.5
							// seconds.
							info.Duration = ringtone.TryGetValue ("Total Time", 0) / 1000.0;
							info.GUID = ringtone.TryGetValue ("GUID", "");
							info.Name = ringtone.TryGetValue ("Name", "");
							info.ProtectedContent = ringtone.TryGetValue ("Protected Content", false);
							yield return info;
						}
					}
				}
			}
		}

	}
}
