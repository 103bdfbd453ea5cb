/*
 * Reads and edits the SQLite messages database of a backup for layout versions 6 and up, and can
 * build an empty database with a schema chosen by version. The constructor opens the file, probes
 * it or rebuilds it, may replace dbVersion with the version stored in _SqliteDatabaseProperties,
 * and then composes the queries that depend on that version. Reads stream chat rows first, then
 * load all messages per chat and all attachments per message into caches, once, for later lookups.
 * Writes go through UpdateThread, UpdateMsg and UpdateAttachment between BeginUpdate and
 * EndUpdate. They must run thread before its messages and message before its attachments, because
 * each insert reads the row id its parent received.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base.SMS
{
    /// <summary>
    /// One instance owns one SqliteHelper for one file, plus three in-memory caches: messages by
    /// chat, attachments by message, and handles by service and id. dbVersion is fixed during
    /// construction and then selects every version branch. The nested table classes give the row
    /// shapes for inserts and updates. The nested record classes give the row shapes for reads.
    /// </summary>
    internal sealed class SMSDB6 : ISMSDB
    {
        /// <summary>
        /// Runs once, before the type is first used. Every schema script here has attachment
        /// triggers that call delete_attachment_path, and most also call
        /// before_delete_attachment_path. The layout 15 script also has a message trigger that
        /// calls after_delete_message_plugin. SQLite reports an error for a statement whose trigger
        /// calls an unknown function, so these names must be registered before rows are deleted.
        /// The lock serializes registration with other code that holds SqliteHelper.SyncRoot.
        /// </summary>
        static SMSDB6()
        {
            lock (SqliteHelper.SyncRoot)
            {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(read));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(delete_attachment_path));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(before_delete_attachment_path));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(after_delete_message_plugin));
            }
        }

        /// <summary>
        /// The after_delete_on_message_plugin trigger in create15DBSqls calls this with OLD.ROWID
        /// and OLD.guid, and only for deleted messages whose balloon_bundle_id is not null. It only
        /// converts its first argument back to an int, or returns 0 when no argument arrives. It
        /// has no other effect, and a value returned by a SELECT inside a trigger does not affect
        /// the delete that fired it.
        /// </summary>
        [SQLiteFunction(Name = "after_delete_message_plugin", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class after_delete_message_plugin : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return 0;
                }
                // SQLite hands an integer ROWID over as a long, and Convert.ToInt32 narrows it. A
                // value outside the int range throws OverflowException, which escapes the trigger
                // and makes the delete statement fail.
                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// Registers a one-argument scalar function named read. It hands back its argument
        /// converted to an int, so SQL can call read(x) on any connection that sees this
        /// registration.
        /// </summary>
        [SQLiteFunction(Name = "read", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class read : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    // With no argument it returns the fixed value 33 and does not throw.
                    return 33;
                }
                return Convert.ToInt32(args[0]);
            }
        }

        /// <summary>
        /// Every attachment schema here calls this from its AFTER DELETE trigger with OLD.filename.
        /// The body only converts the value to text and returns it, and touches no file. Removing
        /// attachment rows through this class therefore leaves the files named in filename where
        /// they are on disk.
        /// </summary>
        [SQLiteFunction(Name = "delete_attachment_path", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Length < 1)
                {
                    return string.Empty;
                }
                // Convert.ToString turns a NULL filename, which SQLite passes as DBNull, into an
                // empty string, so this branch does not fail on attachments without a path.
                return Convert.ToString(args[0]);
            }
        }

        /// <summary>
        /// The BEFORE DELETE trigger on attachment calls this with OLD.ROWID and OLD.guid in layout
        /// 6 and in layouts 8 and up. The layout 7 script has no such trigger. The function returns
        /// true only for a positive id and a non-empty guid. That value is just the result of a
        /// SELECT in the trigger, so false never stops the delete.
        /// </summary>
        [SQLiteFunction(Name = "before_delete_attachment_path", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class before_delete_attachment_path : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                bool ret = true;
                if (args.Length < 2)
                {
                    return false;
                }

                try
                {
                    // A NULL or non-numeric ROWID makes Convert.ToInt32 throw, and the catch turns
                    // that into false. A NULL guid arrives as DBNull, whose ToString gives an
                    // empty string, so that case also ends in false.
                    int rowId = Convert.ToInt32(args[0]);
                    string guid = args[1].ToString();
                    if (string.IsNullOrEmpty(guid) || rowId <= 0)
                    {
                        ret = false;
                    }
                }
                catch
                {
                    ret = false;
                }

                return ret;
            }
        }

        /// <summary>
        /// U+FFFC, the object replacement character, marks the place of each attachment inside
        /// message text. MessageTable writes one mark per attachment when the text has none.
        /// ConvertAttachments walks the same marks, pairing the text segments and the attachment
        /// rows by position. Both sides must keep to the same layout, or attachments are paired
        /// with the wrong rows.
        /// </summary>
        private const char AttachmentSignChar = '\uFFFC';
        /// <summary>
        /// Compared with the integer value of an attachment's MediaType to single out balloon
        /// payload attachments. When writing, MessageTable gives these no mark in the text and does
        /// not count them toward cache_has_attachments. When reading, ConvertAttachments keeps them
        /// only in its fallback path, and only with the pluginPayloadAttachment extension.
        /// </summary>
        private const int BalloonMediaType = 16384;

        /// <summary>
        /// Layout version behind every version branch in this class. It starts as the caller's or
        /// backup's version. CheckCreateDB may replace it with the version recorded in the file, or
        /// with the N.0 version of a schema it just built. InitSqls, the MessageTable date unit and
        /// the ChatTable property list all read its final value.
        /// </summary>
        private Version dbVersion;
        /// <summary>
        /// Full path of the database file. When creation is allowed, CheckCreateDB may delete this
        /// file and build it again.
        /// </summary>
        private string dbPath;
        /// <summary>
        /// The device's own number with separators stripped, and possibly empty. ChatTable builds
        /// account_login and last_addressed_handle from it, and MessageTable uses it as
        /// destination_caller_id.
        /// </summary>
        private string phoneNumber;

        /// <summary>
        /// The only SQLite access object of this instance. It uses WAL journaling and ISO8601 dates
        /// read as UTC, and it logs exceptions raised in callbacks and modules. BeginUpdate opens
        /// its connection and starts the transaction there, and Dispose releases it.
        /// </summary>
        private SqliteHelper helper;

        /// <summary>
        /// Every message row grouped by chat ROWID, loaded on the first enumeration of
        /// GetItems(thread) and then reused. Rows inserted later are never added to it. ClearAll
        /// empties it but does not set it to null, and only null triggers a reload. After ClearAll,
        /// GetItems(thread) therefore yields nothing for the rest of this instance's life.
        /// </summary>
        private Dictionary<int, IList<DBSmsRecord>> threadSmsDict = null;
        /// <summary>
        /// Every attachment row grouped by message ROWID, loaded on the first GetAttachments call.
        /// Like threadSmsDict it is never refreshed: ClearAll leaves it empty but not null, so
        /// later calls return empty lists.
        /// </summary>
        private Dictionary<int, IList<DBAttachmentRecord>> smsAttachsDict = null;
        /// <summary>
        /// Handle rows keyed by GetHandleDictId(service, id). Each row is stored under both its
        /// canonical id and its uncanonicalized_id, so either spelling finds it without a query.
        /// QueryHandle and the handle inserts fill it. EndUpdate and ClearAll clear it, so handles
        /// from one batch are looked up again in the next.
        /// </summary>
        private Dictionary<string, HandleTable> idhandles = new Dictionary<string, HandleTable>();
        /// <summary>
        /// Transaction opened by BeginUpdate. EndUpdate commits and disposes it. Dispose only drops
        /// the reference and neither commits nor rolls it back.
        /// </summary>
        private SQLiteTransaction transaction;

        #region Sqls

        private static readonly string[] DeleteThreadSqls = new string[]
        {
            "delete from chat_handle_join where chat_id=@id",
            "delete from chat where ROWID=@id"
        };

        private static readonly string[] DeleteSMSSqls = new string[]
        {
            "delete from message where ROWID=@id",
            "delete from chat_message_join where message_id=@id",
            "delete from attachment where ROWID in (select attachment_id from message_attachment_join where message_id=@id)",
            "delete from message_attachment_join where message_id=@id"
        };

        private static readonly string[] DeleteAttachmentSqls = new string[]
        {
            "delete from attachment where ROWID=@id",
            "delete from message_attachment_join where attachment_id=@id"
        };

        /// <summary>
        /// Empties the seven core tables. ClearAll adds deleted_messages from layout 9 and the
        /// tables in ClearAll11AddSqls from layout 11. The layout 7 and 8 scripts here have no
        /// deleted_messages table, no script before 11 has the sync tables, and SQLite fails a
        /// DELETE on a table that does not exist.
        /// </summary>
        private static readonly string[] ClearAllSqls = new string[]
        {
            "delete from chat",
            "delete from handle",
            "delete from message",
            "delete from attachment",
            "delete from chat_handle_join",
            "delete from chat_message_join",
            "delete from message_attachment_join"
        };

        /// <summary>
        /// Tables that only the layout 11 and later scripts contain: message_processing_task, the
        /// three sync_deleted tables and kvtable. ClearAll runs these deletes only when the major
        /// version is at least 11.
        /// </summary>
        private static readonly string[] ClearAll11AddSqls = new string[]
        {
            "delete from message_processing_task",
            "delete from sync_deleted_attachments",
            "delete from sync_deleted_chats",
            "delete from sync_deleted_messages",
            "delete from kvtable"
        };

        /// <summary>
        /// Empties the guid log that add_to_deleted_messages fills after each message delete.
        /// ClearAll runs it from layout 9.
        /// </summary>
        private static readonly string[] ClearDeletedMsgSqls = new string[]
        {
            "delete from deleted_messages"
        };

        /// <summary>
        /// Counts every chat row, including chats that have no messages. GetThreads leaves those
        /// chats out, so the two numbers can differ.
        /// </summary>
        private const string ChatCountQuerySql = "select count(*) from chat";
        private const string SmsCountQuerySql = "select count(*) from message";
        /// <summary>
        /// Counts only rows with item_type 0. GetMsgCount uses this from layout 8, the layout where
        /// that column first appears in the scripts after 6. This is the same filter GetItems
        /// applies from layout 8.
        /// </summary>
        private const string SmsCountQueryIOS8Sql = "select count(*) from message where message.item_type = 0";
        private const string SMSHandleQuerySql = "select * from handle where (id=@id or (id <> uncanonicalized_id and uncanonicalized_id=@id)) and service=@service";
        /// <summary>
        /// Looks up a chat by the guid ChatTable builds: the service, then ;-; and the identifier
        /// for a single chat, or ;+; and the room name for a group. Examples are SMS;-;12345 and
        /// iMessage;+;chat00000000000000123. UpdateThread uses the result to reuse a chat rather
        /// than insert a duplicate.
        /// </summary>
        private const string SMSCheckThreadByGuid = "select ROWID from chat where guid=@guid";

        /// <summary>
        /// Composed by InitSqls from the base column list, the columns added for the layout and the
        /// FROM clause. QueryThreads runs it.
        /// </summary>
        private string SMSThreadsQuerySql;
        /// <summary>
        /// The column names and aliases here match the DBThreadRecord fields. room_name falls back
        /// to chat_identifier when the room name is NULL or empty. A single chat therefore shows
        /// the other party's identifier in room_name, and GetThreads uses that as part of its merge
        /// key.
        /// </summary>
        private const string SMSThreadsQueryFieldsSql = "select chat.ROWID as id, chat.properties, chat.service_name,  (case when chat.room_name is null or length(chat.room_name)=0 then chat.chat_identifier else chat.room_name end) as room_name,  chat.account_id, chat.account_login, chat_msg_stat.msgcount, chat_msg_stat.unread_count,chat_msg_stat.lastmsgid, chat_msg_stat.text, chat_msg_stat.subject, chat_msg_stat.date, handle.number, handle.numberex, handle.country ";
        /// <summary>
        /// Added from layout 7, where chat.display_name first appears. DBThreadRecord.Fill copies
        /// it into chatName.
        /// </summary>
        private const string SMSThreadsQueryFields7Sql = ", chat.display_name ";
        /// <summary>
        /// Added from layout 8, where chat.group_id first appears in these scripts. It ends up in
        /// the record's group_id, which ChatTable reuses or generates on write.
        /// </summary>
        private const string SMSThreadsQueryFields8Sql = ", chat.group_id ";
        /// <summary>
        /// Added from layout 10. is_filtered maps onto the bool field of DBThreadRecord and comes
        /// back in ChatTable as 1 or 0.
        /// </summary>
        private const string SMSThreadsQueryFields10Sql = ", chat.is_filtered ";
        /// <summary>
        /// The first derived table joins each chat to its handles and builds one row per chat,
        /// joining the handles' id, uncanonicalized form and country with '|'. DBThreadRecord.Fill
        /// splits on that separator. The second derived table counts the messages and the unread
        /// incoming ones per chat. Because max(msg.ROWID) is the only min or max aggregate, SQLite
        /// takes the bare text, subject and date from the message with the highest ROWID. Chats
        /// without messages are dropped, and results come newest first.
        /// </summary>
        private const string SMSThreadsQueryFromSql = " from chat left outer join (select chat_handle_join.chat_id as chat_id, group_concat(handle.id, '|') as number, group_concat(case handle.uncanonicalized_id when null then handle.id when '' then handle.id else handle.uncanonicalized_id end, '|') as numberex,  group_concat(handle.country, '|') as country from chat_handle_join left outer join handle on chat_handle_join.handle_id=handle.ROWID group by chat_handle_join.chat_id) handle on chat.ROWID=handle.chat_id left outer join (select chat_message_join.chat_id, count(msg.ROWID) as msgcount, count(case when msg.is_read = 0 and msg.is_from_me = 0 then 1 else NULL end) as unread_count, max(msg.ROWID) as lastmsgid, msg.text as text, msg.[subject] as subject, msg.date as date from chat_message_join left outer join message msg on msg.ROWID = chat_message_join.message_id group by chat_message_join.chat_id) chat_msg_stat on chat.ROWID = chat_msg_stat.chat_id where chat_msg_stat.msgcount > 0 order by chat_msg_stat.date desc, chat.ROWID desc";

        /// <summary>
        /// The aliases match the DBSmsRecord fields. The handle's id arrives as number and its
        /// uncanonicalized_id as numberex, and chat_id comes from the join table. Fill prefers
        /// numberex when it is present.
        /// </summary>
        private const string SMSItemsQueryFieldsSql = "select chat_message_join.chat_id as chat_id, message.ROWID as id, message.guid, message.text, message.date,message.date_read,message.date_delivered,message.subject,message.account,message.service,message.error,message.is_delivered,message.is_finished, message.is_from_me, message.is_sent,message.is_read,handle.id as number, handle.uncanonicalized_id as numberex ";
        /// <summary>
        /// Balloon, payload and attributedBody columns. InitSqls adds them only from layout 10,
        /// since the message tables of the layout 7 to 9 scripts here lack balloon_bundle_id and
        /// payload_data.
        /// </summary>
        private const string SMSItemsQueryFieldsIOS10Sql = ", message.balloon_bundle_id as balloon_bundle_id, message.payload_data, message.attributedBody as attributedBody  ";
        /// <summary>
        /// The left joins keep messages that have no handle or no chat link; such rows carry NULL
        /// in number or chat_id. A message linked to two chats comes back as two rows, one for each
        /// chat_message_join row.
        /// </summary>
        private const string SMSItemsQueryFromSql = "from message left outer join handle on message.handle_id=handle.ROWID left outer join chat_message_join on message.ROWID=chat_message_join.message_id";

        /// <summary>
        /// Base item query, built by InitSqls with or without the layout 10 columns. The variants
        /// below all extend this value, so it must be set first.
        /// </summary>
        private string SMSItemsQuerySql;
        private string SMSItemsQueryIOS8Sql;
        private string SMSItemsQueryIOS10Sql;
        private string SMSThreadItemsQuerySql;
        private string SMSThreadItemsQueryIOS8Sql;

        /// <summary>
        /// Adds uti, transfer_name aliased as name, and total_bytes, for GetAttachments from layout
        /// 7. The left join keeps attachments with no message link, and those rows carry a NULL
        /// msg_id.
        /// </summary>
        private const string SMSAttachmentQueryiOS7Sql = "select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.uti as uti, attachment.transfer_name as name, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.total_bytes, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";
        /// <summary>
        /// The same query without uti, name and total_bytes. GetAttachments uses it for layout 6.
        /// </summary>
        private const string SMSAttachmentQueryiOS6Sql = "select message_attachment_join.message_id as msg_id, attachment.ROWID as id, attachment.filename, attachment.mime_type, attachment.guid, attachment.created_date, attachment.start_date, attachment.transfer_state from attachment left outer join message_attachment_join on attachment.ROWID = message_attachment_join.attachment_id";

        /// <summary>
        /// Script that CheckCreateDB runs on a new file when the major version is below 7: tables,
        /// indexes and triggers, then the property table with _ClientVersion 6000. On the next open
        /// CheckCreateDB reads that value back as 6.0. Its attachment triggers call
        /// before_delete_attachment_path and delete_attachment_path. Its join triggers delete
        /// orphaned handles and attachments, and they keep cache_roomnames and
        /// cache_has_attachments up to date.
        /// </summary>
        private static readonly string[] create6DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);",
            "CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
            "CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER, successful_query INTEGER);",
            "CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
            "CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
            "CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
            "CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
            "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
            "CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_date ON message(date);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE INDEX message_idx_handle_id ON message(handle_id);",
            "CREATE INDEX message_idx_other_handle ON message(other_handle);",
            "CREATE INDEX message_idx_expire_state ON message(expire_state);",
            "CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
            "CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
            "CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
            "CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
            "CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
            "CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
            "CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
            "CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
            "CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
            "CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
            "CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '1031');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '257');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '1031');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '257');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '6000');"
        };

        /// <summary>
        /// Layout 7 script. Cleanup here uses the clean_orphaned triggers. Removing any
        /// chat_message_join row deletes every message that is left with no link at all. Removing a
        /// message_attachment_join row deletes the attachment if no other message uses it, and
        /// resets cache_has_attachments once a message has no attachment left. There is no BEFORE
        /// DELETE trigger on attachment in this layout.
        /// </summary>
        private static readonly string[] create7DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);",
            "CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(old.filename); END;",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT);",
            "CREATE INDEX chat_idx_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_room_name ON chat(room_name);",
            "CREATE TABLE handle ( ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE chat_handle_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE TRIGGER clean_orphaned_handles AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0);",
            "CREATE TRIGGER clean_orphaned_handles2 AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE TABLE chat_message_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
            "CREATE TRIGGER clean_orphaned_messages AFTER DELETE ON chat_message_join BEGIN     DELETE FROM message     WHERE (         SELECT 1 FROM chat_message_join         WHERE message_id = message.rowid         LIMIT 1     ) IS NULL; END;",
            "CREATE TRIGGER update_message_roomname_cache_insert AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = new.message_id       )       WHERE         message.ROWID = new.message_id; END;",
            "CREATE TRIGGER update_message_roomname_cache_delete AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = old.message_id       )       WHERE         message.ROWID = old.message_id; END;",
            "CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
            "CREATE TABLE message_attachment_join ( message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE TRIGGER clean_orphaned_attachments AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = old.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = old.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER set_message_has_attachments AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = new.message_id; END;",
            "CREATE TRIGGER clear_message_has_attachments AFTER DELETE ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 0     WHERE       message.ROWID = old.message_id       AND       (SELECT 1 from message_attachment_join WHERE message_id = old.message_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '7000');"
        };

        /// <summary>
        /// Layout 8 script. It creates all tables first, then the indexes, then the triggers. The
        /// message table gains item_type, which the item_type=0 filters from layout 8 depend on.
        /// The chat table gains group_id, which the thread query reads from layout 8.
        /// </summary>
        private static readonly string[] create8DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT);",
            "CREATE TABLE chat_handle_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE TABLE chat_message_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
            "CREATE TABLE handle ( ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT -1, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER, share_direction INTEGER, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0);",
            "CREATE TABLE message_attachment_join ( message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "CREATE INDEX chat_idx_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_room_name ON chat(room_name);",
            "CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE TRIGGER before_delete_attachment_files BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(old.ROWID, old.guid); END;",
            "CREATE TRIGGER clean_orphaned_attachments AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = old.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = old.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER clean_orphaned_handles AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER clean_orphaned_handles2 AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = old.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = old.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = old.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER clean_orphaned_messages AFTER DELETE ON chat_message_join BEGIN     DELETE FROM message     WHERE (         SELECT 1 FROM chat_message_join         WHERE message_id = message.rowid         LIMIT 1     ) IS NULL; END;",
            "CREATE TRIGGER clear_message_has_attachments AFTER DELETE ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 0     WHERE       message.ROWID = old.message_id       AND       (SELECT 1 from message_attachment_join WHERE message_id = old.message_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER delete_attachment_files AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(old.filename); END;",
            "CREATE TRIGGER set_message_has_attachments AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = new.message_id; END;",
            "CREATE TRIGGER update_message_roomname_cache_delete AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = old.message_id       )       WHERE         message.ROWID = old.message_id; END;",
            "CREATE TRIGGER update_message_roomname_cache_insert AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = new.message_id       )       WHERE         message.ROWID = new.message_id; END;",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '8000');"
        };

        /// <summary>
        /// Layout 9 script. It adds deleted_messages, filled by add_to_deleted_messages on every
        /// message delete. The chat_message_join delete trigger here removes only the message of
        /// the removed link, and only when no other link remains, rather than searching the whole
        /// table for orphans.
        /// </summary>
        private static readonly string[] create9DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER, successful_query INTEGER);",
            "CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
            "CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
            "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0);",
            "CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
            "CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
            "CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
            "CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
            "CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
            "CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
            "CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
            "CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
            "CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
            "CREATE INDEX message_idx_date ON message(date);",
            "CREATE INDEX message_idx_expire_state ON message(expire_state);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE INDEX message_idx_handle_id ON message(handle_id);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_other_handle ON message(other_handle);",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
            "CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
            "CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
            "CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
            "CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '9000');"
        };

        /// <summary>
        /// Layout 10 script. The message table gains balloon_bundle_id, payload_data,
        /// associated_message_guid and related columns, which the layout 10 item query and
        /// MessageTable use. In the chat table, is_filtered and successful_query get defaults, and
        /// the attachment table gains sticker and hide_attachment columns.
        /// </summary>
        private static readonly string[] create10DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0);",
            "CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
            "CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER DEFAULT 0, successful_query INTEGER DEFAULT 1);",
            "CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
            "CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
            "CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
            "CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
            "CREATE TABLE handle ( ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE chat_handle_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
            "CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT -1, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER, share_direction INTEGER, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid STRING DEFAULT NULL, balloon_bundle_id STRING DEFAULT NULL, payload_data BLOB, associated_message_type INTEGER DEFAULT 0, expressive_send_style_id STRING DEFAULT NULL, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER DEFAULT 0, message_summary_info BLOB DEFAULT NULL);",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE INDEX message_idx_handle_id ON message(handle_id);",
            "CREATE INDEX message_idx_associated_message ON message(associated_message_guid);",
            "CREATE INDEX message_idx_date ON message(date);",
            "CREATE INDEX message_idx_expire_state ON message(expire_state);",
            "CREATE INDEX message_idx_other_handle ON message(other_handle);",
            "CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
            "CREATE TRIGGER delete_associated_messages_after_delete_on_message AFTER DELETE ON message BEGIN DELETE FROM message WHERE (OLD.associated_message_guid IS NULL AND associated_message_guid IS NOT NULL AND guid = OLD.associated_message_guid); END;",
            "CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE chat_message_join ( chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));",
            "CREATE INDEX chat_message_join_idx_message_id ON chat_message_join(message_id, chat_id);",
            "CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
            "CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
            "CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
            "CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
            "CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
            "CREATE TABLE message_attachment_join ( message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
            "CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
            "CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '10000');"
        };

        /// <summary>
        /// Layout 11 script. chat_message_join gains message_date, which a trigger keeps equal to
        /// message.date, and UpdateMsg writes the same value when it inserts a link.
        /// attachment.original_guid is UNIQUE NOT NULL, which AttachmentTable meets by copying
        /// guid. kvtable, message_processing_task and the sync_deleted tables also appear here, and
        /// __CSDBRecordSequenceNumber is seeded.
        /// </summary>
        private static readonly string[] create11DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0, ck_sync_state INTEGER DEFAULT 0, ck_server_change_token_blob BLOB, ck_record_id TEXT, original_guid TEXT UNIQUE NOT NULL);",
            "CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
            "CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER, successful_query INTEGER, engram_id TEXT, server_change_token TEXT, ck_sync_state INTEGER DEFAULT 0, original_group_id TEXT, last_read_message_timestamp INTEGER DEFAULT 0, ck_record_system_property_blob BLOB);",
            "CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
            "CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
            "CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
            "CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
            "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
            "CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid TEXT, associated_message_type INTEGER DEFAULT 0, balloon_bundle_id TEXT, payload_data BLOB, expressive_send_style_id TEXT, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER, message_summary_info BLOB, ck_sync_state INTEGER DEFAULT 0, ck_record_id TEXT, ck_record_change_tag TEXT, destination_caller_id TEXT);",
            "CREATE INDEX message_idx_date ON message(date);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE INDEX message_idx_handle_id ON message(handle_id);",
            "CREATE INDEX message_idx_associated_message ON message(associated_message_guid);",
            "CREATE INDEX message_idx_other_handle ON message(other_handle);",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE INDEX message_idx_expire_state ON message(expire_state);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE TRIGGER update_message_date_after_update_on_message AFTER UPDATE OF date ON message BEGIN UPDATE chat_message_join SET message_date = NEW.date WHERE message_id = NEW.ROWID AND message_date != NEW.date; END;",
            "CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER delete_associated_messages_after_delete_on_message AFTER DELETE ON message BEGIN DELETE FROM message WHERE (OLD.associated_message_guid IS NULL AND associated_message_guid IS NOT NULL AND guid = OLD.associated_message_guid); END;",
            "CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
            "CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, message_date INTEGER DEFAULT 0, PRIMARY KEY (chat_id, message_id));",
            "CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
            "CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
            "CREATE INDEX chat_message_join_idx_message_id_date_chat_id ON chat_message_join(chat_id, message_id, message_date);",
            "CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
            "CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
            "CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
            "CREATE TABLE kvtable (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, key TEXT UNIQUE NOT NULL, value BLOB NOT NULL);",
            "CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
            "CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
            "CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TABLE message_processing_task (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, task_flags INTEGER NOT NULL );",
            "CREATE INDEX message_processing_task_idx_guid_task_flags ON message_processing_task(guid, task_flags);",
            "CREATE TABLE sync_deleted_attachments (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
            "CREATE TABLE sync_deleted_chats (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT,timestamp INTEGER);",
            "CREATE TABLE sync_deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '11000');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('__CSDBRecordSequenceNumber', '0');"
        };

        /// <summary>
        /// Layout 12 script. It adds handle.person_centric_id and sync-related columns. New
        /// triggers log each deleted message and each deleted attachment, with its ck_record_id,
        /// into sync_deleted_messages and sync_deleted_attachments. Those tables are among the ones
        /// ClearAll empties.
        /// </summary>
        private static readonly string[] create12DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0, ck_sync_state INTEGER DEFAULT 0, ck_server_change_token_blob BLOB, ck_record_id TEXT, original_guid TEXT UNIQUE NOT NULL, sr_ck_sync_state INTEGER DEFAULT 0, sr_ck_server_change_token_blob BLOB, sr_ck_record_id TEXT);",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER, successful_query INTEGER, engram_id TEXT, server_change_token TEXT, ck_sync_state INTEGER DEFAULT 0, original_group_id TEXT, last_read_message_timestamp INTEGER DEFAULT 0, sr_server_change_token TEXT, sr_ck_sync_state INTEGER DEFAULT 0, cloudkit_record_id TEXT, sr_cloudkit_record_id TEXT, last_addressed_sim_id TEXT DEFAULT NULL);",
            "CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, message_date INTEGER DEFAULT 0, PRIMARY KEY (chat_id, message_id));",
            "CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
            "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, person_centric_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE kvtable (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, key TEXT UNIQUE NOT NULL, value BLOB NOT NULL);",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid TEXT, associated_message_type INTEGER DEFAULT 0, balloon_bundle_id TEXT, payload_data BLOB, expressive_send_style_id TEXT, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER, message_summary_info BLOB, ck_sync_state INTEGER DEFAULT 0, ck_record_id TEXT, ck_record_change_tag TEXT, destination_caller_id TEXT, sr_ck_sync_state INTEGER DEFAULT 0, sr_ck_record_id TEXT, sr_ck_record_change_tag TEXT, is_corrupt INTEGER DEFAULT 0);",
            "CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE TABLE message_processing_task (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, task_flags INTEGER NOT NULL );",
            "CREATE TABLE sync_deleted_attachments (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
            "CREATE TABLE sync_deleted_chats (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT,timestamp INTEGER);",
            "CREATE TABLE sync_deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
            "CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
            "CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
            "CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
            "CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
            "CREATE INDEX chat_message_join_idx_message_date_id_chat_id ON chat_message_join(chat_id, message_date, message_id);",
            "CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
            "CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
            "CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
            "CREATE INDEX message_idx_associated_message ON message(associated_message_guid);",
            "CREATE INDEX message_idx_cache_has_attachments ON message(cache_has_attachments);",
            "CREATE INDEX message_idx_date ON message(date);",
            "CREATE INDEX message_idx_expire_state ON message(expire_state);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE INDEX message_idx_handle_id ON message(handle_id);",
            "CREATE INDEX message_idx_isRead_isFromMe_itemType ON message(is_read, is_from_me, item_type);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_is_sent_is_from_me_error ON message(is_sent, is_from_me, error);",
            "CREATE INDEX message_idx_other_handle ON message(other_handle);",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE INDEX message_processing_task_idx_guid_task_flags ON message_processing_task(guid, task_flags);",
            "CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
            "CREATE TRIGGER add_to_sync_deleted_attachments AFTER DELETE ON attachment BEGIN     INSERT INTO sync_deleted_attachments (guid, recordID) VALUES (OLD.guid, OLD.ck_record_id); END;",
            "CREATE TRIGGER add_to_sync_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO sync_deleted_messages (guid, recordID) VALUES (OLD.guid, OLD.ck_record_id); END;",
            "CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
            "CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
            "CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
            "CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
            "CREATE TRIGGER delete_associated_messages_after_delete_on_message AFTER DELETE ON message BEGIN DELETE FROM message WHERE (OLD.associated_message_guid IS NULL AND associated_message_guid IS NOT NULL AND guid = OLD.associated_message_guid); END;",
            "CREATE TRIGGER update_message_date_after_update_on_message AFTER UPDATE OF date ON message BEGIN UPDATE chat_message_join SET message_date = NEW.date WHERE message_id = NEW.ROWID AND message_date != NEW.date; END;",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '12000');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('__CSDBRecordSequenceNumber', '0');"
        };

        /// <summary>
        /// Layout 13 script. CheckCreateDB also uses it for every major version above 13 when it
        /// builds a new file. The message table gains reply_to_guid, sort_id and is_spam. Partial
        /// indexes cover attachments waiting to be purged and undelivered one-to-one iMessage rows.
        /// </summary>
        private static readonly string[] create13DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0, ck_sync_state INTEGER DEFAULT 0, ck_server_change_token_blob BLOB, ck_record_id TEXT, original_guid TEXT UNIQUE NOT NULL, sr_ck_sync_state INTEGER DEFAULT 0, sr_ck_server_change_token_blob BLOB, sr_ck_record_id TEXT);",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER, successful_query INTEGER, engram_id TEXT, server_change_token TEXT, ck_sync_state INTEGER DEFAULT 0, original_group_id TEXT, last_read_message_timestamp INTEGER DEFAULT 0, sr_server_change_token TEXT, sr_ck_sync_state INTEGER DEFAULT 0, cloudkit_record_id TEXT, sr_cloudkit_record_id TEXT, last_addressed_sim_id TEXT);",
            "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, person_centric_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid TEXT, associated_message_type INTEGER DEFAULT 0, balloon_bundle_id TEXT, payload_data BLOB, expressive_send_style_id TEXT, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER, message_summary_info BLOB, ck_sync_state INTEGER DEFAULT 0, ck_record_id TEXT, ck_record_change_tag TEXT, destination_caller_id TEXT, sr_ck_sync_state INTEGER DEFAULT 0, sr_ck_record_id TEXT, sr_ck_record_change_tag TEXT, is_corrupt INTEGER DEFAULT 0, reply_to_guid TEXT, sort_id INTEGER, is_spam INTEGER DEFAULT 0);",
            "CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, message_date INTEGER DEFAULT 0, PRIMARY KEY (chat_id, message_id));",
            "CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
            "CREATE TABLE kvtable (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, key TEXT UNIQUE NOT NULL, value BLOB NOT NULL);",
            "CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE TABLE message_processing_task (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, task_flags INTEGER NOT NULL );",
            "CREATE TABLE sync_deleted_attachments (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
            "CREATE TABLE sync_deleted_chats (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT,timestamp INTEGER);",
            "CREATE TABLE sync_deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "CREATE INDEX attachment_idx_purged_attachments ON attachment(hide_attachment,ck_sync_state,transfer_state) WHERE hide_attachment=0 AND ck_sync_state=1 AND transfer_state=0;",
            "CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
            "CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
            "CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
            "CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
            "CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
            "CREATE INDEX chat_message_join_idx_message_date_id_chat_id ON chat_message_join(chat_id, message_date, message_id);",
            "CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
            "CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
            "CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
            "CREATE INDEX message_idx_associated_message ON message(associated_message_guid);",
            "CREATE INDEX message_idx_cache_has_attachments ON message(cache_has_attachments);",
            "CREATE INDEX message_idx_date ON message(date);",
            "CREATE INDEX message_idx_expire_state ON message(expire_state);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE INDEX message_idx_handle_id ON message(handle_id);",
            "CREATE INDEX message_idx_isRead_isFromMe_itemType ON message(is_read, is_from_me, item_type);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_is_sent_is_from_me_error ON message(is_sent, is_from_me, error);",
            "CREATE INDEX message_idx_other_handle ON message(other_handle);",
            "CREATE INDEX message_idx_undelivered_one_to_one_imessage ON message(cache_roomnames,service,is_sent,is_delivered,was_downgraded,item_type) where cache_roomnames IS NULL AND service = 'iMessage' AND is_sent = 1 AND is_delivered = 0 AND was_downgraded = 0 AND item_type == 0;",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE INDEX message_processing_task_idx_guid_task_flags ON message_processing_task(guid, task_flags);",
            "CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid);END;",
            "CREATE TRIGGER add_to_sync_deleted_attachments AFTER DELETE ON attachment BEGIN     INSERT INTO sync_deleted_attachments (guid, recordID) VALUES (OLD.guid, OLD.ck_record_id); END;",
            "CREATE TRIGGER add_to_sync_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO sync_deleted_messages (guid, recordID) VALUES (OLD.guid, OLD.ck_record_id); END;",
            "CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
            "CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
            "CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = OLD.message_id       )       WHERE         message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
            "CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle         WHERE handle.ROWID = OLD.handle_id     AND         (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL     AND         (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment         WHERE attachment.ROWID = OLD.attachment_id     AND         (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message       SET cache_roomnames = (         SELECT group_concat(c.room_name)         FROM chat c         INNER JOIN chat_message_join j ON c.ROWID = j.chat_id         WHERE           j.message_id = NEW.message_id       )       WHERE         message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id;END;",
            "CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
            "CREATE TRIGGER delete_associated_messages_after_delete_on_message AFTER DELETE ON message BEGIN DELETE FROM message WHERE (OLD.associated_message_guid IS NULL AND associated_message_guid IS NOT NULL AND guid = OLD.associated_message_guid); END;",
            "CREATE TRIGGER update_message_date_after_update_on_message AFTER UPDATE OF date ON message BEGIN UPDATE chat_message_join SET message_date = NEW.date WHERE message_id = NEW.ROWID AND message_date != NEW.date; END;",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '13000');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('__CSDBRecordSequenceNumber', '0');"
        };

        /// <summary>
        /// Layout 15 schema with _ClientVersion 15009. It adds after_delete_on_message_plugin,
        /// which calls the registered after_delete_message_plugin for deleted messages that have a
        /// balloon_bundle_id. It also adds update_last_failed_message_date, which keeps the date
        /// and row id of the newest failed message in kvtable. CheckCreateDB does not accept 15009
        /// as a version, because its minor part is not 0.
        /// </summary>
        private static readonly string[] create15DBSqls = new string[]
        {
            "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0, is_sticker INTEGER DEFAULT 0, sticker_user_info BLOB, attribution_info BLOB, hide_attachment INTEGER DEFAULT 0, ck_sync_state INTEGER DEFAULT 0, ck_server_change_token_blob BLOB, ck_record_id TEXT, original_guid TEXT UNIQUE NOT NULL, is_commsafety_sensitive INTEGER DEFAULT 0);",
            "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER DEFAULT 0, successful_query INTEGER, engram_id TEXT, server_change_token TEXT, ck_sync_state INTEGER DEFAULT 0, original_group_id TEXT, last_read_message_timestamp INTEGER DEFAULT 0, cloudkit_record_id TEXT, last_addressed_sim_id TEXT, is_blackholed INTEGER DEFAULT 0, syndication_date INTEGER DEFAULT 0, syndication_type INTEGER DEFAULT 0);",
            "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, person_centric_id TEXT, UNIQUE (id, service) );",
            "CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));",
            "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_emote INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_empty INTEGER DEFAULT 0, is_delayed INTEGER DEFAULT 0, is_auto_reply INTEGER DEFAULT 0, is_prepared INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_system_message INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, has_dd_results INTEGER DEFAULT 0, is_service_message INTEGER DEFAULT 0, is_forward INTEGER DEFAULT 0, was_downgraded INTEGER DEFAULT 0, is_archive INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0, is_audio_message INTEGER DEFAULT 0, is_played INTEGER DEFAULT 0, date_played INTEGER, item_type INTEGER DEFAULT 0, other_handle INTEGER DEFAULT 0, group_title TEXT, group_action_type INTEGER DEFAULT 0, share_status INTEGER DEFAULT 0, share_direction INTEGER DEFAULT 0, is_expirable INTEGER DEFAULT 0, expire_state INTEGER DEFAULT 0, message_action_type INTEGER DEFAULT 0, message_source INTEGER DEFAULT 0, associated_message_guid TEXT, associated_message_type INTEGER DEFAULT 0, balloon_bundle_id TEXT, payload_data BLOB, expressive_send_style_id TEXT, associated_message_range_location INTEGER DEFAULT 0, associated_message_range_length INTEGER DEFAULT 0, time_expressive_send_played INTEGER, message_summary_info BLOB, ck_sync_state INTEGER DEFAULT 0, ck_record_id TEXT, ck_record_change_tag TEXT, destination_caller_id TEXT, is_corrupt INTEGER DEFAULT 0, reply_to_guid TEXT, sort_id INTEGER, is_spam INTEGER DEFAULT 0, has_unseen_mention INTEGER DEFAULT 0, thread_originator_guid TEXT, thread_originator_part TEXT, syndication_ranges TEXT, synced_syndication_ranges TEXT, was_delivered_quietly INTEGER DEFAULT 0, did_notify_recipient INTEGER DEFAULT 0);",
            "CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, message_date INTEGER DEFAULT 0, PRIMARY KEY (chat_id, message_id));",
            "CREATE TABLE deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL);",
            "CREATE TABLE kvtable (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, key TEXT UNIQUE NOT NULL, value BLOB NOT NULL);",
            "CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));",
            "CREATE TABLE message_processing_task (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, task_flags INTEGER NOT NULL );",
            "CREATE TABLE sync_deleted_attachments (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
            "CREATE TABLE sync_deleted_chats (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT,timestamp INTEGER);",
            "CREATE TABLE sync_deleted_messages (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, guid TEXT NOT NULL, recordID TEXT );",
            "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
            "CREATE INDEX attachment_idx_purged_attachments_v2 ON attachment(hide_attachment,ck_sync_state,transfer_state) WHERE hide_attachment=0 AND (ck_sync_state=1 OR ck_sync_state=4) AND transfer_state=0;",
            "CREATE INDEX chat_handle_join_idx_handle_id ON chat_handle_join(handle_id);",
            "CREATE INDEX chat_idx_chat_identifier ON chat(chat_identifier);",
            "CREATE INDEX chat_idx_chat_identifier_service_name ON chat(chat_identifier, service_name);",
            "CREATE INDEX chat_idx_chat_room_name_service_name ON chat(room_name, service_name);",
            "CREATE INDEX chat_idx_group_id ON chat(group_id);",
            "CREATE INDEX chat_idx_is_archived ON chat(is_archived);",
            "CREATE INDEX chat_message_join_idx_chat_id ON chat_message_join(chat_id);",
            "CREATE INDEX chat_message_join_idx_message_date_id_chat_id ON chat_message_join(chat_id, message_date, message_id);",
            "CREATE INDEX chat_message_join_idx_message_id_only ON chat_message_join(message_id);",
            "CREATE INDEX message_attachment_join_idx_attachment_id ON message_attachment_join(attachment_id);",
            "CREATE INDEX message_attachment_join_idx_message_id ON message_attachment_join(message_id);",
            "CREATE INDEX message_idx_associated_message ON message(associated_message_guid);",
            "CREATE INDEX message_idx_cache_has_attachments ON message(cache_has_attachments);",
            "CREATE INDEX message_idx_date ON message(date);",
            "CREATE INDEX message_idx_expire_state ON message(expire_state);",
            "CREATE INDEX message_idx_failed ON message(is_finished, is_from_me, error);",
            "CREATE INDEX message_idx_handle ON message(handle_id, date);",
            "CREATE INDEX message_idx_handle_id ON message(handle_id);",
            "CREATE INDEX message_idx_isRead_isFromMe_itemType ON message(is_read, is_from_me, item_type);",
            "CREATE INDEX message_idx_is_read ON message(is_read, is_from_me, is_finished);",
            "CREATE INDEX message_idx_is_sent_is_from_me_error ON message(is_sent, is_from_me, error);",
            "CREATE INDEX message_idx_other_handle ON message(other_handle);",
            "CREATE INDEX message_idx_thread_originator_guid ON message(thread_originator_guid);",
            "CREATE INDEX message_idx_undelivered_one_to_one_imessage ON message(cache_roomnames,service,is_sent,is_delivered,was_downgraded,item_type) where cache_roomnames IS NULL AND service = 'iMessage' AND is_sent = 1 AND is_delivered = 0 AND was_downgraded = 0 AND item_type == 0;",
            "CREATE INDEX message_idx_was_downgraded ON message(was_downgraded);",
            "CREATE INDEX message_processing_task_idx_guid_task_flags ON message_processing_task(guid, task_flags);",
            "CREATE TRIGGER add_to_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO deleted_messages (guid) VALUES (OLD.guid); END;",
            "CREATE TRIGGER add_to_sync_deleted_attachments AFTER DELETE ON attachment BEGIN     INSERT INTO sync_deleted_attachments (guid, recordID) VALUES (OLD.guid, OLD.ck_record_id); END;",
            "CREATE TRIGGER add_to_sync_deleted_messages AFTER DELETE ON message BEGIN     INSERT INTO sync_deleted_messages (guid, recordID) VALUES (OLD.guid, OLD.ck_record_id); END;",
            "CREATE TRIGGER after_delete_on_attachment AFTER DELETE ON attachment BEGIN   SELECT delete_attachment_path(OLD.filename); END;",
            "CREATE TRIGGER after_delete_on_chat AFTER DELETE ON chat BEGIN DELETE FROM chat_message_join WHERE chat_id = OLD.ROWID; END;",
            "CREATE TRIGGER after_delete_on_chat_handle_join AFTER DELETE ON chat_handle_join BEGIN  DELETE FROM handle WHERE handle.ROWID = OLD.handle_id AND (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL AND (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL AND (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN  UPDATE message SET cache_roomnames = (SELECT group_concat(c.room_name) FROM chat c INNER JOIN chat_message_join j ON c.ROWID = j.chat_id  WHERE j.message_id = OLD.message_id) WHERE  message.ROWID = OLD.message_id;  DELETE FROM message WHERE message.ROWID = OLD.message_id AND OLD.message_id NOT IN (SELECT chat_message_join.message_id from chat_message_join WHERE chat_message_join.message_id = OLD.message_id LIMIT 1); END;",
            "CREATE TRIGGER after_delete_on_message AFTER DELETE ON message BEGIN     DELETE FROM handle  WHERE handle.ROWID = OLD.handle_id  AND (SELECT 1 from chat_handle_join WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL AND  (SELECT 1 from message WHERE handle_id = OLD.handle_id LIMIT 1) IS NULL  AND (SELECT 1 from message WHERE other_handle = OLD.handle_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_message_attachment_join AFTER DELETE ON message_attachment_join BEGIN     DELETE FROM attachment  WHERE attachment.ROWID = OLD.attachment_id AND (SELECT 1 from message_attachment_join WHERE attachment_id = OLD.attachment_id LIMIT 1) IS NULL; END;",
            "CREATE TRIGGER after_delete_on_message_plugin AFTER DELETE ON message WHEN OLD.balloon_bundle_id IS NOT NULL BEGIN   SELECT after_delete_message_plugin(OLD.ROWID, OLD.guid); END;",
            "CREATE TRIGGER after_insert_on_chat_message_join  AFTER INSERT ON chat_message_join BEGIN     UPDATE message SET cache_roomnames = (         SELECT group_concat(c.room_name)  FROM chat c INNER JOIN chat_message_join j ON c.ROWID = j.chat_id  WHERE  j.message_id = NEW.message_id) WHERE message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER after_insert_on_message_attachment_join AFTER INSERT ON message_attachment_join BEGIN     UPDATE message       SET cache_has_attachments = 1     WHERE       message.ROWID = NEW.message_id; END;",
            "CREATE TRIGGER before_delete_on_attachment BEFORE DELETE ON attachment BEGIN   SELECT before_delete_attachment_path(OLD.ROWID, OLD.guid); END;",
            "CREATE TRIGGER delete_associated_messages_after_delete_on_message AFTER DELETE ON message BEGIN DELETE FROM message WHERE (OLD.associated_message_guid IS NULL AND associated_message_guid IS NOT NULL AND guid = OLD.associated_message_guid); END;",
            "CREATE TRIGGER update_last_failed_message_date AFTER UPDATE OF error ON message WHEN   NEW.error != 0 AND NEW.date > COALESCE((SELECT value FROM kvtable WHERE key = 'lastFailedMessageDate'), 0) BEGIN   INSERT OR REPLACE INTO kvtable (key, value) VALUES ('lastFailedMessageDate', NEW.date);  INSERT OR REPLACE INTO kvtable(key, value) VALUES('lastFailedMessageRowID', NEW.rowID); END;",
            "CREATE TRIGGER update_message_date_after_update_on_message AFTER UPDATE OF date ON message BEGIN UPDATE chat_message_join SET message_date = NEW.date WHERE message_id = NEW.ROWID AND message_date != NEW.date; END;",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_all', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_in_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_out_lifetime', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('counter_last_reset', '0');",
            "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '15009');"
        };

        #endregion

        /// <summary>
        /// Opens or creates the database at dbPath. needCheckCreateDB allows building a missing or
        /// empty file and rebuilding one that SQLite reports as corrupt. CheckCreateDB must run
        /// before InitSqls because it may change dbVersion, and every composed query depends on the
        /// final version.
        /// </summary>
        public SMSDB6(string dbPath, Version dbVersion, bool needCheckCreateDB, string phoneNumber = "")
        {
            this.dbVersion = dbVersion;
            this.dbPath = dbPath;
            // The own number is normalized once here, and ChatTable and MessageTable read only
            // this stored form.
            this.phoneNumber = PhoneNumberUtils.stripSeparators(phoneNumber);
            // Every statement of this instance goes through this helper, including the schema
            // creation and the probes in CheckCreateDB below. Dates are read as UTC.
            this.helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            this.CheckCreateDB(needCheckCreateDB);
            InitSqls();
        }

        //从备份文件夹构造
        public SMSDB6(IIOSBackupStorage bacukpInfo, bool needCheckCreateDB, string phoneNumber = "")
        {
            // Same steps as the path constructor, but the layout version is the backup's
            // ProductVersion and the file path is the backup's SMS database entry. CheckCreateDB
            // may still correct the version from the file.
            dbVersion = bacukpInfo.ProductVersion;
            dbPath = bacukpInfo.GetBackupFilePath(IOSBackupFileIds.SMSDB);
            this.phoneNumber = PhoneNumberUtils.stripSeparators(phoneNumber);
            helper = new SqliteHelper(dbPath, SQLiteDateFormats.ISO8601, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            CheckCreateDB(needCheckCreateDB);
            InitSqls();
        }

        /// <summary>
        /// Chooses the implementation from the backup's major version: this class for 6 and up,
        /// SMSDB5 for 5, SMSDB4 below that. SMSDB6 and SMSDB5 are built with false here, so this
        /// path opens the file as it is and never creates or rebuilds it. CheckCreateDB can still
        /// replace the version with the one stored in the file.
        /// </summary>
        public static ISMSDB Create(IIOSBackupStorage bacukpInfo, bool needCheckCreateDB)
        {
            ISMSDB sms = null;
            Version dbVersion = bacukpInfo.ProductVersion;
            var dbPath = bacukpInfo.GetBackupFilePath(IOSBackupFileIds.SMSDB);
            if (dbVersion.Major >= 6)
            {
                sms = new SMSDB6(dbPath, dbVersion, false);
            }
            else if (dbVersion.Major == 5)
            {
                sms = new SMSDB5(dbPath, dbVersion, false);
            }
            else
            {
                sms = new SMSDB4(dbPath, dbVersion);
            }
            return sms;
        }

        /// <summary>
        /// Dispose(false) releases nothing. The helper is only disposed through Dispose().
        /// </summary>
        ~SMSDB6()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the caches and the transaction reference, then disposes the helper. A pending
        /// transaction is neither committed nor rolled back here, so EndUpdate must run first for
        /// the changes to be committed.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                transaction = null;
                smsAttachsDict = null;
                threadSmsDict = null;
                helper.Dispose();
            }
        }

        /// <summary>
        /// A missing or zero-length file always needs building. An existing file needs it only when
        /// a probe raises SQLite's Corrupt code and needCheckCreateDB is set; then the connection
        /// is dropped and the file deleted first. Other SQLite errors are only logged and leave the
        /// file unchanged. Exceptions of any other type propagate out of the constructor. A
        /// readable file can also correct dbVersion from its stored _ClientVersion.
        /// </summary>
        private void CheckCreateDB(bool needCheckCreateDB)
        {
            FileInfo fi = new FileInfo(this.dbPath);
            bool needCreateDB = !fi.Exists || fi.Length == 0;

            if (!needCreateDB)
            {
                try
                {
                    // Each probe fails with an SQLiteException when the table is missing or the
                    // file cannot be read. The version read below is then skipped, because control
                    // goes straight to the catch.
                    helper.ExecuteNonQuery("select * from chat limit 1");
                    helper.ExecuteNonQuery("select * from message limit 1");
                    helper.ExecuteNonQuery("select * from attachment limit 1");

                    //使用DB中记录的真实版本号。因为iOS11的碰到了ClientVersion=30001但备份文件夹Info.plist`ProductVersion=10.3.3的情况。
                    var dbVersionStr = helper.ExecuteStringScalar("select value from _SqliteDatabaseProperties where key='_ClientVersion'");
                    // The value is the major number followed by three minor digits: 13000 splits
                    // into 13 and 000 and gives 13.0, and 9000 gives 9.0. 15009 splits into 15 and
                    // 9 and is ignored, since the minor part must be 0. A major below 6, or equal
                    // to the current major, is ignored too, and strings shorter than four
                    // characters are skipped.
                    if (!string.IsNullOrEmpty(dbVersionStr) && dbVersionStr.Length >= 4)
                    {
                        // These starting values do not matter: TryParse always overwrites both,
                        // with 0 when parsing fails.
                        int majorDBVersion = dbVersion.Major;
                        int minorDBVersion = dbVersion.Minor;
                        if (
                            int.TryParse(dbVersionStr.Substring(0, dbVersionStr.Length - 3), NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out majorDBVersion)
                            && int.TryParse(dbVersionStr.Substring(dbVersionStr.Length - 3, 3), NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out minorDBVersion)
                            && majorDBVersion >= 6 && majorDBVersion != dbVersion.Major && minorDBVersion == 0
                            )
                        {
                            // The version used by every later branch now comes from the file. Any
                            // build or revision parts of the original Version are dropped.
                            dbVersion = new Version(majorDBVersion, minorDBVersion);
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    Loger.WriteLine(string.Format("Open the db {0} error: ", this.dbPath), ex);
                    // A rebuild happens only for the Corrupt result code, and only when the caller
                    // allows creation. DisConnect runs before the delete so the file is not held
                    // open while it is removed.
                    if (ex.ResultCode == SQLiteErrorCode.Corrupt && needCheckCreateDB)
                    {
                        needCreateDB = true;
                        helper.DisConnect();
                        fi.Delete();
                    }
                }
            }

            // Runs only when building is needed and the caller allows it. A missing file is left
            // missing when needCheckCreateDB is false, and later queries will then fail.
            if (needCreateDB && needCheckCreateDB)
            {
                try
                {
                    // CreateFile needs the folder to exist, so a missing parent directory is
                    // created first.
                    if (!fi.Directory.Exists)
                    {
                        fi.Directory.Create();
                    }
                    // Writes an empty SQLite file at dbPath, and the schema statements below then
                    // run through the helper on that file.
                    SQLiteConnection.CreateFile(dbPath);
                    //此处只是参考做法，可能并不正确也不全
                    if (dbVersion.Major >= 13)
                    {
                        dbVersion = new Version(13, 0);
                        helper.ExecuteNonQuery(create13DBSqls);
                    }
                    else if (dbVersion.Major >= 12)
                    {
                        dbVersion = new Version(12, 0);
                        helper.ExecuteNonQuery(create12DBSqls);
                    }
                    else if (dbVersion.Major >= 11)
                    {
                        dbVersion = new Version(11, 0);
                        helper.ExecuteNonQuery(create11DBSqls);
                    }
                    else if (dbVersion.Major >= 10)
                    {
                        dbVersion = new Version(10, 0);
                        helper.ExecuteNonQuery(create10DBSqls);
                    }
                    else if (dbVersion.Major >= 9)
                    {
                        dbVersion = new Version(9, 0);
                        helper.ExecuteNonQuery(create9DBSqls);
                    }
                    else if (dbVersion.Major >= 8)
                    {
                        dbVersion = new Version(8, 0);
                        helper.ExecuteNonQuery(create8DBSqls);
                    }
                    else if (dbVersion.Major >= 7)
                    {
                        dbVersion = new Version(7, 0);
                        helper.ExecuteNonQuery(create7DBSqls);
                    }
                    else
                    {
                        dbVersion = new Version(6, 0);
                        helper.ExecuteNonQuery(create6DBSqls);
                    }
                }
                catch (System.Exception ex)
                {
                    // Creation errors are logged and swallowed, so construction still completes
                    // even if the schema is partial or missing.
                    Loger.Write(ex);
                }
            }
        }

        /// <summary>
        /// Opens the helper's connection and starts a transaction on it, keeping the transaction
        /// for EndUpdate. Pair each call with EndUpdate so the batch is committed.
        /// </summary>
        public void BeginUpdate()
        {
            this.helper.Open();
            this.transaction = this.helper.Connection.BeginTransaction();
        }
        /// <summary>
        /// Clears the handle cache first, then commits the pending transaction if there is one. The
        /// field is cleared before Commit so that a later EndUpdate does not find the same
        /// transaction again. A failed commit is rolled back and the exception rethrown, and the
        /// transaction is always disposed. Without a prior BeginUpdate, only the cache is cleared.
        /// </summary>
        public void EndUpdate()
        {
            idhandles.Clear();
            var temp = this.transaction;
            if (temp != null)
            {
                try
                {
                    this.transaction = null;
                    temp.Commit();
                }
                catch (Exception)
                {
                    temp.Rollback();
                    throw;
                }
                finally
                {
                    temp.Dispose();
                }
            }
        }

        //目前感觉12及其以后的版本都不用，但暂时不确认是否iOS12之前可能也不用c表的区号前缀
        public bool NeedCountryCodePrefix
        {
            // True below layout 12 and false from 12 on.
            get { return this.dbVersion.Major < 12; }
        }

        public bool Exists
        {
            get
            {
                // Checks only that the file exists on disk, not that its schema can be read.
                return File.Exists(this.dbPath);
            }
        }

        public int GetThreadCount()
        {
            return this.helper.ExecuteIntScalar(ChatCountQuerySql);
        }

        /// <summary>
        /// Streams the chats and folds duplicate single-number chats together. If a single-number
        /// thread already exists for the same room_name plus service_name key, and its service
        /// matches ignoring case, the chat is not returned and only its ROWID is added to that
        /// thread's Ids. For example, two SMS chats that both have room_name 12345 become one
        /// thread whose Ids hold both ROWIDs.
        /// </summary>
        public IEnumerable<IOSThreadRecord> GetThreads()
        {
            Dictionary<string, IOSThreadRecord> singleNumberThreadDict = new Dictionary<string, IOSThreadRecord>();

            foreach (var threadRecord in QueryThreads())
            {
                // room_name already falls back to chat_identifier in the SQL, so for a single chat
                // the key is the identifier followed by the service, such as 12345SMS. A null
                // room_name counts as empty.
                var mergeKey = (threadRecord.room_name ?? string.Empty) + threadRecord.service_name;
                IOSThreadRecord dictThread = null;

                if (singleNumberThreadDict.TryGetValue(mergeKey, out dictThread)
                    && dictThread != null
                    && string.Equals(threadRecord.service_name, dictThread.servicename, StringComparison.CurrentCultureIgnoreCase))
                {
                    dictThread.Ids.Add(threadRecord.id);
                    continue;
                }

                var thread = new IOSThreadRecord();
                threadRecord.Fill(thread);
                // The thread's own ROWID always comes first in Ids. GetItems(thread) reads the
                // messages of every id in this list.
                thread.Ids.Add(threadRecord.id);

                // Only threads with exactly one number entry become merge targets, so group
                // threads never take in other chats.
                if (thread.numberInfos.Count == 1)
                {
                    singleNumberThreadDict.Add(mergeKey, thread);
                }

                // The thread is yielded before later rows are read. Because this is a lazy
                // iterator, ids merged in afterwards are added to a thread the caller already
                // holds.
                yield return thread;
            }
        }

        /// <summary>
        /// Returns every message converted through DBSmsRecord.Fill, and from layout 8 only rows
        /// with item_type 0. It does not use the per-chat cache. A message linked to several chats
        /// appears once for each link, because the chat_message_join join repeats it.
        /// </summary>
        public IEnumerable<IOSSmsRecord> GetItems()
        {
            var sql = SMSItemsQuerySql;
            if (dbVersion.Major >= 8)
                sql = SMSItemsQueryIOS8Sql;

            return helper.ExecuteDataParser<DBSmsRecord, IOSSmsRecord>((DBSmsRecord item1, IOSSmsRecord item2) => { item1.Fill(item2); }, sql);
        }

        /// <summary>
        /// On the first enumeration this loads all messages once, grouped by chat_id, and later
        /// calls for any thread are served from memory. A thread with an empty Ids list first gets
        /// its own id added. Messages of every id in Ids are then yielded as new records, with
        /// chat_id set to the thread's own id. Messages of merged chats therefore appear under the
        /// thread that took them in.
        /// </summary>
        public IEnumerable<IOSSmsRecord> GetItems(IBaseIOSSmsThread thread)
        {
            IList<DBSmsRecord> list;
            if (threadSmsDict == null)
            {
                var dataList = QueryItems();
                threadSmsDict = new Dictionary<int, IList<DBSmsRecord>>();
                foreach (var item in dataList)
                {
                    var chatId = item.chat_id;
                    if (!threadSmsDict.TryGetValue(chatId, out list))
                    {
                        list = new List<DBSmsRecord>();
                        threadSmsDict.Add(chatId, list);
                    }
                    list.Add(item);
                }
            }

            // The thread's Record must be an IOSThreadRecord, as GetThreads and ChatTable use. Any
            // other record type throws InvalidCastException here.
            var record = (IOSThreadRecord)thread.Record;
            if (record.Ids != null && record.Ids.Count == 0)
            {
                record.Ids.Add(record.id);
            }
            foreach (var threadId in record.Ids)
            {
                if (!threadSmsDict.TryGetValue(threadId, out list))
                {
                    continue;
                }
                foreach (var sms in list)
                {
                    var item = new IOSSmsRecord();
                    sms.Fill(item);
                    // The record's chat_id is rewritten so that callers always see the chat id of
                    // the thread they asked for, even for messages stored under a merged chat.
                    item.chat_id = record.id;
                    yield return item;
                }
            }
        }

        /// <summary>
        /// On the first call this loads every attachment row and groups it by msg_id; from layout 7
        /// the rows include uti, name and size. Each call then looks up the item's Id and hands the
        /// rows to ConvertAttachments along with the item. An item with no rows gets an empty list,
        /// and so does an item whose Body is null.
        /// </summary>
        public IEnumerable<IOSAttachmentRecord> GetAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName)
        {
            if (smsAttachsDict == null)
            {
                IEnumerable<DBAttachmentRecord> list;

                if (dbVersion.Major >= 7)
                {
                    list = QueryiOS7Attachments();
                }
                else
                {
                    list = QueryiOS6Attachments();
                }
                smsAttachsDict = new Dictionary<int, IList<DBAttachmentRecord>>();
                IList<DBAttachmentRecord> msg_list;
                foreach (var attach in list)
                {
                    var msgId = attach.msg_id;
                    if (!smsAttachsDict.TryGetValue(msgId, out msg_list))
                    {
                        msg_list = new List<DBAttachmentRecord>();
                        smsAttachsDict.Add(msgId, msg_list);
                    }
                    msg_list.Add(attach);
                }
            }

            var id = smsItem.Id;
            IList<DBAttachmentRecord> records;
            smsAttachsDict.TryGetValue(id, out records);
            if (records != null)
            {
                return ConvertAttachments(smsItem, smsRootPath, useHashFileName, records);
            }
            else
            {
                return new List<IOSAttachmentRecord>();
            }
        }

        //获取所有附件总大小
        public long GetTotalAttachmentSize()
        {
            // Returns 0 for layout 6 and whenever the sum query fails. Failures are logged, not
            // thrown.
            long size = 0;
            if (dbVersion.Major >= 7)//iOS6中没有该字段
            {
                try
                {
                    size = helper.ExecuteInt64Scalar("select sum(total_bytes) from attachment");
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Get Total Attachment Size Error: ", ex);
                }
            }
            return size;
        }

        /// <summary>
        /// Collects each non-empty filename exactly as stored, for example in the ~/ form that
        /// AttachmentTable writes. If reading fails partway, the error is logged and the names read
        /// up to that point are still returned.
        /// </summary>
        public IList<string> GetAllAttachmentFileFullNameList()
        {
            var ret = new List<string>();
            try
            {
                using (var reader = helper.ExecuteReader("select filename from attachment where filename is not null"))
                {
                    while (reader.Read())
                    {
                        var item = reader.GetString(0);
                        if (!string.IsNullOrEmpty(item))
                        {
                            ret.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return ret;
        }

        private IList<IOSAttachmentRecord> ConvertAttachments(IBaseIOSSmsItem smsItem, string smsRootPath, bool useHashFileName, IList<DBAttachmentRecord> attachmentRecords)
        {
            var attchs = new List<IOSAttachmentRecord>();
            if (smsItem.Body != null && attachmentRecords != null && attachmentRecords.Count > 0)
            {
                var index = 0;
                var strBuilder = new StringBuilder();
                var body = smsItem.Body;
                for (int i = 0; i < body.Length; i++)
                {
                    var c = body[i];
                    if (c == AttachmentSignChar)
                    {
                        if (strBuilder.Length > 0)
                        {
                            var temp = strBuilder.ToString();
                            var attach = new IOSAttachmentRecord();
                            var record = new DBAttachmentRecord(temp);
                            record.Fill(smsItem, attach, smsRootPath, useHashFileName);
                            attchs.Add(attach);
                            strBuilder.Remove(0, strBuilder.Length);
                        }

                        // index counts marks, not records added. A mark with no matching row still
                        // advances it, and marks beyond the row count add nothing.
                        if (attachmentRecords != null && attachmentRecords.Count - 1 >= index)
                        {
                            var record = attachmentRecords[index];
                            var attach = new IOSAttachmentRecord();
                            record.Fill(smsItem, attach, smsRootPath, useHashFileName);
                            attchs.Add(attach);
                        }
                        index++;
                    }
                    else
                    {
                        strBuilder.Append(c);
                    }
                }

                // Text after the last mark, or the whole body when it has no mark, always becomes
                // the final record. If nothing was produced before it, the rows are scanned first,
                // and only balloon rows with the pluginPayloadAttachment extension are kept. A
                // body without marks therefore still returns its plugin payload together with the
                // text record.
                if (attachmentRecords != null && attachmentRecords.Count > 0)//包括只有引用：￼没有文件名的情况
                {
                    if (strBuilder.Length > 0)
                    {
                        if (attchs.Count <= 0 && attachmentRecords.Count > 0)
                        {
                            foreach (var item in attachmentRecords)
                            {
                                var attach = new IOSAttachmentRecord();
                                item.Fill(smsItem, attach, smsRootPath, useHashFileName);
                                if ((int)attach.mediaType == BalloonMediaType && string.Equals("pluginPayloadAttachment", attach.extension, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    attchs.Add(attach);
                                }
                            }
                        }

                        var temp = strBuilder.ToString();
                        var attach2 = new IOSAttachmentRecord();
                        var record2 = new DBAttachmentRecord(temp);
                        record2.Fill(smsItem, attach2, smsRootPath, useHashFileName);
                        attchs.Add(attach2);
                    }
                }
            }
            return attchs;
        }

        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object currentObj)
        {
            // Overload for callers that have no original object, such as attachment updates and
            // plain inserts.
            return UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }
        /// <summary>
        /// Passes the item's state and both objects to the helper. After a successful insert, it
        /// reads the new rowid into dataItem.Id. That read must come right after the insert on the
        /// same connection, because the next insert changes it. This includes the join-row inserts
        /// that callers make straight afterwards.
        /// </summary>
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
        {
            var ret = helper.UpdateTableByDataItem(tableName, dataItem.ItemState, originalObj, currentObj);
            if (ret > 0 && dataItem.ItemState == DataItemState.Insert)
            {
                dataItem.Id = this.GetLastInsertRowId();
            }
            return ret;
        }

        /// <summary>
        /// Dispatches on the thread's ItemState. Delete removes the chat's handle links and the
        /// chat row. Modify rewrites the chat row from the original and the current record. Insert
        /// writes a new chat or reuses a matching one, then links its handles. Any other state
        /// returns 0.
        /// </summary>
        public int UpdateThread(IBaseIOSSmsThread thread)
        {
            var count = 0;
            var state = thread.ItemState;
            switch (state)
            {
                case DataItemState.Delete:
                    return this.DeleteThread(thread);
                case DataItemState.Modify:
                    {
                        // Each ChatTable construction writes generated values back into the record
                        // it is given: group_id, account id and account login, and for groups the
                        // room name. It can also switch the thread to IsMadrid. Both records may
                        // therefore change here.
                        thread.AddAllSmsNumbers();
                        var dbrecordOriginal = new ChatTable(thread, (IOSThreadRecord)thread.OriginalRecord, this);
                        var dbrecord = new ChatTable(thread, (IOSThreadRecord)thread.Record, this);
                        count = this.UpdateTableByDataItem("chat", thread, dbrecordOriginal, dbrecord);
                    }
                    break;
                case DataItemState.Insert:
                    {
                        // Only a thread without numbers takes its messages': a message's number
                        // may be a listed number's uncanonicalized_id, not another party.
                        if (thread.NumberInfos.Count == 0)
                        {
                            thread.AddAllSmsNumbers();
                        }
                        //添加chat
                        var dbrecord = new ChatTable(thread, (IOSThreadRecord)thread.Record, this);

                        //查询chat是否已经存在
                        var chatId = this.QueryChatByGuid(dbrecord.guid);
                        // A chat with the same guid is reused rather than duplicated, and its
                        // ROWID becomes thread.Id. Two imported single chats with the same service
                        // and number therefore share one chat row.
                        if (chatId != null)
                        {
                            count = 1;
                            thread.Id = Convert.ToInt32(chatId);
                        }
                        else
                        {
                            // The insert path stores the new ROWID in thread.Id through
                            // UpdateTableByDataItem, and the handle links and the messages'
                            // ThreadId below depend on that id.
                            count = this.UpdateTableByDataItem("chat", thread, dbrecord);
                        }

                        //添加message
                        foreach (IBaseIOSSmsItem item in thread.Items)
                        {
                            // thread.Id must be final before UpdateMsg runs for these items,
                            // because UpdateMsg links each message to item.Thread.Id.
                            item.ThreadId = thread.Id;
                        }

                        //添加handle与chat的关系
                        var chatHandle = new ChatHandleTable();
                        var country = thread.TwoLetterRegionName;
                        foreach (var number in thread.NumberInfos)
                        {
                            string orgCountry, canonicalNumber, enteredNumber;
                            ((MsgNumber)number).GetAll(country, out canonicalNumber, out enteredNumber, out orgCountry);

                            // Each number's original country overwrites TwoLetterRegionName. After
                            // the loop the thread keeps the country of its last number, and later
                            // UpdateMsg calls read that value.
                            thread.TwoLetterRegionName = orgCountry;

                            HandleTable handle;
                            // Looks up the handle by canonical number, then by the entered form,
                            // within the chat's service. A match from the cache or the table is
                            // reused rather than inserting a row that UNIQUE(id, service) would
                            // reject.
                            var query = this.QueryHandle(canonicalNumber, enteredNumber, dbrecord.service_name);

                            if (query != null && query.Count > 0)
                            {
                                handle = query[0];
                            }
                            else
                            {
                                handle = new HandleTable();
                                handle.ROWID = 0;
                                handle.id = canonicalNumber;
                                handle.service = dbrecord.service_name;
                                handle.country = orgCountry;
                                handle.uncanonicalized_id = enteredNumber;
                                // person_centric_id is set only for iMessage handles from layout
                                // 13, and it is a new lowercase GUID.
                                if (dbVersion.Major >= 13 && string.Equals(handle.service, "iMessage"))
                                {
                                    handle.person_centric_id = Guid.NewGuid().ToString().ToLower();
                                }
                                //添加handle 所有object字段都为null，但slqite规则，null在后面，所以没问题。
                                if (helper.UpdateTableByDataItem("handle", DataItemState.Insert, handle) > 0)
                                {
                                    // The new ROWID is read right after the handle insert, and the
                                    // handle is cached under both spellings. Later numbers and
                                    // messages in the same batch then find it without a query.
                                    handle.ROWID = GetLastInsertRowId();
                                    AddHandleToDict(handle);
                                }
                            }

                            // ROWID stays 0 when the insert wrote no row, and then no link is
                            // written. IsChatHandleExist prevents a second link when an existing
                            // chat is being reused.
                            if (handle.ROWID != 0)
                            {
                                chatHandle.chat_id = thread.Id;
                                chatHandle.handle_id = handle.ROWID;
                                if (!this.IsChatHandleExist(chatHandle.chat_id, chatHandle.handle_id))
                                {
                                    helper.UpdateTableByDataItem("chat_handle_join", DataItemState.Insert, chatHandle);
                                }
                            }
                        }
                    }
                    break;
            }
            return count;
        }

        /// <summary>
        /// Counts the links for this chat and handle pair, with the ids formatted in the invariant
        /// culture. Any failure is swallowed and reads as no link, so the caller goes on to insert
        /// one.
        /// </summary>
        bool IsChatHandleExist(int chatId, int handleId)
        {
            var ret = false;
            try
            {
                var count = Convert.ToInt32(helper.ExecuteScalar(string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "select count(*) from chat_handle_join where chat_id={0} and handle_id={1}", chatId, handleId)));
                ret = count > 0;
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Dispatches on ItemState the same way UpdateThread does. Insert finds or creates the
        /// sender's handle, writes the message only when its final text is not empty, and then
        /// links it to item.Thread.Id. The thread must therefore already have its id. A message
        /// whose text ends up empty returns 1 without writing anything.
        /// </summary>
        public int UpdateMsg(IBaseIOSSmsItem item)
        {
            int count = 0;
            var state = item.ItemState;
            switch (state)
            {
                case DataItemState.Delete:
                    return this.DeleteSms(item);
                case DataItemState.Modify:
                    {
                        var dbRecordOriginal = new MessageTable(item, (IOSSmsRecord)item.OriginalRecord, this);
                        var @dbRecord = new MessageTable(item, (IOSSmsRecord)item.Record, this);
                        count = this.UpdateTableByDataItem("message", item, dbRecordOriginal, @dbRecord);
                    }
                    break;
                case DataItemState.Insert:
                    {
                        if (item.Number == null)
                        {
                            // A null number is replaced with an empty string on the item itself,
                            // so the stripping and the handle lookup below never see null.
                            item.Number = string.Empty;
                        }

                        var country = item.Thread.TwoLetterRegionName;
                        var strippedNumber = PhoneNumberUtils.stripSeparators(item.Number);
                        // When stripping leaves nothing, the raw number is kept, so an address
                        // that stripping would empty still gets a handle.
                        if (string.IsNullOrEmpty(strippedNumber))
                        {
                            strippedNumber = item.Number;
                        }

                        var number = new MsgNumber(strippedNumber, strippedNumber, country);
                        string orgCountry, canonicalNumber, enteredNumber;
                        number.GetAll(country, out canonicalNumber, out enteredNumber, out orgCountry);

                        // In a single-number thread that has a chat identifier, the handle id is
                        // the identifier. The message's handle then follows the chat rather than
                        // however the message's own number happens to be spelled.
                        if (item.Thread.Numbers.Length == 1 && !string.IsNullOrEmpty(item.Thread.ChatIdentifier))
                        {
                            canonicalNumber = item.Thread.ChatIdentifier;
                        }

                        //增加HandleTable项
                        HandleTable handle = null;
                        // The service follows the SmsType alone: iMessage stays iMessage, and
                        // every other type is stored as SMS.
                        var service = item.SmsType == SmsType.iMessage ? "iMessage" : "SMS";
                        // No handle is looked up or created for an empty number. The message then
                        // keeps the handle_id that its record carries.
                        if (!string.IsNullOrEmpty(canonicalNumber))
                        {
                            var query = this.QueryHandle(canonicalNumber, enteredNumber, service);
                            if (query != null && query.Count > 0)
                            {
                                handle = query[0];
                            }
                            else
                            {
                                handle = new HandleTable();
                                handle.ROWID = 0;
                                handle.id = canonicalNumber;
                                handle.service = service;
                                // The new handle takes the thread's current TwoLetterRegionName as
                                // its country, the value the last UpdateThread loop left there.
                                handle.country = country;
                                handle.uncanonicalized_id = enteredNumber;
                                //添加handle 所有object字段都为null，但slqite规则，null在后面，所以没问题。
                                if (helper.UpdateTableByDataItem("handle", DataItemState.Insert, handle) > 0)
                                {
                                    handle.ROWID = GetLastInsertRowId();
                                    AddHandleToDict(handle);
                                }
                            }
                        }

                        // Building the row may replace the text with attachment marks, gives the
                        // record a new guid, and may fill readTime. The emptiness check below
                        // therefore looks at the text as rewritten.
                        var dbRecord = new MessageTable(item, (IOSSmsRecord)item.Record, this);
                        if (!string.IsNullOrEmpty(dbRecord.text))
                        {
                            // A handle whose insert failed still has ROWID 0, and that is written
                            // as handle_id.
                            if (handle != null)
                            {
                                dbRecord.handle_id = handle.ROWID;
                            }

                            //添加message
                            count = this.UpdateTableByDataItem("message", item, dbRecord);

                            // The link is written only after the insert has set item.Id, because
                            // message_id comes from it. message_date repeats the message's date
                            // value, in nanoseconds from layout 11, which matches what the layout
                            // 11 date trigger keeps.
                            if (count > 0)
                            {
                                var chatMessage = new ChatMesageTable();
                                chatMessage.chat_id = item.Thread.Id;
                                chatMessage.message_id = item.Id;
                                chatMessage.message_date = dbRecord.date;
                                helper.UpdateTableByDataItem("chat_message_join", DataItemState.Insert, chatMessage);
                            }
                        }
                        else
                        {
                            // No row is written, yet 1 is reported.
                            count = 1;
                        }
                    }
                    break;
            }
            return count;
        }

        /// <summary>
        /// Null returns 0. Delete removes the row and its links, and Modify rewrites the row from
        /// the current record. Insert writes the row and links it to attach.SmsItem.Id, so that
        /// message must have been inserted first. On insert, attachments of MediaType OTHER and
        /// files named text*.txt are not written, and 1 is reported.
        /// </summary>
        public int UpdateAttachment(IBaseIOSAttachment attach)
        {
            var count = 0;
            if (attach == null)
            {
                return count;
            }
            var state = attach.ItemState;
            switch (state)
            {
                case DataItemState.Delete:
                    return this.DeleteAttachment(attach);
                case DataItemState.Modify:
                    {
                        var dbRecord = new AttachmentTable(attach);
                        count = this.UpdateTableByDataItem("attachment", attach, dbRecord);
                    }
                    break;
                case DataItemState.Insert:
                    // The name test is case-sensitive and needs both the text prefix and the .txt
                    // suffix: text_1.txt is skipped, while Text_1.txt or text_1.TXT is written.
                    if (attach.MediaType != MediaType.OTHER && !(attach.FileName != null && attach.FileName.StartsWith("text") && attach.FileName.EndsWith(".txt")))
                    {
                        var dbRecord = new AttachmentTable(attach);
                        count = this.UpdateTableByDataItem("attachment", attach, dbRecord);
                        if (count > 0)
                        {
                            //添加message
                            var msgattch = new MessageAttachmentTable();
                            msgattch.message_id = attach.SmsItem.Id;
                            // attach.Id was just set from the new attachment rowid by
                            // UpdateTableByDataItem, so this link must be inserted before any
                            // other insert is made.
                            msgattch.attachment_id = attach.Id;
                            helper.UpdateTableByDataItem("message_attachment_join", DataItemState.Insert, msgattch);
                        }
                    }
                    else
                    {
                        count = 1;
                    }
                    break;
            }
            return count;
        }

        /// <summary>
        /// Empties the caches, then deletes from every table listed for the layout, and returns the
        /// sum of the counts the helper reports. The caches are cleared but not set to null.
        /// GetItems(thread) and GetAttachments therefore return nothing afterwards, even for rows
        /// added later through this instance.
        /// </summary>
        public int ClearAll()
        {
            if (threadSmsDict != null)
            {
                threadSmsDict.Clear();
            }
            if (smsAttachsDict != null)
            {
                smsAttachsDict.Clear();
            }
            idhandles.Clear();
            var count = helper.ExecuteNonQuery(ClearAllSqls);
            if (dbVersion.Major >= 9)
            {
                count += helper.ExecuteNonQuery(ClearDeletedMsgSqls);
            }
            if (dbVersion.Major >= 11)
            {
                count += helper.ExecuteNonQuery(ClearAll11AddSqls);
            }
            return count;
        }

        private int DeleteThread(IBaseIOSSmsThread thread)
        {
            // One Int32 @id parameter, holding the chat ROWID, serves both statements in
            // DeleteThreadSqls.
            var idPar = new SQLiteParameter("@id", DbType.Int32);
            idPar.Value = thread.Id;
            return helper.ExecuteNonQuery(DeleteThreadSqls, idPar);
        }

        private int DeleteSms(IBaseIOSSmsItem smsItem)
        {
            // One Int32 @id parameter, holding the message ROWID, serves all four statements in
            // DeleteSMSSqls.
            var idPar = new SQLiteParameter("@id", DbType.Int32);
            idPar.Value = smsItem.Id;
            return helper.ExecuteNonQuery(DeleteSMSSqls, idPar);
        }

        private int DeleteAttachment(IBaseIOSAttachment attachment)
        {
            // One Int32 @id parameter, holding the attachment ROWID, serves both statements in
            // DeleteAttachmentSqls.
            var idPar = new SQLiteParameter("@id", DbType.Int32);
            idPar.Value = attachment.Id;
            return helper.ExecuteNonQuery(DeleteAttachmentSqls, idPar);
        }

        public int GetMsgCount()
        {
            // Below layout 8 every message row counts. From layout 8 only item_type 0 rows count,
            // the same filter that GetItems uses.
            var sql = SmsCountQuerySql;
            if (dbVersion.Major >= 8)//iOS8或iOS10，带有type的Item，实际上做了筛选并保留sms的记录
            {
                sql = SmsCountQueryIOS8Sql;
            }
            return helper.ExecuteIntScalar(sql);
        }

        /// <summary>
        /// For example, service SMS and id 12345 give SMS;-;12345. Ids are compared exactly, so
        /// differently formatted numbers get separate entries.
        /// </summary>
        static string GetHandleDictId(string service, string id)
        {
            return service + ";-;" + id;
        }

        /// <summary>
        /// Stores the handle under its id and, when present and different, also under its
        /// uncanonicalized_id. A later handle with the same key replaces the earlier entry.
        /// </summary>
        void AddHandleToDict(HandleTable handle)
        {
            idhandles[GetHandleDictId(handle.service, handle.id)] = handle;
            if (!string.IsNullOrEmpty(handle.uncanonicalized_id) && handle.uncanonicalized_id != handle.id)
            {
                idhandles[GetHandleDictId(handle.service, handle.uncanonicalized_id)] = handle;
            }
        }
        /// <summary>
        /// Tries the canonical id first and falls back to the entered form only when nothing
        /// matched. The result may be null or empty, and both callers check for both.
        /// </summary>
        IList<HandleTable> QueryHandle(string id, string uncanonicalizedId, string service)
        {
            var handles = this.QueryHandle(id, service);
            if (handles == null || handles.Count == 0)
            {
                handles = this.QueryHandle(uncanonicalizedId, service);
            }
            return handles;
        }
        /// <summary>
        /// Answers from idhandles when it can; otherwise it queries the table and caches every row
        /// found. A miss is not cached, so each lookup of an unknown number runs the query again.
        /// The query also matches on uncanonicalized_id, so a row found by either spelling is
        /// cached under both.
        /// </summary>
        IList<HandleTable> QueryHandle(string id, string service)
        {
            IList<HandleTable> list;
            HandleTable dictHandle;
            if (idhandles.TryGetValue(GetHandleDictId(service, id), out dictHandle))
            {
                list = new List<HandleTable>();
                list.Add(dictHandle);
            }
            else
            {
                list = helper.ExecuteDataList<HandleTable>(SMSHandleQuerySql,
                    new SQLiteParameter("@id", id),
                    new SQLiteParameter("@service", service));

                if (list != null && list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        AddHandleToDict(item);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the matching chat ROWID as a scalar object. UpdateThread treats null as no such
        /// chat and converts any other value with Convert.ToInt32.
        /// </summary>
        object QueryChatByGuid(string guid)
        {
            return helper.ExecuteScalar(SMSCheckThreadByGuid,
                new SQLiteParameter("@guid", guid));
        }

        private IEnumerable<DBThreadRecord> QueryThreads()
        {
            // Deferred: rows are read only as GetThreads enumerates them.
            return helper.ExecuteDataReader<DBThreadRecord>(SMSThreadsQuerySql);
        }

        /// <summary>
        /// Chooses the item_type 0 query from layout 8. The layout 10 string carries the same
        /// filter, applied to the wider column list that InitSqls puts into SMSItemsQuerySql from
        /// layout 10.
        /// </summary>
        private IEnumerable<DBSmsRecord> QueryItems()
        {
            string sql = SMSItemsQuerySql;
            if (dbVersion.Major >= 10)
                sql = SMSItemsQueryIOS10Sql;
            else if (dbVersion.Major >= 8)
                sql = SMSItemsQueryIOS8Sql;
            return helper.ExecuteDataReader<DBSmsRecord>(sql);
        }

        private IEnumerable<DBSmsRecord> QueryItems(int threadId)
        {
            var sql = SMSThreadItemsQuerySql;
            if (dbVersion.Major >= 8)
                sql = SMSThreadItemsQueryIOS8Sql;
            return helper.ExecuteDataReader<DBSmsRecord>(sql,
                new SQLiteParameter("@chat_id", threadId));
        }

        private IEnumerable<DBAttachmentRecord> QueryiOS7Attachments()
        {
            // Used from layout 7, where the attachment table has uti, transfer_name and
            // total_bytes.
            return helper.ExecuteDataReader<DBAttachmentRecord>(SMSAttachmentQueryiOS7Sql);
        }

        private IEnumerable<DBAttachmentRecord> QueryiOS6Attachments()
        {
            return helper.ExecuteDataReader<DBAttachmentRecord>(SMSAttachmentQueryiOS6Sql);
        }

        /// <summary>
        /// Returns the rowid of the last insert on the helper's connection, narrowed to int.
        /// Callers read it straight after their own insert.
        /// </summary>
        private int GetLastInsertRowId()
        {
            return (int)helper.GetLastInsertRowId();
        }

        /// <summary>
        /// Must run after CheckCreateDB has settled dbVersion. For layout 10, the thread query gets
        /// display_name, group_id and is_filtered before its FROM clause, and the item query gets
        /// the balloon, payload and attributedBody columns. For layout 7 only display_name is
        /// added, and the items keep the base columns.
        /// </summary>
        private void InitSqls()
        {
            SMSThreadsQuerySql = SMSThreadsQueryFieldsSql;
            if (dbVersion.Major >= 7)
            {
                SMSThreadsQuerySql += SMSThreadsQueryFields7Sql;
            }
            if (dbVersion.Major >= 8)
            {
                SMSThreadsQuerySql += SMSThreadsQueryFields8Sql;
            }
            if (dbVersion.Major >= 10)
            {
                SMSThreadsQuerySql += SMSThreadsQueryFields10Sql;
            }
            SMSThreadsQuerySql += SMSThreadsQueryFromSql;

            if (dbVersion.Major >= 10)
            {
                SMSItemsQuerySql = SMSItemsQueryFieldsSql + SMSItemsQueryFieldsIOS10Sql + SMSItemsQueryFromSql;
            }
            else
            {
                SMSItemsQuerySql = SMSItemsQueryFieldsSql + SMSItemsQueryFromSql;
            }
            // Both strings add the item_type 0 filter to the query built above, so for a given
            // layout they hold the same text.
            SMSItemsQueryIOS8Sql = SMSItemsQuerySql + " where message.item_type=0 ";
            SMSItemsQueryIOS10Sql = SMSItemsQuerySql + " where message.item_type=0 ";
            // Per-chat variants ending in the @chat_id parameter, which QueryItems(int) binds; the
            // IOS8 form also filters on item_type.
            SMSThreadItemsQuerySql = SMSItemsQuerySql + " where chat_message_join.chat_id=@chat_id";
            SMSThreadItemsQueryIOS8Sql = SMSItemsQuerySql + " where message.item_type=0 and chat_message_join.chat_id=@chat_id";
        }

        /// <summary>
        /// Row shape for the thread query. The field names mirror the query's column names and
        /// aliases, so a rename on one side has to be made on the other.
        /// </summary>
        internal class DBThreadRecord
        {
            [Obfuscation(Exclude = true)]
            public int id;
            [Obfuscation(Exclude = true)]
            public string room_name;
            [Obfuscation(Exclude = true)]
            public string service_name;
            [Obfuscation(Exclude = true)]
            public int msgcount;
            [Obfuscation(Exclude = true)]
            public int unread_count;
            [Obfuscation(Exclude = true)]
            public int lastmsgid;

            [Obfuscation(Exclude = true)]
            public byte[] properties;

            [Obfuscation(Exclude = true)]
            public string number;

            [Obfuscation(Exclude = true)]
            public string numberex;

            [Obfuscation(Exclude = true)]
            public string country;

            [Obfuscation(Exclude = true)]
            public string text;

            [Obfuscation(Exclude = true)]
            public string subject;

            [Obfuscation(Exclude = true)]
            public long date;

            [Obfuscation(Exclude = true)]
            public string account_id;

            [Obfuscation(Exclude = true)]
            public string account_login;

            [Obfuscation(Exclude = true)]
            public string group_id;

            [Obfuscation(Exclude = true)]
            public string display_name;

            [Obfuscation(Exclude = true)]
            public bool is_filtered;

            /// <summary>
            /// Copies the row into an IOSThreadRecord. The date is converted by DateTimeFrom2001 as
            /// UTC. The number list is split on the '|' separator from the SQL group_concat, and
            /// more than one entry makes a group chat. When the stored date is 0, the chat's
            /// property list can supply the time instead.
            /// </summary>
            public void Fill(IOSThreadRecord record)
            {
                record.isfiltered = is_filtered;
                record.id = id;
                record.msgcount = msgcount;
                record.unreadcount = unread_count;
                record.snippet = text;
                record.servicename = service_name;
                record.ismadrid = string.Equals(service_name, "iMessage", StringComparison.CurrentCultureIgnoreCase);
                record.time = DateTimeUtils.DateTimeFrom2001(date, DateTimeKind.Utc);

                // A null or empty number leaves phones null, makes the chat Normal, and passes
                // null on to numberInfos.Add.
                string[] phones = null;
                if (!string.IsNullOrEmpty(number))
                {
                    phones = number.Split(new char[] { '|' });
                }
                if (phones != null && phones.Length > 1)
                {
                    record.chatType = SmsChatType.Group;
                }
                else
                {
                    record.chatType = SmsChatType.Normal;
                }
                record.numberInfos.Add(phones);

                record.roomName = room_name;

                record.accountId = account_id;
                record.accountLogin = account_login;
                record.group_id = group_id;
                record.chatName = display_name;

                // Only a dictionary result is inspected. Other property list content leaves the
                // time taken from date.
                if (properties != null)
                {
                    var props = NSPropertyList.FromData(properties);
                    if (props.ContectType == NSDataType.NSDictionary)
                    {
                        var ckPlaceholderTime = props.ContentDict.TryGetValue("CKPlaceholderTimeSince1970Property", 0d);
                        // The placeholder value is based on 1970, unlike the 2001-based date
                        // column. ChatTable writes the same key from thread.Time when it builds a
                        // chat.
                        if (this.date == 0 && ckPlaceholderTime != 0)
                        {
                            record.time = DateTimeUtils.DateTimeFrom1970(ckPlaceholderTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row shape for the item queries. The field names mirror the aliases in
        /// SMSItemsQueryFieldsSql and SMSItemsQueryFieldsIOS10Sql.
        /// </summary>
        internal class DBSmsRecord
        {
            [Obfuscation(Exclude = true)]
            public int chat_id;
            [Obfuscation(Exclude = true)]
            public int id;
            [Obfuscation(Exclude = true)]
            public string guid;
            [Obfuscation(Exclude = true)]
            public string subject;
            [Obfuscation(Exclude = true)]
            public string text;
            [Obfuscation(Exclude = true)]
            public string number;
            [Obfuscation(Exclude = true)]
            public string numberex;
            [Obfuscation(Exclude = true)]
            public string account;
            [Obfuscation(Exclude = true)]
            public string service;
            [Obfuscation(Exclude = true)]
            public long date;
            [Obfuscation(Exclude = true)]
            public long date_read;
            [Obfuscation(Exclude = true)]
            public long date_delivered;
            [Obfuscation(Exclude = true)]
            public bool is_read;
            [Obfuscation(Exclude = true)]
            public int error;
            [Obfuscation(Exclude = true)]
            public int flags;
            [Obfuscation(Exclude = true)]
            public bool is_from_me;
            [Obfuscation(Exclude = true)]
            public bool is_sent;
            [Obfuscation(Exclude = true)]
            public byte[] attributedBody;

            [Obfuscation(Exclude = true)]
            public string balloon_bundle_id;

            [Obfuscation(Exclude = true)]
            public byte[] payload_data;
            /// <summary>
            /// Prefers the uncanonicalized number when there is one. Outgoing rows that were sent
            /// with error 0 become Sent, outgoing rows with a non-zero error become Failed, other
            /// outgoing rows become Unsend, and incoming rows become Received. For example,
            /// is_from_me 1, is_sent 0 and error 0 give Unsend. All three dates are converted by
            /// DateTimeFrom2001 as UTC.
            /// </summary>
            public void Fill(IOSSmsRecord record)
            {
                record.chat_id = chat_id;
                record.id = id;
                record.guid = guid;
                record.subject = subject;
                record.text = text;
                if (!string.IsNullOrEmpty(numberex))
                {
                    record.number = numberex;
                }
                else
                {
                    record.number = number;
                }
                record.read = is_read;
                record.error = error;
                record.deliveredTime = DateTimeUtils.DateTimeFrom2001(date_delivered, DateTimeKind.Utc);
                record.readTime = DateTimeUtils.DateTimeFrom2001(date_read, DateTimeKind.Utc);
                record.time = DateTimeUtils.DateTimeFrom2001(date, DateTimeKind.Utc);

                if (is_from_me)
                {
                    if (is_sent && error == 0)
                    {
                        record.sendstate = SmsSendState.Sent;
                    }
                    else if (error != 0)
                    {
                        record.sendstate = SmsSendState.Failed;
                    }
                    else
                    {
                        record.sendstate = SmsSendState.Unsend;
                    }
                }
                else
                {
                    record.sendstate = SmsSendState.Received;
                }

                // The service match is exact and case-sensitive. Any other value, including null,
                // maps to SMS.
                switch (service)
                {
                    default:
                        record.smstype = SmsType.SMS;
                        break;
                    case "iMessage":
                        record.smstype = SmsType.iMessage;
                        break;
                }

                // balloon_bundle_id goes into mimeType and payload_data into payload.
                // attributedBody is kept only for the URL balloon provider id, which is the case
                // MessageTable writes back unchanged from layout 13.
                record.mimeType = balloon_bundle_id;
                record.payload = payload_data;

                if (string.Equals(balloon_bundle_id, "com.apple.messages.URLBalloonProvider", StringComparison.InvariantCultureIgnoreCase))
                {
                    record.attributedBody = attributedBody;
                }
            }
        }

        #region Update

        /// <summary>
        /// Row shape for inserts and updates of the attachment table, built from the attachment's
        /// IOSAttachmentRecord.
        /// </summary>
        internal class AttachmentTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public string guid;
            [Obfuscation(Exclude = true)]
            public long created_date;
            [Obfuscation(Exclude = true)]
            public long start_date;
            [Obfuscation(Exclude = true)]
            public string filename;
            [Obfuscation(Exclude = true)]
            public string uti;
            [Obfuscation(Exclude = true)]
            public string mime_type;
            [Obfuscation(Exclude = true)]
            public int transfer_state;
            [Obfuscation(Exclude = true)]
            public int is_outgoing;
            [Obfuscation(Exclude = true)]
            public byte[] user_info;
            [Obfuscation(Exclude = true)]
            public string transfer_name;
            [Obfuscation(Exclude = true)]
            public long total_bytes;

            [Obfuscation(Exclude = true)]
            public string original_guid;

            [Obfuscation(Exclude = true)]
            public int hide_attachment;

            /// <summary>
            /// original_guid copies guid, which satisfies the UNIQUE NOT NULL original_guid column
            /// of layouts 11 and later. Dates are converted to 2001-based values. The UTI comes
            /// from the record if set, then from the MIME type, then from the extension, and stays
            /// null when all three are empty. transfer_state, is_outgoing and hide_attachment get
            /// fixed values.
            /// </summary>
            public AttachmentTable(IBaseIOSAttachment attach)
            {
                IOSAttachmentRecord baseRecord = (IOSAttachmentRecord)attach.Record;

                this.ROWID = baseRecord.id;
                this.guid = baseRecord.guid;
                this.original_guid = guid;
                this.created_date = (long)DateTimeUtils.ToEpoch2001(baseRecord.createTime);
                this.start_date = (long)DateTimeUtils.ToEpoch2001(baseRecord.modifiedTime);
                this.filename = baseRecord.path;
                // A path under /var/mobile/ is stored relative to ~/, so
                // /var/mobile/Library/SMS/a.jpg becomes Library/SMS/a.jpg combined with ~/. The
                // match is case-sensitive, and any other path is stored as it is.
                if (!string.IsNullOrEmpty(this.filename) && this.filename.StartsWith("/var/mobile/"))
                {
                    this.filename = UnixPath.Combine("~/", this.filename.Substring("/var/mobile/".Length));
                }
                this.transfer_name = baseRecord.title;
                if (!string.IsNullOrEmpty(baseRecord.uti))
                {
                    this.uti = baseRecord.uti;
                }
                else if (!string.IsNullOrEmpty(baseRecord.mimeType))
                {
                    this.uti = MimeTypes.UTIByMimeType(baseRecord.mimeType);
                }
                else if (!string.IsNullOrEmpty(baseRecord.extension))
                {
                    this.uti = MimeTypes.UTIByExtension(baseRecord.extension);
                }
                this.mime_type = baseRecord.mimeType;
                this.transfer_state = 5;
                this.is_outgoing = 0;
                this.total_bytes = baseRecord.fileSize;
                this.hide_attachment = 0;
            }
        }

        /// <summary>
        /// Row shape for the chat table. Building it also writes generated values back into the
        /// IOSThreadRecord and the thread it is given.
        /// </summary>
        [XmlRoot("chat")]
        internal class ChatTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public string guid;
            [Obfuscation(Exclude = true)]
            public int style;
            [Obfuscation(Exclude = true)]
            public int state;
            [Obfuscation(Exclude = true)]
            public string account_id;
            [Obfuscation(Exclude = true)]
            public byte[] properties;
            [Obfuscation(Exclude = true)]
            public string chat_identifier;
            [Obfuscation(Exclude = true)]
            public string service_name;
            [Obfuscation(Exclude = true)]
            public string room_name;
            [Obfuscation(Exclude = true)]
            public string account_login;
            [Obfuscation(Exclude = true)]
            public int is_archived;
            [Obfuscation(Exclude = true)]
            public string last_addressed_handle;
            [Obfuscation(Exclude = true)]
            public string display_name;

            [Obfuscation(Exclude = true)]
            public string group_id;

            [Obfuscation(Exclude = true)]
            public int is_filtered;

            [Obfuscation(Exclude = true)]
            public int successful_query;

            [Obfuscation(Exclude = true)]
            public string server_change_token;

            [Obfuscation(Exclude = true)]
            public int ck_sync_state;

            [Obfuscation(Exclude = true)]
            public string original_group_id;

            [Obfuscation(Exclude = true)]
            public long last_read_message_timestamp;

            [Obfuscation(Exclude = true)]
            public string engram_id;

            [Obfuscation(Exclude = true)]
            public int sr_server_change_token;

            [Obfuscation(Exclude = true)]
            public int sr_ck_sync_state;

            [Obfuscation(Exclude = true)]
            public string cloudkit_record_id;

            [Obfuscation(Exclude = true)]
            public string sr_cloudkit_record_id;

            [Obfuscation(Exclude = true)]
            public string last_addressed_sim_id;

            /// <summary>
            /// Fills every chat column from the thread and its record. Style, identifier, guid and
            /// property list depend on whether the record holds more than one number. Accounts come
            /// from the thread's CheckAddAccount helpers. Sync and cloud columns are reset.
            /// </summary>
            public ChatTable(IBaseIOSSmsThread thread, IOSThreadRecord record, SMSDB6 db)
            {
                this.ROWID = record.id;

                this.room_name = record.roomName;
                // A missing group_id is generated as an uppercase GUID and saved in the record, so
                // the original_group_id hash and any later rebuild of this row use the same value.
                if (string.IsNullOrEmpty(record.group_id))
                {
                    record.group_id = Guid.NewGuid().ToString().ToUpper();
                }
                this.group_id = record.group_id;

                var isMadrid = thread.IsMadrid;
                // A thread without telephony capability is always treated as iMessage, and the
                // thread itself is switched to IsMadrid.
                if (!thread.TelephonyCapability)
                {
                    isMadrid = true;
                    thread.IsMadrid = true;
                }

                if (isMadrid)
                {
                    this.display_name = record.chatName;
                }
                else
                {
                    this.display_name = string.Empty;
                }

                this.state = 3;
                this.is_archived = 0;

                this.account_id = record.accountId;
                this.account_login = record.accountLogin;
                // An empty account_login gets a prefix chosen by service, E: for SMS and P: for
                // iMessage, followed by the own number when one is known. With phoneNumber 12345,
                // an SMS chat gets E:12345, an iMessage chat gets P:12345, and with no number they
                // get just E: or P:.
                if (string.IsNullOrEmpty(this.account_login))
                {
                    if (!isMadrid)
                    {
                        if (!string.IsNullOrEmpty(db.phoneNumber))
                        {
                            this.account_login = "E:" + db.phoneNumber;
                        }
                        else
                        {
                            this.account_login = "E:";
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(db.phoneNumber))
                        {
                            this.account_login = "P:" + db.phoneNumber;
                        }
                        else
                        {
                            this.account_login = "P:";
                        }
                    }
                }

                this.last_addressed_handle = db.phoneNumber;
                
                // CheckAddAccount and CheckAddAccountLogin may replace both values. The results go
                // into the row and back into the record, so MessageTable later reads the same
                // account login from the thread's record.
                record.accountId = this.account_id = thread.CheckAddAccount(this.account_login, isMadrid);
                record.accountLogin = this.account_login = thread.CheckAddAccountLogin(this.account_login, isMadrid);

                if (isMadrid)
                {
                    this.service_name = "iMessage";
                }
                else
                {
                    this.service_name = "SMS";
                }

                if (record.numberInfos != null && record.numberInfos.Count > 1)//群组 group/public group
                {
                    // Group branch: a room name is generated if none is set and also serves as
                    // chat_identifier. The guid joins the service and the room with ;+;, which is
                    // the form QueryChatByGuid matches.
                    this.style = 43;
                    if (string.IsNullOrEmpty(record.roomName))
                    {
                        var bytes = new byte[8];
                        new Random(Guid.NewGuid().GetHashCode()).NextBytes(bytes);
                        // Formats a random 64-bit value with at least 17 digits after chat, and
                        // keeps 21 characters, that is chat plus the first 17 digits. For example,
                        // 123 gives chat00000000000000123, and a 20-digit value keeps only its
                        // first 17 digits.
                        record.roomName = string.Format(NumberFormatInfo.InvariantInfo, "chat{0:d17}", BitConverter.ToUInt64(bytes, 0)).Substring(0, 21);
                    }
                    this.chat_identifier = record.roomName;
                    this.room_name = record.roomName;
                    this.guid = string.Format("{0};+;{1}", service_name, record.roomName);

                    {
                        // A group chat gets a property list only when the thread has a time. The
                        // list holds the 1970-based time under the placeholder and watermark keys,
                        // plus spam flags for iMessage from layout 13.
                        if (thread.Time != DateTime.MinValue)
                        {
                            var nsdict = new NSDictionary();
                            var v = DateTimeUtils.ToEpoch1970(thread.Time);
                            nsdict.Add("CKPlaceholderTimeSince1970Property", v);
                            nsdict.Add("CKChatWatermarkTime", v);

                            if (db.dbVersion.Major >= 13 && service_name.Contains("iMessage"))
                            {
                                nsdict.Add("shouldForceToSMS", false);
                                nsdict.Add("hasBeenAutoSpamReported", true);
                                nsdict.Add("hasViewedPotentialSpamChat", true);
                                nsdict.Add("wasAutoDetectedForSpam", false);
                            }

                            this.properties = new NSPropertyList(nsdict).GetBytes(NSPropertyListFormat.Xml1_0);
                        }
                    }
                }
                else//单人 single
                {
                    // Single branch: chat_identifier and guid use the canonical form of the first
                    // number for the thread's region, as in SMS;-;12345. With no numbers, both are
                    // built from an empty identifier, giving SMS;-; for example.
                    this.style = 45;

                    var phoneNumber = string.Empty;

                    if (record.numberInfos != null && record.numberInfos.Count > 0)
                    {
                        string org, num, uncanon;
                        ((MsgNumber)record.numberInfos[0]).GetAll(thread.TwoLetterRegionName, out num, out uncanon, out org);
                        phoneNumber = num;
                    }

                    this.chat_identifier = phoneNumber;
                    this.guid = string.Format("{0};-;{1}", service_name, phoneNumber);

                    {
                        var nsdict = new NSDictionary();
                        var v = DateTimeUtils.ToEpoch1970(thread.Time);
                        // From layout 12, the list holds a watermark message id taken from the
                        // last item's Id, and 0 when there are no items. UpdateThread builds this
                        // row before the thread's messages are inserted, so the id is whatever
                        // that item carries at that moment. Older layouts store a
                        // previous-accounts dictionary keyed by service name instead.
                        if (db.dbVersion.Major >= 12)
                        {
                            nsdict.Add("numberOfTimesRespondedtoThread", 1);
                            var messageID = 0;
                            if (thread.Items.Count > 0)
                            {
                                messageID = ((IIntIdKeyDataItem)thread.Items[thread.Items.Count - 1]).Id;
                            }
                            nsdict.Add("CKChatWatermarkMessageID", messageID);
                            nsdict.Add("hasViewedPotentialSpamChat", true);
                            nsdict.Add("CKChatWatermarkTime", v);

                            if (db.dbVersion.Major >= 13 && service_name.Contains("iMessage"))
                            {
                                nsdict.Add("shouldForceToSMS", false);
                                nsdict.Add("wasAutoDetectedForSpam", false);
                            }
                        }
                        else
                        {
                            var chatData = new NSDictionary();
                            nsdict.Add("CKChatPreviousAccountsDictionaryKey", chatData);
                            nsdict.Add("CKPlaceholderTimeSince1970Property", v);
                            nsdict.Add("CKChatWatermarkTime", v);
                            chatData.Add(service_name, account_id);
                        }

                        this.properties = new NSPropertyList(nsdict).GetBytes(NSPropertyListFormat.Xml1_0);
                    }
                }
                // The sync and cloud columns are reset to zero or empty. original_group_id is the
                // SHA1 of group_id as computed by HashHelper, so it changes whenever group_id
                // changes.
                this.is_filtered = record.isfiltered ? 1 : 0;
                this.successful_query = 0;
                this.ck_sync_state = 0;
                this.sr_ck_sync_state = 0;
                this.last_read_message_timestamp = 0;
                this.original_group_id = HashHelper.ComputeSHA1(this.group_id, Encoding.UTF8, true);

                this.server_change_token = string.Empty;
                this.cloudkit_record_id = string.Empty;
                this.sr_cloudkit_record_id = string.Empty;
            }
        }

        /// <summary>
        /// Row shape for the handle table, used both for rows read by SMSHandleQuerySql and for
        /// inserts. ROWID 0 marks a handle that has not been stored. person_centric_id is set only
        /// by UpdateThread, for layout 13 iMessage handles.
        /// </summary>
        internal class HandleTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public string id;
            [Obfuscation(Exclude = true)]
            public string country;
            [Obfuscation(Exclude = true)]
            public string service;
            [Obfuscation(Exclude = true)]
            public string uncanonicalized_id;

            [Obfuscation(Exclude = true)]
            public string person_centric_id;
        }
        /// <summary>
        /// Row shape for the message table, built from a message item and its record. Building it
        /// changes the record too: the record gets a new guid, may get a readTime, and may have its
        /// type forced to iMessage.
        /// </summary>
        internal class MessageTable
        {
            [Obfuscation(Exclude = true)]
            public int ROWID;
            [Obfuscation(Exclude = true)]
            public string guid;
            [Obfuscation(Exclude = true)]
            public string text;
            [Obfuscation(Exclude = true)]
            public int replace;
            [Obfuscation(Exclude = true)]
            public string service_center;
            [Obfuscation(Exclude = true)]
            public int handle_id;
            [Obfuscation(Exclude = true)]
            public string subject;
            [Obfuscation(Exclude = true)]
            public string country;
            [Obfuscation(Exclude = true)]
            public byte[] attributedBody;
            [Obfuscation(Exclude = true)]
            public int version;
            [Obfuscation(Exclude = true)]
            public int type;
            [Obfuscation(Exclude = true)]
            public string service;
            [Obfuscation(Exclude = true)]
            public string account;
            [Obfuscation(Exclude = true)]
            public string account_guid;
            [Obfuscation(Exclude = true)]
            public int error;
            [Obfuscation(Exclude = true)]
            public long date;
            [Obfuscation(Exclude = true)]
            public long date_read;
            [Obfuscation(Exclude = true)]
            public long date_delivered;
            [Obfuscation(Exclude = true)]
            public int is_delivered;
            [Obfuscation(Exclude = true)]
            public int is_finished;
            [Obfuscation(Exclude = true)]
            public int is_emote;
            [Obfuscation(Exclude = true)]
            public int is_from_me;
            [Obfuscation(Exclude = true)]
            public int is_empty;
            [Obfuscation(Exclude = true)]
            public int is_delayed;
            [Obfuscation(Exclude = true)]
            public int is_auto_reply;
            [Obfuscation(Exclude = true)]
            public int is_prepared;
            [Obfuscation(Exclude = true)]
            public int is_read;
            [Obfuscation(Exclude = true)]
            public int is_system_message;
            [Obfuscation(Exclude = true)]
            public int is_sent;
            [Obfuscation(Exclude = true)]
            public int has_dd_results;
            [Obfuscation(Exclude = true)]
            public int is_service_message;
            [Obfuscation(Exclude = true)]
            public int is_forward;
            [Obfuscation(Exclude = true)]
            public int was_downgraded;
            [Obfuscation(Exclude = true)]
            public int is_archive;
            [Obfuscation(Exclude = true)]
            public int cache_has_attachments;
            [Obfuscation(Exclude = true)]
            public string cache_roomnames;
            [Obfuscation(Exclude = true)]
            public int was_data_detected;
            [Obfuscation(Exclude = true)]
            public int was_deduplicated;
            [Obfuscation(Exclude = true)]
            public int is_audio_message;
            [Obfuscation(Exclude = true)]
            public int is_played;
            [Obfuscation(Exclude = true)]
            public int date_played;
            [Obfuscation(Exclude = true)]
            public int item_type;
            [Obfuscation(Exclude = true)]
            public int other_handle;
            [Obfuscation(Exclude = true)]
            public string group_title;
            [Obfuscation(Exclude = true)]
            public int group_action_type;
            [Obfuscation(Exclude = true)]
            public int share_status;
            [Obfuscation(Exclude = true)]
            public int share_direction;
            [Obfuscation(Exclude = true)]
            public int is_expirable;
            [Obfuscation(Exclude = true)]
            public int expire_state;
            [Obfuscation(Exclude = true)]
            public int message_action_type;
            [Obfuscation(Exclude = true)]
            public int message_source;

            [Obfuscation(Exclude = true)]
            public string balloon_bundle_id;
            [Obfuscation(Exclude = true)]
            public byte[] payload_data;

            [Obfuscation(Exclude = true)]
            public string associated_message_guid;

            [Obfuscation(Exclude = true)]
            public int associated_message_type;

            [Obfuscation(Exclude = true)]
            public int associated_message_range_location;

            [Obfuscation(Exclude = true)]
            public int associated_message_range_length;

            [Obfuscation(Exclude = true)]
            public int time_expressive_send_played;

            [Obfuscation(Exclude = true)]
            public byte[] message_summary_info;

            [Obfuscation(Exclude = true)]
            public int ck_sync_state;

            [Obfuscation(Exclude = true)]
            public int sr_ck_sync_state;

            [Obfuscation(Exclude = true)]
            public string destination_caller_id;

            [Obfuscation(Exclude = true)]
            public int is_corrupt;

            public MessageTable(IBaseIOSSmsItem item, IOSSmsRecord record, SMSDB6 db)
            {
                this.ROWID = record.id;
                // Each construction creates a new uppercase guid and stores it in the record as
                // well as in the row.
                record.guid = Guid.NewGuid().ToString().ToUpper();
                this.guid = record.guid;
                this.text = record.text;
                this.subject = record.subject;
                // iOS 11 and later keep the dates in nanoseconds since 2001, earlier layouts in
                // seconds.
                double unit = db.dbVersion.Major >= 11 ? 1e9 : 1;
                // For example, a time 100 seconds after the 2001 epoch is stored as 100 below
                // layout 11, and as 100000000000 from layout 11 on.
                this.date = (long)(DateTimeUtils.ToEpoch2001(item.Time) * unit);
                // A read message with no read time gets the current local time, and that value is
                // written back to the record before conversion.
                if (record.read && record.readTime == DateTime.MinValue)
                {
                    record.readTime = DateTime.Now;
                }
                this.date_read = (long)(DateTimeUtils.ToEpoch2001(record.readTime) * unit);
                this.date_delivered = (long)(DateTimeUtils.ToEpoch2001(record.deliveredTime) * unit);
                this.version = 10;
                // The Failed, SendFaild, Unknown and Unsend states store error 4, and every other
                // state stores 0.
                this.error = record.sendstate == SmsSendState.Failed || record.sendstate == SmsSendState.SendFaild
                    || record.sendstate == SmsSendState.Unknown || record.sendstate == SmsSendState.Unsend ? 4 : 0;
                this.is_finished = 1;
                this.was_data_detected = 1;
                this.is_sent = record.sendstate == SmsSendState.Sent ? 1 : 0;
                this.is_read = record.read ? 1 : 0;
                // Every state other than Received counts as sent by the owner. is_delivered is 1
                // when the record's state is Sent, or when the item's own SendState is Received.
                this.is_from_me = record.sendstate != SmsSendState.Received ? 1 : 0;
                this.is_delivered = record.sendstate == SmsSendState.Sent || item.SendState == SmsSendState.Received ? 1 : 0;
                this.has_dd_results = 0;

                this.handle_id = record.handle_id;
                this.country = item.Thread.TwoLetterRegionName;

                if (!item.Thread.TelephonyCapability)//没有电信功能的总是iMessage
                {
                    record.smstype = SmsType.iMessage;
                }

                // The service and account columns follow the record's type. The thread's account
                // login goes through CheckAddAccountLogin and CheckAddAccount with the matching
                // iMessage flag.
                if (record.smstype == SmsType.iMessage)
                {
                    this.service = "iMessage";
                    this.account = item.Thread.CheckAddAccountLogin(((IOSThreadRecord)item.Thread.Record).accountLogin, true);
                    this.account_guid = item.Thread.CheckAddAccount(((IOSThreadRecord)item.Thread.Record).accountLogin, true);
                }
                else
                {
                    this.service = "SMS";
                    this.account = item.Thread.CheckAddAccountLogin(((IOSThreadRecord)item.Thread.Record).accountLogin, false);
                    this.account_guid = item.Thread.CheckAddAccount(((IOSThreadRecord)item.Thread.Record).accountLogin, false);
                }

                if (item.Attachments.Count > 0)
                {
                    var hasAttach = true;
                    if (text == null || (text.IndexOf(AttachmentSignChar) < 0))
                    {
                        hasAttach = false;
                        var isTextFileAttachment = false;
                        var strBuilder = new StringBuilder();
                        foreach (IBaseIOSAttachment att in item.Attachments)
                        {
                            isTextFileAttachment = false;
                            if (att.MediaType != MediaType.OTHER)
                            {
                                // Balloon attachments add no mark and do not count toward
                                // cache_has_attachments. From layout 13 each one gets a new guid
                                // made of at_0_ and an uppercase GUID.
                                if ((int)att.MediaType == BalloonMediaType)
                                {
                                    if (db.dbVersion.Major >= 13)
                                    {
                                        att.Guid = string.Format("at_0_{0}", Guid.NewGuid().ToString().ToUpper());
                                    }
                                    continue;
                                }
                                hasAttach = true;
                            }
                            else
                            {
                                // A text*.txt file of type OTHER adds neither a title nor a mark,
                                // and it is not counted as an attachment.
                                if (att.FileName != null && att.FileName.StartsWith("text") && att.FileName.EndsWith(".txt"))
                                {
                                    isTextFileAttachment = true;
                                }
                                else
                                {
                                    hasAttach = true;
                                    strBuilder.Append(att.Title);
                                }
                            }

                            if (!isTextFileAttachment)
                            {
                                strBuilder.Append(AttachmentSignChar);
                            }
                        }
                        text = strBuilder.ToString();
                    }

                    // cache_has_attachments is 1 when the text already had marks or when at least
                    // one attachment was counted above.
                    this.cache_has_attachments = hasAttach ? 1 : 0;
                    // attributedBody is always null at this point, so this runs whenever
                    // attachments are counted. From layout 13, a URL balloon record keeps its
                    // stored body; otherwise a body is generated from the attachments for this
                    // layout.
                    if (this.attributedBody == null && hasAttach)
                    {
                        if (db.dbVersion.Major >= 13 && record.attributedBody != null && string.Equals(record.mimeType, "com.apple.messages.URLBalloonProvider", StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.attributedBody = record.attributedBody;
                        }
                        else
                        {
                            attributedBody = IOSSMSDBGeneral.GenerateAttachmentAttributedBody(item.Attachments, db.dbVersion);
                        }
                    }
                }

                // The balloon bundle id and the payload come from the item, so a plugin message
                // keeps the values ConvertAttachments and DBSmsRecord.Fill read back.
                this.balloon_bundle_id = item.MimeType;
                this.payload_data = item.Payload;

                // destination_caller_id is the stripped own number, and it may be empty.
                this.destination_caller_id = db.phoneNumber;

                // The association, expressive-send, sync and corruption columns are all written as
                // zero for a new or rewritten message.
                associated_message_type = 0;
                associated_message_range_location = 0;
                associated_message_range_length = 0;
                time_expressive_send_played = 0;

                this.ck_sync_state = 0;
                this.sr_ck_sync_state = 0;

                this.is_corrupt = 0;
            }
        }

        /// <summary>
        /// Link row between a chat and a message. message_date repeats message.date; layout 11 adds
        /// that column, and a trigger keeps the two values equal.
        /// </summary>
        internal class ChatMesageTable
        {
            [Obfuscation(Exclude = true)]
            public int chat_id;
            [Obfuscation(Exclude = true)]
            public int message_id;
            [Obfuscation(Exclude = true)]
            public long message_date;
        }

        /// <summary>
        /// Link row between a chat and a handle. UNIQUE(chat_id, handle_id) in every schema is why
        /// UpdateThread checks IsChatHandleExist before inserting.
        /// </summary>
        internal class ChatHandleTable
        {
            [Obfuscation(Exclude = true)]
            public int chat_id;
            [Obfuscation(Exclude = true)]
            public int handle_id;
        }

        /// <summary>
        /// Link row between a message and an attachment. Inserting it fires the schema trigger that
        /// sets message.cache_has_attachments to 1.
        /// </summary>
        public class MessageAttachmentTable
        {
            [Obfuscation(Exclude = true)]
            public int message_id;
            [Obfuscation(Exclude = true)]
            public int attachment_id;
        }
        #endregion
    }
}
