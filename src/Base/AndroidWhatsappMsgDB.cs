/*
 * Reads an Android WhatsApp message database through SQLite and turns its rows into thread,
 * message and attachment records for the IWhatsappMsgDB interface. Row classes are filled from SQL
 * result aliases, and each one copies and converts its values into a record through its Fill
 * method. The counts and the thread listing can be limited to rows whose isdeleted column is true,
 * and the queries group on row ids so that repeated copies of one row come back as a single row.
 * BeginUpdate opens a transaction that only EndUpdate commits or rolls back.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    internal class AndroidWhatsappMsgDB : IWhatsappMsgDB, IDisposable
    {
        #region enum

        /// <summary>
        /// Values of the messages.media_wa_type column that WhatsappMsg.Fill maps onto MsgType;
        /// Emotion is 15.
        /// </summary>
        private enum WhatsappMsgType
        {
            Text = 0,
            Image = 1,
            Video = 2,
            Audio = 3,
            vCard = 4,
            Location = 5,
            Emotion = 0xF
        }
        #endregion

        #region static class
        private static class WhatsappMsgSql
        {

            #region select chat sql

            /// <summary>
            /// min(a.isdeleted) together with the group by in selectWhatsappChatsGroupBy folds
            /// copies of one chat into a single row, which counts as deleted only if every copy is;
            /// for example, copies of _id 5 flagged 1 and 0 give one row flagged 0.
            /// </summary>
            public const string selectWhatsappChats = @"select a._id as id, a.key_remote_jid as contactId, a.subject as chatname, a.creation as creation, a.sort_timestamp as time, b.[data] as snippet, a.unseen_message_count as unreadcount, min(a.isdeleted) as isdeleted from chat_list as a left join messages as b on a.message_table_id=b._id";

            /// <summary>
            /// Kept apart from selectWhatsappChats so GetThreads can put its optional where clause
            /// between the two, since SQL needs where before group by.
            /// </summary>
            public const string selectWhatsappChatsGroupBy = @" group by a._id, a.key_remote_jid, a.subject, a.creation, a.sort_timestamp, b.[data]";
            #endregion

            #region select members sql

            public const string selectChatMembers = @"select distinct a._id as id, a.jid as number from group_participants as a left join chat_list as b on a.gjid=b.key_remote_jid where length(a.jid) > 0 and b._id=@chatid";
            #endregion

            #region select msg sql

            /// <summary>
            /// Messages are matched to the chat through key_remote_jid and returned in _id order;
            /// grouping with min(isdeleted) merges repeated copies of a message as in the chat
            /// query.
            /// </summary>
            public const string selectWhatsappMsgFromChatid = @"select distinct a._id as id, key_from_me as isfromme, status as msgstatus, media_wa_type as msgtype, min(a.isdeleted) as isdeleted, timestamp as msgtime, send_timestamp as sendtime, a.remote_resource as fromJID,a.[data] as text from messages as a left join chat_list as b on a.key_remote_jid=b.key_remote_jid where b._id=@chatid group by a._id, key_from_me, status, media_wa_type, timestamp, send_timestamp, a.remote_resource, a.[data] order by a._id";
            #endregion

            #region select attachment sql

            /// <summary>
            /// The media_wa_type &lt;&gt; 0 condition means a plain text message yields no
            /// attachment row; thumb_image is cast to blob so it is read as bytes for
            /// JavaObjectStream.
            /// </summary>
            public const string selectWhatsappAttachmentFromMsgid =
                @"select a._id as id, a.media_size as filesize, a.origin as origin, a.media_duration as duration, a.latitude as latitude, a.longitude as longitude, a.timestamp as createtime, a.remote_resource as authorname, a.media_name as attachmentpath, a.media_url as attachmenturl, a.media_caption as title, a.media_mime_type as mime_type, cast(a.thumb_image as blob) as thumb_image, a.raw_data as raw_data, min(a.isdeleted) as isdeleted from messages as a where a.media_wa_type <> 0 and a._id = @msgid group by a._id, a.timestamp, a.remote_resource, a.media_name, a.media_url, a.media_caption, a.media_mime_type";
            #endregion

            /// <summary>
            /// Used by ClearAll together with clearMessage; both delete every row, with no where
            /// clause.
            /// </summary>
            public const string clearChat = "delete from chat_list";

            public const string clearMessage = "delete from messages";
        }
        #endregion

        #region class fields
        /// <summary>
        /// 聊天记录
        /// </summary>
        private class WhatsappChat
        {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public bool isdeleted;

            [Obfuscation]
            public long creation;

            [Obfuscation]
            public long time;

            [Obfuscation]
            public string contactuid;

            [Obfuscation]
            public string contactId;

            [Obfuscation]
            public SmsChatType chattype;

            [Obfuscation]
            public string chatname;

            [Obfuscation]
            public string snippet;

            [Obfuscation]
            public int unreadcount;

            [Obfuscation]
            public int lastmsgid;

            /// <summary>
            /// createTime-like fields here are milliseconds since 1970; when the chat has no sort
            /// timestamp (time 0) the creation time is used, so a chat with time 0 and creation
            /// 1600000000000 gets the creation date.
            /// </summary>
            public void Fill(BaseWhatsappMsgThreadRecord record)
            {
                record.id = this.id;
                record.IsRecovered = this.isdeleted;
                record.chatName = this.chatname;
                record.chatType = GetChatType(this.contactId);
                record.contactuid = this.contactuid;
                record.contactwhatsappid = this.contactId;
                record.lastmsgid = this.lastmsgid;
                record.time = DateTimeUtils.DateTimeFrom1970M(this.time);

                if (this.time == 0)//no msg
                {
                    record.time = DateTimeUtils.DateTimeFrom1970M(this.creation);
                }
                record.snippet = StringUtils.TrimAfter(this.snippet, '\0');
                record.unreadcount = this.unreadcount;
            }

            private SmsChatType GetChatType(string contactid)
            {
                var ret = SmsChatType.Normal;
                if (!string.IsNullOrEmpty(contactid))
                {
                    // Only this comparison ignores case; the EndsWith tests below use the default
                    // string comparison.
                    if (string.Equals("status@broadcast", contactid,StringComparison.OrdinalIgnoreCase))
                    {
                        ret = SmsChatType.BroadcastMsg;
                    }
                    else if (contactid.EndsWith("@broadcast"))
                    {
                        ret = SmsChatType.BroadcastList;
                    }
                    else if (contactid.EndsWith("@g.us"))
                    {
                        ret = SmsChatType.Group;
                    }
                }
                return ret;
            }
        }

        private class WhatsappMember
        {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public string number;

            [Obfuscation]
            public string name;
        }
        /// <summary>
        /// 消息记录
        /// </summary>
        private class WhatsappMsg
        {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public bool isdeleted;

            [Obfuscation]
            public bool isfromme;

            [Obfuscation]
            public int msgstatus;

            [Obfuscation]
            public WhatsappMsgType msgtype;

            [Obfuscation]
            public long msgtime;

            [Obfuscation]
            public long sendtime;

            [Obfuscation]
            public string fromJID;

            [Obfuscation]
            public string msgname;

            [Obfuscation]
            public string text;

            /// <summary>
            /// A media_wa_type not listed in the switch leaves record.msgType at whatever the
            /// record already holds.
            /// </summary>
            public void Fill(BaseWhatsappMessageRecord record)
            {
                record.id = this.id;
                record.IsRecovered = this.isdeleted;
                record.number = StringUtils.TrimAfter(this.fromJID, '\0');
                record.contactName = StringUtils.TrimAfter(this.msgname, '\0');
                switch (this.msgtype)
                {
                    case WhatsappMsgType.Text:
                        record.msgType = MsgType.Text;
                        break;
                    case WhatsappMsgType.Audio:
                        record.msgType = MsgType.Voice;
                        break;
                    case WhatsappMsgType.Video:
                        record.msgType = MsgType.Video;
                        break;
                    case WhatsappMsgType.Image:
                        record.msgType = MsgType.Picture;
                        break;
                    case WhatsappMsgType.vCard:
                        record.msgType = MsgType.Vcard;
                        break;
                    case WhatsappMsgType.Location:
                        record.msgType = MsgType.Location;
                        break;
                    case WhatsappMsgType.Emotion:
                        record.msgType = MsgType.Emotion;
                        break;
                }
                // The message timestamp is in milliseconds since 1970, like the chat times.
                record.time = DateTimeUtils.DateTimeFrom1970M(this.msgtime);

                record.text = StringUtils.TrimAfter(this.text, '\0');
                // For outgoing messages status 1 means delivered and 9 failed, while any other
                // status keeps the plain Send state; for incoming messages only status 6 marks the
                // message unread.
                if (this.isfromme)
                {
                    record.sendstate = SmsSendState.Send;
                    switch (this.msgstatus)
                    {
                        case 1:
                            record.sendstate = SmsSendState.SendSuccess;
                            break;
                        case 9:
                            record.sendstate = SmsSendState.SendFailed;
                            break;
                    }
                }
                else
                {
                    record.sendstate = SmsSendState.Receive;
                    if (this.msgstatus == 6)
                        record.read = false;
                    else
                        record.read = true;
                }
            }
        }

        private class WhatsappAttachment
        {
            [Obfuscation]
            public int id;

            [Obfuscation]
            public bool isdeleted;

            [Obfuscation]
            public int filesize;

            [Obfuscation]
            public int origin;

            [Obfuscation]
            public int duration;

            [Obfuscation]
            public double latitude;

            [Obfuscation]
            public double longitude;

            [Obfuscation]
            public long createtime;

            [Obfuscation]
            public string authorname;

            [Obfuscation]
            public string attachmentpath;

            [Obfuscation]
            public string attachmenturl;

            [Obfuscation]
            public string title;

            [Obfuscation]
            public string vcardname;

            [Obfuscation]
            public string vcardstring;

            [Obfuscation]
            public string thumbpath;

            [Obfuscation]
            public int msgid;

            [Obfuscation]
            public byte[] thumb_image;

            [Obfuscation]
            public byte[] raw_data;

            /// <summary>
            /// thumbpath, vcardname, vcardstring and msgid are copied as they are, since the
            /// attachment query selects no columns under those names.
            /// </summary>
            public void Fill(BaseWhatsappMsgAttachmentRecord record)
            {
                record.id = this.id;
                record.fileSize = this.filesize;
                record.path = StringUtils.TrimAfter(this.attachmentpath, '\0');
                record.attachmenturl = this.attachmenturl;
                record.authorname = this.authorname;
                record.createTime = DateTimeUtils.DateTimeFrom1970M(this.createtime);
                record.latitude = this.latitude;
                record.longitude = this.longitude;
                record.thumbpath = this.thumbpath;
                record.title = !string.IsNullOrEmpty(this.title) ? this.title : this.attachmentpath; //NOTE:没有标题则用原始的名字
                record.vcardname = this.vcardname;
                record.data = BaseAttachmentData.From(this.vcardstring);
                record.msgid = this.msgid;

                // Non-empty raw_data is kept as the thumbnail image; an empty array is treated the
                // same as null.
                if (this.raw_data != null && this.raw_data.Length > 0)
                {
                    record.thumbnaildata = new BaseThumbnailImage(this.raw_data);
                }

                // When thumb_image holds a serialized Java object with a file path, that path, put
                // under /sdcard/WhatsApp, replaces the media_name path set above.
                if (this.thumb_image != null)
                {
                    var javaStream = new JavaObjectStream(this.thumb_image);
                    var filePath = javaStream.GetPath();
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        record.path = UnixPath.Combine("/sdcard/WhatsApp", filePath);
                    }
                }
            }
        }
        #endregion

        #region fields

        /// <summary>
        /// File path of the SQLite database; Exists checks it without opening a connection.
        /// </summary>
        private string dbPath;
        /// <summary>
        /// When true, the counts and the thread listing only take rows whose isdeleted column is
        /// true.
        /// </summary>
        private bool recoveryOnly;
        private SqliteHelper helper;
        /// <summary>
        /// Set by BeginUpdate and cleared by EndUpdate; null means no update is in progress.
        /// </summary>
        private SQLiteTransaction transaction;
        #endregion

        #region constructor

        public AndroidWhatsappMsgDB(string dbPath, bool recoveryOnly)
        {
            this.dbPath = dbPath;
            this.recoveryOnly = recoveryOnly;
            // Only the helper is created here, and nothing in this constructor opens a connection.
            helper = new SqliteHelper(this.dbPath);
        }
        #endregion

        #region IWhatsappMsgDB members

        public bool Exists
        {
            get { return File.Exists(dbPath); }
        }

        public int GetChatCount()
        {
            string sql = "select count(*) from chat_list";
            // The isdeleted column is used directly as the condition, so any non-zero value is
            // counted.
            if (recoveryOnly)
            {
                sql += " where isdeleted";
            }
            return helper.ExecuteIntScalar(sql);
        }

        public int GetMsgCount(int chatid)
        {
            // The subquery finds the chat's jid, so messages are counted by jid rather than by a
            // chat id column.
            string sql = "select count(*) from messages where key_remote_jid = (select key_remote_jid from chat_list where _id = @chatid)";
            if (recoveryOnly)
            {
                sql += " and isdeleted";
            }
            return helper.ExecuteIntScalar(sql, new SQLiteParameter("@chatid", chatid));
        }

        public int GetMsgCount()
        {
            string sql = "select count(*) from messages";
            if (recoveryOnly)
            {
                sql += " where isdeleted";
            }
            return helper.ExecuteIntScalar(sql);
        }

        /// <summary>
        /// Records are yielded lazily, so the member query for a group runs while the chat reader
        /// is still being enumerated.
        /// </summary>
        public IEnumerable<BaseWhatsappMsgThreadRecord> GetThreads()
        {
            string sql = WhatsappMsgSql.selectWhatsappChats;
            if (recoveryOnly)
            {
                // This must come after selectWhatsappChats and before the group by; the order by
                // has to come last.
                sql += " where a.isdeleted";
            }
            sql += WhatsappMsgSql.selectWhatsappChatsGroupBy;
            sql += " order by a._id";

            foreach (var chat in helper.ExecuteDataReader<WhatsappChat>(sql))
            {
                BaseWhatsappMsgThreadRecord record = new BaseWhatsappMsgThreadRecord();
                chat.Fill(record);
                // In recovery mode every returned chat is marked recovered, whatever value Fill
                // took from min(isdeleted).
                if (recoveryOnly)
                {
                    record.IsRecovered = true;
                }

                var numbers = record.numberInfos;
                // Group and broadcast chats get their participants from group_participants; a
                // failure there is logged and the chat is still returned, possibly with no
                // numbers.
                if (record.chatType != SmsChatType.Normal)
                {
                    try
                    {
                        foreach (var member in helper.ExecuteDataReader<WhatsappMember>(WhatsappMsgSql.selectChatMembers, new SQLiteParameter("chatid", chat.id)))
                        {
                            numbers.Add(new MsgNumber(member.id, member.number, member.name));
                        }
                    }
                    catch (Exception exp)
                    {
                        Loger.Error(exp);
                    }
                }
                else
                {
                    // A one-to-one chat has a single number, the chat jid, with id 0 and no name.
                    numbers.Add(new MsgNumber(0, chat.contactId, string.Empty));
                }
                yield return record;
            }
        }

        /// <summary>
        /// Messages are selected by chat id only, and no isdeleted filter is added for recovery
        /// mode.
        /// </summary>
        public IEnumerable<BaseWhatsappMessageRecord> GetItems(IWhatsappThread thread)
        {

            foreach (var msg in helper.ExecuteDataReader<WhatsappMsg>(WhatsappMsgSql.selectWhatsappMsgFromChatid, new SQLiteParameter("@chatid", thread.Id)))
            {
                BaseWhatsappMessageRecord record = new BaseWhatsappMessageRecord();
                msg.Fill(record);
                yield return record;
            }

        }

        /// <summary>
        /// The media type comes from the message item passed in, not from the attachment row, so
        /// the caller's MsgType decides it.
        /// </summary>
        public IEnumerable<BaseWhatsappMsgAttachmentRecord> GetAttachments(IWhatsappMsgItem msgItem)
        {
            foreach (var attachment in helper.ExecuteDataReader<WhatsappAttachment>(WhatsappMsgSql.selectWhatsappAttachmentFromMsgid, new SQLiteParameter("@msgid", msgItem.Id)))
            {
                BaseWhatsappMsgAttachmentRecord record = new BaseWhatsappMsgAttachmentRecord();
                attachment.Fill(record);
                switch (msgItem.MsgType)
                {
                    case MsgType.Text:
                        record.mediaType = MediaType.VirusText;
                        break;
                    case MsgType.Video:
                        record.mediaType = MediaType.Video;
                        break;
                    case MsgType.Picture:
                        record.mediaType = MediaType.Image;
                        break;
                    case MsgType.Voice:
                        record.mediaType = MediaType.Audio;
                        break;
                    case MsgType.Location:
                        record.mediaType = MediaType.Location;
                        break;
                    case MsgType.Vcard:
                        record.mediaType = MediaType.Vcard;
                        break;
                    case MsgType.Emotion:
                        record.mediaType = MediaType.Emotion;
                        break;
                }
                yield return record;
            }
        }

        /// <summary>
        /// Sums media_size over every message with a positive size, deleted or not, reading each
        /// value as a 64-bit integer.
        /// </summary>
        public long GetTotalAttachmentSize()
        {
            long size = 0;

            string sql = @"select media_size as filesize from messages where filesize > 0";
            using (var reader = helper.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    size += reader.GetInt64(0);
                }
            }
            return size;
        }

        /// <summary>
        /// Counts the same rows whose sizes GetTotalAttachmentSize adds up, so the two stay
        /// consistent.
        /// </summary>
        public int GetAttachmentCount()
        {
            return helper.ExecuteIntScalar("select count(*) from messages where media_size > 0");
        }

        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object currentObj)
        {
            return UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }

        private int GetLastInsertRowId()
        {
            return (int)helper.GetLastInsertRowId();
        }

        /// <summary>
        /// After a successful insert the new row id is written back to the item; it must be read
        /// right after the insert, before another statement changes the last row id.
        /// </summary>
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
        {
            var result = SqliteHelperHelper.UpdateTableByDataItem(helper, tableName, dataItem.ItemState, originalObj, currentObj);

            if (result > 0 && dataItem.ItemState == DataItemState.Create)
            {
                dataItem.Id = GetLastInsertRowId();
            }
            return result;
        }

        public int UpdateThread(IWhatsappThread thread)
        {
            int result = 0;
            switch (thread.ItemState)
            {
                case DataItemState.Create:
                    break;
                case DataItemState.Delete:
                    break;
            }
            return result;
        }

        public int UpdateItem(IWhatsappMsgItem item)
        {
            int result = 0;
            switch (item.ItemState)
            {
                case DataItemState.Create:
                    break;
                case DataItemState.Delete:
                    break;
            }
            return result;
        }

        public int UpdateAttachment(IWhatsappAttachment attachment)
        {
            return 1;
        }

        /// <summary>
        /// Chats are deleted before messages, and 1 is returned whatever the number of rows
        /// deleted.
        /// </summary>
        public int ClearAll()
        {
            helper.ExecuteNonQuery(WhatsappMsgSql.clearChat);
            helper.ExecuteNonQuery(WhatsappMsgSql.clearMessage);
            return 1;
        }
        #endregion

        #region IDisposable members

        public void Dispose()
        {
            helper.Dispose();
        }
        #endregion

        #region IWhatsappMsgManager members
        /// <summary>
        /// The helper is opened before a transaction can be started on its connection; EndUpdate
        /// must be called afterwards to commit.
        /// </summary>
        public void BeginUpdate()
        {
            helper.Open();
            transaction = helper.Connection.BeginTransaction();
        }

        /// <summary>
        /// Calling this without BeginUpdate does nothing.
        /// </summary>
        public void EndUpdate()
        {
            if (transaction != null)
            {
                var tran = transaction;
                try
                {
                    // The field is cleared before Commit, so a later EndUpdate does nothing even
                    // when the commit fails and is rolled back.
                    transaction = null;
                    tran.Commit();
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }
                finally
                {
                    // The transaction is disposed whether the commit succeeded or the rollback ran
                    // and the exception was rethrown.
                    tran.Dispose();
                }
            }
        }

        #endregion

    }
}
