/*
 * Tests reading and restoring SMS stores through the command-line runner and the store classes
 * directly. Fixture stores are made by an SMSDB class in create mode, or by raw CREATE TABLE
 * statements for the iOS 4 and Android layouts. Rows are then inserted through SqliteHelper, and
 * the "sms", "restore sms" and "android-sms" commands are run with TestBackup.Run. The tests
 * compare the printed lines, often exactly and in order. Expected times are computed at run time
 * with DateTimeUtils instead of being written out, so the tests hold in any machine zone. Two
 * tests call UpdateThread on SMSDB4, SMSDB5 and SMSDB6 directly and check the rows it writes.
 */
using System;
using System.IO;
using System.Linq;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.SMS;
using Xunit;

namespace ZALRELIN.Tests
{
	public class SmsTests
	{
		/// <summary>
		/// The photo's path inside the backup: the attachment row stores it under "~/" in the
		/// HomeDomain store, while the file itself is written under MediaDomain, where the reader
		/// must find it.
		/// </summary>
		const string SmsDomain = "HomeDomain";
		const string SmsDbPath = "Library/SMS/sms.db";
		const string PhotoPath = "Library/SMS/Attachments/ab/11/A1/photo.jpg";

		/// <summary>
		/// Runs each statement in the given order over one SqliteHelper connection, which is
		/// disposed once the last statement has run.
		/// </summary>
		static void Sql(string path, params string[] sqls)
		{
			using (var helper = new SqliteHelper(path))
				helper.ExecuteNonQuery(sqls);
		}

		/// <summary>
		/// Formats seconds since 1970 through DateTimeFrom1970, the form the output uses for iOS 4
		/// and 5 SMS dates and for Android MMS dates.
		/// </summary>
		static string Local1970(long seconds)
		{
			return DateTimeUtils.DateTimeFrom1970(seconds).ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// An iOS 13 backup whose store SMSDB6 creates: one SMS chat with a received text and a
		/// sent photo whose file is in the backup; dates in nanoseconds since 2001, as iOS 11+ keep them.
		/// </summary>
		static TestBackup IOS13Backup()
		{
			var backup = new TestBackup("13.0");
			string path = backup.FilePath(SmsDomain, SmsDbPath);
			// Creating and disposing the store lays down the schema that the inserts below rely
			// on.
			new SMSDB6(path, new Version(13, 0), true).Dispose();
			// Dates are nanoseconds since 2001, so message 2 at 600000060000000000 is 600000060
			// seconds, one minute after message 1; its text char(65532) is U+FFFC, which the
			// output prints as is.
			Sql(path,
				"INSERT INTO handle (ROWID, id, country, service) VALUES (1, '+15550100', 'us', 'SMS')",
				"INSERT INTO chat (ROWID, guid, style, chat_identifier, service_name) VALUES (1, 'SMS;-;+15550100', 45, '+15550100', 'SMS')",
				"INSERT INTO chat_handle_join VALUES (1, 1)",
				"INSERT INTO message (ROWID, guid, text, handle_id, service, date, is_from_me, is_sent, is_read) VALUES (1, 'M1', 'Hello', 1, 'SMS', 600000000000000000, 0, 0, 1)",
				"INSERT INTO message (ROWID, guid, text, handle_id, service, date, is_from_me, is_sent) VALUES (2, 'M2', char(65532), 1, 'SMS', 600000060000000000, 1, 1)",
				"INSERT INTO chat_message_join (chat_id, message_id) VALUES (1, 1), (1, 2)",
				"INSERT INTO attachment (ROWID, guid, original_guid, filename, mime_type, transfer_name) VALUES (1, 'A1', 'A1', '~/" + PhotoPath + "', 'image/jpeg', 'photo.jpg')",
				"INSERT INTO message_attachment_join VALUES (2, 1)");
			// Five bytes, so the printed size and the file's length can both be checked against 5.
			File.WriteAllBytes(backup.FilePath("MediaDomain", PhotoPath), new byte[] { 1, 2, 3, 4, 5 });
			return backup;
		}

		/// <summary>
		/// Checks the full output of one chat with a received text, a sent photo and that photo's
		/// file, line by line; thread and message ids are matched with \d+ so that a restored store
		/// may renumber them.
		/// </summary>
		static void AssertIOS13Messages(TestBackup backup)
		{
			string output;
			Assert.Equal(0, TestBackup.Run(out output, "sms", backup.Dir));
			// Splitting on the platform newline with RemoveEmptyEntries gives exactly the printed
			// lines, which are then checked by index.
			var lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal("threads 1, messages 2", lines[0]);
			Assert.Matches(@"^thread \d+: \+15550100, numbers \+15550100, names , chat name , messages 2$", lines[1]);
			// The stored 600000000000000000 must print as the time 600000000 seconds after 2001.
			Assert.Matches(@"^  message \d+: " + DateTimeUtils.DateTimeFrom2001(600000000).ToString("yyyy-MM-dd HH:mm:ss") + @", received, \+15550100, SMS: Hello$", lines[2]);
			Assert.Matches(@"^  message \d+: " + DateTimeUtils.DateTimeFrom2001(600000060).ToString("yyyy-MM-dd HH:mm:ss") + @", sent, \+15550100, SMS: \uFFFC$", lines[3]);
			// The attachment must be resolved to the backup's own file for MediaDomain plus
			// PhotoPath, not printed as the "~/" path stored in the row.
			string file = backup.Storage.GetBackupFilePath(backup.Storage.GetBackupFileId("MediaDomain", PhotoPath));
			Assert.Equal("    attachment photo.jpg, image/jpeg, 5 bytes, " + file, lines[4]);
			Assert.Equal(5, new FileInfo(file).Length);
			// Exactly five lines: nothing is printed beyond the summary, the thread, its two
			// messages and the one attachment.
			Assert.Equal(5, lines.Length);
		}

		[Fact]
		public void SmsReadsIOS6AndLaterStore()
		{
			using (var backup = IOS13Backup())
				AssertIOS13Messages(backup);
		}

		/// <summary>
		/// Reading a store whose chat table is damaged leaves the file as it was (it was deleted).
		/// </summary>
		[Fact]
		public void SmsLeavesADamagedStoreInPlace()
		{
			using (var backup = IOS13Backup())
			{
				string path = backup.FilePath(SmsDomain, SmsDbPath);
				// Page size and the root page of the chat table are read before the damage, since
				// afterwards the store can no longer answer them.
				int page, root;
				using (var helper = new SqliteHelper(path))
				{
					page = helper.ExecuteIntScalar("pragma page_size");
					root = helper.ExecuteIntScalar("select rootpage from sqlite_master where name = 'chat'");
				}
				byte[] data = File.ReadAllBytes(path);
				// Page numbers start at 1, so the root page starts at byte (root - 1) * page; with
				// a page size of 4096 and root 3, bytes 8192 to 12287 become 0xff.
				for (int i = 0; i < page; i++)
					data[(root - 1) * page + i] = 0xff;
				File.WriteAllBytes(path, data);
				string output;
				// The exit code is not checked; only the file's bytes matter here.
				TestBackup.Run(out output, "sms", backup.Dir);
				Assert.Equal(data, File.ReadAllBytes(path));
			}
		}

		/// <summary>
		/// An iOS 5 backup: an SMS chat (dates in seconds since 1970, no read or delivered time)
		/// and an iMessage chat (seconds since 2001).
		/// </summary>
		static TestBackup IOS5Backup()
		{
			var backup = new TestBackup("5.1.1");
			string path = backup.FilePath(SmsDomain, SmsDbPath);
			new SMSDB5(path, new Version(5, 1, 1), true).Dispose();
			Sql(path,
				"INSERT INTO msg_group (ROWID, type, unread_count) VALUES (1, 0, 0)",
				"INSERT INTO group_member (group_id, address, country) VALUES (1, '+15550100', 'us')",
				"INSERT INTO message (ROWID, address, date, text, flags, group_id, read, is_madrid) VALUES (1, '+15550100', 1300000000, 'Hi', 2, 1, 1, 0)",
				"INSERT INTO message (ROWID, address, date, text, flags, group_id, read, is_madrid) VALUES (2, '+15550100', 1300000060, 'Yes', 3, 1, 1, 0)",
				"INSERT INTO madrid_chat (ROWID, style, chat_identifier, service_name, guid) VALUES (1, 45, 'a@example.com', 'Madrid', 'iMessage;-;a@example.com')",
				"INSERT INTO message (ROWID, date, text, flags, group_id, read, is_madrid, madrid_handle, madrid_service, madrid_flags) VALUES (3, 330000000, 'iHi', 0, 0, 1, 1, 'a@example.com', 'Madrid', 12289)");
			return backup;
		}

		[Fact]
		public void SmsReadsIOS5Store()
		{
			using (var backup = IOS5Backup())
			{
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "sms", backup.Dir));
				// Both threads print as thread 1 because SMS and iMessage chats come from separate
				// tables (msg_group and madrid_chat), each with ROWID 1; the iMessage thread is
				// expected first.
				Assert.Equal(new[]
				{
					"threads 2, messages 3",
					"thread 1: a@example.com, numbers a@example.com, names , chat name , messages 1",
					"  message 3: " + DateTimeUtils.DateTimeFrom2001(330000000).ToString("yyyy-MM-dd HH:mm:ss") + ", received, a@example.com, iMessage: iHi",
					"thread 1: +15550100, numbers +15550100, names , chat name , messages 2",
					"  message 1: " + Local1970(1300000000) + ", received, +15550100, SMS: Hi",
					"  message 2: " + Local1970(1300000060) + ", sent, +15550100, SMS: Yes",
				}, output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
				// Both SMS are read (read 1), so the group has none unread.
				using (var db = new SMSDB5(backup.FilePath(SmsDomain, SmsDbPath), new Version(5, 1, 1), false))
					Assert.Equal(0, db.GetThreads().First(thread => !thread.ismadrid).unreadcount);
			}
		}

		/// <summary>
		/// The iOS 4 layout, the columns SMSDB4 reads: a received MMS whose picture is a message
		/// piece.
		/// </summary>
		[Fact]
		public void SmsReadsIOS4StoreWithMmsPieces()
		{
			using (var backup = new TestBackup("4.3.5"))
			{
				Sql(backup.FilePath(SmsDomain, SmsDbPath),
					"CREATE TABLE msg_group (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, newest_message INTEGER, unread_count INTEGER, hash INTEGER)",
					"CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT, country TEXT)",
					"CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, text TEXT, flags INTEGER, group_id INTEGER, subject TEXT, read INTEGER)",
					"CREATE TABLE msg_pieces (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, message_id INTEGER, data BLOB, part_id INTEGER, preview_part INTEGER, content_type TEXT, height INTEGER, version INTEGER, flags INTEGER, content_id TEXT, content_loc TEXT, headers BLOB)",
					"INSERT INTO msg_group (ROWID, type) VALUES (3, 0)",
					"INSERT INTO group_member (group_id, address, country) VALUES (3, '+15550100', 'us')",
					"INSERT INTO message (ROWID, address, date, text, flags, group_id, read) VALUES (7, '+15550100', 1300000000, 'Look', 0, 3, 0)",
					"INSERT INTO msg_pieces (message_id, part_id, content_type, content_id, content_loc) VALUES (7, 0, 'image/jpeg', '1', 'IMG_1.jpg')");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "sms", backup.Dir));
				// In the iOS 4 layout the thread's first field is empty, unlike later stores. The
				// piece row has no data, so its attachment prints 0 bytes and an empty path.
				Assert.Equal(new[]
				{
					"threads 1, messages 1",
					"thread 3: , numbers +15550100, names , chat name , messages 1",
					"  message 7: " + Local1970(1300000000) + ", received, +15550100, MMS: Look",
					"    attachment IMG_1.jpg, image/jpeg, 0 bytes, ",
				}, output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
			}
		}

		[Fact]
		public void RestoreSmsCopiesThreadsMessagesAndFilesIntoAnotherBackup()
		{
			using (var source = IOS13Backup())
			using (var target = new TestBackup("14.2"))
			{
				// The messages read this form; the chat keeps its one number.
				Sql(source.FilePath(SmsDomain, SmsDbPath), "UPDATE handle SET uncanonicalized_id = '5550100'");
				string output;
				// The output is passed as the assertion message so that a failed restore shows
				// what it printed.
				Assert.True(0 == TestBackup.Run(out output, "restore", "sms", source.Dir, target.Dir), output);
				Assert.Equal("restored 1 threads, 2 messages", output.Trim());
				// The target must print exactly what the source printed, including the attachment
				// copied to its own backup file.
				AssertIOS13Messages(target);
				// For every restored message, chat_message_join.message_date must equal
				// message.date; each pair is printed as "date=date" and the pairs are joined with
				// spaces.
				using (var helper = new SqliteHelper(target.FilePath(SmsDomain, SmsDbPath)))
					Assert.Equal("600000000000000000=600000000000000000 600000060000000000=600000060000000000", helper.ExecuteStringScalar("select group_concat(m.date || '=' || j.message_date, ' ') from message m join chat_message_join j on j.message_id = m.ROWID"));
			}
		}

		/// <summary>
		/// iOS 5 SMS have no read or delivered time; restored into iOS 11+ they are stored as
		/// nanoseconds before 2001, which must read back as such (they threw as seconds).
		/// </summary>
		[Fact]
		public void RestoreSmsFromIOS5IntoIOS11AndLaterReadsBack()
		{
			using (var source = IOS5Backup())
			using (var target = new TestBackup("14.2"))
			{
				string output;
				Assert.True(0 == TestBackup.Run(out output, "restore", "sms", source.Dir, target.Dir), output);
				Assert.True(0 == TestBackup.Run(out output, "sms", target.Dir), output);
				var lines = TestBackup.Lines(output);
				Assert.Equal("threads 2, messages 3", lines[0]);
				// An SMS stored in 1970 seconds and an iMessage stored in 2001 seconds must both
				// print their original times after being written into a nanoseconds-since-2001
				// store.
				Assert.Contains(lines, l => l.EndsWith(": " + Local1970(1300000000) + ", received, +15550100, SMS: Hi"));
				Assert.Contains(lines, l => l.EndsWith(": " + DateTimeUtils.DateTimeFrom2001(330000000).ToString("yyyy-MM-dd HH:mm:ss") + ", received, a@example.com, iMessage: iHi"));
			}
		}

		/// <summary>
		/// A group iMessage restored into iOS 5 is found again by its room name (its messages were
		/// written under the chat's display name).
		/// </summary>
		[Fact]
		public void RestoreSmsGroupIMessageIntoIOS5KeepsItsMessages()
		{
			using (var source = new TestBackup("14.2"))
			using (var target = new TestBackup("5.1.1"))
			{
				string path = source.FilePath(SmsDomain, SmsDbPath);
				new SMSDB6(path, new Version(14, 2), true).Dispose();
				// Two iMessage handles in one group chat whose room_name and chat_identifier
				// differ from its display_name "Family".
				Sql(path,
					"INSERT INTO handle (ROWID, id, service) VALUES (1, '+15550111', 'iMessage'), (2, 'c@example.com', 'iMessage')",
					"INSERT INTO chat (ROWID, guid, style, chat_identifier, room_name, display_name, service_name) VALUES (1, 'iMessage;+;chat123456789012345', 43, 'chat123456789012345', 'chat123456789012345', 'Family', 'iMessage')",
					"INSERT INTO chat_handle_join VALUES (1, 1), (1, 2)",
					"INSERT INTO message (ROWID, guid, text, handle_id, service, date, is_from_me) VALUES (1, 'G1', 'Dinner?', 1, 'iMessage', 650000000000000000, 0), (2, 'G2', 'Yes', 2, 'iMessage', 650000030000000000, 0)",
					"INSERT INTO chat_message_join VALUES (1, 1, 650000000000000000), (1, 2, 650000030000000000)");
				string output;
				Assert.True(0 == TestBackup.Run(out output, "restore", "sms", source.Dir, target.Dir), output);
				Assert.True(0 == TestBackup.Run(out output, "sms", target.Dir), output);
				var lines = TestBackup.Lines(output);
				Assert.Equal("threads 1, messages 2", lines[0]);
				// The restored thread is named by its room name, not "Family", and lists both
				// handles as its numbers.
				Assert.Matches(@"^thread \d+: chat123456789012345, numbers \+15550111 c@example.com, .*messages 2$", lines[1]);
				// The second message, which came from the second handle, must still be in the
				// thread.
				Assert.EndsWith(", received, c@example.com, iMessage: Yes", lines[3]);
			}
		}

		/// <summary>
		/// A new group is written with its members even when the thread's former id names an
		/// older group that has the same member (SMSDB4 and SMSDB5 looked the member up under the
		/// old id and so wrote none).
		/// </summary>
		[Theory]
		[InlineData(4)]
		[InlineData(5)]
		public void NewSmsGroupGetsItsMembersWhenTheOldIdIsTaken(int major)
		{
			using (var backup = new TestBackup(major + ".0"))
			{
				string path = backup.FilePath(SmsDomain, SmsDbPath);
				// iOS 5 gets its schema from SMSDB5; for iOS 4 only the two tables that
				// UpdateThread touches are created by hand.
				if (major == 5)
					new SMSDB5(path, new Version(5, 0), true).Dispose();
				else
					Sql(path,
						"CREATE TABLE msg_group (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, newest_message INTEGER, unread_count INTEGER, hash INTEGER)",
						"CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT, country TEXT)");
				// Group 1 already exists and already has the member that the new thread will have.
				Sql(path,
					"INSERT INTO msg_group (ROWID, type) VALUES (1, 0)",
					"INSERT INTO group_member (group_id, address) VALUES (1, '+15550100')");

				// The thread record carries id 1, the id of the existing group, with the same
				// number as that group's member.
				var record = new IOSThreadRecord();
				record.id = 1;
				record.numberInfos.Add("+15550100");
				var threads = new IOSSmsThreadList(true);
				var thread = new IOSSmsThread(record);
				threads.Add(thread);
				using (ISMSDB db = major == 5 ? (ISMSDB)new SMSDB5(path, new Version(5, 0), false) : new SMSDB4(path, new Version(4, 0)))
					Assert.Equal(1, db.UpdateThread(thread));

				// The thread must be given the next group ROWID, 2, instead of reusing 1.
				Assert.Equal(2, thread.Id);
				// Its member must be written under the new id 2.
				using (var helper = new SqliteHelper(path))
					Assert.Equal(1, helper.ExecuteIntScalar("select count(*) from group_member where group_id = 2 and address = '+15550100'"));
			}
		}

		/// <summary>
		/// The backup constructor keeps the phone number it is given, which names the account of
		/// a new SMS chat.
		/// </summary>
		[Fact]
		public void BackupStoreWritesItsPhoneNumberIntoNewChats()
		{
			using (var backup = new TestBackup("13.0"))
			{
				var record = new IOSThreadRecord();
				record.numberInfos.Add("+15550100");
				var threads = new IOSSmsThreadList(true);
				var thread = new IOSSmsThread(record);
				threads.Add(thread);
				// The number is given formatted; the chat must store "E:+15550100199" as
				// account_login and "+15550100199" as last_addressed_handle, which are the digits
				// of "+1 (555) 010-0199" behind a plus sign.
				using (var db = new SMSDB6(backup.Storage, true, "+1 (555) 010-0199"))
					Assert.Equal(1, db.UpdateThread(thread));
				using (var helper = new SqliteHelper(backup.FilePath(SmsDomain, SmsDbPath)))
					Assert.Equal("E:+15550100199|+15550100199", helper.ExecuteStringScalar("select account_login || '|' || last_addressed_handle from chat"));
			}
		}

		/// <summary>
		/// Builds an Android SMS store with the given rows in a fresh mmssms.db file and returns
		/// its path. The isdeleted columns default to 0, so the inserts need not set them.
		/// </summary>
		static string AndroidDb(TestBackup folder, params string[] rows)
		{
			string path = folder.Local("mmssms.db");
			Sql(path,
				"CREATE TABLE threads (_id INTEGER PRIMARY KEY, date INTEGER, message_count INTEGER, recipient_ids TEXT, snippet TEXT, read INTEGER, type INTEGER, isdeleted INTEGER DEFAULT 0)",
				"CREATE TABLE canonical_addresses (_id INTEGER PRIMARY KEY, address TEXT)",
				"CREATE TABLE sms (_id INTEGER PRIMARY KEY, thread_id INTEGER, address TEXT, date INTEGER, read INTEGER, status INTEGER, type INTEGER, subject TEXT, body TEXT, service_center TEXT, locked INTEGER, isdeleted INTEGER DEFAULT 0)",
				"CREATE TABLE pdu (_id INTEGER PRIMARY KEY, thread_id INTEGER, date INTEGER, date_sent INTEGER, read INTEGER, locked INTEGER, ct_t TEXT, sub TEXT, sub_cs INTEGER, exp INTEGER, m_cls TEXT, m_type INTEGER, v INTEGER, m_size INTEGER, pri INTEGER, rr INTEGER, d_rpt INTEGER, seen INTEGER, isdeleted INTEGER DEFAULT 0)",
				"CREATE TABLE addr (_id INTEGER PRIMARY KEY, msg_id INTEGER, contact_id INTEGER, address TEXT, type INTEGER, charset INTEGER)",
				"CREATE TABLE part (_id INTEGER PRIMARY KEY, mid INTEGER, seq INTEGER, ct TEXT, name TEXT, chset INTEGER, cd TEXT, fn TEXT, cid TEXT, cl TEXT, ctt_s INTEGER, ctt_t TEXT, _data TEXT, text TEXT, isdeleted INTEGER DEFAULT 0)");
			Sql(path, rows);
			return path;
		}

		[Fact]
		public void AndroidSmsReadsThreadsSmsAndMms()
		{
			using (var folder = new TestBackup())
			{
				// The thread's recipient_ids '4' points at canonical_addresses row 4. SMS dates
				// are milliseconds since 1970 (DateTimeFrom1970M), while the pdu date is in
				// seconds (Local1970). The MMS text comes from its part row.
				string path = AndroidDb(folder,
					"INSERT INTO canonical_addresses VALUES (4, '+15550100')",
					"INSERT INTO threads (_id, date, message_count, recipient_ids, snippet, read, type) VALUES (1, 1300000060000, 3, '4', 'Bye', 1, 0)",
					"INSERT INTO sms (_id, thread_id, address, date, read, type, body, locked) VALUES (10, 1, '+15550100', 1300000000000, 1, 1, 'Hi', 0)",
					"INSERT INTO sms (_id, thread_id, address, date, read, type, body, locked) VALUES (11, 1, '+15550100', 1300000060000, 1, 2, 'Bye', 0)",
					"INSERT INTO pdu (_id, thread_id, date, read, locked, m_type) VALUES (20, 1, 1300000120, 1, 0, 132)",
					"INSERT INTO addr (msg_id, contact_id, address, type) VALUES (20, 0, '+15550100', 137)",
					"INSERT INTO part (_id, mid, seq, ct, name, text) VALUES (30, 20, 0, 'text/plain', 'text_0.txt', 'Photo')");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "android-sms", path));
				Assert.Equal(new[]
				{
					"threads 1, messages 2",
					"thread 1: numbers +15550100, messages 3",
					"  message 10: " + DateTimeUtils.DateTimeFrom1970M(1300000000000).ToString("yyyy-MM-dd HH:mm:ss") + ", SMS received, +15550100: Hi",
					"  message 11: " + DateTimeUtils.DateTimeFrom1970M(1300000060000).ToString("yyyy-MM-dd HH:mm:ss") + ", SMS sent, +15550100: Bye",
					"  message 20: " + Local1970(1300000120) + ", MMS unknown, +15550100: ",
					"    part 30, text/plain, text_0.txt: Photo",
				}, output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
			}
		}

		/// <summary>
		/// A thread without recipient ids takes its numbers from its messages.
		/// </summary>
		[Fact]
		public void AndroidThreadWithoutRecipientIdsTakesNumbersFromItsSms()
		{
			using (var folder = new TestBackup())
			{
				// The thread's recipient_ids is empty, so its number can come only from its one
				// SMS row's address.
				string path = AndroidDb(folder,
					"INSERT INTO threads (_id, date, message_count, recipient_ids, snippet, read, type) VALUES (2, 0, 1, '', '', 1, 0)",
					"INSERT INTO sms (_id, thread_id, address, date, read, type, body, locked) VALUES (12, 2, '+15550177', 0, 1, 1, 'Yo', 0)");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "android-sms", path));
				Assert.Contains("thread 2: numbers +15550177, messages 1", output);
			}
		}
	}
}
