/*
 * Builds a fake backup in a TestBackup, then runs the "wechat" and "restore wechat" commands and
 * compares their printed lines. The fake backup holds a keyed-archive account record and SQLite
 * session, message and contact databases, all under a folder and tables named by MD5 hashes.
 * WriteAccount must run before AddChat and AddFriend, because it creates the tables they insert
 * into and returns the account folder they take as dir. WriteData puts these together into one
 * fixed data set, and Expected gives the lines that set should print. Expected renders times
 * through Date, so the lines match whatever time zone the test runs in.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class WeChatTests
	{
		/// <summary>
		/// Every account path passed to backup.FilePath sits under this domain.
		/// </summary>
		const string Domain = "AppDomain-com.tencent.xin";
		/// <summary>
		/// Composite format for one chat's message table, with {0} filled by "Chat_" plus the
		/// chat's MD5. MesLocalID autoincrements, so rows inserted in order get keys 1, 2 and so
		/// on; the expected attachment name 2.pic carries the second key.
		/// </summary>
		const string CreateChat = "CREATE TABLE {0}(TableVer INTEGER DEFAULT 1,MesLocalID INTEGER PRIMARY KEY AUTOINCREMENT,MesSvrID INTEGER DEFAULT 0,CreateTime INTEGER DEFAULT 0,Message TEXT,Status INTEGER DEFAULT 0,ImgStatus INTEGER DEFAULT 0,Type INTEGER,Des INTEGER)";

		/// <summary>
		/// Lowercase hex MD5 of the UTF-8 text, two characters per byte and 32 in all. It names the
		/// account folder and each chat's table.
		/// </summary>
		static string Md5(string text)
		{
			using (var md5 = MD5.Create())
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
		}

		/// <summary>
		/// Turns Unix seconds into a local-time string, so expected lines match the local zone. For
		/// example, Date(1600000003) is three seconds after Date(1600000000).
		/// </summary>
		static string Date(long seconds)
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// The LocalInfo archive (a keyed CLocalInfo) and the account's empty session, message and
		/// contact databases; returns the account's folder name.
		/// </summary>
		static string WriteAccount(TestBackup backup, string key, string wxid)
		{
			// In this archive layout, $top.root refers by UID 1 to the info dictionary. That
			// dictionary is the first entry added after "$null" in $objects.
			var archive = new NSDictionary();
			archive["$archiver"] = "NSKeyedArchiver";
			archive["$version"] = 100000;
			archive.AddDict("$top")["root"] = new NSUID(1);
			NSArray objects = archive.AddArray("$objects", "$null");
			NSDictionary info = objects.AddDict();
			// The value returned by objects.Add is wrapped in a UID, so each field refers to an
			// object stored in $objects rather than holding it inline.
			info["$class"] = new NSUID(objects.Add(new NSDictionary { { "$classname", "CLocalInfo" } }));
			// The account name is stored under the caller's key: CurUsrName in most tests and
			// LastUserName for the restore target.
			info[key] = new NSUID(objects.Add(wxid));
			info["LastPhoneNumber"] = new NSUID(objects.Add("13800000000"));
			info["LastNickName"] = new NSUID(objects.Add("Me"));
			// The archive goes to a fixed backup file id rather than a domain path. Its directory
			// has to exist before Save writes the file.
			string path = backup.Storage.GetBackupFilePath("4cdbfaba117c3a12ae120d4cb37b969f50299c56");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			archive.Save(path, NSPropertyListFormat.Binary);

			// The account folder is the MD5 of the account name, and this value is returned for
			// later calls to use as dir.
			string dir = Md5(wxid);
			Exec(backup.FilePath(Domain, "Documents/" + dir + "/session/session.db"),
				"CREATE TABLE SessionAbstract(UsrName TEXT, CreateTime INTEGER, unreadcount INTEGER, ConIntRes1 INTEGER, ConIntRes2 INTEGER, ConStrRes1 TEXT, ConStrRes2 BLOB)");
			// MM.sqlite gets only a placeholder table here. AddChat creates each chat's message
			// table.
			Exec(backup.FilePath(Domain, "Documents/" + dir + "/DB/MM.sqlite"), "CREATE TABLE Hello(a INTEGER)");
			Exec(backup.FilePath(Domain, "Documents/" + dir + "/DB/WCDB_Contact.sqlite"),
				"CREATE TABLE Friend(userName TEXT, type INTEGER, certificationFlag INTEGER, imgStatus INTEGER, encodeUserName TEXT, dbContactLocal BLOB, dbContactOther BLOB, dbContactRemark BLOB, dbContactHeadImage BLOB, dbContactProfile BLOB, dbContactSocial BLOB, dbContactChatRoom BLOB, dbContactBrand BLOB, extFlag INTEGER)");
			return dir;
		}

		/// <summary>
		/// Opens the database at path for a single statement and disposes it, so every later call
		/// sees the earlier writes.
		/// </summary>
		static void Exec(string path, string sql, params SQLiteParameter[] parameters)
		{
			using (var db = new SqliteHelper(path))
				db.ExecuteNonQuery(sql, parameters);
		}

		/// <summary>
		/// messages is a flat list of (Type, Des, Message) triples. For example, 1, 0, "hi bob", 3,
		/// 1, "&lt;img/&gt;" adds a sent type-1 row and a received type-3 row. A count not
		/// divisible by three runs past the end of the array.
		/// </summary>
		static void AddChat(TestBackup backup, string dir, string chat, params object[] messages)
		{
			// Every chat gets a session row with the same creation time and zero unread messages.
			Exec(backup.FilePath(Domain, "Documents/" + dir + "/session/session.db"),
				"insert into SessionAbstract(UsrName, CreateTime, unreadcount) values(@u, 1600000000, 0)", new SQLiteParameter("@u", chat));
			string mm = backup.FilePath(Domain, "Documents/" + dir + "/DB/MM.sqlite");
			string table = "Chat_" + Md5(chat);
			Exec(mm, string.Format(CreateChat, table));
			// CreateTime is the base plus the triple's start index, so the second message is
			// 1600000003, matching Date(1600000003) in Expected.
			for (int i = 0; i < messages.Length; i += 3)
				Exec(mm, "insert into " + table + "(CreateTime, Message, Type, Des) values(@t, @m, @type, @des)", new SQLiteParameter("@t", 1600000000L + i),
					new SQLiteParameter("@m", messages[i + 2]), new SQLiteParameter("@type", messages[i]), new SQLiteParameter("@des", messages[i + 1]));
		}

		/// <summary>
		/// Encodes tag/text pairs as one tag byte, one length byte, then the UTF-8 text. For
		/// example, (0x0a, "Bob") gives 0x0a, 0x03, 'B', 'o', 'b'. The byte cast cuts off the
		/// length of any text over 255 bytes.
		/// </summary>
		static byte[] Tlv(params object[] pairs)
		{
			var data = new MemoryStream();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				byte[] text = Encoding.UTF8.GetBytes((string)pairs[i + 1]);
				// The tag arrives boxed as an int, so it is unboxed to int before being narrowed
				// to a byte.
				data.WriteByte((byte)(int)pairs[i]);
				data.WriteByte((byte)text.Length);
				data.Write(text, 0, text.Length);
			}
			return data.ToArray();
		}

		/// <summary>
		/// remark and chatroom are Tlv blobs or null. Every column not named in the insert keeps
		/// its default.
		/// </summary>
		static void AddFriend(TestBackup backup, string dir, string user, int type, byte[] remark, byte[] chatroom)
		{
			Exec(backup.FilePath(Domain, "Documents/" + dir + "/DB/WCDB_Contact.sqlite"),
				"insert into Friend(userName, type, dbContactRemark, dbContactChatRoom) values(@u, @t, @r, @c)",
				new SQLiteParameter("@u", user), new SQLiteParameter("@t", type), new SQLiteParameter("@r", remark), new SQLiteParameter("@c", chatroom));
		}

		/// <summary>
		/// A one-to-one chat and a group chat with a sent (Des 0) and a received (Des 1) message each,
		/// the system chat "weixin", a public account's chat and the contacts.
		/// </summary>
		static string WriteData(TestBackup backup)
		{
			string dir = WriteAccount(backup, "CurUsrName", "wxid_me");
			AddChat(backup, dir, "wxid_bob", 1, 0, "hi bob", 3, 1, "<img/>");
			AddChat(backup, dir, "123@chatroom", 1, 1, "wxid_amy:\nhello all", 1, 0, "hi all");
			AddChat(backup, dir, "weixin", 1, 0, "welcome");
			AddChat(backup, dir, "gh_news", 1, 0, "advert");
			// The remark fields 0x0a, 0x12 and 0x1a appear in Expected as "Bob", bob_id and Bobby
			// on the contact line.
			AddFriend(backup, dir, "wxid_bob", 3, Tlv(0x0a, "Bob", 0x12, "bob_id", 0x1a, "Bobby"), null);
			// A type-2 friend whose chatroom blob lists members separated by semicolons. It prints
			// as a Chatroom contact named Friends.
			AddFriend(backup, dir, "123@chatroom", 2, Tlv(0x0a, "Friends"), Tlv(0x0a, "wxid_bob;wxid_amy"));
			return dir;
		}

		/// <summary>
		/// Only wxid_bob and 123@chatroom show up: the weixin and gh_news chats from WriteData
		/// print nothing. The group contact has an empty second field because its remark has no
		/// 0x12 tag.
		/// </summary>
		static string[] Expected(string dir)
		{
			return new[]
			{
				"account: wxid_me 13800000000 Me",
				"chat: wxid_bob \"Bob\" messages=2",
				"message: " + Date(1600000000) + " sent - Text hi bob",
				"message: " + Date(1600000003) + " received wxid_bob Image <img/>",
				"attachment: 2.pic image/jpeg Documents/" + dir + "/Img/" + Md5("wxid_bob") + "/2.pic",
				"chat: 123@chatroom \"Friends\" messages=2",
				"message: " + Date(1600000000) + " received wxid_amy Text hello all",
				"message: " + Date(1600000003) + " sent - Text hi all",
				"contact: wxid_bob bob_id \"Bob\" Bobby WeChatUser",
				"contact: 123@chatroom  \"Friends\" Friends Chatroom",
			};
		}

		[Fact]
		public void WeChatPrintsAccountChatsMessagesAttachmentsAndContacts()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string dir = WriteData(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "wechat", backup.Dir));
				Assert.Equal(Expected(dir), TestBackup.Lines(output));
				// A chat's snippet is its newest message, not the largest text.
				using (var db = new WeChatMsgDB(backup.Storage, false))
					Assert.Equal("<img/>", db.GetThreads().First(chat => chat.id == "wxid_bob").snippet);
			}
		}

		[Fact]
		public void WeChatTellsMessageKindsByTypeAndText()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string dir = WriteAccount(backup, "CurUsrName", "wxid_me");
				// All of these rows have Des 0. Rows of type 49 and 50 differ only in their XML
				// text, which decides the printed kind.
				AddChat(backup, dir, "wxid_bob",
					34, 0, "a", 43, 0, "b", 62, 0, "c", 47, 0, "emoji", 10000, 0, "d",
					49, 0, "<type>6</type>", 49, 0, "<type><![CDATA[2001]]></type>", 49, 0, "<type>5</type>", 49, 0, "<url/>",
					50, 0, "<invitetype>0</invitetype>", 50, 0, "<invitetype>1</invitetype>");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "wechat", backup.Dir));
				// Splitting on spaces puts the kind in field 5, after "message:", the date, the
				// time, the direction and the sender.
				var kinds = TestBackup.Lines(output).Where(l => l.StartsWith("message: ")).Select(l => l.Split(' ')[5]);
				// The order follows insertion. Type 49 gives LinkFile for <type>6</type>, RedPack
				// for 2001 inside CDATA, PublicNews for 5 and Link with no type. Type 50 gives
				// VideoCall for invitetype 0 and AudioCall for 1.
				Assert.Equal(new[] { "Audio", "Video", "ShortVideo", "Text", "UserNotice", "LinkFile", "RedPack", "PublicNews", "Link", "VideoCall", "AudioCall" }, kinds);
			}
		}

		[Fact]
		public void RestoreWeChatReplacesTheTargetAccountsChatsAndContacts()
		{
			using (var from = new TestBackup("12.4"))
			using (var to = new TestBackup("13.1"))
			{
				string dir = WriteData(from);
				// The target's archive names its account only by LastUserName.
				string toDir = WriteAccount(to, "LastUserName", "wxid_me");
				// This chat and friend exist only in the target, and Expected(toDir) later shows
				// that the restore removed them.
				AddChat(to, toDir, "wxid_old", 1, 0, "gone");
				AddFriend(to, toDir, "wxid_old", 3, Tlv(0x0a, "Old"), null);

				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "wechat", from.Dir, to.Dir));
				// Two chats, because weixin and gh_news are not counted; four messages; two
				// contacts.
				Assert.Equal("restored wechat: 2 chats, 4 messages, 2 contacts", output.Trim());
				using (var db = new SqliteHelper(to.FilePath(Domain, "Documents/" + toDir + "/DB/MM.sqlite")))
					Assert.Equal(new[] { "1 wxid_amy:\nhello all", "0 hi all" }, db.ExecuteList<string>("select Des || ' ' || Message from Chat_" + Md5("123@chatroom")));
				Assert.Equal(0, TestBackup.Run(out output, "wechat", to.Dir));
				// The restored target must print exactly what the source printed, apart from its
				// own account folder.
				Assert.Equal(Expected(toDir), TestBackup.Lines(output));
			}
		}

		[Fact]
		public void WeChatWithoutAccountSaysSo()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string output;
				// A backup with no account archive gives exit code 1 and a one-line message.
				Assert.Equal(1, TestBackup.Run(out output, "wechat", backup.Dir));
				Assert.Equal("wechat: no WeChat data in " + backup.Dir, output.Trim());
			}
		}
	}
}
