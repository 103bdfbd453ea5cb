using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using ZALRELIN.Common.Data;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Reads call history from an Android call-log SQLite table; with recoverOnly set, only rows
	/// flagged deleted are returned.
	/// </summary>
	internal class AndroidCalllogDB: IAndroidCalllogDB
	{
		class call
		{			
			public enum CallLogType : int {
				Unknown = 0,
				IncomingCall = 1,
				OutgoingCall = 2,
				IncomingMissed = 3,
				VoiceMail = 4,
				Unsaved = 5
			}
			
			[Obfuscation]
			public int _id;
			[Obfuscation]
			public string number;
			[Obfuscation]
			public long date;
			[Obfuscation]
			public int duration;
			[Obfuscation]
			public CallLogType type;
			[Obfuscation]
			public string name;
			[Obfuscation]
			public bool isdeleted;
			
			/// <summary>
			/// Only an outgoing call with duration above zero counts as Outgoing, otherwise
			/// Rejected. Voicemail and unknown types map to Missed. Date is read as milliseconds
			/// since 1970.
			/// </summary>
			public void Fill(BaseCalllogRecord record)
			{
				record.IsRecovered = isdeleted;
				record.id = _id;
				record.number = System.StringUtils.TrimAfter(number, '\0');
				record.contactName = System.StringUtils.TrimAfter(name, '\0');
				record.time = System.DateTimeUtils.DateTimeFrom1970M(date);
				record.duration = TimeSpan.FromSeconds(duration);
				switch(type)
				{
					case CallLogType.IncomingCall: record.calltype = CallType.Incoming; break;
					case CallLogType.IncomingMissed: record.calltype = CallType.Missed; break;
					case CallLogType.OutgoingCall: record.calltype = duration > 0 ? CallType.Outgoing : CallType.Rejected; break;
					case CallLogType.Unsaved: record.calltype = CallType.Blocked;break; // "unsaved" is a sort of device black list
					case CallLogType.VoiceMail: record.calltype = CallType.Missed; break;
					default: record.calltype = CallType.Missed;break;
				}
			}
		}				
		
		string dbPath;
		SqliteHelper helper;
		bool recoverOnly;
		string tableName; // Table "call"
		public AndroidCalllogDB(string dbPath, string tableName, bool recoverOnly)
		{
			this.dbPath = dbPath;
			this.tableName = tableName;
			this.recoverOnly = recoverOnly;
			this.helper = new SqliteHelper(dbPath);
		}

		#region IDisposable Support
		public void Dispose ()
		{
			this.helper.Dispose ();
		}
		#endregion
		
		public bool Exists => System.IO.File.Exists(dbPath);
		
		#region IAndroidCalllogDB Members		
		public int Count {
			get 
			{
				return helper.ExecuteIntScalar(string.Format("select count(*) from {0}", tableName));
			}
		}
		
		public IEnumerable<BaseCalllogRecord> GetItems()
		{
			// Rows with the same number, date, duration and type are merged. min(isdeleted) keeps
			// a call marked recovered only when every copy of it is deleted.
			var sql = string.Format("select _id, min(isdeleted) as isdeleted, number, name, date, duration, type from {0}", tableName);
			if(recoverOnly)
			{
				sql += " where isdeleted";
			}
			sql += " group by number,date,duration,type";
			foreach(var call in helper.ExecuteDataReader<call>(sql))
			{
				var record = new BaseCalllogRecord();
				call.Fill(record);
				// Every row returned in recover-only mode is flagged recovered.
				if(recoverOnly)
					record.IsRecovered = true;
				yield return record;
			}
		}
		#endregion
	}
}
