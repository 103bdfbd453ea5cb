/*
 * Builds message stores in fake backups or plain files, runs the "whatsapp", "restore whatsapp"
 * and "android-whatsapp" commands, and compares the printed lines. It also checks some reader
 * behaviour directly: deleting a restored message, the file-path constructor, thread ordering and
 * recovery mode. WriteWhatsapp lets the reader create its own schema and then fills it with rows,
 * and it writes a hand-made address book beside it. WriteAndroid builds a phone store from
 * scratch, with times in milliseconds and a media name carried inside a thumbnail blob. Expected
 * lines use Date for times and the MsgType and MediaType values for kinds.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
	public class WhatsappTests
	{
		/// <summary>
		/// Media files are looked up in this domain through GetBackupFileId, with "Message/" put in
		/// front of the relative media path.
		/// </summary>
		const string Domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
		/// <summary>
		/// The tests reach the chat store and the address book only through GetBackupFilePath on
		/// these fixed ids.
		/// </summary>
		const string MsgFileId = "7c7fba66680ef796b916b067077cc246adacf01d";
		const string ContactFileId = "b8548dc30aa1030df0ce18ef08b882cf7ab5212f";
		/// <summary>
		/// Printed as it stands in attachment lines, and also used to build the expected local file
		/// path.
		/// </summary>
		const string MediaPath = "Media/15550001@s.whatsapp.net/a/b.jpg";

		/// <summary>
		/// Times in this store are seconds counted from the 2001 base in the code, not from 1970,
		/// and are shown in local time.
		/// </summary>
		static string Date(double seconds)
		{
			return new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// ChatStorage.sqlite made by the reader's own schema creation, with a one-to-one chat (two
		/// messages, the second an image) and a group of two members (one message), and the
		/// address book that names Alice.
		/// </summary>
		static void WriteWhatsapp(TestBackup backup)
		{
			var storage = backup.Storage;
			Directory.CreateDirectory(Path.GetDirectoryName(storage.GetBackupFilePath(MsgFileId)));
			// Opening with true builds the schema, and disposing at once leaves an empty store for
			// the inserts. The directory has to exist first.
			new WhatsappMsgDB(storage, true).Dispose();
			using (var helper = new SqliteHelper(storage.GetBackupFilePath(MsgFileId)))
			{
				// Session 1 is single (type 0) and session 2 is a group (type 1). Message 2 is
				// sent, of type 1, and owns the media row. Each session's ZLASTMESSAGE points at
				// its newest message.
				helper.ExecuteNonQuery(new[]
				{
					"insert into ZWACHATSESSION(Z_PK, ZSESSIONTYPE, ZLASTMESSAGE, ZLASTMESSAGEDATE, ZCONTACTIDENTIFIER, ZCONTACTJID, ZPARTNERNAME) values(1, 0, 2, 600000100, 'c1', '15550001@s.whatsapp.net', 'Alice'), (2, 1, 3, 600000200, NULL, '123-456@g.us', 'Team')",
					"insert into ZWAGROUPMEMBER(Z_PK, ZISACTIVE, ZISADMIN, ZCHATSESSION, ZCONTACTNAME, ZMEMBERJID) values(1, 1, 1, 2, 'Bob', '15550002@s.whatsapp.net'), (2, 1, 0, 2, 'Carol', '15550003@s.whatsapp.net')",
					"insert into ZWAMESSAGE(Z_PK, ZCHATSESSION, ZISFROMME, ZMESSAGESTATUS, ZMESSAGETYPE, ZSORT, ZMESSAGEDATE, ZFROMJID, ZTOJID, ZTEXT) values(1, 1, 0, 0, 0, 1, 600000000, '15550001@s.whatsapp.net', NULL, 'hi bob'), (2, 1, 1, 8, 1, 2, 600000100, NULL, '15550001@s.whatsapp.net', 'look'), (3, 2, 0, 0, 0, 1, 600000200, '123-456@g.us', NULL, 'hello team')",
					"insert into ZWAMEDIAITEM(Z_PK, ZFILESIZE, ZMESSAGE, ZMEDIALOCALPATH) values(1, 1234, 2, '" + MediaPath + "')",
				});
			}
			// The address book lives in its own file, and its table is created by hand. Its
			// ZIDENTIFIER c1 matches session 1's ZCONTACTIDENTIFIER.
			Directory.CreateDirectory(Path.GetDirectoryName(storage.GetBackupFilePath(ContactFileId)));
			using (var helper = new SqliteHelper(storage.GetBackupFilePath(ContactFileId)))
			{
				helper.ExecuteNonQuery(new[]
				{
					"CREATE TABLE ZWAADDRESSBOOKCONTACT(Z_PK INTEGER PRIMARY KEY, ZSORT INTEGER, ZABOUTTIMESTAMP TIMESTAMP, ZABOUTTEXT VARCHAR, ZSECTIONTITLE VARCHAR, ZFULLNAME VARCHAR, ZGIVENNAME VARCHAR, ZHIGHLIGHTEDNAME VARCHAR, ZIDENTIFIER VARCHAR, ZPHONENUMBER VARCHAR, ZWHATSAPPID VARCHAR)",
					"insert into ZWAADDRESSBOOKCONTACT values(1, 1, 500000000, 'Busy', 'A', 'Alice Smith', 'Alice', 'Smith', 'c1', '+1 555 0001', '15550001')",
				});
			}
		}

		[Fact]
		public void WhatsappPrintsChatsMessagesAttachmentsAndContacts()
		{
			using (var backup = new TestBackup("12.1"))
			{
				WriteWhatsapp(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "whatsapp", backup.Dir));
				string[] lines = TestBackup.Lines(output);
				string localPath = backup.Storage.GetBackupFilePath(backup.Storage.GetBackupFileId(Domain, "Message/" + MediaPath));
				// With the address book present, the single chat's member shows the full name
				// "Alice Smith". The sent message has an empty sender field.
				Assert.Equal(new[]
				{
					"chat 1 | 15550001@s.whatsapp.net | Alice | single | members: 15550001@s.whatsapp.net Alice Smith | messages: 2",
					"  message 1 | " + Date(600000000) + " | received | 15550001@s.whatsapp.net | " + MsgType.Text + " | hi bob",
					"  message 2 | " + Date(600000100) + " | sent |  | " + MsgType.Image + " | look",
					"    attachment b.jpg | " + MediaType.Image + " | 1234 | " + MediaPath + " | " + localPath,
					"chat 2 | 123-456@g.us | Team | group | members: 15550002@s.whatsapp.net Bob, 15550003@s.whatsapp.net Carol | messages: 1",
					"  message 3 | " + Date(600000200) + " | received | 123-456@g.us | " + MsgType.Text + " | hello team",
					"contact 1 | Alice Smith | +1 555 0001 | 15550001 | Busy",
				}, lines);
			}
		}

		/// <summary>
		/// The copy keeps each message's type, so the image message brings its media row, with its
		/// vCard text, tied to the message's new key; a message deleted from the copy leaves the store.
		/// </summary>
		[Fact]
		public void RestoreWhatsappCopiesChatsIntoANewStore()
		{
			using (var from = new TestBackup("12.1"))
			using (var to = new TestBackup("12.1"))
			{
				WriteWhatsapp(from);
				// The image message's key is 5 (a deleted message's key is free), and its media row
				// also carries a vCard text.
				using (var helper = new SqliteHelper(from.Storage.GetBackupFilePath(MsgFileId)))
					helper.ExecuteNonQuery("update ZWAMESSAGE set Z_PK = 5 where Z_PK = 2; update ZWACHATSESSION set ZLASTMESSAGE = 5 where Z_PK = 1; update ZWAMEDIAITEM set ZMESSAGE = 5, ZVCARDSTRING = 'BEGIN:VCARD'");
				string output;
				int code = TestBackup.Run(out output, "restore", "whatsapp", from.Dir, to.Dir);
				// Checking the output before the exit code makes a failing run show its text.
				Assert.Equal("restored 2 chats, 3 messages", output.Trim());
				Assert.Equal(0, code);

				string copy;
				Assert.Equal(0, TestBackup.Run(out copy, "whatsapp", to.Dir));
				string localPath = to.Storage.GetBackupFilePath(to.Storage.GetBackupFileId(Domain, "Message/" + MediaPath));
				// The copy has no address book. So the single chat's member shows the partner
				// name, both group members show the group name, and no contact line is printed.
				// Message numbers run 1 to 3 again even though the source used key 5.
				Assert.Equal(new[]
				{
					"chat 1 | 15550001@s.whatsapp.net | Alice | single | members: 15550001@s.whatsapp.net Alice | messages: 2",
					"  message 1 | " + Date(600000000) + " | received | 15550001@s.whatsapp.net | " + MsgType.Text + " | hi bob",
					"  message 2 | " + Date(600000100) + " | sent |  | " + MsgType.Image + " | look",
					"    attachment b.jpg | " + MediaType.Image + " | 1234 | " + MediaPath + " | " + localPath,
					"chat 2 | 123-456@g.us | Team | group | members: 15550002@s.whatsapp.net Team, 15550003@s.whatsapp.net Team | messages: 1",
					"  message 3 | " + Date(600000200) + " | received | 123-456@g.us | " + MsgType.Text + " | hello team",
				}, TestBackup.Lines(copy));

				using (var db = new WhatsappMsgDB(to.Storage, false))
				{
					// Loads chat 1's messages into the thread. AcceptChanges marks them unchanged,
					// so only the following Delete counts as a change.
					var thread = new WhatsappThread(db.GetThreads().First());
					foreach (var record in db.GetItems(thread).ToList())
						thread.Items.ListAdd(new WhatsappMsgItem(thread, record));
					thread.Items.AcceptChanges();
					var item = (IWhatsappMsgItem)thread.Items[0];
					item.Delete();
					// One row is affected, and one message is left in the chat afterwards.
					Assert.Equal(1, db.UpdateItem(item));
					Assert.Equal(1, db.GetMsgCount(thread.Id));
				}
				using (var helper = new SqliteHelper(to.Storage.GetBackupFilePath(MsgFileId)))
					Assert.Equal("BEGIN:VCARD", helper.ExecuteStringScalar("select ZVCARDSTRING from ZWAMEDIAITEM"));
			}
		}

		[Fact]
		public void PathConstructorReadsChatsWithAProfilePicture()
		{
			using (var backup = new TestBackup("12.1"))
			{
				WriteWhatsapp(backup);
				string path = backup.Storage.GetBackupFilePath(MsgFileId);
				using (var helper = new SqliteHelper(path))
				{
					helper.ExecuteNonQuery("insert into ZWAPROFILEPICTUREITEM(Z_PK, ZJID, ZPATH) values(1, '15550001@s.whatsapp.net', 'Profile/15550001')");
				}
				// The path constructor with a null second argument and version 12.1. The chat name
				// still comes through, while chatIcon stays null despite the profile picture row.
				using (var db = new WhatsappMsgDB(path, null, new Version(12, 1), false))
				{
					var chat = db.GetThreads().First();
					Assert.Equal("Alice", chat.chatName);
					Assert.Null(chat.chatIcon);
				}
			}
		}

		/// <summary>
		/// msgstore.db of an Android phone, times in milliseconds: a one-to-one chat with a text and
		/// an image whose thumbnail object names the media file, and a chat with no messages yet.
		/// </summary>
		static void WriteAndroid(string path)
		{
			using (var helper = new SqliteHelper(path))
			{
				// Chat 7 has a sort time and a message_table_id. Chat 8 has sort time 0 and no
				// messages.
				helper.ExecuteNonQuery(new[]
				{
					"CREATE TABLE chat_list(_id INTEGER PRIMARY KEY, key_remote_jid TEXT, subject TEXT, creation INTEGER, sort_timestamp INTEGER, message_table_id INTEGER, unseen_message_count INTEGER, isdeleted INTEGER)",
					"CREATE TABLE group_participants(_id INTEGER PRIMARY KEY, gjid TEXT, jid TEXT)",
					"CREATE TABLE messages(_id INTEGER PRIMARY KEY, key_remote_jid TEXT, key_from_me INTEGER, status INTEGER, media_wa_type INTEGER, timestamp INTEGER, send_timestamp INTEGER, remote_resource TEXT, data TEXT, media_size INTEGER, origin INTEGER, media_duration INTEGER, latitude REAL, longitude REAL, media_name TEXT, media_url TEXT, media_caption TEXT, media_mime_type TEXT, thumb_image BLOB, raw_data BLOB, isdeleted INTEGER)",
					"insert into chat_list values(7, '15550001@s.whatsapp.net', NULL, 1500000000000, 1600000100000, 2, 0, 0), (8, '15550002@s.whatsapp.net', NULL, 1500000000000, 0, NULL, 0, 0)",
					"insert into messages(_id, key_remote_jid, key_from_me, status, media_wa_type, timestamp, data, isdeleted) values(1, '15550001@s.whatsapp.net', 0, 0, 0, 1600000000000, 'hi bob', 0)",
				});
				// Fixed byte run that comes right before the media name in the thumbnail blob.
				byte[] key = { 0x4c, 0x00, 0x04, 0x70, 0x61, 0x74, 0x68, 0x71, 0x00, 0x7e, 0x00, 0x02, 0x78, 0x70, 0x74, 0x00 };
				byte[] name = Encoding.UTF8.GetBytes("Media/WhatsApp Images/IMG-1.jpg");
				// Three filler bytes, then key, then the name's length as one byte (31 for this
				// name), then the name itself.
				byte[] thumb = new byte[] { 1, 2, 3 }.Concat(key).Concat(new[] { (byte)name.Length }).Concat(name).ToArray();
				helper.ExecuteNonQuery("insert into messages(_id, key_remote_jid, key_from_me, status, media_wa_type, timestamp, media_size, media_name, thumb_image, isdeleted) values(2, '15550001@s.whatsapp.net', 1, 1, 1, 1600000100000, 99, 'IMG-1.jpg', @thumb, 0)", new SQLiteParameter("@thumb", thumb));
			}
		}

		[Fact]
		public void AndroidWhatsappPrintsChatsMessagesAndMediaPaths()
		{
			using (var dir = new TestBackup())
			{
				string path = dir.Local("msgstore.db");
				WriteAndroid(path);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "android-whatsapp", path));
				string[] lines = TestBackup.Lines(output);
				// Chat 7 counts two messages and has an empty subject field.
				Assert.Equal("chat 7 | 15550001@s.whatsapp.net |  | single | members: 15550001@s.whatsapp.net | messages: 2", lines[0]);
				Assert.StartsWith("  message 1 | ", lines[1]);
				Assert.EndsWith(" | received |  | " + MsgType.Text + " | hi bob", lines[1]);
				Assert.EndsWith(" | sent |  | " + MsgType.Image + " | ", lines[2]);
				// The attachment has an empty name and no local path. Its path is
				// "/sdcard/WhatsApp/" plus the name taken from the thumbnail blob.
				Assert.Equal("    attachment  | " + MediaType.Image + " | 99 | /sdcard/WhatsApp/Media/WhatsApp Images/IMG-1.jpg | ", lines[3]);
				Assert.Equal("chat 8 | 15550002@s.whatsapp.net |  | single | members: 15550002@s.whatsapp.net | messages: 0", lines[4]);
				Assert.Equal(5, lines.Length);
				using (var db = new AndroidWhatsappMsgDB(path, false))
					Assert.Equal(new[] { 1600000100L, 1500000000L }, db.GetThreads().Select(t => new DateTimeOffset(t.time).ToUnixTimeSeconds()));
				// Recovery lists only the chats marked deleted (both joined tables have the column).
				using (var helper = new SqliteHelper(path))
					helper.ExecuteNonQuery("update chat_list set isdeleted = 1 where _id = 8");
				// Opening with true lists only chats marked deleted, so just chat 8.
				using (var db = new AndroidWhatsappMsgDB(path, true))
					Assert.Equal(new[] { 8 }, db.GetThreads().Select(t => t.id));
			}
		}

		[Fact]
		public void AndroidWhatsappMissingFileSaysSo()
		{
			string output;
			// A path that does not exist gives exit code 1 and a message naming the missing file.
			Assert.Equal(1, TestBackup.Run(out output, "android-whatsapp", Path.Combine(Path.GetTempPath(), "no-such-msgstore.db")));
			Assert.StartsWith("android-whatsapp: no such file", output);
		}
	}
}
