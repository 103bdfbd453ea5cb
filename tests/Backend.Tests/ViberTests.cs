using System.IO;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
	public class ViberTests
	{
		/// <summary>
		/// Each count opens its own connection, so it reads what the command wrote to the file.
		/// </summary>
		static long Count(string path, string sql)
		{
			using (var db = new SqliteHelper(path))
				return db.ExecuteInt64Scalar(sql);
		}

		/// <summary>
		/// A Viber database with the Z* tables ViberDB selects (entities Conversation 5, Member 9,
		/// ABContact 2, Attachment 3) and a Photos.sqlite for camera-roll attachments: chat 1 with
		/// Alice (a contact) holding messages 1-3 and attachments 1 (a picture) and 2 (a
		/// photo-library item), group chat 2 with Alice and Bob, and calls 1, 2 (one line, +111)
		/// and 3 (+222).
		/// </summary>
		static string MakeViber(TestBackup backup)
		{
			var storage = backup.Storage;
			// The database is written where the backup resolves ViberMsgDB, which is where the
			// commands look for it.
			string path = storage.GetBackupFilePath(IOSBackupFileIds.ViberMsgDB);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Each Z_MAX in Z_PRIMARYKEY equals the highest Z_PK in that entity's table: 1
			// contact, 2 attachments, 2 conversations, 2 members.
			using (var db = new SqliteHelper(path))
				db.ExecuteNonQuery(@"
create table Z_PRIMARYKEY (Z_ENT integer, Z_NAME text, Z_SUPER integer, Z_MAX integer);
insert into Z_PRIMARYKEY values (2, 'ABContact', 0, 1), (3, 'Attachment', 0, 2), (5, 'Conversation', 0, 2), (9, 'Member', 0, 2);
create table ZCONVERSATION (Z_PK integer primary key, ZCONTEXT integer, ZROLE integer, ZDATE real, ZUID integer, ZLASTMESSAGETEXT text, ZLASTMESSAGETYPE text, ZGROUPID text, ZNAME text, ZEMAIL text, ZWEBSITE text, ZICONID text);
insert into ZCONVERSATION (Z_PK, ZROLE, ZDATE, ZLASTMESSAGETEXT) values (1, 0, 600000100, 'hello'), (2, 1, 600000200, 'yo');
create table Z_5PHONENUMINDEXES (Z_5CONVERSATIONS integer, Z_9PHONENUMINDEXES integer);
insert into Z_5PHONENUMINDEXES values (1, 1), (2, 1), (2, 2);
create table ZMEMBER (Z_PK integer primary key, ZDISPLAYFULLNAME text, ZDISPLAYSHORTNAME text, ZDISPLAYICONREVISION text, ZICONID text);
insert into ZMEMBER values (1, 'Alice', 'Al', 'h1', null), (2, 'Bob', 'Bo', 'h2', null);
create table ZPHONENUMBER (Z_PK integer primary key, ZPHONE text, ZMEMBER integer);
insert into ZPHONENUMBER values (1, '+111', 1), (2, '+222', 2);
create table ZABCONTACT (Z_PK integer primary key, ZDATAHASH text, ZCONTACTID text, ZISICON integer, ZISVIBERICON integer, ZMAINNAME text, ZPREFIXNAME text, ZSUFFIXNAME text);
insert into ZABCONTACT values (1, 'h1', 'c-alice', 1, 0, 'Alice', null, null);
create table ZABCONTACTNUMBER (Z_PK integer primary key, ZLABEL text, ZPHONE text, ZCANONIZEDPHONENUM text, ZCONTACT integer);
insert into ZABCONTACTNUMBER values (1, 'mobile', '+111', '111', 1);
create table ZVIBERMESSAGE (Z_PK integer primary key, ZCONVERSATION integer, ZCALLSCOUNT integer, ZGALLERYTYPE integer, ZSEQ integer, ZTOKEN integer, ZUID integer, ZATTACHMENT integer, ZDATE real, ZSTATEDATE real, ZMETADATA text, ZSTATE text, ZSYSTEMTYPE text, ZTEXT text, ZUSERFLAGS integer, ZPHONENUMINDEX integer, ZCALLTYPE text);
insert into ZVIBERMESSAGE (Z_PK, ZCONVERSATION, ZATTACHMENT, ZDATE, ZSTATEDATE, ZSTATE, ZTEXT, ZPHONENUMINDEX) values
 (1, 1, null, 600000000, 600000000, 'received', 'hi', 1), (2, 1, 1, 600000050, 600000050, 'delivered', 'hello', null),
 (3, 1, 2, 600000060, 600000060, 'delivered', null, null), (4, 2, null, 600000200, 600000200, 'received', 'yo', 2);
create table ZATTACHMENT (Z_PK integer primary key, ZCACHEPOLICY integer, ZFILESIZE integer, ZIDTYPE integer, ZSEQ integer, ZUID integer, ZDURATION real, ZID text, ZFILENAME text, ZNAME text, ZPHOTOLIBRARYASSETIDENTIFIER text, ZPICTUREDOODLETYPE text, ZSTATE text, ZTYPE text);
insert into ZATTACHMENT (Z_PK, ZFILESIZE, ZFILENAME, ZNAME, ZPHOTOLIBRARYASSETIDENTIFIER, ZTYPE) values
 (1, 1234, 'pic.jpg', null, null, 'picture'), (2, 2048, null, 'photo.jpg', 'A1B2-C3/L0/001', 'picture');
create table ZRECENTSLINE (Z_PK integer primary key, ZPHONENUMBER text, ZCOUNT integer);
insert into ZRECENTSLINE values (1, '+111', 2), (2, '+222', 1);
create table ZRECENT (Z_PK integer primary key, ZRECENTSLINE integer, ZDATE real, ZDURATION integer, ZCALLTYPE text, ZCALLLOGMESSAGE integer);
insert into ZRECENT values (1, 1, 600000300, 60, 'incoming', null), (2, 1, 600000400, 0, 'missed', null), (3, 2, 600000500, 0, 'outgoing_viber', null);
create table ZCONVERSATIONROLE (Z_PK integer primary key, ZCONVERSATION integer);
create table ZDELETEDVIBERMESSAGE (Z_PK integer primary key);
create table ZPHONENUMBERMAPPING (Z_PK integer primary key);
create table ZXCONVERSATIONBOTCONTEXT (Z_PK integer primary key);
create table Z_3MESSAGES (Z_3ATTACHMENTS integer);
create table Z_2MEMBERS (Z_2CONTACTS integer);");
			// Attachment 2's asset identifier begins with this asset's ZUUID, A1B2-C3, and its
			// expected name IMG_0005.JPG comes from this row.
			string photos = storage.GetBackupFilePath(IOSBackupFileIds.PhotosDB);
			Directory.CreateDirectory(Path.GetDirectoryName(photos));
			using (var db = new SqliteHelper(photos))
				db.ExecuteNonQuery(@"
create table ZGENERICASSET (Z_PK integer primary key, ZUUID text, ZDIRECTORY text, ZFILENAME text, ZUNIFORMTYPEIDENTIFIER text);
insert into ZGENERICASSET values (1, 'A1B2-C3', 'DCIM/100APPLE', 'IMG_0005.JPG', 'public.jpeg');");
			return path;
		}

		[Fact]
		public void ViberPrintsChatsMessagesAttachmentsCallsAndContacts()
		{
			using (var backup = new TestBackup("12.4"))
			{
				MakeViber(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "viber", backup.Dir));
				// An unnamed one-to-one chat takes its member's name, an unnamed group "Group".
				Assert.Contains("chat 1: Alice [single] members: +111 Alice; messages: 3", output);
				Assert.Contains("chat 2: Group [group] members: +111 Alice, +222 Bob; messages: 1", output);
				Assert.Contains("received +111 Alice: hi", output);
				// Message 2 is delivered and has no phone index, so it prints as sent with an
				// empty sender.
				Assert.Contains("sent  : hello", output);
				Assert.Contains("attachment 1: pic.jpg image/jpeg 1234 bytes", output);
				// A photo-library attachment is named from the photo database.
				Assert.Contains("attachment 2: IMG_0005.JPG image/jpeg 2048 bytes", output);
				Assert.Contains("call 1: +111 Alice", output);
				Assert.Contains("60s incoming", output);
				Assert.Contains("call 3: +222", output);
				Assert.Contains("0s cancelled", output);
				Assert.Contains("contact 1: c-alice numbers: mobile +111", output);
			}
		}

		[Fact]
		public void DeleteViberChatRemovesItsMessagesAttachmentsAndMembersOnly()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string db = MakeViber(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "delete", "viber", backup.Dir, "1"));
				// Chat 1 goes with messages 1 to 3, which leaves message 4 of chat 2. Both
				// attachments belonged to chat 1, and of the link rows only (1, 1) was chat 1's.
				Assert.Equal(0, Count(db, "select count(*) from ZCONVERSATION where Z_PK = 1"));
				Assert.Equal(1, Count(db, "select count(*) from ZVIBERMESSAGE"));
				Assert.Equal(0, Count(db, "select count(*) from ZATTACHMENT"));
				Assert.Equal(0, Count(db, "select count(*) from Z_5PHONENUMINDEXES where Z_5CONVERSATIONS = 1"));
				Assert.Equal(2, Count(db, "select count(*) from Z_5PHONENUMINDEXES"));
				// Deleting the same chat again fails because it no longer exists.
				Assert.NotEqual(0, TestBackup.Run(out output, "delete", "viber", backup.Dir, "1"));
			}
		}

		[Fact]
		public void DeleteViberCallCountsDownItsLineAndRemovesTheLineWithItsLastCall()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string db = MakeViber(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "delete", "viber", backup.Dir, "call:1"));
				Assert.Equal(1, Count(db, "select ZCOUNT from ZRECENTSLINE where Z_PK = 1"));
				Assert.Equal(2, Count(db, "select count(*) from ZRECENT"));
				// Call 2 is the line's last call, so the line itself is removed.
				Assert.Equal(0, TestBackup.Run(out output, "delete", "viber", backup.Dir, "call:2"));
				Assert.Equal(0, Count(db, "select count(*) from ZRECENTSLINE where Z_PK = 1"));
				Assert.Equal(1, Count(db, "select count(*) from ZRECENT"));
			}
		}

		[Fact]
		public void ClearViberEmptiesChatsMessagesAttachmentsAndCalls()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string db = MakeViber(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "clear", "viber", backup.Dir));
				foreach (var table in new[] { "ZCONVERSATION", "ZVIBERMESSAGE", "ZATTACHMENT", "ZMEMBER", "ZPHONENUMBER", "Z_5PHONENUMINDEXES", "ZRECENT", "ZRECENTSLINE" })
					Assert.Equal(0, Count(db, "select count(*) from " + table));
				// Clearing keeps the address-book contacts.
				Assert.Equal(1, Count(db, "select count(*) from ZABCONTACT"));
			}
		}
	}
}
