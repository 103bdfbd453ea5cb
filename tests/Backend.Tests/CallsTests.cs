using System;
using System.IO;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
	public class CallsTests
	{
		static void Exec(string path, string sql)
		{
			using (var db = new SqliteHelper(path))
				db.ExecuteNonQuery(sql);
		}

		/// <summary>
		/// Local time in the machine's zone, so the expected lines follow whatever zone the tests
		/// run in.
		/// </summary>
		static string Local1970(long seconds)
		{
			return DateTimeUtils.DateTimeFrom1970(seconds).ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// The call history of an iOS 7 backup, its schema made by CallLogDB7: an answered and a
		/// missed incoming call (flags 4), an answered and an unanswered outgoing one (flags 5).
		/// </summary>
		static string MakeCallHistory7(TestBackup backup)
		{
			string path = backup.FilePath("WirelessDomain", "Library/CallHistory/call_history.db");
			// Opening and disposing at once leaves only the store that GetDB makes, ready for the
			// inserts below.
			using (CallLogDB.GetDB(new Version(7, 1), path, true)) { }
			// Duration 0 separates a missed incoming call from an answered one, and an unanswered
			// outgoing call from an answered one.
			Exec(path, @"INSERT INTO call (address, date, duration, flags, read) VALUES
 ('+15550100', 1600000000, 61, 4, 1), ('+15550101', 1600000100, 0, 4, 0), ('+15550102', 1600000200, 30, 5, 1), ('+15550103', 1600000300, 0, 5, 0)");
			return path;
		}

		[Fact]
		public void CallsReadsAnIOS7History()
		{
			using (var backup = new TestBackup("7.1.2"))
			{
				MakeCallHistory7(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "calls", backup.Dir));
				// Lines are split on '\n' alone; TrimEnd drops any '\r' before exact comparisons.
				var lines = output.Trim().Split('\n');
				Assert.Equal(4, lines.Length);
				Assert.Equal("call 1: +15550100, name , " + Local1970(1600000000) + ", 61s, incoming, phone, , read", lines[0].TrimEnd());
				Assert.Contains("+15550101, name , " + Local1970(1600000100) + ", 0s, missed, phone", lines[1]);
				Assert.Contains("30s, outgoing", lines[2]);
				Assert.Contains("0s, not answered", lines[3]);
			}
		}

		[Fact]
		public void CallsReadsAnIOS12HistoryWithDeletedHandles()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string path = backup.FilePath("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata");
				using (CallLogDB.GetDB(new Version(12, 4), path, true)) { }
				double date = new DateTime(2020, 6, 15, 12, 0, 0, DateTimeKind.Utc).ToEpoch2001();
				// Row 1 is a FaceTime call with ZORIGINATED 1 and prints as outgoing. Its location
				// placeholder does not appear in the line. Row 2 is not originated, has duration 0
				// and prints as missed. Handle 2 is linked to no call, so it prints as a deleted
				// handle.
				Exec(path, @"INSERT INTO ZCALLRECORD (Z_PK, Z_ENT, Z_OPT, ZCALLTYPE, ZORIGINATED, ZDATE, ZDURATION, ZADDRESS, ZREAD, ZLOCATION, ZSERVICE_PROVIDER, ZUNIQUE_ID) VALUES
 (1, 2, 1, 8, 1, " + date.ToString(System.Globalization.CultureInfo.InvariantCulture) + @", 12, 'bob@example.com', 1, '<<RecentsNumberLocationNotFound>>', 'com.apple.FaceTime', 'U1'),
 (2, 2, 1, 1, 0, " + date.ToString(System.Globalization.CultureInfo.InvariantCulture) + @", 0, '+15550100', 0, 'Berlin', 'com.apple.Telephony', 'U2');
INSERT INTO ZHANDLE (Z_PK, Z_ENT, Z_OPT, ZTYPE, ZNORMALIZEDVALUE, ZVALUE) VALUES (1, 3, 1, 2, '+15550100', '+15550100'), (2, 3, 1, 8, '+15550199', '+15550199');
INSERT INTO Z_2REMOTEPARTICIPANTHANDLES VALUES (2, 1);");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "calls", backup.Dir));
				var lines = output.Trim().Split('\n');
				Assert.Equal(3, lines.Length);
				string local = DateTimeUtils.DateTimeFrom2001(date).ToString("yyyy-MM-dd HH:mm:ss");
				Assert.Equal("call 1: bob@example.com, name , " + local + ", 12s, outgoing, facetime, com.apple.FaceTime, read", lines[0].TrimEnd());
				Assert.Equal("call 2: +15550100, name , " + local + ", 0s, missed, phone, com.apple.Telephony", lines[1].TrimEnd());
				Assert.Equal("deleted handle: +15550199, facetime", lines[2].TrimEnd());
			}
		}

		[Fact]
		public void AndroidCallsReadsMillisecondDatesAndDeletedRows()
		{
			using (var folder = new TestBackup())
			{
				string path = folder.Local("calllog.db");
				// Dates are in milliseconds: 1600000000123 prints as second 1600000000, the 123 ms
				// dropped. Type 2 with duration 0 prints as not answered, and isdeleted 1 adds ",
				// deleted".
				Exec(path, @"CREATE TABLE calls (_id INTEGER PRIMARY KEY, number TEXT, date INTEGER, duration INTEGER, type INTEGER, name TEXT, isdeleted INTEGER);
INSERT INTO calls VALUES (1, '+15550100', 1600000000123, 42, 2, 'Anna', 0), (2, '+15550101', 1600000100000, 0, 2, NULL, 1), (3, '+15550102', 1600000200000, 0, 5, NULL, 0);");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "android-calls", path));
				var lines = output.Trim().Split('\n');
				Assert.Equal(3, lines.Length);
				Assert.Equal("call 1: +15550100, name Anna, " + Local1970(1600000000) + ", 42s, outgoing", lines[0].TrimEnd());
				Assert.Equal("call 2: +15550101, name , " + Local1970(1600000100) + ", 0s, not answered, deleted", lines[1].TrimEnd());
				Assert.Contains("0s, blocked", lines[2]);
			}
		}

		/// <summary>
		/// The same iOS 7 history is restored into the 8.4 and the 12.4 store layouts.
		/// </summary>
		[Theory]
		[InlineData("8.4")]
		[InlineData("12.4")]
		public void RestoreCallsCopiesIntoANewHistory(string version)
		{
			using (var from = new TestBackup("7.1.2"))
			using (var to = new TestBackup(version))
			{
				MakeCallHistory7(from);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "calls", from.Dir, to.Dir));
				Assert.Equal("restored 4 of 4 calls", output.Trim());
				Assert.Equal(0, TestBackup.Run(out output, "calls", to.Dir));
				var lines = output.Trim().Split('\n');
				Assert.Equal(4, lines.Length);
				Assert.StartsWith("call 1: +15550100, name , " + Local1970(1600000000) + ", 61s, incoming, phone, ", lines[0]);
				Assert.EndsWith(", read", lines[0].TrimEnd());
				Assert.Contains("+15550101, name , " + Local1970(1600000100) + ", 0s, missed", lines[1]);
			}
		}

		[Fact]
		public void RestoreCallsIntoIOS7StoresEachDirection()
		{
			using (var from = new TestBackup("7.1.2"))
			using (var to = new TestBackup("7.1.2"))
			{
				MakeCallHistory7(from);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "calls", from.Dir, to.Dir));
				using (var db = new SqliteHelper(to.FilePath("WirelessDomain", "Library/CallHistory/call_history.db")))
					Assert.Equal("4,4,5,5", db.ExecuteStringScalar("select group_concat(flags) from (select flags from call order by ROWID)"));
			}
		}

		[Fact]
		public void RestoreCallsStoresTheInstantInANonUtcZone()
		{
			string zone = Environment.GetEnvironmentVariable("TZ");
			// A zone with a half-hour offset would show any local/UTC mix-up in the stored value.
			// The cache is cleared so the new TZ takes effect, and both are put back in finally.
			Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
			TimeZoneInfo.ClearCachedData();
			try
			{
				using (var from = new TestBackup("7.1.2"))
				using (var to = new TestBackup("12.4"))
				{
					MakeCallHistory7(from);
					string output;
					Assert.Equal(0, TestBackup.Run(out output, "restore", "calls", from.Dir, to.Dir));
					using (var db = new SqliteHelper(to.FilePath("HomeDomain", "Library/CallHistoryDB/CallHistory.storedata")))
						Assert.Equal(1600000000 - 978307200, db.ExecuteInt64Scalar("select cast(ZDATE as integer) from ZCALLRECORD order by Z_PK limit 1"));
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void RestoreCallsFromABackupWithoutHistoryLeavesTheTargetAlone()
		{
			using (var from = new TestBackup("12.4"))
			using (var to = new TestBackup("12.4"))
			{
				string output;
				Assert.Equal(1, TestBackup.Run(out output, "restore", "calls", from.Dir, to.Dir));
				// After the failed restore (exit 1) the target holds only its Info.plist, so
				// nothing was created.
				Assert.Equal(new[] { Path.Combine(to.Dir, "Info.plist") }, Directory.GetFiles(to.Dir, "*", SearchOption.AllDirectories));
			}
		}

		[Fact]
		public void AddedCallTakesItsNewRowId()
		{
			using (var folder = new TestBackup())
			using (var db = CallLogDB.GetDB(new Version(7, 1), folder.Local("call_history.db"), true))
			{
				var calls = new DataItemList<IOSCallItem, ICallItem>();
				for (int i = 0; i < 2; i++)
				{
					var call = new IOSCallItem { Number = "+1555010" + i, Time = DateTime.Now, CallType = CallType.Incoming };
					calls.Add(call);
					// Each insert reports one row, and the item takes its new row id: 1, then 2.
					Assert.Equal(1, db.UpdateCallItem(call, "us"));
					Assert.Equal(i + 1, call.Id);
				}
			}
		}
	}
}
