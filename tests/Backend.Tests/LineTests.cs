using System;
using System.IO;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class LineTests
	{
		/// <summary>
		/// The account property list is addressed by backup file id.
		/// </summary>
		const string PrefsFileId = "57d414db0dcad3bdb4b651f0684b483343854064";

		static string Date(long milliseconds)
		{
			// Line times are milliseconds since 1970, printed in local time.
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// The account property list naming mid u0 and its Line.sqlite: a one-to-one chat with
		/// Alice (a received text and a sent image) and a group chat named by ZGROUP, where Carol,
		/// who has no address-book name, wrote.
		/// </summary>
		static string WriteLine(TestBackup backup)
		{
			string prefs = backup.Storage.GetBackupFilePath(PrefsFileId);
			Directory.CreateDirectory(Path.GetDirectoryName(prefs));
			// The mid u0 selects the P_u0 store folder used in both database and attachment paths.
			new NSDictionary { { "mid", "u0" } }.Save(prefs, NSPropertyListFormat.Binary);
			string db = backup.FilePath("AppDomainGroup-group.com.linecorp.line", "Library/Application Support/PrivateStore/P_u0/Messages/Line.sqlite");
			using (var helper = new SqliteHelper(db))
			{
				helper.ExecuteNonQuery(new[]
				{
					"CREATE TABLE ZCHAT(Z_PK INTEGER PRIMARY KEY, ZTYPE INTEGER, ZUNREAD INTEGER, ZLASTMESSAGE VARCHAR, ZLASTUPDATED TIMESTAMP, ZMID VARCHAR)",
					"CREATE TABLE ZUSER(Z_PK INTEGER PRIMARY KEY, ZMID VARCHAR, ZNAME VARCHAR, ZADDRESSBOOKNAME VARCHAR)",
					"CREATE TABLE ZGROUP(Z_PK INTEGER PRIMARY KEY, ZID VARCHAR, ZNAME VARCHAR, ZCREATEDTIME TIMESTAMP)",
					"CREATE TABLE ZMESSAGE(Z_PK INTEGER PRIMARY KEY, ZCHAT INTEGER, ZSENDER INTEGER, ZCONTENTTYPE INTEGER, ZREADCOUNT INTEGER, ZSENDSTATUS INTEGER, ZTIMESTAMP INTEGER, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZID VARCHAR, ZMESSAGETYPE VARCHAR, ZTEXT VARCHAR, ZCONTENTMETADATA BLOB)",
					"CREATE TABLE ZMESSAGEMETADATA(Z_PK INTEGER PRIMARY KEY, ZMESSAGE INTEGER)",
					"CREATE TABLE ZCHATMETADATA(Z_PK INTEGER PRIMARY KEY, ZCHAT INTEGER)",
					"insert into ZCHAT values(1, 0, 0, 'look', 600000000, 'u1'), (2, 2, 1, 'hello team', 600000100, 'c9')",
					"insert into ZUSER values(1, 'u1', 'Alice', 'Alice A.'), (2, 'u2', 'Carol', NULL)",
					"insert into ZGROUP values(1, 'c9', 'Team', 590000000)",
					"insert into ZMESSAGE(Z_PK, ZCHAT, ZSENDER, ZCONTENTTYPE, ZSENDSTATUS, ZTIMESTAMP, ZID, ZTEXT) values(1, 1, 1, 0, 0, 1600000000000, '100', 'hi bob'), (2, 1, NULL, 1, 0, 1600000100000, '101', NULL), (3, 2, 2, 0, 0, 1600000200000, '102', 'hello team')",
					"insert into ZMESSAGEMETADATA values(1, 1), (2, 2), (3, 3)",
					"insert into ZCHATMETADATA values(1, 1), (2, 2)",
				});
			}
			return db;
		}

		[Fact]
		public void LinePrintsChatsMessagesAndAttachments()
		{
			using (var backup = new TestBackup("12.1"))
			{
				WriteLine(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "line", backup.Dir));
				// Attachments are looked up in the app domain, not the group domain, as Message
				// Attachments/<chat mid>/<message ZID>.jpg. The expected path is worked out
				// through the same storage so the file ids agree.
				string localPath = backup.Storage.GetBackupFilePath(backup.Storage.GetBackupFileId("AppDomain-jp.naver.line",
					"Library/Application Support/PrivateStore/P_u0/Message Attachments/u1/101.jpg"));
				// Carol has no address-book name, so that field is empty. The sent image has no
				// sender and no text, so those fields are empty too.
				Assert.Equal(new[]
				{
					"chat 2 | c9 | Team | group | messages: 1",
					"  message 3 | " + Date(1600000200000) + " | received | u2 |  | hello team",
					"chat 1 | u1 | Alice | single | messages: 2",
					"  message 1 | " + Date(1600000000000) + " | received | u1 | Alice A. | hi bob",
					"  message 2 | " + Date(1600000100000) + " | sent |  |  | ",
					"    attachment 101.jpg | " + MediaType.Image + " | 0 | " + localPath,
				}, TestBackup.Lines(output));
			}
		}

		[Fact]
		public void DeleteLineRemovesTheChatAndItsMessages()
		{
			using (var backup = new TestBackup("12.1"))
			{
				string db = WriteLine(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "delete", "line", backup.Dir, "1"));
				Assert.Equal("deleted chat 1", output.Trim());
				TestBackup.Run(out output, "line", backup.Dir);
				// Only the group chat is left after chat 1 is deleted.
				Assert.Equal(new[] { "chat 2 | c9 | Team | group | messages: 1" }, Array.FindAll(TestBackup.Lines(output), l => l.StartsWith("chat ")));
				using (var helper = new SqliteHelper(db))
				{
					// Chat 1's two messages and their metadata rows are gone, and one of each
					// remains.
					Assert.Equal(1, helper.ExecuteIntScalar("select count(*) from ZMESSAGE"));
					Assert.Equal(1, helper.ExecuteIntScalar("select count(*) from ZMESSAGEMETADATA"));
					Assert.Equal(1, helper.ExecuteIntScalar("select count(*) from ZCHATMETADATA"));
				}
				// An unknown chat id exits with 1.
				Assert.Equal(1, TestBackup.Run(out output, "delete", "line", backup.Dir, "7"));
			}
		}

		[Fact]
		public void ClearLineEmptiesTheStore()
		{
			using (var backup = new TestBackup("12.1"))
			{
				string db = WriteLine(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "clear", "line", backup.Dir));
				Assert.Equal("cleared line", output.Trim());
				TestBackup.Run(out output, "line", backup.Dir);
				// After clearing, the listing prints nothing at all.
				Assert.Equal("", output.Trim());
				using (var helper = new SqliteHelper(db))
				{
					foreach (var table in new[] { "ZMESSAGE", "ZMESSAGEMETADATA", "ZCHAT", "ZCHATMETADATA", "ZGROUP" })
						Assert.Equal(0, helper.ExecuteIntScalar("select count(*) from " + table));
				}
			}
		}

		[Fact]
		public void LineWithoutAccountSaysSo()
		{
			using (var backup = new TestBackup("12.1"))
			{
				string output;
				// With no account property list, the run exits with 1.
				Assert.Equal(1, TestBackup.Run(out output, "line", backup.Dir));
				Assert.StartsWith("line: no Line database", output);
			}
		}
	}
}
