using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Line消息数据库
    /// 底层数据库的操作
    /// </summary>
    public class LineDB : ILineDB, IDisposable
    {
        IIOSBackupStorage backupInfo;

        private SQLiteTransaction transaction;
        private SqliteHelper helper;

        private string dbPath;
        private string accountMid;

        bool needCheckCreateDB;

        /// <summary>
        /// Opens the store with Unix-epoch, UTC dates in WAL journal mode. Without a backup the
        /// attachment paths in GetAttachments are left unset.
        /// </summary>
        public LineDB(string dbPath, bool needCheckCreateDB)
        {
            this.dbPath = dbPath;

            this.needCheckCreateDB = needCheckCreateDB;

            helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.Default);
        }

        /// <summary>
        /// The database path and the account mid come from the backup. The mid is later used to
        /// build attachment paths under "P_" plus mid.
        /// </summary>
        public LineDB(IIOSBackupStorage backupInfo, bool needCheckCreateDB)
        {
            this.backupInfo = backupInfo;
            this.dbPath = IIOSBackupStorageHelper.GetLineDBFullPath(backupInfo, out accountMid);

            this.needCheckCreateDB = needCheckCreateDB;

            helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.Default);
        }


        public string DBPath
        {
            get { return this.dbPath; }
        }

        public bool Exists
        {
            get { return File.Exists(this.dbPath); }
        }

        public int GetChatCount()
        {
            return helper.ExecuteIntScalar("select count(*) from ZCHAT");
        }

        public int GetChatMsgCount(int chatid)
        {
            return helper.ExecuteIntScalar("select count(*) from ZMESSAGE where ZCHAT = @chatid",
                new SQLiteParameter("@chatid", chatid));
        }

        public int GetMsgCount()
        {
            return helper.ExecuteIntScalar("select count(*) from ZMESSAGE");
        }

        public int GetAttachmentCount()
        {
            // Any message whose content type is not 0 counts as an attachment, and each such
            // message counts once.
            return helper.ExecuteIntScalar("select count(*) from ZMESSAGE where ZCONTENTTYPE != 0");
        }

        /// <summary>
        /// 读取所有的会话记录
        /// </summary>
        /// <returns></returns>
        public IEnumerable<BaseLineChatRecord> GetThreads()
        {
            // Runs one extra name query per chat, because Fill looks up the user or group name for
            // every row.
            return helper.ExecuteDataParser<LineChat, BaseLineChatRecord>((item1, item2) =>
                {
                    item1.Fill(item2, this);
                },
                LineSql.selectLineChat);
        }

        /// <summary>
        /// 读取会话记录中的所有消息
        /// </summary>
        /// <param name="thread"></param>
        /// <returns></returns>
        public IEnumerable<BaseLineMessageRecord> GetItems(ILineThread thread)
        {
            return helper.ExecuteDataParser<LineMsg, BaseLineMessageRecord>((item1, item2) =>
            {
                item1.Fill(item2);
            },
                LineSql.selectLineChatMsgFromChatId, 
                 new SQLiteParameter("@chatid", thread.Id));
        }

        /// <summary>
        /// 读取会话记录中的所有消息中的所有附件
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public IEnumerable<BaseLineAttachmentRecord> GetAttachments(ILineMsgItem item)
        {
            // The query matches by primary key, so it yields at most one record per message.
            foreach (LineAttachment attach in helper.ExecuteDataReader<LineAttachment>(LineSql.selectLineMsgAttachmentFromMsgId, 
                new SQLiteParameter("@msgid", item.Id)))
            {
                BaseLineAttachmentRecord record = new BaseLineAttachmentRecord();
                attach.Fill(record);

                if (backupInfo != null)
                {
                    // The path is relative to the app domain: the PrivateStore folder, the account
                    // folder, then the chat's ThreadUID folder, then the file name.
                    string relativePath = UnixPath.Combine("Library/Application Support/PrivateStore", "P_" + this.accountMid, "Message Attachments", item.ThreadUID, record.fileName);

                    record.path = relativePath;
                    record.localpath = IIOSBackupStorageHelper.GetBackupFilePath(backupInfo, "AppDomain-jp.naver.line", relativePath);
                }

                yield return record;
            }
        }



        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object currentObj)
        {
            return UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }

        private int GetLastInsertRowId()
        {
            // The row id is cast to int; a row id above Int32.MaxValue would not fit.
            return (int)helper.GetLastInsertRowId();
        }

        /// <summary>
        /// After an insert, the new row id is written back to the data item so later updates can
        /// address it.
        /// </summary>
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
        {
            int result = SqliteHelperHelper.UpdateTableByDataItem(helper, tableName, dataItem.ItemState, originalObj, currentObj);
            if (result > 0 && dataItem.ItemState == DataItemState.Created)
            {
                dataItem.Id = GetLastInsertRowId();
            }
            return result;
        }

        /// <summary>
        /// Messages are deleted first, then the chat, its metadata and its group row. Only the
        /// messages listed in thread.Items are deleted. With a null thread or null Items nothing is
        /// deleted. The return value is always 0.
        /// </summary>
        private int DeleteThread(ILineThread thread)
        {
            if(thread != null && thread.Items != null)
            {
                foreach (ILineMsgItem item in thread.Items)
                {
                    DeleteMsg(item.Id);
                }
                
                helper.ExecuteNonQuery(LineSql.deleteLineChat, new SQLiteParameter("@mid", thread.UID));
                helper.ExecuteNonQuery(LineSql.deleteLineChatMetaData, new SQLiteParameter("@chatid", thread.Id));
                helper.ExecuteNonQuery(LineSql.deleteLineGroup, new SQLiteParameter("@mid", thread.UID));
            }

            return 0;
        }

        /// <summary>
        /// Only the Deleted state is acted on; for any other state nothing is written and 0 is
        /// returned.
        /// </summary>
        public int UpdateItem(ILineThread thread)
        {
            int result = 0;
            switch (thread.ItemState)
            {
                case DataItemState.Deleted:
                {
                    return DeleteThread(thread);
                }
            }

            return result;
        }

        private List<LineChat> QueryThreads()
        {
            return helper.ExecuteDataList<LineChat>(LineSql.selectLineChat);
        }

        private BaseLineAttachmentRecord GetAttachmentRecordFromId(LineMsg msg)
        {
            if (msg != null && msg.type != 0)
            {
                List<LineAttachment> list = helper.ExecuteDataList<LineAttachment>(LineSql.selectLineMsgAttachmentFromMsgId, 
                    new SQLiteParameter[] { new SQLiteParameter("@msgid", msg.id) });

                if (list != null && list.Count > 0)
                {
                    BaseLineAttachmentRecord record = new BaseLineAttachmentRecord();
                    list[0].Fill(record, msg);
                    return record;
                }
            }

            return null;
        }

        private bool DeleteMsg(int msgid)
        {
            helper.ExecuteNonQuery(LineSql.deleteLineMsg, new SQLiteParameter("@id", msgid));
            helper.ExecuteNonQuery(LineSql.deleteLineMsgMetaData, new SQLiteParameter("@id", msgid));
            return true;
        }

        private bool DeleteAttachment(string attachid)
        {
            // ExecuteNonQuery returns the number of rows removed, so this is true even when no row
            // matched.
            return helper.ExecuteNonQuery(LineSql.deleteLineMsgAttachment, new SQLiteParameter("@attachmentid", attachid)) >= 0;
        }

        private bool Clear()
        {
            helper.ExecuteNonQuery(LineSql.clearLineMsg);
            helper.ExecuteNonQuery(LineSql.clearLineMsgMetaData);
            helper.ExecuteNonQuery(LineSql.clearLineChat);
            helper.ExecuteNonQuery(LineSql.clearLineChatMetaData);
            helper.ExecuteNonQuery(LineSql.clearLineGroup);
            return true;
        }

        private bool UpdatePrimarykey()
        {
            return true;
        }

        public int ClearAll()
        {
            Clear();
            return 0;
        }

        public void Dispose()
        {
            this.helper.Dispose();
        }

        /// <summary>
        /// Opens the connection and starts a transaction that EndUpdate commits. Deletes made
        /// without BeginUpdate are not grouped into one transaction.
        /// </summary>
        public void BeginUpdate()
        {
            this.helper.Open();
            this.transaction = helper.Connection.BeginTransaction();
        }

        public void EndUpdate()
        {
            SQLiteTransaction transaction = this.transaction;
            if (transaction != null)
            {
                try
                {
                    // The field is cleared before Commit, so a second EndUpdate call does nothing
                    // even if the commit throws. On failure the transaction is rolled back and the
                    // exception rethrown.
                    this.transaction = null;
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                }
            }
        }

        private class LineSql
        {
            /// <summary>
            /// 978307200 is the number of seconds from 1970-01-01 to 2001-01-01, the reference date
            /// for these timestamps. For example, a stored 0 becomes 2001-01-01 00:00:00 UTC before
            /// conversion to local time.
            /// </summary>
            public const string selectLineChat =
                    @"select Z_PK as id, ZTYPE as type, ZUNREAD as unread, ZLASTMESSAGE as lastmsg,
                                                DATETIME(ZLASTUPDATED + 978307200, 'unixepoch', 'localtime') as modifyTime,
                                                ZMID as mid from ZCHAT order by ZLASTUPDATED desc";
            public const string selectLineSingleChatName = @"select ZNAME as chatname from ZUSER where ZMID = @mid";
            public const string selectLineGroupChatName = @"select ZNAME as chatname, DATETIME(ZCREATEDTIME + 978307200, 'unixepoch', 'localtime') as createTime from ZGROUP where ZID = @mid";

            /// <summary>
            /// The left join keeps messages whose sender has no ZUSER row; number and contactName
            /// are then null.
            /// </summary>
            public const string selectLineChatMsgFromChatId = @"select a.Z_PK as id, a.ZCONTENTTYPE as type, a.ZREADCOUNT as readcount, a.ZSENDSTATUS as status,
                                                          a.ZTIMESTAMP as createTime, a.ZLATITUDE as latitude, a.ZLONGITUDE as longitude, a.ZID as attachmentid,
                                                          a.ZMESSAGETYPE as msgtype, a.ZTEXT as text, a.ZCONTENTMETADATA as contentdata, b.ZMID as number, b.ZADDRESSBOOKNAME as contactName
                                                          from ZMESSAGE as a left join ZUSER as b on a.ZSENDER = b.Z_PK
                                                          where a.ZCHAT = @chatid order by a.ZTIMESTAMP";

            public const string selectLineMsgAttachmentFromMsgId = @"select Z_PK as id, ZID as attachmentid, ZTIMESTAMP as createTime, ZCONTENTTYPE as type from ZMESSAGE where Z_PK = @msgid and ZCONTENTTYPE != 0";
            public const string selectLineMsgAttachment = @"select Z_PK as id, ZID as attachmentid, ZTIMESTAMP as createTime, ZCONTENTTYPE as type from ZMESSAGE where ZCONTENTTYPE != 0";

            public const string deleteLineMsgAttachment = @"delete from ZMESSAGE where ZID = @attachmentid";
            public const string deleteLineMsg = @"delete from ZMESSAGE where Z_PK = @id";
            public const string deleteLineMsgMetaData = @"delete from ZMESSAGEMETADATA where ZMESSAGE = @id";

            public const string deleteLineChat = @"delete from ZCHAT where ZMID = @mid";
            public const string deleteLineChatMetaData = @"delete from ZCHATMETADATA where ZCHAT = @chatid";
            public const string deleteLineGroup = @"delete from ZGROUP where ZID = @mid";

            public const string clearLineMsg = @"delete from ZMESSAGE";
            public const string clearLineMsgMetaData = @"delete from ZMESSAGEMETADATA";
            public const string clearLineChat = @"delete from ZCHAT";
            public const string clearLineChatMetaData = @"delete from ZCHATMETADATA";
            public const string clearLineGroup = @"delete from ZGROUP";
        }

        /// <summary>
        /// Raw ZTYPE values. Values other than these leave chatType at its default in Fill.
        /// </summary>
        enum LineChatType
        {
            Chat = 0,
            GroupChat = 2
        }

        /// <summary>
        /// Raw ZCONTENTTYPE values. 0 means a plain text message and is excluded from every
        /// attachment query.
        /// </summary>
        enum AttachmentType
        {
            Text = 0,
            Image = 1,
            Video = 2,
            Audio = 3,
            CallHistory = 6,
            Schedule = 12,
            vCard = 13,
            File = 14,
            Location = 100
        }

        class LineAttachment
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string attachmentid;
            [Obfuscation]
            public long createTime;
            [Obfuscation]
            public AttachmentType type;

            public void Fill(BaseLineAttachmentRecord record)
            {
                record.id = id;
                record.attachmentId = attachmentid;

                // ZTIMESTAMP is read as milliseconds since 1970.
                record.createTime = record.modifiedTime = DateTimeUtils.DateTimeFrom1970M(createTime);

                switch (type)
                {
                    case AttachmentType.Text:
                        {
                            record.mediaType = MediaType.Text;
                            break;
                        }
                    case AttachmentType.Image:
                        {
                            record.mediaType = MediaType.Image;

                            record.extension = "jpg";
                            break;
                        }
                    case AttachmentType.Video:
                        {
                            record.mediaType = MediaType.Video;
                            record.extension = "mp4";
                            break;
                        }
                    case AttachmentType.Audio:
                        {
                            record.mediaType = MediaType.Audio;
                            record.extension = "mp3";
                            break;
                        }
                    case AttachmentType.CallHistory:
                        {
                            record.mediaType = MediaType.CallHistory;
                            break;
                        }
                    case AttachmentType.Schedule:
                        {
                            record.mediaType = MediaType.Schedule;
                            break;
                        }
                    case AttachmentType.vCard:
                        {
                            record.mediaType = MediaType.Contact;
                            break;
                        }
                    case AttachmentType.File:
                        {
                            record.mediaType = MediaType.Unknown;
                            break;
                        }
                    case AttachmentType.Location:
                        {
                            record.mediaType = MediaType.Geo;
                            break;
                        }
                    default:
                        {
                            record.mediaType = MediaType.Unknown;
                            break;
                        }
                }
				
                // Types with no extension set here get the bare attachment id as their file name.
                record.fileName = record.title = UnixPath.CombineExtension(attachmentid, record.extension);
                
                record.mimeType = MimeTypes.MimeTypeByExtension(record.extension);
                if (record.mediaType == MediaType.Unknown)
                {
                    // Unknown types, File included, are retried through the MIME type taken from
                    // the extension.
                    record.mediaType = MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
                }
            }

            public void Fill(BaseLineAttachmentRecord record, LineMsg msg)
            {
                this.Fill(record);

                if (msg != null && !string.IsNullOrEmpty(msg.text) && type != AttachmentType.Text)
                {
                    // Path.GetExtension keeps the leading dot, unlike the "jpg" style extensions
                    // set in Fill.
                    record.extension = Path.GetExtension(msg.text);
                }

                // This replaces the file name the one-argument Fill set. For a text message or a
                // message with no content data, the name becomes an empty string.
                record.fileName = GetAttachmentNameFromMsg(msg, record.extension);
            }

            /// <summary>
            /// Scans the binary plist's $objects list. After the string "FILE_NAME" is seen, the
            /// first item without "FILE_" in it is taken as the name, prefixed with the attachment
            /// id and "_". If none is found, or parsing fails, the name is the id plus the
            /// extension.
            /// </summary>
            private string GetAttachmentNameFromMsg(LineMsg msg, string extension)
            {
                string name = string.Empty;
                if (msg != null && msg.type != (int)AttachmentType.Text && msg.contentdata != null)
                {
                    try
                    {
                        Serialization.NSArray objects = Serialization.NSDictionary.FromData(msg.contentdata, Serialization.NSPropertyListFormat.Binary).TryGetArray("$objects", new Serialization.NSArray());

                        if(objects.Count > 0)
                        {
                            bool fileNameKeySeen = false;
                            foreach (object obj in objects)
                            {
                                if (obj is string && obj.ToString().Equals("FILE_NAME", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    fileNameKeySeen = true;
                                }

                                if (fileNameKeySeen && !obj.ToString().ToUpper().Contains("FILE_"))
                                {
                                    name = msg.attachmentid + "_" + obj.ToString();
                                    break;
                                }
                            }
                        }

                        if(string.IsNullOrEmpty(name))
                        {
                            name = msg.attachmentid + extension;
                        }
                    }
                    catch
                    {
                        name = msg.attachmentid + extension;
                    }
                }
                return name;
            }
        }

        class LineChatEx
        {
            [Obfuscation]
            public string chatname;
            [Obfuscation]
            public DateTime createTime;
        }

        class LineChat
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public LineChatType type;
            [Obfuscation]
            public int unread;
            [Obfuscation]
            public string lastmsg;
            [Obfuscation]
            public DateTime createTime;
            [Obfuscation]
            public DateTime modifyTime;
            [Obfuscation]
            public string chatname;
            [Obfuscation]
            public string mid;

            public void Fill(BaseLineChatRecord record, LineDB db)
            {
                record.id = this.id;
                switch (type)
                {
                    case LineChatType.Chat:
                        {
                            record.chatType = SmsChatType.Single;
                            break;
                        }
                    case LineChatType.GroupChat:
                        {
                            record.chatType = SmsChatType.Group;
                            break;
                        }
                    default :
                        {
                            break;
                        }
                }
                record.unreadcount = this.unread;
                record.time = this.modifyTime;
                record.chatName = this.chatname;
                record.mid = this.mid;
                record.snippet = this.lastmsg;


                LineChatEx exInfo;
                if (this.type == LineChatType.Chat)
                {
                    // Single chats take their name from ZUSER and group chats from ZGROUP, both
                    // keyed by the chat mid. Any type other than single is looked up as a group.
                    exInfo = db.helper.ExecuteDataItem<LineChatEx>(LineSql.selectLineSingleChatName,
                        new SQLiteParameter("@mid", this.mid));
                }
                else
                {
                    exInfo = db.helper.ExecuteDataItem<LineChatEx>(LineSql.selectLineGroupChatName,
                        new SQLiteParameter("@mid", this.mid));
                }

                if (exInfo != null)
                {
                    // A found row replaces the chat name, even when that name is null. For groups
                    // the time switches from last update to creation time.
                    record.chatName = exInfo.chatname;
                    if (type != LineChatType.Chat)
                    {
                        record.time = exInfo.createTime;
                    }
                }
            }
        }

        class LineMsg
        {
            [Obfuscation]
            public Int32 id;
            [Obfuscation]
            public int type;
            [Obfuscation]
            public int readcount;
            [Obfuscation]
            public int status;
            [Obfuscation]
            public long createTime;
            [Obfuscation]
            public double latitude;
            [Obfuscation]
            public double longitude;
            [Obfuscation]
            public string msgtype;
            [Obfuscation]
            public string text;            
            [Obfuscation]
            public byte[] contentdata;
            [Obfuscation]
            public string number;
            [Obfuscation]
            public string contactName;
            [Obfuscation]
            public string attachmentid;
            
            public void Fill(BaseLineMessageRecord record)
            {
                record.id = this.id;
                record.number = this.number;
                record.latitude = this.latitude;
                record.text = this.text;
                record.longitude = this.longitude;
                record.contactName = this.contactName;
                record.attachmentid = this.attachmentid;
                record.readcount = this.readcount;
                record.status = this.status;

                record.time = DateTimeUtils.DateTimeFrom1970M(createTime);

                // A message with no sender id (the owner's own, which has no ZUSER row) counts as
                // outgoing, and ZSENDSTATUS 1 marks it as not sent. Any other counts as received.
                if(string.IsNullOrEmpty(record.number))
                {
                    if(record.status == 1)
                    {
                        record.sendstate = SmsSendState.NoSuccessed;
                    }
                    else
                    {
                        record.sendstate = SmsSendState.Successed;
                    }
                }
                else
                {
                    record.sendstate = SmsSendState.Received;
                }

                if (type == (int)AttachmentType.Text)
                {
                    record.isAttachment = false;
                }
                else
                {
                    record.isAttachment = true;
                }
            }
        }
    }
}
