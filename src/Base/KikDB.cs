using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using System.Data.SQLite;
using ZALRELIN.Common.Data;
using System.IO;
using System.Reflection;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    public class KikDB : IKikDB
    {
        static class KikSql
        {
            public const string selectKikSign = @"select Z_ENT as id from Z_PRIMARYKEY where Z_NAME = @name";
            /// <summary>
            /// Core Data names a many-to-many join table after entity numbers. If KikChat has Z_ENT
            /// 9 and KikMessage has 11, this formats to Z_9MESSAGES, with columns Z_9CHAT and
            /// Z_11MESSAGES. Format it only after InitPrimarykey has filled both numbers.
            /// </summary>
            public const string selectChatMsgIds = @"select Z_{0}MESSAGES as id from Z_{1}MESSAGES where Z_{1}CHAT = @chatid";
            /// <summary>
            /// The aliases must match the KikChat field names, because rows are mapped to fields by
            /// column name. Timestamps are cast to double because they hold fractional seconds
            /// since 2001. The second "contactid" alias carries the JID, which Fill and the icon
            /// lookup rely on.
            /// </summary>
            public const string selectKikChats = @"select a.Z_PK as id, a.ZFLAGS as flags, a.ZLASTMESSAGE as lastmsgid, a.ZUSER as contactid,  cast(a.ZDATEUPDATED as double) as modifyTime, b.ZJID as contactid, b.ZDISPLAYNAME as chatname, c.[ZBODY] as lastmsg  from ZKIKCHAT as a left join ZKIKUSER as b on a.ZUSER = b.Z_PK left join ZKIKMESSAGE as c on a.[ZLASTMESSAGE] = c.Z_PK order by a.ZDATEUPDATED desc";
            /// <summary>
            /// {0} is the chat entity number and {1} the message entity number, in that order.
            /// Swapping them names a table or column that does not exist.
            /// </summary>
            public const string selectKikMsgFromChatId = @"select a.Z_PK as id, a.ZINTERNALID as internalid, a.ZSTATE as state, a.ZSYSTEMSTATE as systemstate, a.ZTYPE as type, a.ZUSER as userid, cast(a.ZRECEIVEDTIMESTAMP as double) as recvTime, cast(a.ZTIMESTAMP as double) as createTime, a.ZBODY as text, a.ZSTANZAID as uid, c.ZJID as contactid, c.ZDISPLAYNAME as contactname from ZKIKMESSAGE as a left join ZKIKUSER as c on a.ZUSER = c.Z_PK left join Z_{0}MESSAGES as d on a.[Z_PK] = d.Z_{1}MESSAGES where d.Z_{0}CHAT = @id order by a.ZRECEIVEDTIMESTAMP";
            public const string selectContactFromContactId = @"select Z_PK as id, ZJID as number, ZDISPLAYNAME as name from ZKIKUSER where ZJID = @contactid";
            /// <summary>
            /// ZGROUPPERMISSIONS is aliased to "members" so it maps onto the byte[] field of
            /// KikChatMember. It holds an NSKeyedArchiver blob decoded in GetThreads.
            /// </summary>
            public const string selectChatMembersFromContactId = @"select Z_PK as id, ZDISPLAYNAME as name, ZJID as number, ZGROUPPERMISSIONS as members from ZKIKUSER where ZJID = @contactid";
            public const string selectChatMembers = @"select m.Z_{0}ADMINS as id, u.ZJID as number, u.ZDISPLAYNAME as name from Z_{0}ADMINSINVERSE as m left join ZKIKCHAT as c on c.ZUSER = m.Z_{0}ADMINSINVERSE left join ZKIKUSER as u on m.Z_{0}ADMINS = u.Z_PK union  select m.Z_{0}MEMBERS as id, u.ZJID as number, u.ZDISPLAYNAME as name from Z_{0}MEMBERS as m left join ZKIKCHAT as c on c.ZUSER = m.Z_{0}MEMBERSINVERSE left join ZKIKUSER as u on m.Z_{0}MEMBERS = u.Z_PK";
            public const string selectKikContacts = "select Z_PK as id, ZFLAGS as flags, ZEXTRA as extraid, ZDISPLAYNAME as displayname, ZDISPLAYNAMEASCII as nameascii, \n                                                   ZEMAIL as email, ZFIRSTNAME as firstname, ZLASTNAME as lastname, ZJID as contactJID, ZPPURL as url, \n                                                   ZUSERNAME as username from ZKIKUSER";
            public const string selectKikMsgAttachmentFromMsgId = "select Z_PK as id, ZMESSAGE as msgid, ZFLAGS as flags, ZRETRYCOUNT as retrycount, ZSTATE as state, ZTYPE as type,\n                                                        cast(ZTIMESTAMP as double) as createtime, ZCONTENT as filename\n                                                        from ZKIKATTACHMENT where ZMESSAGE = @msgid";
            public const string selectKikMsgAttachment = "select Z_PK as id, ZMESSAGE as msgid, ZFLAGS as flags, ZRETRYCOUNT as retrycount, ZSTATE as state, ZTYPE as type,\n                                                        cast(ZTIMESTAMP as double) as createtime, ZCONTENT as filename\n                                                        from ZKIKATTACHMENT";
            public const string selectKikMsgAttachmentIds = @"select Z_PK as id from ZKIKATTACHMENT where ZMESSAGE = @msgid";
            public const string deletedKikChat = @"delete from ZKIKCHAT where Z_PK = @chatid";
            public const string deletedKikChatExtra = @"delete from ZKIKCHATEXTRA where ZCHAT = @chatid";
            public const string deletedKikMsg = @"delete from ZKIKMESSAGE where Z_PK = @msgid";
            public const string deletedKikMsgExtra = @"delete from ZKIKMESSAGEEXTRA where ZMESSAGE = @msgid";
            public const string deletedKikAttachment = @"delete from ZKIKATTACHMENT where Z_PK = @attachid";
            public const string deletedKikAttachmentExtra = @"delete from ZKIKATTACHMENTEXTRA where ZATTACHMENT = @attachid";
            public const string deletedKikChatMsg = @"delete from Z_{0}MESSAGES where Z_{0}CHAT = @chatid";
            public const string clearKikChat = @"delete from ZKIKCHAT";
            public const string clearKikChatExtra = @"delete from ZKIKCHATEXTRA";
            public const string clearKikMsg = @"delete from ZKIKMESSAGE";
            public const string clearKikMsgExtra = @"delete from ZKIKMESSAGEEXTRA";
            public const string clearKikAttachment = @"delete from ZKIKATTACHMENT";
            public const string clearKikAttachmentExtra = @"delete from ZKIKATTACHMENTEXTRA";
            public const string clearKikPublicGroups = @"delete from ZKIKPUBLICGROUPS";
            public const string clearKikAttribution = @"delete from ZKIKATTRIBUTION";
            public const string clearKikChatMsg = @"delete from Z_{0}MESSAGES";
            /// <summary>
            /// Setting Z_MAX to 0 makes Core Data hand out ids from 1 again for that entity after
            /// its table has been emptied.
            /// </summary>
            public const string updatePrimarykey = @"update Z_PRIMARYKEY set  Z_MAX = 0 where Z_NAME = @name";
        }

        class KikChat
        {
            [Obfuscation(Exclude = true)]
            public int id;

            [Obfuscation(Exclude = true)]
            public int flags;

            [Obfuscation(Exclude = true)]
            public int lastmsgid;

            [Obfuscation(Exclude = true)]
            public int userid;

            [Obfuscation(Exclude = true)]
            public double modifyTime;

            [Obfuscation(Exclude = true)]
            public string chatname;

            [Obfuscation(Exclude = true)]
            public string contactid;

            [Obfuscation(Exclude = true)]
            public string lastmsg;

            public void Fill(BaseKikChatRecord record)
            {
                record.id = this.id;
                record.flag = this.flags;
                record.lastmsgid = this.lastmsgid;
                // ZDATEUPDATED counts seconds from 2001-01-01 UTC. For example, 0.0 becomes
                // 2001-01-01 00:00 and 86400.0 becomes 2001-01-02.
                record.time = DateTimeUtils.DateTimeFrom2001(modifyTime, DateTimeKind.Utc);
                record.chatName = chatname;
                // The chat's own JID always goes first in numberInfos, even when null. Member
                // entries added in GetThreads follow it.
                record.numberInfos.Add(this.contactid);
                // A JID ending in "@groups.kik.com", compared case-insensitively, marks a group
                // chat. Anything else, including a null or empty JID, is treated as a one-to-one
                // chat.
                if (!string.IsNullOrEmpty(this.contactid) && this.contactid.ToLower().EndsWith("@groups.kik.com"))
                {
                    record.chatType = SmsChatType.groupMessage;
                }
                else
                {
                    record.chatType = SmsChatType.chatMessage;
                }
                record.snippet = this.lastmsg;
            }
        }

        class KikContact
        {
            [Obfuscation(Exclude = true)]
            public int id;

            [Obfuscation(Exclude = true)]
            public int flags;

            [Obfuscation(Exclude = true)]
            public int extraid;

            [Obfuscation(Exclude = true)]
            public string displayname;

            [Obfuscation(Exclude = true)]
            public string nameascii;

            [Obfuscation(Exclude = true)]
            public string firstname;

            [Obfuscation(Exclude = true)]
            public string lastname;

            [Obfuscation(Exclude = true)]
            public string email;

            [Obfuscation(Exclude = true)]
            public string contactJID;

            [Obfuscation(Exclude = true)]
            public string url;

            [Obfuscation(Exclude = true)]
            public string username;
        }

        enum KikMsgType
        {
            Sent = 1,
            Recv = 2,
            SystemTip = 3,
            SystemTip4 = 4,
            SystemTip5 = 5,
        }

        class KikMsg
        {
            [Obfuscation(Exclude = true)]
            public int id;

            [Obfuscation(Exclude = true)]
            public int internalid;

            [Obfuscation(Exclude = true)]
            public int state;

            [Obfuscation(Exclude = true)]
            public int systemstate;

            [Obfuscation(Exclude = true)]
            public KikMsgType type;

            [Obfuscation(Exclude = true)]
            public int userid;

            [Obfuscation(Exclude = true)]
            public double recvTime;

            [Obfuscation(Exclude = true)]
            public double createTime;

            [Obfuscation(Exclude = true)]
            public string text;

            [Obfuscation(Exclude = true)]
            public string uid;

            [Obfuscation(Exclude = true)]
            public string contactname;

            [Obfuscation(Exclude = true)]
            public string contactid;

            public void Fill(BaseKikMessageRecord record)
            {
                record.id = id;
                record.status = state;
                record.systemstate = systemstate;
                record.time = DateTimeUtils.DateTimeFrom2001(createTime, DateTimeKind.Utc);
                record.recvtime = DateTimeUtils.DateTimeFrom2001(recvTime, DateTimeKind.Utc);
                record.text = text;
                record.uid = uid;
                record.contactName = contactname;
                record.number = contactid;
                // Type values outside 1 to 5 leave msgType and sendstate at their defaults here.
                // Only the systemstate block below sets them then.
                switch (type)
                {
                    case KikMsgType.SystemTip:
                    case KikMsgType.SystemTip4:
                    case KikMsgType.SystemTip5:
                        {
                            record.msgType = MsgType.systemMsg;
                            record.sendstate = SmsSendState.received;
                        }
                        break;
                    case KikMsgType.Sent:
                        {
                            record.sendstate = SmsSendState.sent;
                        }
                        break;
                    case KikMsgType.Recv:
                        {
                            record.sendstate = SmsSendState.received;
                        }
                        break;
                }
                // This block runs after the switch and overrides its send state. A nonzero
                // systemstate always means received. With systemstate 0, a state of 0 turns the
                // message into a system message and keeps whatever send state the switch chose.
                // Any other state means sent.
                if (systemstate == 0)
                {
                    if (state == 0)
                    {
                        record.msgType = MsgType.systemMsg;
                        return;
                    }
                    else
                    {
                        record.sendstate = SmsSendState.sent;
                    }
                }
                else
                {
                    record.sendstate = SmsSendState.received;
                }
            }
        }

        class KikAttachment
        {
            [Obfuscation(Exclude = true)]
            public int id;

            [Obfuscation(Exclude = true)]
            public int msgid;

            [Obfuscation(Exclude = true)]
            public int flags;

            [Obfuscation(Exclude = true)]
            public int retrycount;

            [Obfuscation(Exclude = true)]
            public int state;

            [Obfuscation(Exclude = true)]
            public int type;

            [Obfuscation(Exclude = true)]
            public double createtime;

            [Obfuscation(Exclude = true)]
            public string filename;

            public void Fill(BaseKikMsgAttachmentRecord record)
            {
                record.id = id;
                record.fileName = filename;
                // Attachments carry a single timestamp, so creation and modification time share
                // it. ParseAttachmentInfo may later replace name, type and size but not these
                // times.
                record.createTime = record.modifiedTime = DateTimeUtils.DateTimeFrom2001(createtime, DateTimeKind.Utc);
                record.extension = UnixPath.GetExtensionWithoutDot(filename);
                record.title = filename;
                record.mimeType = MimeTypes.MimeTypeByExtension(record.extension);
                record.mediaType = MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
            }
        }

        class KikChatMember
        {
            [Obfuscation(Exclude = true)]
            public int id;

            [Obfuscation(Exclude = true)]
            public string number;

            [Obfuscation(Exclude = true)]
            public string name;

            [Obfuscation(Exclude = true)]
            public byte[] members;
        }

        class KikId
        {
            [Obfuscation(Exclude = true)]
            public int id;
        }

        private IIOSBackupStorage backupInfo;
        private SQLiteTransaction transaction;
        private KikAccountRecord account = new KikAccountRecord();
        private SqliteHelper helper;
        private int chatSign = 0;
        private int msgSign = 0;
        private string dbPath;
        private string accountKey;
        private bool needCheckCreateDB;
        /// <summary>
        /// These are backup file ids of the two preference plists. They are looked up through
        /// backupInfo, so they only apply to the backup-based constructor.
        /// </summary>
        private const string GroupKikPlistFileId = "43b56e105817676afa778cf3bf17bb611d02c728";
        private const string KikPlistFileId = "2210c77048cee3a939ad5f281f4754e7caafea9e";
        private const string KikDBName = "kik.sqlite";

        /// <summary>
        /// Opens a database file directly. backupInfo stays null, so accountKey is never set, and
        /// chat icons and attachment file paths are skipped.
        /// </summary>
        public KikDB(string dbPath, bool needCheckCreateDB)
        {
            this.dbPath = dbPath;
            this.needCheckCreateDB = needCheckCreateDB;
            helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.Default);
        }

        /// <summary>
        /// The database path is resolved from the backup's plists before the helper is created. If
        /// no account is found, the path comes from an empty file id.
        /// </summary>
        public KikDB(IIOSBackupStorage backupInfo, bool needCreateDB)
        {
            this.backupInfo = backupInfo;
            this.dbPath = GetKikDBFullPath();
            this.needCheckCreateDB = needCreateDB;
            helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.Default);
        }

        public void Dispose()
        {
            helper.Dispose();
        }

        public string GetKikDBFileId()
        {
            // The group plist holds per-account keys. The app plist names the last signed-in user.
            var groupPlistPath = backupInfo.GetBackupFilePath(GroupKikPlistFileId);
            var userPlistPath = backupInfo.GetBackupFilePath(KikPlistFileId);
            if (GetKikAccount(groupPlistPath, userPlistPath))
            {
                var domain = "AppDomainGroup-group.com.kik.chat";
                // The database lives under a folder named by accountKey, so accountKey must be set
                // before this path is built.
                var path = UnixPath.Combine("cores", "private", accountKey, KikDBName);
                return backupInfo.GetBackupFileId(domain, path);
            }
            else
            {
                // With no matching account the id is empty, and callers get whatever path the
                // backup gives for an empty id.
                return string.Empty;
            }
        }

        public string GetKikDBFullPath()
        {
            return backupInfo.GetBackupFilePath(GetKikDBFileId());
        }

        /// <summary>
        /// Fills the account fields and accountKey from the two plists. It returns false, leaving
        /// accountKey empty, when the username is missing, the plist cannot be read, or no key
        /// ending in ":username" yields a prefix.
        /// </summary>
        private bool GetKikAccount(string groupkikplist, string kikplist)
        {
            var ret = false;
            accountKey = string.Empty;
            var username = GetLastUsedUsername(kikplist);
            if (!string.IsNullOrEmpty(username))
            {
                account.userName = username;
                var root = NSDictionary.FromFile(groupkikplist);
                if (null != root)
                {
                    var key = string.Empty;
                    if (root.TryFindKey(username, out key))
                    {
                        // A key such as "<prefix>:username" gives "<prefix>". That prefix both
                        // names the private data folder and prefixes the other account keys read
                        // below.
                        accountKey = key.RemoveEnd(":username");
                        if (!string.IsNullOrEmpty(accountKey))
                        {
                            account.email = root.TryGetString(accountKey + ":email");
                            account.phoneNumber = root.TryGetString(accountKey + ":phoneNumber");
                            account.firstName = root.TryGetString(accountKey + ":firstName");
                            account.lastName = root.TryGetString(accountKey + ":lastName");
                            // A missing loginTime defaults to 0.0, which gives 1970-01-01. Unlike
                            // the database times, loginTime counts from 1970.
                            var t = root.TryGetValue(accountKey + ":loginTime", 0.0);
                            account.loginTime = DateTimeUtils.DateTimeFrom1970(t);
                            ret = true;
                        }
                    }
                }
            }
            return ret;
        }

        public KikAccountRecord GetAccount()
        {
            return this.account;
        }

        static string GetLastUsedUsername(string filepath)
        {
            var username = string.Empty;
            if (File.Exists(filepath))
            {
                var root = NSDictionary.FromFile(filepath);
                if (null != root)
                {
                    username = root.TryGetString("lastUsedUsername");
                }
            }
            return username;
        }

        public bool Exists
        {
            get
            {
                return File.Exists(dbPath);
            }
        }

        public string DBPath
        {
            get
            {
                return dbPath;
            }
        }

        public int GetChatCount()
        {
            return helper.ExecuteIntScalar("select count(*) from ZKIKCHAT", null);
        }

        /// <summary>
        /// Counts only messages that have a row in the chat-message join table for this chat.
        /// </summary>
        public int GetChatMsgCount(int chatid)
        {
            InitPrimarykey();
            return helper.ExecuteIntScalar(string.Format(@"select count(*) from ZKIKMESSAGE as a left join Z_{0}MESSAGES as d on a.[Z_PK] = d.Z_{1}MESSAGES where d.Z_{0}CHAT = @id", chatSign, msgSign), new SQLiteParameter("@id", chatid));
        }

        public int GetMsgCount()
        {
            // Messages with a null body, such as attachment-only or some system rows, are left out
            // of this count.
            return helper.ExecuteIntScalar(@"select count(*) from ZKIKMESSAGE where ZBODY is not null");
        }

        public IEnumerable<BaseKikChatRecord> GetThreads()
        {
            // Schemas older than version 50 are not read at all, and the enumeration ends empty.
            // The "Line" text in the log message has no effect on the check.
            var version = helper.ExecuteIntScalar("PRAGMA schema_version");
            Loger.WriteLine("Line db version is: " + version, LogLevel.All);
            if (version < 50)
            {
                Loger.WriteLine("Kik App version is lower", LogLevel.Warning);
                yield break;
            }
            // This is a lazy iterator. The reader and its connection stay in use until the caller
            // finishes or disposes the enumeration.
            using (var reader = helper.ExecuteDataReader<KikChat>(KikSql.selectKikChats))
            {
                foreach (var item in reader)
                {
                    var record = new BaseKikChatRecord();
                    item.Fill(record);
                    if (backupInfo != null)
                    {
                        // Icons are looked up by JID as "thumb_<jid>" inside the account's profpix
                        // folder. The path is built even when no such file exists.
                        var path = UnixPath.Combine("cores", "private", accountKey, "profpix", "thumb_" + item.contactid);
                        record.chatIcon = new BaseThumbnailImage(backupInfo.GetBackupFilePath("AppDomainGroup-group.com.kik.chat", path), null);
                    }
                    // Members are stored on the chat's own user row as an archived dictionary
                    // keyed by member JID. Only the keys are used.
                    var member = helper.ExecuteDataItem<KikChatMember>(KikSql.selectChatMembersFromContactId, new SQLiteParameter("@contactid", item.contactid));
                    if (member != null && member.members != null)
                    {
                        var root = NSKeyedArchiver.FromData(member.members).DecodeObject<NSDictionary>("root");
                        if (null != root)
                        {
                            if (root.Count > 0)
                            {
                                foreach (var key in root.Keys)
                                {
                                    // Each key is resolved to a user row. JIDs with no ZKIKUSER
                                    // row are skipped.
                                    var memberinfo = GetMemberInfo(key);
                                    if (null != memberinfo)
                                    {
                                        var info = new MsgNumber(memberinfo.id, memberinfo.number, memberinfo.name);
                                        if (backupInfo != null)
                                        {
                                            var path = UnixPath.Combine("cores", "private", accountKey, "profpix", "thumb_" + memberinfo.number);
                                            info.HeadImage = new BaseThumbnailImage(backupInfo.GetBackupFilePath("AppDomainGroup-group.com.kik.chat", path), null);
                                        }
                                        record.numberInfos.Add(info);
                                    }
                                }
                            }
                        }
                    }
                    yield return record;
                }
            }
        }

        KikChatMember GetMemberInfo(string contactid)
        {
            return helper.ExecuteDataItem<KikChatMember>(KikSql.selectContactFromContactId, new SQLiteParameter("@contactid", contactid));
        }

        public IEnumerable<BaseKikMessageRecord> GetItems(IKikThread thread)
        {
            // The query text depends on the entity numbers, so they must be loaded before
            // formatting.
            InitPrimarykey();
            using (var reader = helper.ExecuteDataReader<KikMsg>(string.Format(KikSql.selectKikMsgFromChatId, chatSign, msgSign), new SQLiteParameter("@id", thread.Id)))
            {
                foreach (var item in reader)
                {
                    var record = new BaseKikMessageRecord();
                    item.Fill(record);
                    yield return record;
                }
            }
        }

        public IEnumerable<BaseKikMsgAttachmentRecord> GetAttachments(IKikMsgItem item)
        {
            // Rows come back in table order, and an id with no attachments yields nothing.
            using (var reader = helper.ExecuteDataReader<KikAttachment>(KikSql.selectKikMsgAttachmentFromMsgId, new SQLiteParameter("@msgid", item.Id)))
            {
                foreach (var row in reader)
                {
                    var record = new BaseKikMsgAttachmentRecord();
                    row.Fill(record);
                    if(backupInfo != null)
                    {
                        // The file under "attachments" holds metadata and a preview. The content
                        // itself is expected under content_manager/data_cache with the same file
                        // name. Both paths are used.
                        var path = UnixPath.Combine("cores", "private", accountKey, "attachments", row.filename);
                        ParseAttachmentInfo(record, backupInfo.GetBackupFilePath("AppDomainGroup-group.com.kik.chat", path));
                        path = UnixPath.Combine("cores", "private", accountKey, "content_manager", "data_cache", row.filename);
                        record.path = path;
                        record.localpath = backupInfo.GetBackupFilePath("AppDomainGroup-group.com.kik.chat", path);
                    }
                    yield return record;
                }
            }
        }

        public void ParseAttachmentInfo(BaseKikMsgAttachmentRecord record, string path)
        {
            ParseAttachmentInfo(record, FileProvider.FromFile(path));
        }

        /// <summary>
        /// A loaded name from the metadata overrides the table's file name and the types derived
        /// from it. Without a name, media type comes only from the app name, and the metadata's
        /// MIME type is taken as given. Nothing changes when Load fails.
        /// </summary>
        public void ParseAttachmentInfo(BaseKikMsgAttachmentRecord record, IFileProvider source)
        {
            var att = new KikAttachmentInfo(source);
            if (att.Load())
            {
                if (!string.IsNullOrEmpty(att.FileName))
                {
                    record.title = att.FileName;
                    record.fileName = att.FileName;
                    record.extension = UnixPath.GetExtensionWithoutDot(att.FileName);
                    record.mimeType = MimeTypes.MimeTypeByExtension(record.extension);
                    record.mediaType = MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
                }
                else
                {
                    switch (att.AppName)
                    {
                        case "Stickers":
                            record.mediaType = MediaType.image;
                            break;
                        case "Viral Videos":
                            record.mediaType = MediaType.video;
                            break;
                        default:
                            record.mediaType = MediaType.unknown;
                            break;
                    }
                    record.mimeType = att.MimeType;
                    if(!string.IsNullOrEmpty(att.Title))
                    {
                        record.title = att.Title;
                    }
                }
                record.fileSize = att.FileSize;
                // The size and preview always come from the metadata file when it loads, whichever
                // branch above ran.
                record.data = BaseAttachmentData.From(att.Preview);
            }
        }

        public int GetAttachmentCount()
        {
            return helper.ExecuteIntScalar("select count(*) from ZKIKATTACHMENT");
        }

        int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object currentObj)
        {
            return UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }

        int GetLastInsertRowId()
        {
            // The 64-bit row id is narrowed to int, so ids above int.MaxValue would wrap.
            return (int)helper.GetLastInsertRowId();
        }

        /// <summary>
        /// After an insert, the new row id is copied back into the item. Updates and deletes leave
        /// Id untouched.
        /// </summary>
        int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
        {
            var ret = helper.UpdateTableByDataItem(tableName, dataItem.ItemState, originalObj, currentObj);
            if (ret > 0 && dataItem.ItemState == DataItemState.New)
            {
                dataItem.Id = GetLastInsertRowId();
            }
            return ret;
        }

        int DeleteThread(IKikThread thread)
        {
            DeleteChat(thread.Id);
            return 0;
        }

        /// <summary>
        /// Only deletion is acted on here. New and changed threads return 0 without touching the
        /// database.
        /// </summary>
        public int UpdateThread(IKikThread thread)
        {
            var count = 0;
            switch (thread.ItemState)
            {
                case DataItemState.Deleted:
                    {
                        return DeleteThread(thread);
                    }
                case DataItemState.New:
                case DataItemState.Changed:
                    break;
            }
            return count;
        }

        public int UpdateItem(IKikMsgItem item)
        {
            var count = 0;
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    {
                        return DeleteMsg(item.Id);
                    }
                case DataItemState.New:
                case DataItemState.Changed:
                    break;
            }
            return count;
        }

        public int ClearAll()
        {
            ClearKik();
            return 0;
        }

        /// <summary>
        /// Opens the connection and starts a transaction. Call EndUpdate to commit, and do not call
        /// BeginUpdate twice without it in between.
        /// </summary>
        public void BeginUpdate()
        {
            helper.Open();
            transaction = helper.Connection.BeginTransaction();
        }

        public void EndUpdate()
        {
            // The field is cleared before Commit, so a failed commit that is rolled back and
            // rethrown cannot be committed or disposed a second time.
            var tempTrans = transaction;
            if (null != tempTrans)
            {
                try
                {
                    transaction = null;
                    tempTrans.Commit();
                }
                catch (Exception)
                {
                    tempTrans.Rollback();
                    throw;
                }
                finally
                {
                    tempTrans.Dispose();
                }
            }
        }

        /// <summary>
        /// A value of 0 means the entity number has not been looked up yet. If Z_PRIMARYKEY has no
        /// such row, the query runs again on every call and the formatted SQL refers to Z_0 tables.
        /// </summary>
        void InitPrimarykey()
        {
            if (chatSign == 0)
            {
                chatSign = helper.ExecuteIntScalar(KikSql.selectKikSign, new SQLiteParameter("@name", "KikChat"));
            }
            if (msgSign == 0)
            {
                msgSign = helper.ExecuteIntScalar(KikSql.selectKikSign, new SQLiteParameter("@name", "KikMessage"));
            }
        }

        IEnumerable<KikChat> GetChats()
        {
            return helper.ExecuteDataReader<KikChat>(KikSql.selectKikChats);
        }

        IEnumerable<KikContact> GetContacts()
        {
            return helper.ExecuteDataReader<KikContact>(KikSql.selectKikContacts);
        }

        List<KikId> GetChatMsgIds(int chatid)
        {
            InitPrimarykey();
            var sql = string.Format(KikSql.selectChatMsgIds, msgSign, chatSign);

            return helper.ExecuteDataList<KikId>(sql, new SQLiteParameter("@chatid", chatid));
        }

        List<KikId> GetMsgAttachmentIds(int msgid)
        {
            return helper.ExecuteDataList<KikId>(KikSql.selectKikMsgAttachmentIds, new SQLiteParameter("@msgid", msgid));
        }

        /// <summary>
        /// Each message is deleted first, together with its extra row and attachments. After that
        /// the chat and its extra row go, and then the chat's rows in the join table. The result is
        /// true whenever that last statement ran, even if no rows matched.
        /// </summary>
        bool DeleteChat(int chatid)
        {
            InitPrimarykey();
            var msgids = GetChatMsgIds(chatid);
            if (null != msgids && msgids.Count > 0)
            {
                foreach (var id in msgids)
                {
                    DeleteMsg(id.id);
                }
            }
            helper.ExecuteNonQuery(KikSql.deletedKikChat, new SQLiteParameter("@chatid", chatid));
            helper.ExecuteNonQuery(KikSql.deletedKikChatExtra, new SQLiteParameter("@chatid", chatid));
            var sql = string.Format(KikSql.deletedKikChatMsg, chatSign);
            return helper.ExecuteNonQuery(sql, new SQLiteParameter("@chatid", chatid)) >= 0;
        }

        /// <summary>
        /// The message row goes first. Attachment ids are then looked up by message id in
        /// ZKIKATTACHMENT, which is unaffected by that delete. The return value is the number of
        /// message rows removed: 0 for an unknown id, 1 otherwise.
        /// </summary>
        int DeleteMsg(int msgid)
        {
            var ret = helper.ExecuteNonQuery(KikSql.deletedKikMsg, new SQLiteParameter("@msgid", msgid));
            helper.ExecuteNonQuery(KikSql.deletedKikMsgExtra, new SQLiteParameter("@msgid", msgid));
            var attachids = GetMsgAttachmentIds(msgid);
            if (null != attachids && attachids.Count > 0)
            {
                foreach (var id in attachids)
                {
                    DeleteAttachment(id.id);
                }
            }
            return ret;
        }

        bool DeleteAttachment(int attachid)
        {
            return helper.ExecuteNonQuery(KikSql.deletedKikAttachment, new SQLiteParameter("@attachid", attachid)) >= 0;
        }

        /// <summary>
        /// The join table is emptied first, which needs the chat entity number. The remaining
        /// tables follow, so no join rows are left pointing at removed chats or messages. Running
        /// this inside BeginUpdate/EndUpdate makes all of it one commit.
        /// </summary>
        bool ClearKik()
        {
            InitPrimarykey();
            var sql = string.Format(KikSql.clearKikChatMsg, chatSign);
            helper.ExecuteNonQuery(sql);
            helper.ExecuteNonQuery(KikSql.clearKikChat);
            helper.ExecuteNonQuery(KikSql.clearKikChatExtra);
            helper.ExecuteNonQuery(KikSql.clearKikMsg);
            helper.ExecuteNonQuery(KikSql.clearKikMsgExtra);
            helper.ExecuteNonQuery(KikSql.clearKikAttachment);
            helper.ExecuteNonQuery(KikSql.clearKikAttachmentExtra);
            helper.ExecuteNonQuery(KikSql.clearKikPublicGroups);
            helper.ExecuteNonQuery(KikSql.clearKikAttribution);
            return true;
        }

        /// <summary>
        /// Resets id counters for every cleared entity so a later insert starts from 1.
        /// </summary>
        bool UpdatePrimarykey()
        {
            helper.ExecuteNonQuery(KikSql.updatePrimarykey,
                new SQLiteParameter("@name", "KikAttachment")
            );
            helper.ExecuteNonQuery(KikSql.updatePrimarykey,
                new SQLiteParameter("@name", "KikAttachmentExtra")
            );
            helper.ExecuteNonQuery(KikSql.updatePrimarykey,
                new SQLiteParameter("@name", "KikAttribution")
            );
            helper.ExecuteNonQuery(KikSql.updatePrimarykey,
                new SQLiteParameter("@name", "KikChat")
            );
            helper.ExecuteNonQuery(KikSql.updatePrimarykey,
                new SQLiteParameter("@name", "KikChatExtra")
            );
            helper.ExecuteNonQuery(KikSql.updatePrimarykey,
                new SQLiteParameter("@name", "KikMessage")
            );
            helper.ExecuteNonQuery(KikSql.updatePrimarykey,
                new SQLiteParameter("@name", "KikMessageExtra")
            );
            helper.ExecuteNonQuery(KikSql.updatePrimarykey,
                new SQLiteParameter("@name", "KikPublicGroups")
            );
            return true;
        }
    }
}
