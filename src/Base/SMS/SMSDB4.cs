/*
 * Reads and writes the SMS/MMS tables of an iOS messages SQLite database (msg_group, group_member,
 * message, msg_pieces) for the shared SMS interfaces. Reads run fixed SQL through the helper into
 * the DB*Record row classes, whose Fill methods copy columns into the IOS*Record objects. Writes
 * go through UpdateThread, UpdateMsg and UpdateAttachment, which branch on each item's ItemState
 * and build a row object of the matching nested table class. After every insert, the new SQLite
 * rowid is written back into the item's Id, so later rows (group members, attachment paths,
 * pieces) can point to it. The three custom SQL functions are registered once, when the class is
 * first used.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using System.Runtime.CompilerServices;
using ZALRELIN.Serialization;
using System.Xml.Serialization;
using System.Text;

namespace ZALRELIN.Device.Base.SMS
{
	//MessageData.sqlite
	internal sealed class SMSDB4 : ISMSDB, IDisposable
	{
		#region  类型定义...
		//Chat
		[XmlRoot("msg_group")]
		internal class GroupTable
		{
			/// <summary>
			/// Row for msg_group, built from a thread. The constructor sets type to 1 when the
			/// thread has more than one number. It points newest_message at the Id of the thread's
			/// last item, or leaves it 0 when the thread has no items.
			/// </summary>
			[Obfuscation] public int ROWID;
			[Obfuscation] public int  type;            
			[Obfuscation] public int  newest_message;  
			[Obfuscation] public int  unread_count;    
			[Obfuscation] public int  hash;  

			public GroupTable(IBaseIOSSmsThread thread)
			{
				ROWID = thread.Id;
				type = 0;
				string[] phonenums = ((ISmsThread)thread).Numbers;
				//如果有多个电话
				if (null != phonenums && 1 < phonenums.Length) type = 1;
				//显示最后一条短信
				//在添加之前计算
				if (0 < ((ISmsThread)thread).Items.Count)
					newest_message = ((ISmsThread)thread).Items[((ISmsThread)thread).Items.Count - 1].Id;
				//传进来之前就已经更新过未读信息
				unread_count = ((ISmsThread)thread).UnReadCount;
				// The hash is worked out from the same number array that decided the type.
				hash = CalcNumbersHash(phonenums);
			}

			/// <summary>
			/// Joins the last four characters of each number, or the whole number if it is shorter,
			/// and hashes the UTF-8 bytes. For example, {"13800138000","555"} gives "8000555". A
			/// null or empty array gives 0.
			/// </summary>
			private int CalcNumbersHash(string[] phonenums)
			{
				if (null != phonenums && 0 < phonenums.Length)
				{
					StringBuilder sb = new StringBuilder();
					foreach (string s in phonenums)
					{
						if (s.Length > 4) sb.Append(s.Substring(s.Length - 4));
						else sb.Append(s);
					}

					return CalcHash(Encoding.UTF8.GetBytes(sb.ToString()));
				}
				return 0;
			}

			/// <summary>
			/// For each byte, XORs it into the running value and then multiplies by the prime, in
			/// 64-bit arithmetic. The final int cast keeps only the low 32 bits, and those depend
			/// only on the low 32 bits at each step. Null or empty input gives 0.
			/// </summary>
			private int CalcHash(byte[] bt)
			{
				if (null != bt && 0 < bt.Length)
				{
					// The long product can overflow and wrap in an unchecked context, which does
					// not affect the low 32 bits that are kept.
					long result = 0x811c9dc5;  // 这里将 result 的类型扩大到 long  
					int prime = 0x01000193;  

					for (int k = 0; k < bt.Length; k++)
					{
						result = prime * (result ^ bt[k]);
					} 
					return (int)result;
				}
				return 0;
			}
		}

		//Attachment
		[XmlRoot("madrid_attachment")]
		internal class AttachmentTable
		{
			/// <summary>
			/// Row shape for an attachment record. Created and modified times are stored as whole
			/// seconds since the 2001 epoch.
			/// </summary>
			[Obfuscation] public int ROWID;
			[Obfuscation] public string attachment_guid;
			[Obfuscation] public long created_date;
			[Obfuscation] public long start_date;
			[Obfuscation] public string filename;
			[Obfuscation] public string uti_type;
			[Obfuscation] public string mime_type;
			[Obfuscation] public int transfer_state;
			[Obfuscation] public bool is_incoming;
			[Obfuscation] public int message_id;

			public AttachmentTable(IBaseIOSAttachment attach)
			{
				IOSAttachmentRecord record = (IOSAttachmentRecord)attach.Record;
				ROWID = record.id;
				attachment_guid = record.guid;
				created_date = (long)DateTimeUtils.ToEpoch2001(record.createTime);
				start_date = (long)DateTimeUtils.ToEpoch2001(record.modifiedTime);
				filename = record.path;
				// The UTI comes from the MIME type when there is one, or else from the file
				// extension. If both are empty, uti_type stays null.
				if (!string.IsNullOrEmpty(record.mimeType)) uti_type = MimeTypes.UTIByMimeType(record.mimeType);
				else if (!string.IsNullOrEmpty(record.extension)) uti_type = MimeTypes.UTIByExtension(record.extension);
				mime_type = record.mimeType;
				transfer_state = 5;
				// An attachment counts as incoming only when its owning message was received.
				is_incoming = (((IMsgItem)attach.SmsItem).SendState == SmsSendState.IOSSendStateRecieved);
				message_id = -1;
			}
		}

		//Attachment
		[XmlRoot("msg_pieces")]
		internal class MsgPiecesTable
		{
			/// <summary>
			/// Row for msg_pieces. One constructor builds the main row from an attachment, and the
			/// other builds the companion row that UpdateAttachment inserts before non-text parts.
			/// </summary>
			[Obfuscation] public int ROWID;
			[Obfuscation] public int message_id;
			[Obfuscation] public byte[] data;
			[Obfuscation] public int part_id;
			[Obfuscation] public int preview_part;
			[Obfuscation] public string content_type;
			[Obfuscation] public int height;
			[Obfuscation] public int version;
			[Obfuscation] public int flags;
			[Obfuscation] public string content_id;
			[Obfuscation] public string content_loc;
			[Obfuscation] public byte[] headers;

			/// <summary>
			/// Companion row: it copies only message_id and part_id, and preview_part is set to the
			/// part id. ROWID, content_id and content_loc are left at their defaults. Because
			/// content_id stays null, QueryMMSAttachments never reads this row back.
			/// </summary>
			public MsgPiecesTable(MsgPiecesTable piece)
			{
				message_id = piece.message_id;
				part_id = piece.part_id;
				preview_part = piece.part_id;
				content_type = string.Empty;
				//恩 文件类型默认为图片
				version = (int)VersionTypeValue.pict;
			}

			public MsgPiecesTable(IBaseIOSAttachment attach)
			{
				IOSAttachmentRecord record = (IOSAttachmentRecord)attach.Record;
				ROWID = record.id;
				message_id = attach.SmsItem.Id;
				content_loc = record.fileName;
				content_type = attach.MimeType;
				// A negative Index leaves part_id 0 and content_id null. Otherwise content_id is
				// Index + 1, so index 0 is stored as "1".
				int nParID = attach.Index;
				if (0 <= nParID)
				{
					part_id = nParID;
					content_id = (nParID + 1).ToString();
				}

				// Text parts, or parts with no MIME type, carry the MMS flag and store their title
				// as UTF-8 bytes in data instead of pointing to a file.
				if (string.IsNullOrEmpty(attach.MimeType) || attach.MediaType == MediaType.Text)
				{
					flags = (int)MSGFlags.MMS;
					if (!string.IsNullOrEmpty(record.title))
					{
						data = Encoding.UTF8.GetBytes(record.title);
					}
				}

				version = (int)VersionTypeValue.pict;
				preview_part = -1;
			}
		}

        [XmlRoot("group_member")]
        internal class GroupMemberTable
        {
            /// <summary>
            /// Row for group_member: one address (and its region) in one group. UpdateThread fills
            /// it in, and QueryGroupMembers reads it back.
            /// </summary>
            [Obfuscation] public int ROWID;
            [Obfuscation] public int group_id;
            [Obfuscation] public string address;
            [Obfuscation] public string country;
        }

		[XmlRoot("madrid_chat")]
		internal class MessageTable
		{
			/// <summary>
			/// Row written to the message table. recipients holds a binary property list array that
			/// contains only this message's address.
			/// </summary>
			[Obfuscation] public int ROWID;
			[Obfuscation] public string address;
			[Obfuscation] public long date;
			[Obfuscation] public string text;
			[Obfuscation] public int flags;
			[Obfuscation] public int replace;
			[Obfuscation] public string svc_center;
			[Obfuscation] public int group_id;
			[Obfuscation] public int association_id;
			[Obfuscation] public int height;
			[Obfuscation] public int UIFlags;
			[Obfuscation] public int version;
			[Obfuscation] public string subject;
			[Obfuscation] public string country;
			[Obfuscation] public byte[] headers;
			[Obfuscation] public byte[] recipients;
			[Obfuscation] public bool read;

			public MessageTable(IBaseIOSSmsItem item)
			{
				IOSSmsRecord record = (IOSSmsRecord)item.Record;
				ROWID = record.id;

				text = record.text;
				subject = record.subject;
				country = item.Thread.TwoLetterRegionName;
				group_id = item.Thread.Id;
				address = record.number;

				NSArray arr = new NSArray();
				arr.Add(address);
				recipients = new NSPropertyList(arr).GetBytes(NSPropertyListFormat.Binary);
				
				// The message date is stored as seconds since 1970. DBSmsRecord.Fill converts it
				// back with DateTimeFrom1970.
				date = (long)DateTimeUtils.ToEpoch1970(((IMsgItem)item).Time);
				SMSFlags smsFlags = SMSFlags.None;
				// Send states map to flags as follows. Any failure-like state maps to SentError.
				// Received maps to Read or None, depending on the record's read bit. Sended maps
				// to Sent. Any other state keeps None. DBSmsRecord.Fill applies the reverse
				// mapping when reading.
				switch (record.sendstate)
				{
					case SmsSendState.IOSSendStateFailed:
					case SmsSendState.IOSSendStateUnknown:
					case SmsSendState.IOSSendStateSendFailed:
					case SmsSendState.IOSSendStateWaitRedirect:
						{
							smsFlags = SMSFlags.SentError;
						} break;
					case SmsSendState.IOSSendStateRecieved:
						{
							if (record.read) smsFlags = SMSFlags.Read;
							else smsFlags = SMSFlags.None;
						} break;
					case SmsSendState.IOSSendStateSended:
						{
							smsFlags = SMSFlags.Sent;
						} break;
				}
				flags = (int)smsFlags;
				// read is true for every flag except None, so sent and failed messages are stored
				// as read.
				read = (smsFlags != SMSFlags.None);
				version = (int)MessageVersionValue.Version_0;
				UIFlags = (int)ZALRELIN.Device.Base.SMS.UIFlags.None;
			}
		}
		#endregion

		#region 变量定义
		private Version iOSVersion;
		private string dbPath;
		private SqliteHelper helper;

		private static readonly string[] DeleteSMSThreadSqls = new string[2] { "delete from msg_group where ROWID=@id", "delete from group_member where group_id=@id" };
		private static readonly string[] DeleteSMSSqls = new string[1] { "delete from message where ROWID=@id" };
		private static readonly string[] DeleteSMSAttachmentSql = new string[1] { "delete from msg_pieces where ROWID=@id" };
		/// <summary>
		/// Empties all four tables; ClearAll runs these statements.
		/// </summary>
		private static readonly string[] ClearAllSqls = new string[4]{
                                                                          "delete from msg_group",
                                                                          "delete from group_member",
                                                                          "delete from message",
                                                                          "delete from msg_pieces",
                                                                      };

		private const string SmsCountQuerySql = "select count(*) from message";
		/// <summary>
		/// Returns one row per msg_group, with its member addresses and countries joined by '|',
		/// message count, unread count (read == 0), and highest message ROWID. Because max() is the
		/// only min/max aggregate, SQLite takes the bare text, subject and date columns from the
		/// row with the highest ROWID. That makes them the thread's last message. Groups without
		/// messages get null stats.
		/// </summary>
		private const string SMSThreadsQuerySql = "select chat.ROWID as id, " +
													   "chat_msg_stat.msgcount as msgcount, " +
													   "chat_msg_stat.unread_count as unread_count," +
													   "chat_msg_stat.lastmsgid as lastmsgid, " +
													   "chat_msg_stat.text as text, " +
													   "chat_msg_stat.subject as subject, " +
													   "chat_msg_stat.date as date, " +
													   "handle.address as number, " +
													   "handle.country as country " +
												  "from msg_group as chat " + 
												  "left outer join " +
												  "(select group_id, group_concat(address, '|') as address, group_concat(country, '|') as country " +
												   "from group_member " +
												   "group by group_id) as handle " +
												  "on chat.ROWID=handle.group_id " +
												  "left outer join " +
												  "(select msg.group_id as chat_id, " +
												  "count(msg.ROWID) as msgcount, " +
												  "count(case when msg.read == 0 then 1 else NULL end) as unread_count, " +
												  "max(msg.ROWID) as lastmsgid, " +
												  "msg.text as text, " +
												  "msg.subject as subject, " +
												  "msg.date as date " +
												  "from message as msg " +
												  "group by msg.group_id) " +
												  "as chat_msg_stat " +
												  "on chat.ROWID=chat_msg_stat.chat_id " +
												  "order by date desc, id desc";
		/// <summary>
		/// Reads all messages. number comes from message.address, not from the joined member list.
		/// </summary>
		private const string SMSItemsQuerySql = "select message.ROWID as id, " +
													    "message.subject, message.text, " +
													    "message.date,  " +
													    "message.address as number, " +
													    "message.read as is_read, " +
													    "message.flags " +
												"from message " +
												"left outer join " +
												"(select group_id, group_concat(address, '|') as address " +
												 "from group_member " +
												 "group by group_id) as handle " +
												"on message.group_id=handle.group_id ";
        private const string SMSThreadItemsQuerySql = "select message.ROWID as id, " +
														    "message.subject, message.text, " +
														    "message.date,  " +
														    "message.address as number, " +
														    "message.read as is_read, " +
														    "message.flags " +
													  "from message " +
													  "left outer join " +
													  "(select group_id, group_concat(address, '|') as address " +
													   "from group_member " +
													   "group by group_id) as handle " +
													  "on message.group_id=handle.group_id " +
													  " where message.group_id=@chat_id";
		/// <summary>
		/// Only pieces with a content_id are returned, so the companion rows made by the copying
		/// MsgPiecesTable constructor are left out.
		/// </summary>
		private const string SMSMMSAttachmentQuerySql = "select * from msg_pieces where message_id=@msg_id and content_id is not null " +
														"order by content_id";
		private const string SMSGroupMemberQuerySql = "select * from group_member where group_id=@group_id and address=@address";
		#endregion

		static SMSDB4()
		{
			// Registration is done under the helper's shared lock, and the static constructor runs
			// it once per type, before any query can call these functions.
			lock (SqliteHelper.SyncRoot)
			{
				System.Data.SQLite.SQLiteFunctionHelper.SafeRegisterFunction(typeof(read));
			    System.Data.SQLite.SQLiteFunctionHelper.SafeRegisterFunction(typeof(delete_attachment_path));
			    System.Data.SQLite.SQLiteFunctionHelper.SafeRegisterFunction(typeof(before_delete_attachment_path));
			}
		}

		#region SQLite Function Class
		/// <summary>
		/// SQL function read(x) returns x converted to an int, or 33 when called without an
		/// argument.
		/// </summary>
		[SQLiteFunctionAttribute(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
		class read : SQLiteFunction
		{
			public override object Invoke(object[] args)
			{
				if (args.Length < 1) return 33;

				return Convert.ToInt32(args[0]);
			}
		}

		/// <summary>
		/// SQL function delete_attachment_path(x) returns x as a string, or an empty string when
		/// called without an argument.
		/// </summary>
		[SQLiteFunctionAttribute(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
		class delete_attachment_path : SQLiteFunction
		{
			public override object Invoke(object[] args)
			{
				if (args.Length < 1) return string.Empty;
				return Convert.ToString(args[0]);
			}
		}

        /// <summary>
        /// SQL function before_delete_attachment_path(type, loc) returns true only when type
        /// converts to a positive int and loc is a non-empty string.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
        class before_delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                var result = true;
                if (args.Length < 2) return false;
                try
                {
                    //发送并没有附件
                    var msg_type = Convert.ToInt32(args[0]);
                    var content_loc = args[1].ToString();
                    if (string.IsNullOrEmpty(content_loc) || msg_type <= 0)
                    {
                        result = false;
                    }
                }
                catch
                {
                    // Conversion errors, including a null second argument, make the result false
                    // instead of failing the SQL statement.
                    result = false;
                }
                return result;
            }
        }
		#endregion

		#region Const Value Define
		/// <summary>
		/// Values of the message.flags column. None and UnRead are both 0, so a switch case on None
		/// also matches unread rows.
		/// </summary>
		private enum SMSFlags : int
		{
			None = 0,
			UnRead = 0,
			Read = 0x2,

			Sent = 3,
			Sent5 = 5,
			SentError = 33,
			SentError2 = 35,
			SentAsText = 0x4003,
		}
		#endregion

		#region 构造析构
		/// <summary>
		/// Opens a helper on the database path at construction time. The connection it holds is
		/// released by Dispose(true).
		/// </summary>
		public SMSDB4(string dbPath, Version iOSVersion)
		{
			this.iOSVersion = iOSVersion;
			this.dbPath = dbPath;
            helper = new SqliteHelper(this.dbPath, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
		}

		~SMSDB4()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The helper is disposed only on the explicit Dispose path. The finalizer, which passes
		/// false, does not touch it.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (disposing && null != helper)
			{
				helper.Dispose();
			}
		}
		#endregion

		#region 操作开始、结束

		public void BeginUpdate()
		{
		}

		public void EndUpdate()
		{
		}
		#endregion

		#region Properties
		public bool Exists
		{
			get { return File.Exists(dbPath); }
		}
		#endregion

		#region 功能...
		#region 查询
		//查询会话
		public IEnumerable<IOSThreadRecord> GetThreads()
		{
			// Each row from the thread query is converted, and threads whose converted time is
			// DateTime.MinValue are dropped. A kept thread records its own rowid in Ids, which
			// GetItems(thread) later walks.
			List<IOSThreadRecord> recordList = new List<IOSThreadRecord>();
			foreach (DBThreadRecord dr in QueryThreads())
			{
				IOSThreadRecord rec = new IOSThreadRecord();
				dr.Fill(rec);
				if (rec.time != DateTime.MinValue)
				{
					recordList.Add(rec);
					rec.Ids.Add(dr.id);
				}
			}

			return recordList;
		}

		//获得短信
		public IEnumerable<IOSSmsRecord> GetItems()
		{
			// ExecuteDataParser runs the query and applies the Fill lambda to copy each
			// DBSmsRecord row into a new IOSSmsRecord.
			return helper.ExecuteDataParser<DBSmsRecord, IOSSmsRecord>((item1, item2) => item1.Fill(item2), SMSItemsQuerySql);
		}

		public IEnumerable<IOSSmsRecord> GetItems(IBaseIOSSmsThread thread)
		{
			// When Ids is empty, the thread's own id is added, so messages are always looked up by
			// at least that group. Every returned message gets chat_id set to the thread's id,
			// even when it came from another id in Ids.
			IOSThreadRecord record = (IOSThreadRecord)thread.Record;
			if (null != record.Ids && 0 >= record.Ids.Count) record.Ids.Add(record.id);
			List<IOSSmsRecord> recordList = new List<IOSSmsRecord>();
			foreach (int id in record.Ids)
			{
				foreach (DBSmsRecord dr in QueryItems(id))
				{
					IOSSmsRecord rec = new IOSSmsRecord();
					dr.Fill(rec);
					rec.chat_id = record.id;
					recordList.Add(rec);
				}
			}

			return recordList;
		}

		//文件被保存在
		//<thread.id&0xff>/<id&0xf>/<msg.id>-<partNumber>.<扩展名>
		public IEnumerable<IOSAttachmentRecord> GetAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName)
		{
			// Each msg_pieces row of the message becomes an attachment record. The message is
			// switched to MMS only when at least one such row exists.
			List<IOSAttachmentRecord> recordList = new List<IOSAttachmentRecord>();
			//MMS
			IEnumerable<DBSmsPiecesRecord> mmsPartList = QueryMMSAttachments(smsItem.Id);
			if (null != mmsPartList)
			{
				foreach (DBSmsPiecesRecord dr in mmsPartList)
				{
                    smsItem.SmsType = SmsType.IOSSmsTypeMMS;
					IOSAttachmentRecord rec = new IOSAttachmentRecord();
					dr.Fill(smsItem, rec, smsRootPath);
					recordList.Add(rec);
				}
			}

			return recordList;
		}

		public IList<string> GetAllAttachmentFileFullNameList()
		{
			return null;
		}

		public long GetTotalAttachmentSize()
		{
			return 0;
		}
		#endregion

		#region 操作
		#region 更新
		/// <summary>
		/// After an insert, the new rowid is written back into dataItem.Id. Callers then use that
		/// Id, for example to build attachment paths in UpdateMsg.
		/// </summary>
		private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object dataObj)
		{
			int retVal = helper.UpdateTableByDataItem(tableName, dataItem.ItemState, dataObj);
			if (DataItemState.InsertItem == dataItem.ItemState)
			{
				dataItem.Id = GetLastInsertRowId();
			}

			return retVal;
		}

		//更新线程
		public int UpdateThread(IBaseIOSSmsThread thread)
		{
			// Delete forwards to DeleteThread. Update rewrites only the msg_group row. Insert also
			// sets the new id on the thread and its items, and adds missing group_member rows.
			int retVal = 0;
            switch (thread.ItemState)
			{
				case DataItemState.DeleteItem:
					{
						return DeleteThread(thread);
					}
				case DataItemState.UpdateItem:
					{
						thread.AddAllSmsNumbers();
						GroupTable dataObj = new GroupTable(thread);
						retVal = UpdateTableByDataItem("msg_group", thread, dataObj);
					} break;
				case DataItemState.InsertItem:
					{
						thread.AddAllSmsNumbers();
						int lastThreadId = 0;
                        ((IOSThreadRecord)thread.Record).Ids.Clear();
						GroupTable dataObj = new GroupTable(thread);
                        // The insert goes through the helper directly, not UpdateTableByDataItem,
                        // so the rowid is read and applied here by hand.
                        retVal = helper.UpdateTableByDataItem("msg_group", thread.ItemState, dataObj);
						lastThreadId = GetLastInsertRowId();
						thread.Id = lastThreadId;
						((IOSThreadRecord)thread.Record).Ids.Add(lastThreadId);
                        foreach (IBaseIOSSmsItem item in ((ISmsThread)thread).Items)
						{
							item.ThreadId = lastThreadId;
						}

						//群主记录
						GroupMemberTable groupMemberTable = new GroupMemberTable();
						foreach(string number in ((ISmsThread)thread).Numbers)
						{
							// A member row is inserted only if no row already exists for this
							// group id and address, so duplicate numbers are not stored twice.
							IList<GroupMemberTable> retTable = QueryGroupMembers(lastThreadId, number);
							if (null != retTable && 0 < retTable.Count)
							{
								groupMemberTable = retTable[0];
							}
							else
							{
								groupMemberTable.ROWID = 0;
								groupMemberTable.group_id = lastThreadId;
                                groupMemberTable.address = number;
								groupMemberTable.country = thread.TwoLetterRegionName;
                                if (0 < helper.UpdateTableByDataItem("group_member", DataItemState.InsertItem, groupMemberTable))
								{
									groupMemberTable.ROWID = GetLastInsertRowId();
								}
							}
						}
					} break;
			}

			return retVal;
		}

		//更新短信
		public int UpdateMsg(IBaseIOSSmsItem item)
		{
			// Delete forwards to DeleteSms, and Update rewrites the message row. On Insert,
			// attachment paths are built only after the insert, because they use the new rowid
			// that UpdateTableByDataItem writes into item.Id.
			int retVal = 0;
			switch (item.ItemState)
			{
				case DataItemState.DeleteItem: return DeleteSms(item);
                case DataItemState.UpdateItem:
                    {
                        var dataObj = new MessageTable(item);
                        retVal = UpdateTableByDataItem("message", item, dataObj);
                    } break;
				case DataItemState.InsertItem:
					{
						MessageTable dataObj = new MessageTable(item);
						retVal = UpdateTableByDataItem("message", item, dataObj);
						foreach (IBaseIOSAttachment attachItem in ((IMsgItem)item).Attachments)
						{
							// Path layout: thread id & 0xff as two hex digits, then message id &
							// 0xf as two decimal digits, then id-index.ext. For example, thread
							// 300, message 1234, index 0, jpg gives Parts/2c/02/1234-0.jpg, with
							// preview Parts/2c/02/1234-0-preview.
							attachItem.Path = UnixPath.Combine("/var/mobile/Library/SMS/Parts/",
                            String.Format(NumberFormatInfo.InvariantInfo ,"{0:x2}/{1:d2}/{2}-{3}.{4}",
													  item.ThreadId & 0xff,
                                            ((IRWIntIdKeyDataItem)item).Id & 0xf,
                                                      ((IRWIntIdKeyDataItem)item).Id, attachItem.Index, attachItem.Extension));
                            ((IOSAttachmentRecord)attachItem.Record).previewPath = UnixPath.Combine("/var/mobile/Library/SMS/Parts/",
                            String.Format(NumberFormatInfo.InvariantInfo ,"{0:x2}/{1:d2}/{2}-{3}-preview",
													  item.ThreadId & 0xff,
                                            ((IRWIntIdKeyDataItem)item).Id & 0xf,
												      ((IRWIntIdKeyDataItem)item).Id, attachItem.Index));
						}
					} break;
			}

			return retVal;
		}

		//更新或插入附件.
		public int UpdateAttachment(IBaseIOSAttachment attach)
		{
			// Delete forwards to DeleteAttachment. Insert writes a companion row first for
			// non-text parts and then the main row. Each insert overwrites attach.Id, so it ends
			// up holding the main row's rowid, and retVal holds only the second result.
			int retVal = 0;
			switch (attach.ItemState)
			{
			    case DataItemState.DeleteItem: return DeleteAttachment(attach);
                case DataItemState.UpdateItem:
                    {
                        MsgPiecesTable msgPieces = new MsgPiecesTable(attach);
                        retVal = UpdateTableByDataItem("msg_pieces", attach, msgPieces);
                        break;
                    }
			    case DataItemState.InsertItem:
					{
                        
						MsgPiecesTable msgPieces = new MsgPiecesTable(attach);
						//非文本附件需要添加一个关联记录
						if (attach.MediaType != MediaType.Text)
						{
							MsgPiecesTable attachmentTable = new MsgPiecesTable(msgPieces);
							retVal = UpdateTableByDataItem("msg_pieces", attach, attachmentTable);
						}

						retVal = UpdateTableByDataItem("msg_pieces", attach, msgPieces);
					} break;
			}

			return retVal;
		}
		#endregion

		//clear all
		public int ClearAll()
		{
			return helper.ExecuteNonQuery(ClearAllSqls);
		}

		//删除短信
		#region 删除操作
		private int DeleteThread(IBaseIOSSmsThread thread)
		{
			// Each delete binds the item's Id as @id for every statement in its array.
			SQLiteParameter param = new SQLiteParameter("@id", ((IIntIdKeyDataItem)thread).Id);
			return helper.ExecuteNonQuery(DeleteSMSThreadSqls, param);
		}

		private int DeleteSms(IBaseIOSSmsItem smsItem)
		{
			SQLiteParameter param = new SQLiteParameter("@id", ((IIntIdKeyDataItem)smsItem).Id);
			return helper.ExecuteNonQuery(DeleteSMSSqls, param);
		}

		private int DeleteAttachment(IBaseIOSAttachment attachment)
		{
			SQLiteParameter param = new SQLiteParameter("@id", ((IIntIdKeyDataItem)attachment).Id);
			return helper.ExecuteNonQuery(DeleteSMSAttachmentSql, param);
		}
		#endregion

		//获得最新插入SQL的rowid
		private int GetLastInsertRowId()
		{
			// The helper's 64-bit rowid is cast to int to fit the int Id fields.
			return (int)helper.GetLastInsertRowId();
		}

		#endregion

        public int GetMsgCount()
        {
            return helper.ExecuteIntScalar(SmsCountQuerySql);
        }

        public int GetThreadCount()
        {
            return helper.ExecuteIntScalar("select count(*) from msg_group");
        }

		#region 查询...
		#region 查询records
		//查询群主
        private IList<GroupMemberTable> QueryGroupMembers(int chatId, string address)
		{
			// Looks up member rows by group id and address. UpdateThread uses the result to skip
			// numbers that are already stored.
			SQLiteParameter[] paramters = new SQLiteParameter[] {
                                                                    new SQLiteParameter("@group_id", chatId),
                                                                    new SQLiteParameter("@address", address)
                            	                                };
            return helper.ExecuteDataList<GroupMemberTable>(SMSGroupMemberQuerySql, paramters);
		}

		private IEnumerable<DBThreadRecord> QueryThreads()
		{
			return helper.ExecuteDataReader<DBThreadRecord>(SMSThreadsQuerySql);
		}

		private IEnumerable<DBSmsRecord> QueryItems()
		{
			return helper.ExecuteDataReader<DBSmsRecord>(SMSItemsQuerySql);
		}

		private IEnumerable<DBSmsRecord> QueryItems(int threadId)
		{
			return helper.ExecuteDataReader<DBSmsRecord>(SMSThreadItemsQuerySql, new SQLiteParameter("@chat_id", threadId));
		}

		private IEnumerable<DBSmsPiecesRecord> QueryMMSAttachments(int messageId)
		{
            return helper.ExecuteDataReader<DBSmsPiecesRecord>(SMSMMSAttachmentQuerySql, new SQLiteParameter("@msg_id", messageId));
		}
		#endregion


		#region 数据转换类
		/// <summary>
		/// Row shape of SMSThreadsQuerySql. Fill splits the '|'-joined numbers and countries back
		/// into arrays.
		/// </summary>
		internal class DBThreadRecord
		{
			[Obfuscation] public int id = 0;
			[Obfuscation] public int msgcount = 0;
			[Obfuscation] public int unread_count = 0;
			[Obfuscation] public int lastmsgid = 0;

			[Obfuscation] public string number;
			[Obfuscation] public string country;
			[Obfuscation] public string text;
			[Obfuscation] public long date = 0;

			public void Fill(IOSThreadRecord record)
			{
				record.id = id;
				record.msgcount = msgcount;
				record.unreadcount = unread_count;
				record.snippet = text;
				record.time = DateTimeUtils.DateTimeFrom1970(date);

				string[] numbers = null;
				if (!string.IsNullOrEmpty(number)) numbers = number.Split('|');
				// Countries are passed along only when both lists are present. For example,
				// "+1555|+1666" with "us|us" gives two numbers paired with two regions. An empty
				// number list gives a null numbers array.
				if (!string.IsNullOrEmpty(number) && !string.IsNullOrEmpty(country)) record.numberInfos.Add(numbers, country.Split('|'));
				else record.numberInfos.Add(numbers);
			}
		}

		/// <summary>
		/// Row shape of the message queries. Fill turns the stored flags back into a send state and
		/// read bit, undoing MessageTable's mapping.
		/// </summary>
		internal class DBSmsRecord
		{
			[Obfuscation] public int id = 0;
			[Obfuscation] public string subject;
			[Obfuscation] public string text;
			[Obfuscation] public string number;
			[Obfuscation] public long date = 0;
			[Obfuscation] public bool is_read;
			[Obfuscation] public int flags = 0;

			public void Fill(IOSSmsRecord record)
			{
				record.id = id;
				record.subject = subject;
				record.text = text;
				record.number = number;
				record.read = is_read;
				record.time = DateTimeUtils.DateTimeFrom1970(date);

				switch ((SMSFlags)flags)
				{
					// For received rows, the read bit is taken from the flag value, overriding the
					// is_read column read just above.
					case SMSFlags.None:
						{
							record.sendstate = SmsSendState.IOSSendStateRecieved;
							record.read = false;
						} break;
					case SMSFlags.Read:
						{
							record.sendstate = SmsSendState.IOSSendStateRecieved;
							record.read = true;
						} break;
					case SMSFlags.Sent:
					case SMSFlags.SentAsText:
						{
							record.sendstate = SmsSendState.IOSSendStateSended;
						} break;
					case SMSFlags.SentError:
					case SMSFlags.SentError2:
						{
							record.sendstate = SmsSendState.IOSSendStateSendFailed;
						} break;
					// Any flag value not listed, such as Sent5, is treated as sent.
					default:
						{
							record.sendstate = SmsSendState.IOSSendStateSended;
						} break;
				}
				record.smstype = SmsType.IOSSmsTypeSMS;
			}
		}

		/// <summary>
		/// Row shape of SMSMMSAttachmentQuerySql. Fill turns a piece row into an attachment record
		/// and resolves its local files.
		/// </summary>
		internal class DBSmsPiecesRecord
		{
			[Obfuscation] public int id;
			[Obfuscation] public byte[] data;
			[Obfuscation] public int part_id;
			[Obfuscation] public int preview_part;
			[Obfuscation] public int height;
			[Obfuscation] public int version;
			[Obfuscation] public int flags;
			[Obfuscation] public string content_type;
			[Obfuscation] public int content_id;
			[Obfuscation] public string content_loc;
			[Obfuscation] public byte[] headers;

			public void Fill(IBaseIOSSmsItem smsItem, IOSAttachmentRecord record, string smsRootPath)
			{
				record.id = id;
				record.fileName = content_loc;
				//处理非法字符使其可以使用系统方法获取.
				string pa = record.fileName.ReplacePathInvalidChars(' ');
				record.extension = Path.GetExtension(pa).TrimStart('.');

				// Plain-text pieces with inline data become a titled text record. All other pieces
				// keep content_loc as title and path, and FindMMSParts looks up their local file
				// and thumbnail.
				if (null != data && 0 == string.Compare(content_type, "text/plain", StringComparison.CurrentCultureIgnoreCase))
				{
					record.title = Encoding.UTF8.GetString(data);
					record.fileName = content_loc;
				}
				else
				{
					record.title = content_loc;
					record.path = pa;

					IOSSMSDBGeneral.FindMMSParts(smsItem, smsRootPath, pa, content_id, part_id, out record.localpath, out record.localthumb, ref record.extension, out record.needFlipPreview);
				}

				// Both created and modified times are taken from the owning message's time, since
				// the piece row itself stores no date.
				record.createTime = ((IOSSmsRecord)smsItem.Record).time;
				record.modifiedTime = ((IOSSmsRecord)smsItem.Record).time;
				record.mimeType = content_type;
				record.mediaType = MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
			}
		}
		#endregion
		#endregion
		#endregion
	}
}
