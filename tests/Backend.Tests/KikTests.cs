using System;
using System.Data.SQLite;
using System.IO;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class KikTests
	{
		/// <summary>
		/// The app-group domain holds both the database and the attachment property lists.
		/// </summary>
		const string Domain = "AppDomainGroup-group.com.kik.chat";

		static string Date(double seconds)
		{
			// Kik times are seconds from 2001-01-01 UTC, and the output prints them in UTC. The
			// account login time is different.
			return new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss");
		}

		static void SavePlist(TestBackup backup, string fileId, NSDictionary plist)
		{
			// These property lists are addressed by backup file id, not by domain and path.
			string path = backup.Storage.GetBackupFilePath(fileId);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			plist.Save(path, NSPropertyListFormat.Binary);
		}

		/// <summary>A keyed archive of a dictionary whose keys are the group's member JIDs.</summary>
		static byte[] Members(params string[] jids)
		{
			var archive = new NSDictionary();
			archive["$archiver"] = "NSKeyedArchiver";
			archive.AddDict("$top")["root"] = new NSUID(1);
			// "$null" takes index 0, so the dictionary added next sits at index 1, the index the
			// root UID points to.
			NSArray objects = archive.AddArray("$objects", "$null");
			NSDictionary dict = objects.AddDict();
			// The class description is appended after the dictionary and referenced by its UID.
			dict["$class"] = new NSUID(objects.Add(new NSDictionary { { "$classname", "NSDictionary" } }));
			NSArray keys = dict.AddArray("NS.keys");
			NSArray values = dict.AddArray("NS.objects");
			foreach (string jid in jids)
			{
				keys.Add(new NSUID(objects.Add(jid)));
				// Every key and value is a separate archived object referenced by UID. The value 1
				// is only a placeholder next to the member JID.
				values.Add(new NSUID(objects.Add(1)));
			}
			return archive.GetBytes(NSPropertyListFormat.Binary);
		}

		/// <summary>
		/// The account's two property lists and its kik.sqlite with chat entity 7 and message entity
		/// 8: a one-to-one chat with two messages (one with an attachment) and a group chat with a
		/// system message. schemaVersion is set last.
		/// </summary>
		static string WriteKik(TestBackup backup, int schemaVersion)
		{
			SavePlist(backup, "2210c77048cee3a939ad5f281f4754e7caafea9e", new NSDictionary { { "lastUsedUsername", "bob" } });
			SavePlist(backup, "43b56e105817676afa778cf3bf17bb611d02c728", new NSDictionary
			{
				{ "acc1:username", "bob" }, { "acc1:email", "bob@example.com" }, { "acc1:phoneNumber", "+15550001" },
				{ "acc1:firstName", "Bob" }, { "acc1:lastName", "Smith" }, { "acc1:loginTime", 1600000000.0 },
			});
			string db = backup.FilePath(Domain, "cores/private/acc1/kik.sqlite");
			using (var helper = new SqliteHelper(db))
			{
				// Entity numbers 7 and 8 in Z_PRIMARYKEY must match the join table Z_7MESSAGES and
				// its columns Z_7CHAT and Z_8MESSAGES. Changing one means renaming the other.
				helper.ExecuteNonQuery(new[]
				{
					"CREATE TABLE Z_PRIMARYKEY(Z_ENT INTEGER, Z_NAME TEXT, Z_SUPER INTEGER, Z_MAX INTEGER)",
					"insert into Z_PRIMARYKEY values(7, 'KikChat', 0, 2), (8, 'KikMessage', 0, 3)",
					"CREATE TABLE ZKIKUSER(Z_PK INTEGER PRIMARY KEY, ZJID TEXT, ZDISPLAYNAME TEXT, ZGROUPPERMISSIONS BLOB)",
					"CREATE TABLE ZKIKCHAT(Z_PK INTEGER PRIMARY KEY, ZFLAGS INTEGER, ZLASTMESSAGE INTEGER, ZUSER INTEGER, ZDATEUPDATED TIMESTAMP)",
					"insert into ZKIKCHAT values(1, 0, 2, 1, 200.0), (2, 0, 3, 2, 100.0)",
					"CREATE TABLE ZKIKMESSAGE(Z_PK INTEGER PRIMARY KEY, ZINTERNALID INTEGER, ZSTATE INTEGER, ZSYSTEMSTATE INTEGER, ZTYPE INTEGER, ZUSER INTEGER, ZRECEIVEDTIMESTAMP TIMESTAMP, ZTIMESTAMP TIMESTAMP, ZBODY TEXT, ZSTANZAID TEXT)",
					"insert into ZKIKMESSAGE values(1, 0, 1, 1, 2, 1, 10.0, 10.0, 'hi bob', 's1'), (2, 0, 2, 0, 1, NULL, 20.0, 20.0, 'look', 's2'), (3, 0, 0, 0, 3, NULL, 30.0, 30.0, 'Carol joined', 's3')",
					"CREATE TABLE Z_7MESSAGES(Z_7CHAT INTEGER, Z_8MESSAGES INTEGER)",
					"insert into Z_7MESSAGES values(1, 1), (1, 2), (2, 3)",
					"CREATE TABLE ZKIKATTACHMENT(Z_PK INTEGER PRIMARY KEY, ZMESSAGE INTEGER, ZFLAGS INTEGER, ZRETRYCOUNT INTEGER, ZSTATE INTEGER, ZTYPE INTEGER, ZTIMESTAMP TIMESTAMP, ZCONTENT TEXT)",
					"insert into ZKIKATTACHMENT values(1, 2, 0, 0, 0, 0, 20.0, 'att-1')",
					"CREATE TABLE ZKIKMESSAGEEXTRA(ZMESSAGE INTEGER)",
					"CREATE TABLE ZKIKCHATEXTRA(ZCHAT INTEGER)",
					"insert into ZKIKCHATEXTRA values(1), (2)",
					"CREATE TABLE ZKIKATTACHMENTEXTRA(ZATTACHMENT INTEGER)",
					"CREATE TABLE ZKIKPUBLICGROUPS(Z_PK INTEGER)",
					"CREATE TABLE ZKIKATTRIBUTION(Z_PK INTEGER)",
				});
				helper.ExecuteNonQuery("insert into ZKIKUSER values(1, 'alice@talk.kik.com', 'Alice', NULL), (2, 'team@groups.kik.com', 'Team', @members), (3, 'carol@talk.kik.com', 'Carol', NULL)",
					new SQLiteParameter("@members", Members("alice@talk.kik.com", "carol@talk.kik.com", "nobody@talk.kik.com")));
				// Creating a table bumps SQLite's schema_version, so it is set after every table
				// exists.
				helper.ExecuteNonQuery("PRAGMA schema_version = " + schemaVersion);
			}
			// The attachment list is named by the attachment's ZCONTENT, 'att-1'. The name and
			// size come from its "string" entries.
			var info = new NSDictionary { { "id", "att-1" } };
			NSArray strings = info.AddArray("string");
			strings.Add(new NSDictionary { { "name", "file-name" }, { "value", "photo.jpg" } });
			strings.Add(new NSDictionary { { "name", "file-size" }, { "value", "2048" } });
			info.Save(backup.FilePath(Domain, "cores/private/acc1/attachments/att-1"), NSPropertyListFormat.Xml);
			return db;
		}

		/// <summary>
		/// loginTime is Unix seconds printed in local time, unlike message times.
		/// </summary>
		static readonly string Account = "account: bob bob@example.com +15550001 Bob Smith "
			+ new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(1600000000).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

		[Fact]
		public void KikPrintsAccountChatsMessagesAndAttachments()
		{
			using (var backup = new TestBackup("12.4"))
			{
				WriteKik(backup, 60);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "kik", backup.Dir));
				// A message with NULL ZUSER is printed as sent with "-" for the sender. The
				// image/jpeg type goes with the file name photo.jpg.
				Assert.Equal(new[]
				{
					Account,
					"chat: 1 \"Alice\" members=alice@talk.kik.com messages=2",
					"message: " + Date(10) + " received alice@talk.kik.com hi bob",
					"message: " + Date(20) + " sent - look",
					"attachment: photo.jpg image/jpeg 2048",
					"chat: 2 \"Team\" members=team@groups.kik.com,alice@talk.kik.com,carol@talk.kik.com messages=1",
					"message: " + Date(30) + " received - Carol joined",
				}, TestBackup.Lines(output));
			}
		}

		[Fact]
		public void DeleteKikRemovesTheChatsMessagesAndAttachments()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string db = WriteKik(backup, 60);
				string output;
				int code = TestBackup.Run(out output, "delete", "kik", backup.Dir, "1");
				Assert.Equal("deleted kik chat 1", output.Trim());
				Assert.Equal(0, code);
				Assert.Equal(0, TestBackup.Run(out output, "kik", backup.Dir));
				Assert.DoesNotContain(TestBackup.Lines(output), l => l.StartsWith("chat: 1 "));
				Assert.DoesNotContain("attachment: photo.jpg image/jpeg 2048", TestBackup.Lines(output));
				Assert.Contains("message: " + Date(30) + " received - Carol joined", TestBackup.Lines(output));
				using (var helper = new SqliteHelper(db))
				{
					// Chat 1's two messages and its attachment are gone. Only message 3 is left,
					// giving a total of 1.
					Assert.Equal(1, helper.ExecuteIntScalar("select count(*) from ZKIKMESSAGE") + helper.ExecuteIntScalar("select count(*) from ZKIKATTACHMENT"));
					Assert.Equal(2, helper.ExecuteIntScalar("select ZCHAT from ZKIKCHATEXTRA"));
				}

				// An unknown chat id exits with 1 and a message.
				Assert.Equal(1, TestBackup.Run(out output, "delete", "kik", backup.Dir, "9"));
				Assert.Equal("delete kik: no chat 9", output.Trim());
			}
		}

		[Fact]
		public void ClearKikEmptiesTheStore()
		{
			using (var backup = new TestBackup("12.4"))
			{
				WriteKik(backup, 60);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "clear", "kik", backup.Dir));
				Assert.Equal("cleared kik", output.Trim());
				Assert.Equal(0, TestBackup.Run(out output, "kik", backup.Dir));
				// Clearing removes the chats but the account line stays.
				Assert.Equal(new[] { Account }, TestBackup.Lines(output));
			}
		}

		[Fact]
		public void KikReadsNoChatsBelowSchemaVersion50AndNeedsAnAccount()
		{
			using (var backup = new TestBackup("12.4"))
			{
				// Below schema version 50 no chats are read, yet the account still prints and the
				// exit code is 0.
				WriteKik(backup, 49);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "kik", backup.Dir));
				Assert.Equal(new[] { Account }, TestBackup.Lines(output));

				// No "acc1:username" equals "someone", so no account is found and the run exits
				// with 1.
				SavePlist(backup, "2210c77048cee3a939ad5f281f4754e7caafea9e", new NSDictionary { { "lastUsedUsername", "someone" } });
				Assert.Equal(1, TestBackup.Run(out output, "kik", backup.Dir));
				Assert.Equal("kik: no Kik data in " + backup.Dir, output.Trim());
			}
		}
	}
}
