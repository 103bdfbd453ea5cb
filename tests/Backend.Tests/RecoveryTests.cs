/*
 * Tests the recovery layer's native-record conversions and the scan command. One group checks how
 * BaseMsgItemRecord.ParseMsgType maps a message type and a group event to a MsgType and notice
 * type. Another checks how DRPicAttachment.Fill copies a native picture record into a local
 * attachment record. A third checks how DRItems arrays of DRAppContactName become phone numbers,
 * SMS names or a MsgNumberList. Native inputs are strings and structs copied into unmanaged memory
 * with Marshal, so the tested code reads them as it would read native results. The last test runs
 * "scan" through TestBackup.Run and compares its one summary line.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Recovery;

namespace ZALRELIN.Tests
{
	public class RecoveryTests
	{
		/// <summary>
		/// Wraps a managed string as a CUTF8String whose Pointer is an unmanaged ANSI copy made by
		/// Marshal.StringToHGlobalAnsi; the tests use it to fill the native string fields of
		/// structs.
		/// </summary>
		static CUTF8String Native(string value)
		{
			return new CUTF8String { Pointer = Marshal.StringToHGlobalAnsi(value) };
		}

		[Fact]
		public void ParseMsgTypeMapsMessageType()
		{
			var record = new BaseMsgItemRecord();
			// A plain IMAGE message with no group event (UNKOWN) must become a PHOTO.
			record.ParseMsgType(MESSAGETYPE.IMAGE, GROUPEVENTTYPE.UNKOWN);
			Assert.Equal(MsgType.PHOTO, record.msgType);
			// A group's name change is a notice, like the other group events.
			var renamed = new BaseMsgItemRecord();
			renamed.ParseMsgType(MESSAGETYPE.GROUP_NAMECHANGED, GROUPEVENTTYPE.UNKOWN);
			Assert.Equal(MsgType.NOTICE, renamed.msgType);
			Assert.Equal(MsgNoticeType.TYPE_NAME_CHANGED, renamed.noticeType);
		}

		[Fact]
		public void ParseMsgTypeMapsGroupEvents()
		{
			// Each pair is a group event and the notice type it must give when the message type is
			// ISSENDBYGROUP; several events share one notice type, e.g. ADDEDYOU and JOIN both
			// give TYPE_ADDED, and LEAVE, NOTGROUPMEMBER and WASREMOVED all give TYPE_REMOVED.
			var cases = new[]
			{
				Tuple.Create(GROUPEVENTTYPE.ADDEDYOU, MsgNoticeType.TYPE_ADDED),
				Tuple.Create(GROUPEVENTTYPE.JOIN, MsgNoticeType.TYPE_ADDED),
				Tuple.Create(GROUPEVENTTYPE.LEAVE, MsgNoticeType.TYPE_REMOVED),
				Tuple.Create(GROUPEVENTTYPE.CREATEBROADCASTLIST, MsgNoticeType.TYPE_CREATED),
				Tuple.Create(GROUPEVENTTYPE.HEADIMAGECHANGE, MsgNoticeType.TYPE_ICON_CHANGED),
				Tuple.Create(GROUPEVENTTYPE.NAME, MsgNoticeType.TYPE_NAME_CREATED),
				Tuple.Create(GROUPEVENTTYPE.NAMECHANGE, MsgNoticeType.TYPE_NAME_CHANGED),
				Tuple.Create(GROUPEVENTTYPE.NOTGROUPMEMBER, MsgNoticeType.TYPE_REMOVED),
				Tuple.Create(GROUPEVENTTYPE.WASREMOVED, MsgNoticeType.TYPE_REMOVED),
			};
			foreach (var c in cases)
			{
				var record = new BaseMsgItemRecord();
				record.ParseMsgType(MESSAGETYPE.ISSENDBYGROUP, c.Item1);
				Assert.Equal(MsgType.NOTICE, record.msgType);
				Assert.Equal(c.Item2, record.noticeType);
			}
			// RESERVE must leave noticeType untouched; the record starts as TYPE_DELETED so that
			// any overwrite shows up.
			var reserved = new BaseMsgItemRecord { noticeType = MsgNoticeType.TYPE_DELETED };
			reserved.ParseMsgType(MESSAGETYPE.ISSENDBYGROUP, GROUPEVENTTYPE.RESERVE);
			Assert.Equal(MsgNoticeType.TYPE_DELETED, reserved.noticeType);
		}

		[Fact]
		public void FillTakesNameTypesAndSizeFromLocalFile()
		{
			// A real 123-byte local file with a .jpg extension; Fill must read its size from the
			// file, not from the record.
			string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
			File.WriteAllBytes(local, new byte[123]);
			try
			{
				// The name is 126 + 4 = 130 characters; fileName must keep only the last 100
				// (Substring(30)), while path keeps all 130.
				string name = new string('a', 126) + ".jpg";
				var attachment = new DRPicAttachment { pchRealFileName = Native(name), pchRealLocalPath = Native(local) };
				// mediaType starts as Unknown and must be replaced with Photo, taken from the
				// file's type.
				var record = new BaseLocalAttachmentRecord { mediaType = MediaType.Unknown };
				attachment.Fill(record);
				Assert.Equal(name.Substring(30), record.fileName);
				Assert.Equal("image/jpeg", record.mimeType);
				Assert.Equal(MediaType.Photo, record.mediaType);
				Assert.Equal(name, record.path);
				Assert.Equal(local, record.localpath);
				Assert.Equal(123, record.fileSize);
			}
			finally
			{
				File.Delete(local);
			}
		}

		[Fact]
		public void FillWithoutLocalCopyKeepsSize()
		{
			var record = new BaseLocalAttachmentRecord { fileName = "a.png", fileSize = 7 };
			// With no native fields set, Fill keeps the record's own fileSize of 7 and still
			// derives mimeType from the record's fileName extension.
			new DRPicAttachment().Fill(record);
			Assert.Equal(7, record.fileSize);
			Assert.Equal("image/png", record.mimeType);
		}

		/// <summary>
		/// Lays the structs out back to back in one unmanaged block, size bytes each, and wraps it
		/// as a DRItems whose Items points at the first and Count is their number; two names take 2
		/// * size bytes, the second starting at offset size.
		/// </summary>
		static DRItems<DRAppContactName> NativeNames(params DRAppContactName[] names)
		{
			int size = Marshal.SizeOf(typeof(DRAppContactName));
			IntPtr items = Marshal.AllocHGlobal(size * names.Length);
			for (int i = 0; i < names.Length; i++)
				Marshal.StructureToPtr(names[i], items + i * size, false);
			return new DRItems<DRAppContactName> { Items = items, Count = names.Length };
		}

		[Fact]
		public void ContactNamesReadFromNativeArray()
		{
			var items = NativeNames(
				new DRAppContactName { Name = Native("Ann"), Number = Native("+111") },
				new DRAppContactName { Name = Native("Bob"), Number = Native("+222") });
			// ToPhoneNumbers must return the Number fields in array order.
			Assert.Equal(new[] { "+111", "+222" }, items.ToPhoneNumbers());
			SmsContactName[] names = items.ToSmsNames();
			Assert.Equal(2, names.Length);
			Assert.Equal("Bob", names[1].Name);
			Assert.Equal("+222", names[1].Number);
		}

		[Fact]
		public void ToNumberInfosReplacesListAndReadsPicture()
		{
			// A native picture record with only pchLocalPath set; its pointer becomes the first
			// name's Picture below.
			IntPtr picture = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DRPicAttachment)));
			Marshal.StructureToPtr(new DRPicAttachment { pchLocalPath = Native("/tmp/thumb.jpg") }, picture, false);
			var items = NativeNames(
				new DRAppContactName { Name = Native("Ann"), Number = Native("+111") },
				new DRAppContactName { Name = Native("Bob"), Number = Native("+222") });
			// Writes the picture pointer into the first struct's Picture field only, so Bob's
			// Picture keeps the zero pointer it was marshalled with and his HeadImage must stay
			// null.
			Marshal.WriteIntPtr(items.Items, (int)Marshal.OffsetOf(typeof(DRAppContactName), "Picture"), picture);
			var list = new MsgNumberList();
			// A stale entry: ToNumberInfos must replace the list's contents, so the count ends at
			// 2, not 3.
			list.Add(new MsgNumber(0, "+999", "Old"));
			items.ToNumberInfos(list);
			Assert.Equal(2, list.Count);
			Assert.Equal("Ann", list[0].Name);
			Assert.NotNull(list[0].HeadImage);
			Assert.Null(list[1].HeadImage);
		}

		[Fact]
		public void ScanAnswersByWhetherPathIsDatabase()
		{
			using (var folder = new TestBackup())
			{
				string db = folder.Local("app.sqlite");
				using (var connection = new SQLiteConnection("Data Source=" + db))
				{
					connection.Open();
					using (var command = new SQLiteCommand("CREATE TABLE t (a INTEGER)", connection))
						command.ExecuteNonQuery();
				}
				// Clears the pools so that no pooled connection still holds the file when the scan
				// opens it, since this connection string does not set Pooling=False.
				SQLiteConnection.ClearAllPools();
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "scan", db));
				Assert.Equal("scan: Successe, 0 records", output.Trim());
				// A path with no file behind it must give a nonzero exit code and ScanError with
				// no records.
				Assert.NotEqual(0, TestBackup.Run(out output, "scan", db + ".missing"));
				Assert.Equal("scan: ScanError, 0 records", output.Trim());
			}
		}
	}
}
