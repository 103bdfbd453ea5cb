/*
 * Reads and writes one SQLite message database that has two layouts. SMS and MMS threads live in
 * msg_group, with their members in group_member and their parts in msg_pieces. Madrid chats live
 * in madrid_chat, with their files in madrid_attachment. Both kinds share the message table and
 * are told apart by is_madrid. On construction the file is opened through SqliteHelper and, when
 * asked, rebuilt from create5DBSqls if it is missing, empty or corrupt. Reads run a union query
 * for threads, merge threads that share a room name, then load messages per thread and resolve
 * their attachments. Writes switch on each item's DataItemState and read new ids back from the
 * last inserted rowid, so a thread must be written before its messages and a message before its
 * attachments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base.SMS;
using ZALRELIN.Localization;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base.SMS
{
    /// <summary>
    /// Implements ISMSDB over the single file at dbPath. Every query and write goes through the one
    /// helper connection, which GetLastInsertRowId depends on to read back the id of the row just
    /// inserted.
    /// </summary>
    internal sealed class SMSDB5 : ISMSDB
    {
        #region Madrid status values
        /// <summary>
        /// Raw values of message.madrid_flags for rows with is_madrid set. DBSmsRecord.Fill maps
        /// them to a send state and a read flag, and MessageTable writes back only Read, Unread,
        /// Sent or SentError. Any value not listed here is read as Sent.
        /// </summary>
        public enum MadridFlags
        {
            None = 0x00,
            /// <summary>
            /// ReadLink, UnreadLink and SentLinkError are Read, Unread and SentError plus 0x10000,
            /// and the reader treats each pair the same way.
            /// </summary>
            Read = 0x3001,
            ReadLink = 0x13001,
            /// <summary>
            /// 0x1001 equals 4097, the value that SMSThreadsQuerySql counts as unread for Madrid
            /// messages.
            /// </summary>
            Unread = 0x1001,
            UnreadLink = 0x11001,
            Sent = 0x9005,
            Sent2 = 0xb005,
            Sent3 = 0x8005,
            SentLink = 0xb00d,
            /// <summary>
            /// SentLink2 has no case in DBSmsRecord.Fill and reaches the default branch, which also
            /// yields Sent.
            /// </summary>
            SentLink2 = 0x19005,
            SentError = 0x5,
            SentLinkError = 0x10005,
        };
        // textflags = 2 是已读否则是未读
        public enum SMSFlags
        {
            /// <summary>
            /// None and UnRead share the value 0, so a switch can name only one of them. Both the
            /// reader and MessageTable use None for a received message that is unread.
            /// </summary>
            None = 0,
            UnRead = 0,
            /// <summary>
            /// 2 is the only value that DBSmsRecord.Fill reads as received and read. The trigger
            /// function read() treats every nonzero flags value as read, including the sent values.
            /// </summary>
            Read = 2,
            Sent = 3,
            Sent5 = 5,
            /// <summary>
            /// 33 is also what the registered read() function returns when it is called with no
            /// argument.
            /// </summary>
            SentError = 33,
            SentError2 = 35,
            /// <summary>
            /// SentAsText is read as Sent. Sent5 has no case of its own and lands in the same Sent
            /// default.
            /// </summary>
            SentAsText = 0x4003,
        };
        #endregion

        /// <summary>
        /// Device version passed into MessageTable, which hands it to the attributed-body generator
        /// for messages with attachments.
        /// </summary>
        private Version dbVersion;
        /// <summary>
        /// Used for the existence check, for deleting and recreating a corrupt or empty file, and
        /// in log messages.
        /// </summary>
        private readonly string dbPath;
        /// <summary>
        /// Created in the constructor and disposed only through Dispose(), never by the finalizer.
        /// </summary>
        private SqliteHelper helper;

        #region SQl Scripts
        #region Thread Action Sqls
        /// <summary>
        /// Removes only the madrid_chat row. Messages refer to a Madrid chat by room name or
        /// handle, not by this ROWID, so no message rows are touched here.
        /// </summary>
        private static readonly string[] DeleteMadridThreadSqls = new string[]{
          "delete from madrid_chat where ROWID=@id",
        };

        private static readonly string[] DeleteSMSThreadSqls = new string[]{
          "delete from msg_group where ROWID=@id",
          "delete from group_member where group_id=@id",
        };
        #endregion

        #region Message Action Sqls
        /// <summary>
        /// Deleting a message row fires the schema triggers. delete_message lowers the group's
        /// unread_count when read(flags) is false, delete_newest_message repoints newest_message,
        /// and delete_pieces removes that message's msg_pieces rows.
        /// </summary>
        private static readonly string[] DeleteSMSSqls = new string[]{
          "delete from message where ROWID=@id",
        };
        #endregion

        #region Attachment Action Sqls
        /// <summary>
        /// Chosen by DeleteAttachment when the owning message is SmsType.iMessage. The row is found
        /// by its own ROWID, not by GUID.
        /// </summary>
        private static readonly string[] DeleteMadridAttachmentSql = new string[]{
          "delete from madrid_attachment where ROWID=@id",
        };

        /// <summary>
        /// Used for every attachment whose message is not SmsType.iMessage. It removes a single
        /// msg_pieces row by ROWID.
        /// </summary>
        private static readonly string[] DeleteSMSAttachmentSql = new string[]{
          "delete from msg_pieces where ROWID=@id",
        };
        #endregion

        #region Other Sqls
        /// <summary>
        /// Empties the six data tables but keeps the schema and the _SqliteDatabaseProperties rows.
        /// By the time message rows are deleted, msg_group is already empty, so the unread and
        /// newest-message triggers update no rows.
        /// </summary>
        private static readonly string[] ClearAllSqls = new string[]{
          "delete from madrid_chat",
          "delete from msg_group",
          "delete from group_member",
          "delete from message",
          "delete from madrid_attachment",
          "delete from msg_pieces",
        };

        /// <summary>
        /// Counts SMS, MMS and Madrid rows together, because all of them live in the one message
        /// table.
        /// </summary>
        private const string SmsCountQuerySql = "select count(*) from message";
        #endregion

        #region SMS Threads Query Sql
        /// <summary>
        /// The first half builds one row per msg_group, with member addresses and countries joined
        /// by '|', and counts only is_madrid=0 messages by group_id. The second half builds one row
        /// per madrid_chat, keyed by ifnull(room_name, chat_identifier) and matched to messages on
        /// ifnull(madrid_roomname, madrid_handle). Each subquery has a single max() aggregate, so
        /// SQLite takes text, subject and date from the newest row of the group. UNION drops rows
        /// that are exactly the same. GetThreads sorts again after it converts the dates.
        /// </summary>
        private const string SMSThreadsQuerySql = // SMS, MMS 和 Madrid 信息记录 
          "select chat.ROWID as id, " +
          "handle.address as room_name, " +
          "null as properties, " +
          "null as participants, " +
          "null as service_name, " +
          "null as account_id, " +
          "null as account_login, " +
          "chat_msg_stat.msgcount as msgcount, " +
          "chat_msg_stat.unread_count as unread_count," +
          "chat_msg_stat.lastmsgid as lastmsgid," +
          "chat_msg_stat.text as text, " +
          "chat_msg_stat.subject as subject, " +
          "chat_msg_stat.date as date, " +
          "handle.address as number, " +
          "handle.country as country, " +
          "0 as is_madrid " +
          "from msg_group as chat " +
          "left outer join (select group_id, group_concat(address, '|') as address, group_concat(country, '|') as country from group_member group by group_id) as handle on chat.ROWID=handle.group_id " +
          "left outer join (select msg.group_id as chat_id, " +
          "count(msg.ROWID) as msgcount, " +
          "count(case when msg.read == 0 then 1 else NULL end) as unread_count, " +
          "max(msg.ROWID) as lastmsgid, " +
          "msg.text as text, " +
          "msg.subject as subject, " +
          "msg.date as date from message as msg where msg.is_madrid=0 group by msg.group_id) as chat_msg_stat " +
          "on chat.ROWID=chat_msg_stat.chat_id " +
          "union " +
          "select chat.ROWID as id, " +
          "ifnull(chat.room_name, chat.chat_identifier) as room_name, " +
          "chat.properties as properties, " +
          "chat.participants as participants, " +
          "chat.service_name, " +
          "chat.account_id as account_id, " +
          "chat.account_login as account_login, " +
          "chat_msg_stat.msgcount as msgcount, " +
          "chat_msg_stat.unread_count as unread_count," +
          "chat_msg_stat.lastmsgid as lastmsgid," +
          "chat_msg_stat.text as text, " +
          "chat_msg_stat.subject as subject, " +
          "chat_msg_stat.date as date, " +
          "null as number, " +
          "null as country, " +
          "1 is_madrid " +
          "from madrid_chat as chat " +
          "left outer join (select ifnull(msg.madrid_roomname,msg.madrid_handle) as chat_id, " +
          "count(msg.ROWID) as msgcount, " +
          "count(case when (msg.is_madrid != 0 and msg.madrid_flags = 4097) or (msg.is_madrid == 0 and msg.flags = 0) then 1 else NULL end) as unread_count, " +
          "max(msg.ROWID) as lastmsgid, " +
          "msg.text as text, " +
          "msg.subject as subject, " +
          "msg.date as date from message as msg where msg.is_madrid=1 " +
          "group by ifnull(msg.madrid_roomname, msg.madrid_handle)) as chat_msg_stat on ifnull(chat.room_name,chat.chat_identifier)=chat_msg_stat.chat_id " +
          "order by date desc, id desc";

        /// <summary>
        /// Selects every message of both kinds with no filter. Here number is message.address, so
        /// it is null for Madrid rows, whose sender is kept in madrid_handle.
        /// </summary>
        private const string SMSItemsQuerySql =
          "select message.ROWID as id, " +
          "message.subject, " +
          "message.text, " +
          "message.date, " +
          "message.madrid_attributedBody as attributedBody," +
          "message.madrid_attachmentInfo as attachmentInfo, " +
          "message.madrid_account as account," +
          "message.madrid_service as service," +
          "message.madrid_error as error," +
          "message.address as number, " +
          "message.read as is_read, " +
          "message.flags, " +
          "message.is_madrid " +
          "from message " +
          "left outer join (select group_id, group_concat(address, '|') as address from group_member group by group_id) as handle on message.group_id=handle.group_id ";

        private const string SMSThreadItemsQuerySql =
          "select message.ROWID as id, " +
          "message.subject, " +
          "message.text, " +
          "message.date, " +
          "message.madrid_attributedBody as attributedBody," +
          "message.madrid_attachmentInfo as attachmentInfo, " +
          "message.madrid_account as account," +
          "message.madrid_service as service," +
          "message.madrid_error as error," +
          "message.address as number, " +
          "message.read as is_read, " +
          "message.flags, " +
          "message.is_madrid " +
          "from message " +
          "left outer join (select group_id, group_concat(address, '|') as address from group_member group by group_id) as handle on message.group_id=handle.group_id " +
          " where message.is_madrid=0 and message.group_id=@chat_id";

        /// <summary>
        /// Madrid column set with no filter. number falls back to madrid_account when there is no
        /// handle, and is_from_me is 1 exactly when madrid_handle is null.
        /// </summary>
        private const string SMSMadridItemsQuerySql =
          "select message.ROWID as id, " +
          "message.subject, " +
          "message.text, " +
          "message.date, " +
          "message.madrid_date_read as date_read, " +
          "message.madrid_date_delivered as date_delivered, " +
          "message.madrid_attributedBody as attributedBody," +
          "message.madrid_attachmentInfo as attachmentInfo, " +
          "message.madrid_account as account," +
          "message.madrid_service as service," +
          "message.madrid_error as error," +
          "ifnull(message.madrid_handle, message.madrid_account) as number, " +
          "message.read as is_read, " +
          "message.madrid_flags as flags, " +
          "message.is_madrid, " +
          "case when madrid_handle is null then 1 else 0 end as is_from_me " +
          "from message ";

        private const string SMSMadridThreadItemsQuerySql =
          "select message.ROWID as id, " +
          "message.subject, " +
          "message.text, " +
          "message.date, " +
          "message.madrid_date_read as date_read, " +
          "message.madrid_date_delivered as date_delivered, " +
          "message.madrid_attributedBody as attributedBody," +
          "message.madrid_attachmentInfo as attachmentInfo, " +
          "message.madrid_account as account," +
          "message.madrid_service as service," +
          "message.madrid_error as error," +
          "ifnull(message.madrid_handle, message.madrid_account) as number, " +
          "message.read as is_read, " +
          "message.madrid_flags as flags, " +
          "message.is_madrid, " +
          "case when madrid_handle is null then 1 else 0 end as is_from_me " +
          "from message " +
          " where message.is_madrid=1 and ifnull(message.madrid_roomname,message.madrid_handle)=@chat_id";

        /// <summary>
        /// All madrid_attachment rows, with the GUID aliased to guid so that it maps onto
        /// DBAttachmentRecord.
        /// </summary>
        private const string SMSAttachmentQuerySql =
          "select attachment.ROWID as id, " +
          "attachment.attachment_guid as guid, " +
          "attachment.filename, " +
          "attachment.mime_type, " +
          "attachment.created_date, " +
          "attachment.start_date, " +
          "attachment.transfer_state " +
          "from madrid_attachment as attachment";

        private const string SMSMessageAttachmentQuerySql =
          "select attachment.ROWID as id, " +
          "attachment.attachment_guid as guid, " +
          "attachment.filename, " +
          "attachment.mime_type, " +
          "attachment.created_date, " +
          "attachment.start_date, " +
          "attachment.transfer_state " +
          "from madrid_attachment as attachment where attachment.attachment_guid=@msg_id";


        /// <summary>
        /// content_id is a TEXT column, so the order is textual: a part with content_id "10" comes
        /// before one with "2". Rows with a null content_id are skipped, which filters out the
        /// extra rows that UpdateAttachment writes with the copy constructor of MsgPiecesTable.
        /// </summary>
        private const string SMSMMSAttachmentQuerySql =
          "select * from msg_pieces where message_id=@msg_id and content_id is not null order by content_id";

        /// <summary>
        /// UpdateThread uses this query to see whether a number is already a member of the group
        /// before it inserts one.
        /// </summary>
        private const string SMSGroupMemberQuerySql =
          "select * from group_member where group_id=@group_id and address=@address";
        #endregion
        #endregion

        /// <summary>
        /// Schema run on a freshly created file. The triggers call read(), which is the C# class
        /// registered in the static constructor and returns flags unchanged. For example, an insert
        /// with flags 0 fails the read() test and adds one to the group's unread_count, while flags
        /// 2 or 3 leaves it alone. CheckCreateDB later probes the _ClientVersion row inserted here.
        /// </summary>
        private static readonly string[] create5DBSqls = new string[]{
          "CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT, country TEXT);",
          "CREATE TABLE madrid_attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, attachment_guid TEXT, created_date INTEGER, start_date INTEGER, filename TEXT, uti_type TEXT, mime_type TEXT, transfer_state INTEGER, is_incoming INTEGER, message_id INTEGER);",
          "CREATE INDEX madrid_attachment_message_index ON madrid_attachment(message_id);",
          "CREATE INDEX madrid_attachment_guid_index ON madrid_attachment(attachment_guid);",
          "CREATE INDEX madrid_attachment_filename_index ON madrid_attachment(filename);",
          "CREATE TABLE madrid_chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, guid TEXT, room_name TEXT, account_login TEXT, participants BLOB);",
          "CREATE INDEX madrid_chat_style_index ON madrid_chat(style);",
          "CREATE INDEX madrid_chat_state_index ON madrid_chat(state);",
          "CREATE INDEX madrid_chat_account_id_index ON madrid_chat(account_id);",
          "CREATE INDEX madrid_chat_chat_identifier_index ON madrid_chat(chat_identifier);",
          "CREATE INDEX madrid_chat_service_name_index ON madrid_chat(service_name);",
          "CREATE INDEX madrid_chat_guid_index ON madrid_chat(guid);",
          "CREATE INDEX madrid_chat_room_name_index ON madrid_chat(room_name);",
          "CREATE INDEX madrid_chat_account_login_index ON madrid_chat(account_login);",
          "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, text TEXT, flags INTEGER, replace INTEGER, svc_center TEXT, group_id INTEGER, association_id INTEGER, height INTEGER, UIFlags INTEGER, version INTEGER, subject TEXT, country TEXT, headers BLOB, recipients BLOB, read INTEGER, madrid_attributedBody BLOB, madrid_handle TEXT, madrid_version INTEGER, madrid_guid TEXT, madrid_type INTEGER, madrid_roomname TEXT, madrid_service TEXT, madrid_account TEXT, madrid_account_guid TEXT, madrid_flags INTEGER, madrid_attachmentInfo BLOB, madrid_url TEXT, madrid_error INTEGER, is_madrid INTEGER, madrid_date_read INTEGER, madrid_date_delivered INTEGER);",
          "CREATE INDEX message_group_index ON message(group_id, ROWID);",
          "CREATE INDEX message_flags_index ON message(flags);",
          "CREATE TRIGGER insert_unread_message AFTER INSERT ON message WHEN NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;",
          "CREATE TRIGGER mark_message_unread AFTER UPDATE ON message WHEN read(old.flags) AND NOT read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) + 1 WHERE ROWID = new.group_id; END;",
          "CREATE TRIGGER mark_message_read AFTER UPDATE ON message WHEN NOT read(old.flags) AND read(new.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = new.group_id) - 1 WHERE ROWID = new.group_id; END;",
          "CREATE TRIGGER delete_message AFTER DELETE ON message WHEN NOT read(old.flags) BEGIN UPDATE msg_group SET unread_count = (SELECT unread_count FROM msg_group WHERE ROWID = old.group_id) - 1 WHERE ROWID = old.group_id; END;",
          "CREATE TRIGGER insert_newest_message AFTER INSERT ON message WHEN new.ROWID >= IFNULL((SELECT MAX(ROWID) FROM message WHERE message.group_id = new.group_id), 0) BEGIN UPDATE msg_group SET newest_message = new.ROWID WHERE ROWID = new.group_id; END;",
          "CREATE TRIGGER delete_newest_message AFTER DELETE ON message WHEN old.ROWID = (SELECT newest_message FROM msg_group WHERE ROWID = old.group_id) BEGIN UPDATE msg_group SET newest_message = (SELECT ROWID FROM message WHERE group_id = old.group_id AND ROWID = (SELECT max(ROWID) FROM message WHERE group_id = old.group_id)) WHERE ROWID = old.group_id; END;",
          "CREATE TRIGGER delete_pieces AFTER DELETE ON message BEGIN DELETE from msg_pieces where old.ROWID == msg_pieces.message_id; END;",
          "CREATE INDEX madrid_guid_index ON message(madrid_guid);",
          "CREATE INDEX madrid_roomname_service_index ON message(madrid_roomname, madrid_service);",
          "CREATE INDEX madrid_handle_service_index ON message(madrid_handle, madrid_service);",
          "CREATE TABLE msg_group (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, newest_message INTEGER, unread_count INTEGER, hash INTEGER);",
          "CREATE TABLE msg_pieces (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, message_id INTEGER, data BLOB, part_id INTEGER, preview_part INTEGER, content_type TEXT, height INTEGER, version INTEGER, flags INTEGER, content_id TEXT, content_loc TEXT, headers BLOB);",
          "CREATE INDEX pieces_message_index ON msg_pieces(message_id);",
          "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
          "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
          "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
          "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
          "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
          "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
          "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '21');",
          "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('__CSDBRecordSequenceNumber', '0');",
        };

        /// <summary>
        /// Runs once for the type, before any instance exists. The SQL function read() must be
        /// registered before any statement that fires the message triggers, and the lock serialises
        /// registration with other users of SqliteHelper.SyncRoot.
        /// </summary>
        static SMSDB5()
        {
            lock (SqliteHelper.SyncRoot)
            {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(read));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(delete_attachment_path));
            }
        }
       
        /// <summary>
        /// The file is opened before it is checked. If needCheckCreateDB is false, a missing or
        /// broken file is never rebuilt here.
        /// </summary>
        public SMSDB5(string dbPath, Version iOSVersion, bool needCheckCreateDB)
        {
            this.dbVersion = iOSVersion;
            this.dbPath = dbPath;
            this.helper = new SqliteHelper(this.dbPath, SQLiteConnectionFlags.Default);
            CheckCreateDB(needCheckCreateDB);
        }

        /// <summary>
        /// Dispose(false) does nothing, so the helper is released only when Dispose() is called
        /// explicitly.
        /// </summary>
        ~SMSDB5()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path touches helper, because another managed object must not be used
        /// from a finalizer.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.helper != null)
                {
                    this.helper.Dispose();
                }
            }
        }

        /// <summary>
        /// A file that is missing or has length 0 is rebuilt straight away. An existing file is
        /// probed, and only an SQLite Corrupt result code makes it be deleted and rebuilt. Any
        /// other SQLite error, such as a missing table, is logged and the file is kept as it is.
        /// </summary>
        private void CheckCreateDB(bool needCheckCreateDB)
        {
            var dbfi = new FileInfo(this.dbPath);
            var reCreate = !dbfi.Exists || dbfi.Length == 0;
            if (!reCreate)
            {
                try
                {
                    // Both probes must succeed. They touch the message table and the
                    // _SqliteDatabaseProperties table, which create5DBSqls creates.
                    this.helper.ExecuteNonQuery("select * from message limit 1");
                    this.helper.ExecuteStringScalar("select value from _SqliteDatabaseProperties where key='_ClientVersion'");
                }
                catch (SQLiteException e)
                {
                    Loger.WriteLine(string.Format("Open the db {0} error: ", this.dbPath), e);
                    // A corrupt file is deleted even when needCheckCreateDB is false. It is
                    // recreated only when that flag is true.
                    if (e.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        reCreate = true; 
                        // The connection is closed first so that the open handle does not hold the
                        // file when FileInfo.Delete runs.
                        this.helper.DisConnect();                       
                        dbfi.Delete();
                    }
                }
            }

            if (reCreate && needCheckCreateDB)
            {
                try
                {
                    if (!dbfi.Directory.Exists)
                    {
                        dbfi.Directory.Create();
                    }
                    // CreateFile writes an empty file. The helper then runs the whole schema on
                    // it. Any failure is only logged, so the constructor still returns with a file
                    // that may be partly built.
                    System.Data.SQLite.SQLiteConnection.CreateFile(dbPath);
                    helper.ExecuteNonQuery(create5DBSqls);
                }
                catch (Exception e)
                {
                    Loger.Write(e);
                }
            }
        }

        /// <summary>
        /// Both methods are empty, so each Update call between them runs its statements as soon as
        /// it is made.
        /// </summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        /// <summary>
        /// Checks only that the file is there. It says nothing about whether the schema is present
        /// or usable.
        /// </summary>
        public bool Exists
        {
            get
            {
                return File.Exists(this.dbPath);
            }
        }

        /// <summary>
        /// Merges rows whose room name is the same. For SMS rows the room name is the joined member
        /// list, and for Madrid rows it is the room name or the chat identifier. Only threads with
        /// exactly one number become merge targets. For example, Madrid chat 3 keyed "+123" comes
        /// first and gets id 3 with an empty Ids list. Then SMS group 7 with the single member
        /// "+123" sets the id to 7, sets Ids to [7] and turns ismadrid on.
        /// </summary>
        public IEnumerable<IOSThreadRecord> GetThreads()
        {
            var threadPreParses = new List<IOSThreadRecord>();
            var threadDbRecords = QueryThreads();
            Dictionary<string, IOSThreadRecord> singleNumberThreads = new Dictionary<string, IOSThreadRecord>();
            foreach (var threadDbItem in threadDbRecords)
            {
                // A null room name maps to the empty key, so all threads with a null name and one
                // number merge into the first one seen.
                var roomName = threadDbItem.room_name != null ? threadDbItem.room_name : string.Empty;
                IOSThreadRecord singleNumberThread;
                if (singleNumberThreads.TryGetValue(roomName, out singleNumberThread))
                {
                    // A later SMS row replaces the thread id and adds its group id. A later Madrid
                    // row only marks the thread as Madrid, because its messages are found through
                    // roomName, not through Ids.
                    if (!threadDbItem.is_madrid)
                    {
                        singleNumberThread.id = threadDbItem.id;
                        singleNumberThread.Ids.Add(threadDbItem.id);
                    }
                    singleNumberThread.ismadrid |= threadDbItem.is_madrid;
                }
                else
                {
                    var threadPreParse = new IOSThreadRecord();
                    threadDbItem.Fill(threadPreParse);
                    // Rows whose converted time equals DateTime.MinValue are dropped. They also
                    // never enter the dictionary, so a later row with the same key starts a thread
                    // of its own.
                    if (threadPreParse.time != DateTime.MinValue)
                    {
                        threadPreParses.Add(threadPreParse);
                        if (!threadDbItem.is_madrid)
                        {
                            threadPreParse.Ids.Add(threadDbItem.id);
                        }
                        if (threadPreParse.numberInfos.Count == 1)
                        {
                            singleNumberThreads.Add(roomName, threadPreParse);
                        }
                    }
                }
            }
            // Newest first, by the converted time. List.Sort is not stable, so threads with equal
            // times may come out in any order.
            threadPreParses.Sort(CompareThread);
            return threadPreParses;
        }

        int CompareThread(IOSThreadRecord x, IOSThreadRecord y)
        {
            // Arguments are swapped, which makes the order descending.
            return y.time.CompareTo(x.time);
        }

        /// <summary>
        /// Returns every message in the database through the unfiltered query. No chat_id is set on
        /// these records, unlike the per-thread overload.
        /// </summary>
        public IEnumerable<IOSSmsRecord> GetItems()
        {
            return helper.ExecuteDataParser<DBSmsRecord, IOSSmsRecord>((item1, item2) => { item1.Fill(item2); }, SMSItemsQuerySql);
        }

      
        /// <summary>
        /// Madrid messages are fetched by room name, and SMS messages by each msg_group ROWID in
        /// Ids. Every result gets the thread record's chat_id so all of them appear under one
        /// thread.
        /// </summary>
        public IEnumerable<IOSSmsRecord> GetItems(IBaseIOSSmsThread thread)
        {
            // Record must be an IOSThreadRecord; anything else throws an InvalidCastException
            // here.
            var threadRecord = (IOSThreadRecord)thread.Record;
            // An SMS thread with an empty Ids list falls back to the record's own id so that one
            // msg_group query is still made; a madrid chat's id is no msg_group id.
            if (threadRecord.Ids != null && threadRecord.Ids.Count == 0 && !thread.IsMadrid)
            {
                threadRecord.Ids.Add(threadRecord.id);
            }
            var records = new List<IOSSmsRecord>();
      
            //madrid items
            if (thread.IsMadrid)
            {
                // roomName holds ifnull(room_name, chat_identifier) as filled from the thread
                // query, which is the key SMSMadridThreadItemsQuerySql matches on.
                var rows = this.QueryMadridItems(threadRecord.roomName);
                foreach (var item in rows)
                {
                    var record = new IOSSmsRecord();
                    item.Fill(record);
                    record.chat_id = threadRecord.id;
                    records.Add(record);
                }
            }
            // After a merge, the SMS rows of each group are added after the Madrid rows.
            foreach (var threadId in threadRecord.Ids)
            {
                var rows = this.QueryItems(threadId);
                foreach (var item in rows)
                {
                    var record = new IOSSmsRecord();
                    item.Fill(record);
                    record.chat_id = threadRecord.id;
                    records.Add(record);
                }
            }
            // Sorting happens only when rows come from two or more msg_group ids. Otherwise the
            // list keeps the order in which the rows were added.
            if (threadRecord.Ids.Count > 1)
            {
                records.Sort(CompareSmsItem);
            }
            return records;
        }

        /// <summary>
        /// Ascending by time, with ties broken by ROWID. For example, two messages at the same
        /// second with ids 12 and 9 come out as 9 and then 12.
        /// </summary>
        int CompareSmsItem(IOSSmsRecord a, IOSSmsRecord b)
        {
            var value = a.time.CompareTo(b.time);
            if (value == 0)
            {
                value = a.id.CompareTo(b.id);
            }
            return value;
        }

        /// <summary>
        /// The message's AttachmentInfo is unarchived, and each string in it is looked up as an
        /// attachment_guid in madrid_attachment. ConvertAttachments then pairs those rows with the
        /// body's placeholders. Last, the msg_pieces rows for the message ROWID are added after
        /// them.
        /// </summary>
        public IEnumerable<IOSAttachmentRecord> GetAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName)
        {
            var unArchiver = new NSUnarchiver(smsItem.AttachmentInfo);
            var attachDbItems = new List<DBAttachmentRecord>();
            IList<IOSAttachmentRecord> attachmentRecords;
            foreach (var item in unArchiver.Strings)
            {
                IEnumerable<DBAttachmentRecord> arrs = this.QueryAttachments(item);
                if (arrs != null)
                {
                    attachDbItems.AddRange(arrs);
                }
            }
            attachmentRecords = ConvertAttachments(smsItem, smsRootPath, useHashFileName, attachDbItems);
            // The message ROWID is the key for msg_pieces, unlike the Madrid lookups, which use
            // GUIDs.
            var pieces = this.QueryMMSAttachments(((IOSSmsRecord)smsItem.Record).id);
            if (pieces != null)
            {
                foreach (var item in pieces)
                {
                    // Set inside the loop, so the item becomes MMS only when at least one piece
                    // row exists.
                    smsItem.SmsType = SmsType.MMS;
                    var att = new IOSAttachmentRecord();
                    item.Fill(smsItem, att, smsRootPath);
                    attachmentRecords.Add(att);
                }
            }
            return attachmentRecords;
        }

        /// <summary>
        /// Lists only madrid_attachment file names. Null and empty names are skipped. If an error
        /// occurs, it is logged and the names read before it are returned.
        /// </summary>
        public IList<string> GetAllAttachmentFileFullNameList()
        {
            var fileNames = new List<string>();
            try
            {
                var querySql = "select filename from madrid_attachment";
                using (var reader = helper.ExecuteReader(querySql))
                {
                    while (reader.Read())
                    {
                        var fileName = reader.IsDBNull(0) ? null : reader.GetString(0);
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            fileNames.Add(fileName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Loger.Write(e);
            }
            return fileNames;
        }

        public long GetTotalAttachmentSize()
        {
            return 0;
        }

        /// <summary>
        /// Walks the body text. Text between placeholders becomes a text attachment, and each
        /// placeholder takes the next database row in order. For example, "ab"+P+"cd"+P with two
        /// rows gives [ab, row0, cd, row1]. With one row it gives [ab, row0, cd]. With a null body
        /// or no rows the result is empty, even when the body has text.
        /// </summary>
        private IList<IOSAttachmentRecord> ConvertAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName, IList<DBAttachmentRecord> attachmentRecords)
        {
            var attachmentResults = new List<IOSAttachmentRecord>();
            if (smsItem.Body != null && attachmentRecords != null && attachmentRecords.Count > 0)
            {
                int placeholderIndex = 0;
                StringBuilder sb = new StringBuilder();
                string message = smsItem.Body;
                for (int i = 0; i < message.Length; i++)
                {
                    var ch = message[i];
                    if (ch == IOSSMSDBGeneral.SMSAttachmentPlaceHolderChar)
                    {
                        if (sb.Length > 0)
                        {
                            var msgBody = sb.ToString();
                            var attachment = new IOSAttachmentRecord();
                            var dbAttach = new DBAttachmentRecord(msgBody);
                            dbAttach.Fill(smsItem, attachment, smsRootPath, useHashFileName);
                            attachmentResults.Add(attachment);
                            sb.Remove(0, sb.Length);
                        }
                        // Equivalent to placeholderIndex < Count. Placeholders beyond the number
                        // of rows add nothing.
                        if (attachmentRecords != null && attachmentRecords.Count - 1 >= placeholderIndex)
                        {
                            var dbAttach = attachmentRecords[placeholderIndex];
                            var attachment = new IOSAttachmentRecord();
                            dbAttach.Fill(smsItem, attachment, smsRootPath, useHashFileName);
                            attachmentResults.Add(attachment);
                        }
                        // Advances even when no row was left, so later placeholders stay aligned
                        // with their position in the body.
                        placeholderIndex++;
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                }
                // Text after the last placeholder, or a body with no placeholder at all, becomes
                // one final text attachment.
                if (attachmentRecords != null && sb.Length > 0)
                {
                    var msgBody = sb.ToString();
                    var attachment = new IOSAttachmentRecord();
                    var dbAttach = new DBAttachmentRecord(msgBody);
                    dbAttach.Fill(smsItem, attachment, smsRootPath, useHashFileName);
                    attachmentResults.Add(attachment);
                }
            }
            return attachmentResults;
        }


        /// <summary>
        /// Writes one row according to the item's state. For a new row it reads the last inserted
        /// rowid from the same connection straight away, before any other insert can change it. The
        /// returned count comes from the helper.
        /// </summary>
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object dataObj)
        {
            var ret = SqliteHelperHelper.UpdateTableByDataItem(helper, tableName, dataItem.ItemState, dataObj);
            if (dataItem.ItemState == DataItemState.New)
            {
                dataItem.Id = this.GetLastInsertRowId();
            }
            return ret;
        }

        /// <summary>
        /// Removed deletes the thread, and Modified rewrites the one table that matches IsMadrid.
        /// New may create rows in both madrid_chat and msg_group, depending on the thread's
        /// SmsType. ret holds the result of the last write made.
        /// </summary>
        public int UpdateThread(IBaseIOSSmsThread thread)
        {
            int ret = 0;
            switch (thread.ItemState)
            {
                case DataItemState.Removed:
                    ret = DeleteThread(thread);
                    break;
                case DataItemState.Modified:
                    // Runs before ChatTable or GroupTable read the thread's numbers.
                    thread.AddAllSmsNumbers();
                    if (thread.IsMadrid)
                    {
                        var p = new ChatTable(thread);
                        ret = UpdateTableByDataItem("madrid_chat", thread, p);
                    }
                    else
                    {
                        var p = new GroupTable(thread);
                        ret = UpdateTableByDataItem("msg_group", thread, p);
                    }
                    break;
                case DataItemState.New:
                    {
                        thread.AddAllSmsNumbers();
                        var st = thread.SmsType;
                        int smsThreadId = 0;
                        int imsgThreadId = 0;
                        ((IOSThreadRecord)thread.Record).Ids.Clear();
                        // Ids is cleared above so that it ends up holding only the rows created
                        // here. With SmsType None both blocks run. For example, madrid_chat row 5
                        // and msg_group row 9 give thread.Id 9 and Ids [5, 9], with Madrid items
                        // pointing at 5 and SMS or MMS items at 9.
                        if (st == SmsType.iMessage || st == SmsType.None)
                        {
                            var p = new ChatTable(thread);
                            // The helper is called directly rather than through
                            // UpdateTableByDataItem, so the new id is read here and written to
                            // thread.Id and the items by hand.
                            ret = SqliteHelperHelper.UpdateTableByDataItem(helper, "madrid_chat", thread.ItemState, p);
                            imsgThreadId = this.GetLastInsertRowId();
                            thread.Id = imsgThreadId;
                            ((IOSThreadRecord)thread.Record).Ids.Add(imsgThreadId);
                            foreach (IBaseIOSSmsItem smsItem in thread.Items)
                            {
                                if (smsItem.SmsType == SmsType.iMessage)
                                {
                                    smsItem.ThreadId = imsgThreadId;
                                }
                            }
                        }
                        if (st == SmsType.SMS || st == SmsType.MMS || st == SmsType.None)
                        {
                            var p = new GroupTable(thread);
                            ret = SqliteHelperHelper.UpdateTableByDataItem(helper, "msg_group", thread.ItemState, p);
                            smsThreadId = this.GetLastInsertRowId();
                            thread.Id = smsThreadId;
                            ((IOSThreadRecord)thread.Record).Ids.Add(smsThreadId);
                            foreach (IBaseIOSSmsItem smsItem in thread.Items)
                            {
                                if (smsItem.SmsType == SmsType.SMS || smsItem.SmsType == SmsType.MMS)
                                {
                                    smsItem.ThreadId = smsThreadId;
                                }
                            }

                            {
                                // One member row per number. ROWID is reset to 0 before each
                                // insert, and the new id is read back afterwards.
                                var groupMem = new GroupMemberTable();
                                foreach (var item in thread.Numbers)
                                {
                                    // The group was just inserted and AUTOINCREMENT never reuses a
                                    // ROWID, so a match can only be a number that appears twice in
                                    // thread.Numbers. Such a number gets one member row.
                                    var list = this.QueryGroupMembers(smsThreadId, item);
                                    if (list != null && list.Count > 0)
                                    {
                                        groupMem = list[0];
                                    }
                                    else
                                    {
                                        groupMem.ROWID = 0;
                                        groupMem.group_id = smsThreadId;
                                        groupMem.address = item;
                                        groupMem.country = thread.TwoLetterRegionName;
                                        if (SqliteHelperHelper.UpdateTableByDataItem(helper, "group_member", DataItemState.New, groupMem) > 0)
                                        {
                                            groupMem.ROWID = this.GetLastInsertRowId();
                                        }
                                    }

                                }
                            }
                        }


                        break;
                    }
            }
            return ret;
        }

        /// <summary>
        /// Removed deletes the row, which fires the message triggers. Modified and New rebuild the
        /// full row through MessageTable, using dbVersion.
        /// </summary>
        public int UpdateMsg(IBaseIOSSmsItem item)
        {
            int ret = 0;
            switch (item.ItemState)
            {
                case DataItemState.Removed:
                    ret = DeleteSms(item);
                    break;
                case DataItemState.Modified:
                    {
                        var t = new MessageTable(item, dbVersion);
                        ret = UpdateTableByDataItem("message", item, t);
                    }
                    break;
                case DataItemState.New:
                    {
                        // The message's group_id comes from item.Thread.Id inside MessageTable, so
                        // the thread must already have been written.
                        var t = new MessageTable(item, dbVersion);
                        ret = SqliteHelperHelper.UpdateTableByDataItem(helper, "message", item.ItemState, t);
                        item.Id = this.GetLastInsertRowId();

                        // Part paths need the new message id, so they are built only after the
                        // insert. For example, ThreadId 0x1A3, Id 37, Index 2 and extension jpg
                        // give Parts/a3/05/37-2.jpg and Parts/a3/05/37-2-preview.
                        if (item.SmsType != SmsType.iMessage)
                        {
                            foreach (IBaseIOSAttachment att in item.Attachments)
                            {
                                att.Path = UnixPath.Combine("/var/mobile/Library/SMS/Parts/",
                                    string.Format(CultureInfo.InvariantCulture, "{0:x2}/{1:d2}/{2}-{3}.{4}",
                                    item.ThreadId & 0xFF, item.Id & 0xF, item.Id, att.Index, att.Extension));

                                var pr = (IOSAttachmentRecord)att.Record;
                                pr.previewPath = UnixPath.Combine("/var/mobile/Library/SMS/Parts/", string.Format(CultureInfo.InvariantCulture, "{0:x2}/{1:d2}/{2}-{3}-preview",
                                item.ThreadId & 0xFF, item.Id & 0xF, item.Id, att.Index));

                            }
                        }
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Removed and Modified choose the table by the owning message's SmsType. For a new
        /// SmsType.iMessage attachment, text parts write no row and report 1, because their text is
        /// already folded into the message body by MessageTable.
        /// </summary>
        public int UpdateAttachment(IBaseIOSAttachment attach)
        {
            int ret = 0;

            switch (attach.ItemState)
            {
                case DataItemState.Removed:
                    ret = DeleteAttachment(attach);
                    break;
                case DataItemState.Modified:
                    {
                        if (attach.SmsItem.SmsType == SmsType.iMessage)
                        {
                            var p = new AttachmentTable(attach);
                            ret = UpdateTableByDataItem("madrid_attachment", attach, p);
                        }
                        else
                        {
                            var p = new MsgPiecesTable(attach);
                            ret = UpdateTableByDataItem("msg_pieces", attach, p);
                        }
                    }
                    break;
                case DataItemState.New:
                    {
                        if (attach.SmsItem.SmsType == SmsType.iMessage)
                        {
                            if (attach.MediaType != MediaType.Text)
                            {
                                var p = new AttachmentTable(attach);
                                ret = UpdateTableByDataItem("madrid_attachment", attach, p);
                            }
                            else
                            {
                                ret = 1;
                            }
                        }
                        else
                        {
                            // For a new non-text part, an extra row from the copy constructor is
                            // written first, then the main row. attach.Id ends up as the main
                            // row's id. For example, index 0 writes a row with part_id 0 and no
                            // content_id, then the main row with content_id "1".
                            var p = new MsgPiecesTable(attach);
                            if (attach.MediaType != MediaType.Text)
                            {
                                var v = new MsgPiecesTable(p);
                                ret = UpdateTableByDataItem("msg_pieces", attach, v);
                            }
                            ret = UpdateTableByDataItem("msg_pieces", attach, p);
                        }
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Runs the deletes in ClearAllSqls. The schema and the property rows stay.
        /// </summary>
        public int ClearAll()
        {
            return this.helper.ExecuteNonQuery(ClearAllSqls);
        }

        /// <summary>
        /// The table is chosen by IsMadrid. A thread merged from both kinds is removed only from
        /// the table its flag points to, and only under its current Id.
        /// </summary>
        private int DeleteThread(IBaseIOSSmsThread thread)
        {
            if (thread.IsMadrid)
            {
                return this.helper.ExecuteNonQuery(DeleteMadridThreadSqls
                    , new SQLiteParameter[] { new SQLiteParameter("@id", thread.Id) }
                );
            }
            else
            {
                return this.helper.ExecuteNonQuery(DeleteSMSThreadSqls
                    , new SQLiteParameter[] { new SQLiteParameter("@id", thread.Id) }
                );
            }
        }

        /// <summary>
        /// The delete triggers keep msg_group.unread_count and newest_message in step and remove
        /// the message's msg_pieces rows.
        /// </summary>
        private int DeleteSms(IBaseIOSSmsItem smsItem)
        {
            return this.helper.ExecuteNonQuery(DeleteSMSSqls
                    , new SQLiteParameter[] { new SQLiteParameter("@id", smsItem.Id) }
                );
        }

        /// <summary>
        /// Must match the table that UpdateAttachment used, so both decide by the owning message's
        /// SmsType.
        /// </summary>
        private int DeleteAttachment(IBaseIOSAttachment attachment)
        {
            if (attachment.SmsItem.SmsType == SmsType.iMessage)
            {
                return this.helper.ExecuteNonQuery(DeleteMadridAttachmentSql
                    , new SQLiteParameter[] { new SQLiteParameter("@id", attachment.Id) }
                );
            }
            else
            {
                return this.helper.ExecuteNonQuery(DeleteSMSAttachmentSql
                    , new SQLiteParameter[] { new SQLiteParameter("@id", attachment.Id) }
                );
            }
        }

        /// <summary>
        /// The helper's long rowid is narrowed to int. In an unchecked context, a rowid above
        /// int.MaxValue would keep only its low 32 bits.
        /// </summary>
        private int GetLastInsertRowId()
        {
            return (int)helper.GetLastInsertRowId();
        }

        public int GetMsgCount()
        {
            return helper.ExecuteIntScalar(SmsCountQuerySql);
        }

        public int GetThreadCount()
        {
            // The two counts are added, so a thread that GetThreads merged from an SMS group and a
            // Madrid chat counts as two here.
            var smsThreadCount = this.helper.ExecuteIntScalar("select count(*) from msg_group");
            var madridThreadCount = this.helper.ExecuteIntScalar("select count(*) from madrid_chat");
            return smsThreadCount + madridThreadCount;
        }

        /// <summary>
        /// Query group_member table
        /// </summary>
        /// <param name="chatId"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        private IList<GroupMemberTable> QueryGroupMembers(int chatId, string address)
        {
            // Returns every matching row; UpdateThread uses only the first one.
            return helper.ExecuteDataList<GroupMemberTable>(SMSGroupMemberQuerySql
                , new SQLiteParameter("@group_id", chatId),
                new SQLiteParameter("@address", address));
        }

        private IEnumerable<DBThreadRecord> QueryThreads()
        {
            return helper.ExecuteDataReader<DBThreadRecord>(SMSThreadsQuerySql);
        }

        /// <summary>
        /// roomName must be the merged key, ifnull(room_name, chat_identifier), for any rows to
        /// match.
        /// </summary>
        private IEnumerable<DBSmsRecord> QueryMadridItems(string roomName)
        {
            return helper.ExecuteDataReader<DBSmsRecord>(SMSMadridThreadItemsQuerySql, new SQLiteParameter("@chat_id", roomName));
        }

        private IEnumerable<DBSmsRecord> QueryItems()
        {
            return helper.ExecuteDataReader<DBSmsRecord>(SMSItemsQuerySql);
        }

        private IEnumerable<DBSmsRecord> QueryItems(int threadId)
        {
            return helper.ExecuteDataReader<DBSmsRecord>(SMSThreadItemsQuerySql, new SQLiteParameter("@chat_id", threadId));
        }

        private IEnumerable<DBAttachmentRecord> QueryAttachments(string attachmentGuid)
        {
            return helper.ExecuteDataReader<DBAttachmentRecord>(SMSMessageAttachmentQuerySql, new SQLiteParameter("@msg_id", attachmentGuid));
        }

        /// <summary>
        /// Bound to the message ROWID. Pieces are returned in the textual order of content_id.
        /// </summary>
        private IEnumerable<DBSmsPiecesRecord> QueryMMSAttachments(int messageId)
        {
            return helper.ExecuteDataReader<DBSmsPiecesRecord>(SMSMMSAttachmentQuerySql, new SQLiteParameter("@msg_id", messageId));
        }

        #region enum support

        /// <summary>
        /// DBThreadRecord
        /// </summary>
        internal class DBThreadRecord
        {
            /// <summary>
            /// Each field name matches a column alias in SMSThreadsQuerySql.
            /// </summary>
            [Obfuscation()]
            public int id;
            [Obfuscation()]
            public int msgcount;
            [Obfuscation()]
            public int unread_count;
            [Obfuscation()]
            public int lastmsgid;
            [Obfuscation()]
            public string number;
            [Obfuscation()]
            public string country;
            [Obfuscation()]
            public string text;
            /// <summary>
            /// Comes from the literal 0 or 1 that each half of the union selects.
            /// </summary>
            [Obfuscation()]
            public bool is_madrid;
            /// <summary>
            /// Read as a 1970-based value for SMS rows and as a 2001-based UTC value for Madrid
            /// rows.
            /// </summary>
            [Obfuscation()]
            public long date;
            [Obfuscation()]
            public string room_name;
            /// <summary>
            /// For Madrid chats this holds a binary property list array of participant numbers, as
            /// ChatTable writes it. SMS rows select null here.
            /// </summary>
            [Obfuscation()]
            public byte[] participants;
            [Obfuscation()]
            public byte[] properties;
            [Obfuscation()]
            public string account_id;
            [Obfuscation()]
            public string account_login;

            /// <summary>
            /// Numbers are taken from the first source that is present: number with country, both
            /// split on '|' and added as pairs; number alone; a Madrid participants array, which
            /// also marks the chat as a group when it has more than one entry; or else roomName
            /// itself. For example, "+1|+2" with "us|cn" adds two number infos.
            /// </summary>
            public void Fill(IOSThreadRecord record)
            {
                record.id = this.id;
                record.msgcount = this.msgcount;
                record.unreadcount = this.unread_count;
                record.snippet = this.text;
                record.ismadrid = this.is_madrid;
                if (this.is_madrid)
                {
                    record.time = DateTimeUtils.DateTimeFrom2001(this.date, DateTimeKind.Utc);
                }
                else
                {
                    record.time = DateTimeUtils.DateTimeFrom1970(this.date);
                }

                record.roomName = room_name;
                record.accountId = account_id;
                record.accountLogin = account_login;

                if (!string.IsNullOrEmpty(this.number) && !string.IsNullOrEmpty(this.country))
                {
                    record.numberInfos.Add(this.number.Split('|'), this.country.Split('|'));
                }
                else if (!string.IsNullOrEmpty(this.number))
                {
                    record.numberInfos.Add(this.number.Split('|'));
                }
                else if (!string.IsNullOrEmpty(this.room_name) && this.participants != null)
                {
                    var plist = NSPropertyList.FromData(this.participants);
                    if (plist != null && plist.ContectType == NSDataType.NSArray)
                    {
                        if (plist.ContentArray.Count > 1)
                        {
                            record.chatType = SmsChatType.Group;
                        }
                        foreach (var item in plist.ContentArray)
                        {
                            record.numberInfos.Add(Convert.ToString(item));
                        }
                    }
                }
                else
                {
                    record.numberInfos.Add(record.roomName);
                }

                if (this.properties != null)
                {
                    var plist = NSPropertyList.FromData(this.properties);
                    if (plist.ContectType == NSDataType.NSDictionary)
                    {
                        var dict = plist.ContentDict;
                        dict.TryGetValue("CKPlaceholderTimeSince1970Property", 0.0);
                        if (this.date == 0)
                        {
                            record.time = DateTimeUtils.DateTimeFrom1970(this.date);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Field names match the aliases of the item queries. Only the Madrid queries select
        /// date_read and date_delivered.
        /// </summary>
        internal class DBSmsRecord
        {
            [Obfuscation()]
            public int id;
            [Obfuscation()]
            public string subject;
            [Obfuscation()]
            public string text;
            [Obfuscation()]
            public string number;
            [Obfuscation()]
            public string account;
            [Obfuscation()]
            public string service;
            [Obfuscation()]
            public long date;
            [Obfuscation()]
            public long date_read;
            [Obfuscation()]
            public long date_delivered;
            [Obfuscation()]
            public bool is_read;
            [Obfuscation()]
            public bool is_madrid;
            [Obfuscation()]
            public int error;
            [Obfuscation()]
            public int flags;
            [Obfuscation()]
            public byte[] attachmentInfo;

            /// <summary>
            /// Sets the epoch by is_madrid, then the send state and read flag from flags, then the
            /// type from service. MMS is never set here; GetAttachments marks an item as MMS when
            /// it finds msg_pieces rows for it.
            /// </summary>
            public void Fill(IOSSmsRecord record)
            {
                record.id = this.id;
                record.subject = this.subject;
                record.text = this.text;
                record.number = this.number;
                record.read = this.is_read;
                record.error = this.error;
                record.attachmentInfo = attachmentInfo;
                if (this.is_madrid)
                {
                    record.readTime = DateTimeUtils.DateTimeFrom2001(this.date_read, DateTimeKind.Utc);
                    record.deliveredTime = DateTimeUtils.DateTimeFrom2001(this.date_delivered, DateTimeKind.Utc);
                    record.time = DateTimeUtils.DateTimeFrom2001(this.date, DateTimeKind.Utc);
                }
                else
                {
                    record.readTime = DateTimeUtils.DateTimeFrom1970(this.date_read);
                    record.deliveredTime = DateTimeUtils.DateTimeFrom1970(this.date_delivered);
                    record.time = DateTimeUtils.DateTimeFrom1970(this.date);
                }

                if (this.is_madrid)
                {
                    // For example, 0x1001 gives Received and unread, 0x3001 gives Received and
                    // read, and 0x10005 gives SentError. The read flag from the column is
                    // overridden only for received states.
                    MadridFlags status = (MadridFlags)this.flags;

                    switch (status)
                    {
                        case MadridFlags.Unread:
                        case MadridFlags.UnreadLink:
                            record.sendstate = SmsSendState.Received;
                            record.read = false;
                            break;

                        case MadridFlags.Read:
                        case MadridFlags.ReadLink:
                            record.sendstate = SmsSendState.Received;
                            record.read = true;
                            break;

                        case MadridFlags.Sent3:
                        case MadridFlags.Sent:
                        case MadridFlags.Sent2:
                        case MadridFlags.SentLink:
                            record.sendstate = SmsSendState.Sent;
                            break;

                        case MadridFlags.SentError:
                        case MadridFlags.SentLinkError:
                            record.sendstate = SmsSendState.SentError;
                            break;
                        default:
                            record.sendstate = SmsSendState.Sent;
                            break;
                    }
                }
                else
                {
                    // For example, 0 gives Received and unread, 2 gives Received and read, 33 and
                    // 35 give SentError, and 5 falls to the default Sent.
                    SMSFlags status = (SMSFlags)this.flags;

                    switch (status)
                    {
                        case SMSFlags.None:
                            record.sendstate = SmsSendState.Received;
                            record.read = false;
                            break;
                        case SMSFlags.Read:
                            record.sendstate = SmsSendState.Received;
                            record.read = true;
                            break;
                        case SMSFlags.Sent:
                        case SMSFlags.SentAsText:
                            record.sendstate = SmsSendState.Sent;
                            break;
                        case SMSFlags.SentError:
                        case SMSFlags.SentError2:
                            record.sendstate = SmsSendState.SentError;
                            break;
                        default:
                            record.sendstate = SmsSendState.Sent;
                            break;
                    }
                }

                // A null service, which is what SMS rows have because they carry no
                // madrid_service, goes to the default branch and gives SMS. Only "Madrid" and
                // "iMessage" give SmsType.iMessage.
                switch (this.service)
                {
                    case "SMS":
                        record.smstype = SmsType.SMS;
                        break;
                    case "Madrid":
                    case "iMessage":
                        record.smstype = SmsType.iMessage;
                        break;
                    default:
                        record.smstype = SmsType.SMS;
                        break;
                }
            }
        }

        /// <summary>
        /// Field names match msg_pieces columns, which is what SMSMMSAttachmentQuerySql returns
        /// with select *.
        /// </summary>
        internal class DBSmsPiecesRecord
        {
            [Obfuscation()]
            public int id;
            [Obfuscation()]
            public byte[] data;
            [Obfuscation()]
            public int part_id;
            [Obfuscation()]
            public int preview_part;
            [Obfuscation()]
            public int height;
            [Obfuscation()]
            public int version;
            [Obfuscation()]
            public int flags;
            [Obfuscation()]
            public string content_type;
            [Obfuscation()]
            public int content_id;
            [Obfuscation()]
            public string content_loc;
            [Obfuscation()]
            public byte[] headers;

            /// <summary>
            /// A text/plain part with data becomes a titled text attachment whose title is the
            /// UTF-8 decoded data. Any other part uses content_loc as its title and path, and
            /// FindMMSParts resolves the local file and thumbnail from the cleaned name, content_id
            /// and part_id, and may change the extension. Both times come from the message's own
            /// time.
            /// </summary>
            public void Fill(IBaseIOSSmsItem smsItem, IOSAttachmentRecord record, string smsRootPath)
            {
                record.id = this.id;
                record.fileName = this.content_loc;
                var filename = PathUtils.ReplacePathInvalidChars(this.content_loc, ' ');
                record.extension = UnixPath.GetExtension(filename).TrimStart('.');
                // The content type is compared ignoring case, so "TEXT/PLAIN" also takes the text
                // branch.
                if (this.data != null && string.Equals(this.content_type, "text/plain", StringComparison.CurrentCultureIgnoreCase))
                {
                    record.title = Encoding.UTF8.GetString(this.data);
                    record.fileName = this.content_loc;
                }
                else
                {
                    record.title = this.content_loc;
                    record.path = filename;
                    IOSSMSDBGeneral.FindMMSParts(smsItem, smsRootPath, filename, content_id, part_id,
                                                 out record.localpath, out record.localthumb,
                                                 ref record.extension, out record.needFlipPreview);
                }
                record.createTime = ((IOSSmsRecord)smsItem.Record).time;
                record.modifiedTime = ((IOSSmsRecord)smsItem.Record).time;
                record.mimeType = content_type;
                record.mediaType = MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
            }
        }

 
 
        #endregion

        #region For Write/Update/Insert record

        #region For Madrid Thread
        /// <summary>
        /// Field names match the madrid_chat columns created in create5DBSqls.
        /// </summary>
        [XmlRoot("madrid_chat")]
        internal class ChatTable
        {
            [Obfuscation()]
            public int ROWID;
            [Obfuscation()]
            public int style;
            [Obfuscation()]
            public int state;
            [Obfuscation()]
            public string account_id;
            [Obfuscation()]
            public byte[] properties;
            [Obfuscation()]
            public string chat_identifier;
            [Obfuscation()]
            public string service_name;
            [Obfuscation()]
            public string guid;
            [Obfuscation()]
            public string room_name;
            [Obfuscation()]
            public string account_login;
            [Obfuscation()]
            public byte[] participants;


            /// <summary>
            /// Besides filling the columns, this writes back into the thread and its record:
            /// IsMadrid may become true, accountId and accountLogin are replaced, and roomName or
            /// chatId may be set. style is written as 43 for more than one number and 45 for one
            /// number, and stays 0 when there are none. state is always 3.
            /// </summary>
            public ChatTable(IBaseIOSSmsThread thread)
            {
                IOSThreadRecord record = (IOSThreadRecord)thread.Record;
                this.ROWID = record.id;
                this.state = 3;

                bool isimessage = thread.IsMadrid;
                // A thread without telephony is forced to be Madrid before the service name and
                // accounts are chosen.
                if (!thread.TelephonyCapability)
                {
                    thread.IsMadrid = isimessage = true;
                }
                if (isimessage)
                {
                    this.service_name = "Madrid";
                }

                record.accountId = this.account_id = thread.CheckAddAccount(record.accountLogin, isimessage);
                record.accountLogin = this.account_login = thread.CheckAddAccountLogin(account_login, isimessage);                
               
                if (record.numberInfos != null && record.numberInfos.Count > 1)
                {
                    this.style = 43;
                    if (string.IsNullOrEmpty(record.roomName))
                    {
                        // Eight random bytes read as a UInt64 are padded to 17 digits and then cut
                        // to 21 characters. The value 123 gives "chat00000000000000123". The
                        // maximum value gives "chat18446744073709551", so only the first 17 digits
                        // are kept.
                        var bytes = new byte[8];
                        new Random(Guid.NewGuid().GetHashCode()).NextBytes(bytes);
                        record.roomName = string.Format(CultureInfo.InvariantCulture,
                                                        "chat{0:d17}", BitConverter.ToUInt64(bytes, 0)).Substring(0, 21);
                    }
                    this.chat_identifier = record.roomName;
                    this.room_name = record.roomName;
                    // The group chat guid is "+" followed by the room name in upper case.
                    this.guid = string.Format("+{0}", record.roomName).ToUpper();
                    if (thread.Time != System.DateTime.MinValue)
                    {
                        var dict = new NSDictionary();
                        // Stores the thread time as a 1970-based epoch value inside the binary
                        // properties list.
                        dict.Add("CKPlaceholderTimeSince1970Property", thread.Time.ToEpoch1970());
                        this.properties = new NSPropertyList(dict).GetBytes(NSPropertyListFormat.Binary);
                    }
                }
                else if (record.numberInfos.Count == 1)
                {
                    // Single-number chats use the number as chat_identifier and store it in
                    // record.chatId. MessageTable stores the thread's ChatIdentifier as the handle
                    // for one-to-one chats, so it can be found by SMSMadridThreadItemsQuerySql.
                    this.style = 45;
                    var number = record.numberInfos[0].Number;
                    this.chat_identifier = number;
                    record.chatId = this.chat_identifier;
                    // The guid is "-" followed by the number in upper case.
                    this.guid = string.Format("-{0}", number.ToUpper());
                    var dict = new NSDictionary();
                    var previousAcconts = new NSDictionary();
                    dict.Add("CKChatPreviousAccountsDictionaryKey", previousAcconts);
                    if (thread.Time != System.DateTime.MinValue)
                    {
                        dict.Add("CKPlaceholderTimeSince1970Property", thread.Time.ToEpoch1970());
                    }
                    previousAcconts.Add(this.service_name, this.account_id);
                    this.properties = new NSPropertyList(dict).GetBytes(NSPropertyListFormat.Binary);
                }
                else
                {
                    if (thread.Time != System.DateTime.MinValue)
                    {
                        var dict = new NSDictionary();
                        dict.Add("CKPlaceholderTimeSince1970Property",
                                 thread.Time.ToEpoch1970());
                        this.properties = new NSPropertyList(dict).GetBytes(NSPropertyListFormat.Binary);
                    }
                }

                // Every number is written as a binary property list array. This is the
                // participants blob that DBThreadRecord.Fill reads back.
                if(record.numberInfos != null)
                {
                    var array = new NSArray();
                    array.AddRange(record.numberInfos.ToNumbers());
                    this.participants = new NSPropertyList(array).GetBytes(NSPropertyListFormat.Binary);
                }
            }
        }
        #endregion

        #region For SMS Thread
        /// <summary>
        /// Field names match the msg_group columns. The triggers on message keep unread_count and
        /// newest_message current after this first write.
        /// </summary>
        [XmlRoot("msg_group")]
        internal class GroupTable
        {
            [Obfuscation()]
            public int ROWID;
            [Obfuscation()]
            public int type;
            [Obfuscation()]
            public int newest_message;
            [Obfuscation()]
            public int unread_count;
            [Obfuscation()]
            public int hash;

            /// <summary>
            /// type is 1 for more than one number and 0 otherwise. newest_message is the id of the
            /// last item in the thread's list at the time of the call, and is 0 when the thread has
            /// no items.
            /// </summary>
            public GroupTable(IBaseIOSSmsThread thread)
            {
                this.ROWID = thread.Id;
                this.type = 0;
                string[] numbers = thread.Numbers;
                if (numbers != null && numbers.Length > 1)
                {
                    this.type = 1;
                }
                if (thread.Items.Count > 0)
                {
                    this.newest_message = thread.Items[thread.Items.Count - 1].Id;
                }
                this.unread_count = thread.UnReadCount;
                this.hash = CalcNumbersHash(numbers);
            }

            /// <summary>
            /// Joins the last four characters of each number; shorter numbers are used whole. For
            /// example, "+8613800001234" and "567" give "1234567", which is hashed as UTF-8. A null
            /// or empty array gives 0.
            /// </summary>
            private int CalcNumbersHash(string[] phonenums)
            {
                if (phonenums != null && (phonenums.Length > 0))
                {
                    var sb = new StringBuilder();
                    foreach (var item in phonenums)
                    {
                        if (item.Length > 4)
                        {
                            sb.Append(item.Substring(item.Length - 4));
                        }
                        else
                        {
                            sb.Append(item);
                        }
                    }

                    return CalcHash(Encoding.UTF8.GetBytes(sb.ToString()));
                }
                return 0;
            }

            /// <summary>
            /// Starts from the seed, then for each byte XORs it in and multiplies by 0x1000193 in
            /// long arithmetic. The result keeps the low 32 bits. An empty or null array gives 0.
            /// </summary>
            private int CalcHash(byte[] bt)
            {
                if (bt != null && bt.Length > 0)
                {
                    const long seed = -2128831035L;
                    var value = seed;
                    for (int i = 0; i < bt.Length; i++)
                    {
                        value = (0x1000193 * (value ^ bt[i]));
                    }
                    return (int)value;
                }
                return 0;
            }

        }
        #endregion

        #region For Madrid Attachment
        /// <summary>
        /// Field names match the madrid_attachment columns.
        /// </summary>
        [XmlRoot("madrid_attachment")]
        internal class AttachmentTable
        {
            [Obfuscation()]
            public int ROWID;
            [Obfuscation()]
            public string attachment_guid;
            [Obfuscation()]
            public long created_date;
            [Obfuscation()]
            public long start_date;
            [Obfuscation()]
            public string filename;
            [Obfuscation()]
            public string uti_type;
            [Obfuscation()]
            public string mime_type;
            [Obfuscation()]
            public int transfer_state;
            [Obfuscation()]
            public bool is_incoming;
            [Obfuscation()]
            public int message_id;

            /// <summary>
            /// Dates are stored as 2001-based epoch values. The UTI comes from the MIME type when
            /// there is one, otherwise from the extension. transfer_state is always 5 and
            /// message_id is always -1. is_incoming is true only when the owning message was
            /// received.
            /// </summary>
            public AttachmentTable(IBaseIOSAttachment attach)
            {
                var record = (IOSAttachmentRecord)attach.Record;
                this.ROWID = record.id;
                this.attachment_guid = record.guid;
                this.created_date = (long)record.createTime.ToEpoch2001();
                this.start_date = (long)record.modifiedTime.ToEpoch2001();
                this.filename = record.path;
                if (!string.IsNullOrEmpty(record.mimeType))
                {
                    this.uti_type = MimeTypes.UTIByMimeType(record.mimeType);
                }
                else if (!string.IsNullOrEmpty(record.extension))
                {
                    this.uti_type = MimeTypes.UTIByExtension(record.extension);
                }

                this.mime_type = record.mimeType;
                this.transfer_state = 5;
                this.is_incoming = attach.SmsItem.SendState == SmsSendState.Received;
                this.message_id = -1;
            }
        }
        #endregion

        #region For SMS Attachment
        /// <summary>
        /// Field names match the msg_pieces columns.
        /// </summary>
        [XmlRoot("msg_pieces")]
        internal class MsgPiecesTable
        {
            [Obfuscation()]
            public int ROWID;
            [Obfuscation()]
            public int message_id;
            [Obfuscation()]
            public byte[] data;
            [Obfuscation()]
            public int part_id;
            [Obfuscation()]
            public int preview_part;
            [Obfuscation()]
            public string content_type;
            [Obfuscation()]
            public int height;
            [Obfuscation()]
            public int version;
            [Obfuscation()]
            public int flags;
            [Obfuscation()]
            public string content_id;
            [Obfuscation()]
            public string content_loc;
            [Obfuscation()]
            public byte[] headers;

            /// <summary>
            /// Builds the extra row that UpdateAttachment writes for non-text SMS parts. It copies
            /// message_id and part_id, sets preview_part to the source part_id, and leaves ROWID 0
            /// and content_id null, so SMSMMSAttachmentQuerySql never returns this row.
            /// </summary>
            public MsgPiecesTable(MsgPiecesTable piece)
            {
                this.message_id = piece.message_id;
                this.part_id = piece.part_id;
                this.preview_part = piece.part_id;
                this.content_type = string.Empty;
                this.version = 1;
            }

            /// <summary>
            /// content_id is the index plus one as text, so index 0 gives "1". A negative index
            /// leaves part_id 0 and content_id null. Text parts, and parts with no MIME type, get
            /// flags 4 and carry their title as UTF-8 data.
            /// </summary>
            public MsgPiecesTable(IBaseIOSAttachment attach)
            {
                var record = (IOSAttachmentRecord)attach.Record;
                ROWID = record.id;
                this.message_id = attach.SmsItem.Id;
                content_loc = record.fileName;
                content_type = attach.MimeType;
                var index = attach.Index;
                if (index >= 0)
                {
                    part_id = index;
                    content_id = (index + 1).ToString();
                }

                if (string.IsNullOrEmpty(attach.MimeType) || attach.MediaType == MediaType.Text)
                {
                    flags = 4;
                    if (!string.IsNullOrEmpty(record.title))
                    {
                        data = Encoding.UTF8.GetBytes(record.title);
                    }
                }

                version = 1;
                preview_part = -1;
            }
        }
        #endregion

        #region SMS Group Member
        /// <summary>
        /// Field names match the group_member columns. UpdateThread fills ROWID back in after each
        /// insert.
        /// </summary>
        [XmlRoot("group_member")]
        internal class GroupMemberTable
        {
            [Obfuscation()]
            public int ROWID;
            [Obfuscation()]
            public int group_id;
            [Obfuscation()]
            public string address;
            [Obfuscation()]
            public string country;
        }
        #endregion

        #region For Message
        /// <summary>
        /// Maps one item onto the full set of message columns. SmsType.iMessage items fill the
        /// madrid_ columns and 2001-based dates. Other items fill address, group_id, recipients,
        /// country and 1970-based dates.
        /// </summary>
        [XmlRoot("madrid_chat")]
        internal class MessageTable
        {
            #region xmlserialization members
            [Obfuscation()]
            public int ROWID;
            [Obfuscation()]
            public string address;
            [Obfuscation()]
            public long date;
            [Obfuscation()]
            public string text;
            [Obfuscation()]
            public int flags;
            [Obfuscation()]
            public int replace;
            [Obfuscation()]
            public string svc_center;
            [Obfuscation()]
            public int group_id;
            [Obfuscation()]
            public int association_id;
            [Obfuscation()]
            public int height;
            [Obfuscation()]
            public int UIFlags;
            [Obfuscation()]
            public int version;
            [Obfuscation()]
            public string subject;
            [Obfuscation()]
            public string country;
            [Obfuscation()]
            public byte[] headers;
            [Obfuscation()]
            public byte[] recipients;
            [Obfuscation()]
            public bool read;
            [Obfuscation()]
            public byte[] madrid_attributedBody;
            [Obfuscation()]
            public string madrid_handle;
            [Obfuscation()]
            public int madrid_version;
            [Obfuscation()]
            public string madrid_guid;
            [Obfuscation()]
            public int madrid_type;
            [Obfuscation()]
            public string madrid_roomname;
            [Obfuscation()]
            public string madrid_service;
            [Obfuscation()]
            public string madrid_account;
            [Obfuscation()]
            public string madrid_account_guid;
            [Obfuscation()]
            public int madrid_flags;
            [Obfuscation()]
            public byte[] madrid_attachmentInfo;
            [Obfuscation()]
            public string madrid_url;
            [Obfuscation()]
            public int madrid_error;
            [Obfuscation()]
            public bool is_madrid;
            [Obfuscation()]
            public long madrid_date_read;
            [Obfuscation()]
            public long madrid_date_delivered;
            #endregion

            public MessageTable(IBaseIOSSmsItem item, Version deviceVersion)
            {
                var record = (IOSSmsRecord)item.Record;
                this.ROWID = record.id;
                this.text = record.text;
                this.subject = record.subject;
                this.read = record.read;
                // This changes the item itself: a thread without telephony makes every message it
                // writes SmsType.iMessage.
                if (!item.Thread.TelephonyCapability)
                {
                    item.SmsType = SmsType.iMessage;
                }
                if (item.SmsType == SmsType.iMessage)
                {
                    // The new GUID is stored back into the record, so later writes of the same
                    // item reuse it.
                    if (string.IsNullOrEmpty(record.guid))
                        record.guid = Guid.NewGuid().ToString().ToUpper();
                    this.madrid_guid = record.guid;
                    // The object is new, so madrid_account is still null here, and "Madrid" is the
                    // value passed to CheckAddAccount.
                    if (string.IsNullOrEmpty(this.madrid_account))
                        this.madrid_account = "Madrid";
                    this.madrid_account_guid = item.Thread.CheckAddAccount(this.madrid_account, true);
                    this.madrid_account = item.Thread.CheckAddAccountLogin(madrid_account, true);
                    if (string.IsNullOrEmpty(this.madrid_account_guid))
                    {
                        this.madrid_account_guid = Guid.NewGuid().ToString().ToUpper();
                    }
                    this.madrid_service = "Madrid";
                    this.is_madrid = item.SmsType == SmsType.iMessage;

                    // A missing read time for a received message, or a missing delivered time for
                    // a sent one, is set to the message time and written back to the record before
                    // the conversion.
                    if (record.sendstate == SmsSendState.Received)
                    {
                        if (record.readTime == DateTime.MinValue)
                            record.readTime = record.time;
                    }
                    else
                    {
                        if (record.deliveredTime == DateTime.MinValue)
                            record.deliveredTime = record.time;
                    }
                    this.date = (long)item.Time.ToEpoch2001();
                    this.madrid_date_read = (long)record.readTime.ToEpoch2001();
                    this.madrid_date_delivered = (long)record.deliveredTime.ToEpoch2001();
                    this.madrid_error = record.error;
                    // Group chats store the chat's room name (madrid_chat.room_name) plus the sender's number as handle.
                    // One-to-one chats store the chat identifier as handle, which is how
                    // SMSMadridThreadItemsQuerySql finds the thread.
                    if (item.Thread.Numbers != null && item.Thread.Numbers.Length > 1)
                    {
                        this.madrid_type = 1;
                        this.madrid_roomname = ((IOSThreadRecord)item.Thread.Record).roomName;
                        this.madrid_handle = record.number;
                    }
                    else
                    {
                        this.madrid_type = 0;
                        this.madrid_handle = item.Thread.ChatIdentifier;
                    }
                    // For example, a received and read message gives Read (0x3001), a received
                    // unread one gives Unread (0x1001), and any state other than Received or Sent
                    // gives SentError.
                    var status = MadridFlags.None;
                    switch (record.sendstate)
                    {
                        case SmsSendState.Received:
                            if (record.read)
                                status = MadridFlags.Read;
                            else
                                status = MadridFlags.Unread;
                            break;
                        case SmsSendState.Sent:
                            status = MadridFlags.Sent;
                            break;
                        default:
                            status = MadridFlags.SentError;
                            break;
                    }
                    this.madrid_flags = (int)status;
                    // When the text has no placeholders, it is rebuilt from the attachments: a
                    // text part adds its title and any other part adds one placeholder. For
                    // example, [text "Hi", image, text "ok"] gives "Hi"+P+"ok", the layout that
                    // ConvertAttachments splits again when reading.
                    bool hasAttachment = item.Attachments.Count > 0;
                    if (hasAttachment)
                    {
                        if (text == null || text.IndexOf(IOSSMSDBGeneral.SMSAttachmentPlaceHolderChar) < 0)
                        {
                            var sb = new StringBuilder();
                            foreach (IBaseIOSAttachment att in item.Attachments)
                            {
                                if (att.MediaType == MediaType.Text)
                                {
                                    sb.Append(((IRenamableTitledObject)att).Title);
                                }
                                else
                                {
                                    sb.Append(IOSSMSDBGeneral.SMSAttachmentPlaceHolderChar);
                                }
                            }
                            text = sb.ToString();
                        }
                    }
                    if (hasAttachment)
                    {
                        if (this.madrid_attributedBody == null)
                        {
                            this.madrid_attributedBody = IOSSMSDBGeneral.GenerateAttachmentAttributedBody(item.Attachments, deviceVersion);
                        }

                        // GetAttachments later unarchives the strings in this field and looks each
                        // one up as an attachment_guid.
                        this.madrid_attachmentInfo = IOSSMSDBGeneral.GenerateAttachmentInfo(item.Attachments);
                    }
                    // Only a message without attachments gets an attributed body made from
                    // record.text alone.
                    if (this.madrid_attributedBody == null && !string.IsNullOrEmpty(record.text))
                    {
                        var archiver = new NSArchiver();
                        archiver.Add(record.text);
                        this.madrid_attributedBody = archiver.GetAttributeBody;
                    }
                }
                else
                {
                    // SMS and MMS rows use the thread's Id as group_id. For a new thread of
                    // SmsType None this is the msg_group id, because that block of UpdateThread
                    // runs last.
                    this.madrid_account_guid = item.Thread.CheckAddAccount(this.madrid_account, false);
                    this.madrid_account = item.Thread.CheckAddAccountLogin(madrid_account, false);
                    this.country = item.Thread.TwoLetterRegionName;
                    this.group_id = item.Thread.Id;
                    this.address = record.number;
                    // The single address is stored as a one-element binary property list array.
                    var array = new NSArray();
                    array.Add(this.address);
                    this.recipients = new NSPropertyList(array).GetBytes(NSPropertyListFormat.Binary);
                    this.date = (long)item.Time.ToEpoch1970();
                    // A received unread message is written as 0. read(0) is false, so the insert
                    // trigger raises the group's unread_count by one.
                    var status = SMSFlags.None;
                    switch (record.sendstate)
                    {
                        case SmsSendState.Received:
                            if (record.read)
                                status = SMSFlags.Read;
                            else
                                status = SMSFlags.None;

                            break;
                        case SmsSendState.Sent:
                            status = SMSFlags.Sent;
                            break;
                        default:
                            status = SMSFlags.SentError;
                            break;
                    }
                    this.flags = (int)status;
                }
                // Both columns are written as 0 for every message.
                this.version = 0;
                this.UIFlags = 0;
            }
        }
        #endregion
        #endregion

        #region Sqlite Functions
        /// <summary>
        /// Returns flags unchanged. SQLite treats any nonzero result as true, so the triggers count
        /// flags 0 as unread and flags such as 2 or 3 as read.
        /// </summary>
        [SQLiteFunction(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
        class read : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return 33;
                }
                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// Returns its argument as a string, or an empty string when called with no arguments.
        /// </summary>
        [SQLiteFunction(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
        class delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return string.Empty;
                }
                else
                {
                    return Convert.ToString(args[0]);
                }
            }
        }

        /// <summary>
        /// Returns true only when the first argument converts to a positive int and the second is a
        /// non-empty string. Fewer than two arguments, or a failed conversion, returns false.
        /// </summary>
        [SQLiteFunction(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
        class before_delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                var valid = true;
                if (args.Length < 2)
                {
                    return false;
                }
                else
                {
                    try
                    {
                        var id = Convert.ToInt32(args[0]);
                        if (string.IsNullOrEmpty(args[1].ToString()) || id <= 0)
                        {
                            valid = false;
                        }
                    }
                    catch
                    {
                        valid = false;
                    }
                }
                return valid;
            }
        }
        #endregion
    }
}
