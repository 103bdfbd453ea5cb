/*
 * Reads and writes the messaging app's chat history, kept in three SQLite databases: a message
 * database, a session database and a contact database. It can be built from explicit file paths,
 * or from a device backup, in which case the current account is read first and the database paths
 * are derived from it. GetThreads reads the session list and fills each thread with contact
 * details and the text of its newest message. GetItems and GetLastItem read the per-chat message
 * tables. UpdateThread must add a new thread before UpdateItem can insert messages into it,
 * because the thread step creates the chat's message table. Every chat's message table is named
 * "Chat_" followed by the MD5 of the chat id.
 */
namespace ZALRELIN.Device.Base
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using ZALRELIN.Common;
    using ZALRELIN.Common.Data;
    using ZALRELIN.Serialization;

    /// <summary>
    /// 微信聊天记录数据库
    /// </summary>
    public class WeChatMsgDB : IWeChatMsgDB, IDisposable
    {
        /// <summary>
        /// Filled in place by ReadCurrentAccount, and GetCurrentAccount returns this same instance,
        /// so callers see later changes to it.
        /// </summary>
        private WeChatAccountRecord account = new WeChatAccountRecord();

        #region 数据库字段
        #region 消息记录表字段
        /// <summary>
        /// One row of a chat's message table. Its field names match the column aliases in the
        /// select statements of GetItems and GetLastItem.
        /// </summary>
        private class MsgInfo
        {
            [Obfuscation(Exclude = true)]
            public int tableid;
            [Obfuscation(Exclude = true)]
            public int localid;
            [Obfuscation(Exclude = true)]
            public Int64 serverid;
            [Obfuscation(Exclude = true)]
            public Int64 createtime;
            [Obfuscation(Exclude = true)]
            public string msg;
            [Obfuscation(Exclude = true)]
            public int status;
            [Obfuscation(Exclude = true)]
            public int ImgStatus;
            [Obfuscation(Exclude = true)]
            public int type;
            [Obfuscation(Exclude = true)]
            public int des;
            public void Fill(BaseWeChatMsgRecord record, string chatid)
            {
                // Chat ids ending in "@chatroom" are groups; only in a group does the message text
                // carry the sender's id in front of the body.
                bool isGroup = chatid.EndsWith("@chatroom");
                record.tableid = this.tableid;
                record.localid = this.localid;

                // Des 0 means sent by the owner. Any other value counts as received, which mirrors
                // AddItem writing 0 for sent and 1 otherwise.
                record.sendState = des == 0 ? SmsSendState.Sent : SmsSendState.Received;

                record.body = this.msg;
                record.serverid = this.serverid;
                record.time = DateTimeUtils.DateTimeFrom1970(this.createtime);

                // The sender prefix is only split off when des is non-zero, the same case in which
                // AddItem adds it. Example: "wxid_a:\nhello" gives number "wxid_a" and body "hello".
                if (isGroup && des != 0)
                {
                    // The first colon ends the sender id. If there is no colon, or the text starts
                    // with one, the body stays the whole message and number is left unset.
                    var pos = this.msg.IndexOf(":");
                    if (pos > 0)
                    {
                        record.number = this.msg.Substring(0, pos);

                        // For "wxid_a:\nhello", pos is 6, so bodyLength is 13 - 7 = 6 and the body
                        // is "\nhello" before the newline is dropped.
                        var bodyLength = this.msg.Length - (pos + 1);
                        record.body = this.msg.Substring(pos + 1, bodyLength);
                        // The "\n" WeChat puts after the colon is dropped.
                        if (record.body.StartsWith("\n")) { record.body = record.body.Substring(1); }
                    }
                }
                else if (des != 0)
                {
                    // In a one-to-one chat, a received message's sender is the chat partner, whose
                    // id is the chat id. Sent messages leave number unset.
                    record.number = chatid;
                }

                // The message text is passed along because link and call rows need their content
                // to pick the finer type.
                record.msgType = GetMsgType(this.type, this.msg);
            }

            private MsgType GetMsgType(int type, string msg)
            {
                WeChatMsgType wechattype = (WeChatMsgType)type;
                // Only link and call rows are refined. Every other raw value is cast straight to
                // the app's type enum and then converted.
                switch (type)
                {
                case (int)WeChatMsgType.Link:
                    wechattype = GetMsgTypeByText(msg);
                    break;
                case (int)WeChatMsgType.VideoCall:
                    // An "<invitetype>0</invitetype>" tag marks a video call. Any other value, or
                    // no tag at all, makes the row an audio call.
                    if (msg.Contains("<invitetype>0</invitetype>")) { wechattype = WeChatMsgType.VideoCall; }
                    else { wechattype = WeChatMsgType.AudioCall; }
                    break;
                }

                return wechattype.ToMsgType();
            }

            /// <summary>
            /// Picks the kind of a link message by looking for fixed subtype tags in its XML text.
            /// The first match in this order wins, and a text with none of them stays a plain Link.
            /// </summary>
            private WeChatMsgType GetMsgTypeByText(string msg)
            {
                WeChatMsgType wechattype = WeChatMsgType.Link;

                // The checks are plain substring tests, so a text containing both "<type>5</type>"
                // and "<type>6</type>" becomes LinkFile because that test comes first.
                if (msg.Contains("<type>17</type>")) { wechattype = WeChatMsgType.RealtimeLocation; }
                else if (msg.Contains("<type>6</type>")) { wechattype = WeChatMsgType.LinkFile; }
                else if (msg.Contains("<type>5</type>")) { wechattype = WeChatMsgType.PublicNews; }
                else if (msg.Contains("<type>4</type>")) { wechattype = WeChatMsgType.ForwardVideo; }
                else if (msg.Contains("<type>2000</type>")) { wechattype = WeChatMsgType.TransferMoney; }
                else if (msg.Contains("<type><![CDATA[2001]]></type>")) { wechattype = WeChatMsgType.RedPack; }

                return wechattype;
            }
        }
        #endregion

        #region 聊天记录表字段
        /// <summary>
        /// One row of the SessionAbstract table, with field names matching the aliases used in
        /// GetThreads.
        /// </summary>
        private class ChatInfo
        {
            [Obfuscation(Exclude = true)]
            public string username;
            [Obfuscation(Exclude = true)]
            public Int64 lmodifytime;
            [Obfuscation(Exclude = true)]
            public int unreadcount;
            [Obfuscation(Exclude = true)]
            public string strres;
            [Obfuscation(Exclude = true)]
            public byte[] byres;

            public void Fill(BaseWeChatChatRecord record)
            {
                record.id = username;
                record.strres = strres;
                record.byres = byres;
                record.unreadcount = unreadcount;
                // The session time is read as a UTC epoch value. AddThread writes the same column
                // from ToEpoch1970.
                record.time = DateTimeUtils.DateTimeFromEpoch(lmodifytime, DateTimeKind.Utc);
            }
        }
        #endregion
        #endregion

        #region Data

        /// <summary>
        /// In the path constructor these come straight from the caller. In the backup constructor
        /// they are resolved by ParseCurrentAccount, and accountimagepath is only set there.
        /// </summary>
        private string msgPath;
        private string chatPath;
        private string contactPath;
        private string accountdir;
        private string accountimagepath;

        /// <summary>
        /// Both helpers are opened in WAL journal mode with Unix-epoch UTC dates. backupInfo stays
        /// null in the path constructor, so attachments then get no local file paths.
        /// </summary>
        private SqliteHelper msghelper;
        private SqliteHelper chathelper;
        private WeChatContactDB contactDB;
        private IIOSBackupStorage backupInfo;
        #endregion

        #region Sql
        /// <summary>
        /// {0} is replaced by the "Chat_" table name. MesLocalID is AUTOINCREMENT, so inserts leave
        /// it to SQLite and the local id is assigned by the database.
        /// </summary>
        private const string CreateChatMsgTable = "CREATE TABLE {0}(TableVer INTEGER DEFAULT 1,MesLocalID INTEGER PRIMARY KEY AUTOINCREMENT,MesSvrID INTEGER DEFAULT 0,CreateTime INTEGER DEFAULT 0,Message TEXT,Status INTEGER DEFAULT 0,ImgStatus INTEGER DEFAULT 0,Type INTEGER,Des INTEGER)";
        /// <summary>
        /// MesLocalID is left out of the column list, so each insert receives the next local id.
        /// </summary>
        private const string InsertChatMsg = "insert into {0}(TableVer, MesSvrID, CreateTime, Message, Status, ImgStatus, Type, Des)  values(@tablever, @svrid, @createtime, @msg, @status, @imgstatus, @type, @des)";
        #endregion

        #region Constructor
        /// <summary>
        /// Uses the given paths as they are. No account is read here, so GetCurrentAccount returns
        /// the empty default record.
        /// </summary>
        public WeChatMsgDB(string dbmsgpath, string chatdbpath, string contactPath, string accountdir, bool needCheckCreateDB)
        {
            this.msgPath = dbmsgpath;
            this.chatPath = chatdbpath;
            this.contactPath = contactPath;
            this.accountdir = accountdir;

            this.msghelper = new SqliteHelper(msgPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            this.chathelper = new SqliteHelper(chatPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            this.contactDB = new WeChatContactDB(contactPath, needCheckCreateDB);
        }

        /// <summary>
        /// Resolves all paths from the backup. backupInfo must be set before ParseCurrentAccount
        /// runs, because ReadCurrentAccount reads from it.
        /// </summary>
        public WeChatMsgDB(IIOSBackupStorage backupInfo, bool needCheckCreateDB)
        {
            this.backupInfo = backupInfo;

            // This runs before the helpers are created, because they are opened on the paths it
            // resolves.
            this.ParseCurrentAccount();

            this.msghelper = new SqliteHelper(msgPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            this.chathelper = new SqliteHelper(chatPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            this.contactDB = new WeChatContactDB(contactPath, needCheckCreateDB);
        }
        #endregion

        #region IDisposable 成员
        /// <summary>
        /// Releases the message helper, then the session helper, then the contact database.
        /// </summary>
        public void Dispose()
        {
            this.msghelper.Dispose();
            this.chathelper.Dispose();
            this.contactDB.Dispose();
        }
        #endregion

        /// <summary>
        /// Returns true only when an account id was found and a backup is present. Otherwise every
        /// path stays unset. The constructor does not check the return value.
        /// </summary>
        private bool ParseCurrentAccount()
        {
            bool result = false;

            this.account = this.ReadCurrentAccount();
            var wechatid = this.account.id;

            if (!string.IsNullOrEmpty(wechatid) && this.backupInfo != null)
            {
                result = true;
                // The account folder inside the backup is the MD5 of the account id. The same
                // value is later used to build attachment paths.
                this.accountdir = HashHelper.ComputeMD5(wechatid, Encoding.UTF8, false);
                this.msgPath = IIOSBackupStorageHelper.GetBackupFilePath(this.backupInfo, "AppDomain-com.tencent.xin", string.Format("Documents/{0}/DB/MM.sqlite", this.accountdir));
                this.contactPath = IIOSBackupStorageHelper.GetBackupFilePath(this.backupInfo, "AppDomain-com.tencent.xin", string.Format("Documents/{0}/DB/WCDB_Contact.sqlite", this.accountdir));
                this.chatPath = IIOSBackupStorageHelper.GetBackupFilePath(this.backupInfo, "AppDomain-com.tencent.xin", string.Format("Documents/{0}/session/session.db", this.accountdir));
                this.accountimagepath = IIOSBackupStorageHelper.GetBackupFilePath(this.backupInfo, "AppDomainGroup-group.com.tencent.xin", string.Format("share/{0}/session/headImg/{0}.pic", this.accountdir));
            }
            return result;
        }

        private WeChatAccountRecord ReadCurrentAccount()
        {
            // Looks up a fixed backup file entry. When that file is absent, the account record is
            // returned unchanged with its default fields.
            var localinfofilepath = this.backupInfo.GetBackupFilePath("4cdbfaba117c3a12ae120d4cb37b969f50299c56");
            if (File.Exists(localinfofilepath))
            {
                // The file is a keyed archive, and its "root" object is decoded as CLocalInfo.
                var localinfo = NSCoderHelper.DecodeObject<CLocalInfo>(NSKeyedArchiver.FromFile(localinfofilepath), "root");
                if (localinfo != null)
                {
                    this.account.id = localinfo.CurUsrName;
                    if (string.IsNullOrEmpty(this.account.id))
                    {
                        // When there is no current user name, the last user name stands in for it.
                        this.account.id = localinfo.LastUserName;
                    }
                    this.account.number = localinfo.LastPhoneNumber;
                    this.account.name = localinfo.LastNickName;
                }
            }
            return this.account;
        }

        #region IWeChatMsgDB 成员

        public string ThreadDBPath
        {
            get { return this.chatPath; }
        }

        public string ContactPath
        {
            get { return this.contactPath; }
        }

        public string MsgDBPath
        {
            get { return this.msgPath; }
        }

        public string AccountHeadImage
        {
            get { return this.accountimagepath; }
        }

        public bool Exists
        {
            // True only when all three database files exist on disk.
            get { return (File.Exists(this.msgPath) && File.Exists(this.chatPath) && File.Exists(this.contactPath)); }
        }

        public void Commit()
        { }

        public int GetMaxLocalId(string chatid)
        {
            // The table name is derived from the chat id the same way as in GetItems, AddThread
            // and AddItem.
            var tableName = string.Format("Chat_{0}", HashHelper.ComputeMD5(chatid, Encoding.UTF8, false));

            var sql = "select MAX(MesLocalID) from " + tableName;

            return this.msghelper.ExecuteIntScalar(sql);
        }

        public int GetMsgCount()
        {
            int result = 0;
            // Counts messages across sessions, leaving out "weixin", "newsapp" and names starting
            // with "gh_". The escape makes "_" literal; without it "_" would match any single
            // character, so "ghXabc" would also be skipped.
            var sqlusername = "select UsrName from SessionAbstract " +
            " where UsrName != 'weixin' and UsrName != 'newsapp' and UsrName not like 'gh\\_%' escape '\\'";
            foreach (var username in this.chathelper.ExecuteList<string>(sqlusername))
            {
                result += GetChatMsgCount(username);
            }
            return result;
        }

        public int GetChatCount()
        {
            return this.chathelper.ExecuteIntScalar("select count(*) from SessionAbstract " +
            " where UsrName != 'weixin'and UsrName != 'newsapp' and UsrName not like 'gh\\_%' escape '\\'");
        }

        public int GetChatMsgCount(string chatId)
        {
            // The system account, compared case-insensitively, and "gh_" ids report 0 without
            // querying. Any other id must have an existing Chat_ table.
            if (chatId.Equals("weixin", StringComparison.OrdinalIgnoreCase) || chatId.StartsWith("gh_"))
            { // 微信记录跳过
            }
            else
            {
                // For example, chat id "a@chatroom" is counted in the table "Chat_" plus the MD5
                // of that string.
                var tableName = string.Format("Chat_{0}", HashHelper.ComputeMD5(chatId, Encoding.UTF8, false));
                return this.msghelper.ExecuteIntScalar("select count(*) from " + tableName);
            }
            return 0;
        }

        public WeChatAccountRecord GetCurrentAccount()
        {
            return this.account;
        }

        public IEnumerable<BaseWeChatMsgRecord> GetItems(IWeChatThread thread)
        {
            var chatusrname = thread.Id;
            var tableName = string.Format("Chat_{0}", HashHelper.ComputeMD5(chatusrname, Encoding.UTF8, false));
            var sql = "select TableVer as tableid, MesLocalID as localid, MesSvrID as serverid, CreateTime as createtime, Message as msg, Status as status, ImgStatus as imgstatus, Type as type, Des as des from " + tableName;
            // Each row is mapped onto a MsgInfo and then copied into a record by Fill. The chat id
            // is passed along so group sender prefixes can be split off.
            return this.msghelper.ExecuteDataParser<MsgInfo, BaseWeChatMsgRecord>(
                    (info, record) => { info.Fill(record, chatusrname); }, sql);
        }

        public IEnumerable<BaseWeChatChatRecord> GetThreads()
        {
            const string sql = "select UsrName as username, CreateTime as lmodifytime, unreadcount, ConStrRes1 as strres, ConStrRes2 as byres from SessionAbstract";
            // The iterator is lazy. The session reader stays open while the caller enumerates, and
            // each yielded chat runs its own contact and last-message queries on the other
            // helpers.
            using (var session = this.chathelper.ExecuteDataReader<ChatInfo>(sql).GetEnumerator())
            {
                while (session.MoveNext())
                {
                    var chatInfo = session.Current;

                    if (string.Equals(chatInfo.username, "weixin", StringComparison.OrdinalIgnoreCase) // 微信不作为聊天
                      || string.Equals(chatInfo.username, "newsapp", StringComparison.OrdinalIgnoreCase) // 微信公众平台不作为聊天
                      || chatInfo.username.StartsWith("gh_")) // 公众账号跳过
                    {
                        continue;
                    }

                    var chat = new BaseWeChatChatRecord();
                    chatInfo.Fill(chat);

                    var contactInfo = this.contactDB.GetContactInfo(chatInfo.username);
                    if (contactInfo != null)
                    {
                        chat.chatName = contactInfo.name;
                        chat.chatImage = contactInfo.headimages;
                        chat.numberInfos = contactInfo.names;
                        // The loop overwrites chatIcon at every absolute URI, so the icon comes
                        // from the last usable head image in the list.
                        foreach (var temp in contactInfo.headimages)
                        {
                            Uri uri;
                            if (Uri.TryCreate(temp, UriKind.Absolute, out uri))
                            {
                                chat.chatIcon = new BaseThumbnailImage(uri);
                            }
                        }
                    }
                    // Queries the chat's message table, so a session without a Chat_ table depends
                    // on how the helper handles the missing table.
                    var lastitem = this.GetLastItem(chat);
                    if (lastitem != null)
                    {
                        chat.snippet = lastitem.body;
                    }
                    yield return chat;
                }
            }
        }

        /// <summary>
        /// Only CreateTime goes through max(); SQLite takes the other, bare columns from the row
        /// that holds that maximum, so the values all come from the newest message. An empty table
        /// yields one row of nulls.
        /// </summary>
        public BaseWeChatMsgRecord GetLastItem(BaseWeChatChatRecord threadRecord)
        {
            var chatusrname = threadRecord.id;
            var tableName = string.Format("Chat_{0}", HashHelper.ComputeMD5(chatusrname, Encoding.UTF8, false));
            var sql 
                = "select TableVer as tableid, MesLocalID as localid, MesSvrID as serverid, "
                + "max(CreateTime) as createtime, Message as msg, Status as status, "
                + "ImgStatus as imgstatus, Type as type, Des as des from " + tableName;

            // Returns at most one record, built through the same Fill as GetItems.
            return this.msghelper.ExecuteDataItem<MsgInfo, BaseWeChatMsgRecord>(
                    (info, record) => { info.Fill(record, chatusrname); }, sql);
        }

        /// <summary>
        /// Yields exactly one attachment record per message. Because the method is an iterator,
        /// none of this runs until the result is enumerated.
        /// </summary>
        public IEnumerable<BaseWeChatAttachmentRecord> GetAttachments(IWeChatMsgItem item)
        {
            BaseWeChatAttachmentRecord record = new BaseWeChatAttachmentRecord();

            var localid = item.Id;
            string filename = string.Empty;
            string thumbnail = string.Empty;
            string ext = string.Empty;
            string path = string.Empty;

            var threadHash = HashHelper.ComputeMD5(item.ThreadId, Encoding.UTF8, false);
            var msgtype = item.MsgType;

            // The message type selects the backup folder and the file suffixes. Types without a
            // file name get only a media type.
            switch (msgtype)
            {
                case MsgType.Image:
                    ext = "pic";
                    record.mediaType = MediaType.Picture;
                    record.mimeType = "image/jpeg";
                    // For local id 12 this gives "12.pic", with the thumbnail "12.pic_thum".
                    filename = localid + ".pic";
                    thumbnail = localid + ".pic_thum";
                    path = "Img";
                    break;
                case MsgType.Video:
                case MsgType.ShortVideo:
                    ext = "mp4";
                    record.mediaType = MediaType.Video;
                    record.mimeType = "video/mp4";
                    filename = localid + ".mp4";
                    thumbnail = localid + ".video_thum";
                    path = "Video";
                    break;
                case MsgType.Emoji:
                    record.mediaType = MediaType.Emoji;
                    break;
                case MsgType.Link:
                    record.mediaType = MediaType.Link;
                    filename = PathUtils.CombineExtension(localid.ToString(), ext);
                    thumbnail = localid + ".pic_thum";
                    path = "OpenData";
                    break;
                case MsgType.Card:
                    record.mediaType = MediaType.Contact;
                    break;
                case MsgType.Location:
                    record.mediaType = MediaType.Loc;
                    break;
                case MsgType.RedPack:
                    record.mediaType = MediaType.Link;
                    break;
                case MsgType.RealtimeLocation:
                    record.mediaType = MediaType.Loc;
                    break;
                default:
                    record.mimeType = MimeTypes.MimeTypeByExtension(ext);
                    break;
            }

            record.title = filename;
            record.fileName = filename;
            record.extension = ext;
            record.createTime = record.modifiedTime = item.Time;
            record.createTime = record.modifiedTime = item.Time;
            if (!string.IsNullOrEmpty(filename))
            {
                // For example, an image with local id 12 resolves to
                // Documents/<accountdir>/Img/<chat hash>/12.pic.
                record.path = UnixPath.Combine("Documents", this.accountdir, path, threadHash, filename);
            }
            if (!string.IsNullOrEmpty(thumbnail))
            {
                record.previewPath = UnixPath.Combine("Documents", this.accountdir, path, threadHash, thumbnail);
            }

            if (this.backupInfo != null)
            {
                // Maps the relative app path to the file stored in the backup under the app's
                // domain.
                record.localpath = IIOSBackupStorageHelper.GetBackupFilePath(this.backupInfo, "AppDomain-com.tencent.xin", record.path);
                record.localthumb = IIOSBackupStorageHelper.GetBackupFilePath(this.backupInfo, "AppDomain-com.tencent.xin", record.previewPath);
            }
            yield return record;
        }

        #region 添加数据

        /// <summary>
        /// Only threads in the New state are written. Any other state returns 0 and changes
        /// nothing.
        /// </summary>
        public int UpdateThread(IWeChatThread thread)
        {
            var result = 0;
            var state = thread.ItemState;
            switch (state)
            {
                case DataItemState.New:
                    result = this.AddThread(thread);
                    break;
            }
            return result;
        }

        /// <summary>
        /// New items are inserted, while Deleted and every other state return 0 without touching
        /// the database.
        /// </summary>
        public int UpdateItem(IWeChatMsgItem item)
        {
            var result = 0;
            var state = item.ItemState;

            switch (state)
            {
                case DataItemState.New:
                    result = this.AddItem(item);
                    break;
                case DataItemState.Deleted:
                    break;
            }

            return result;
        }

        private int AddThread(IWeChatThread thread)
        {
            var result = 0;
            // Threads with no items are skipped, so an empty thread never gets a session row or a
            // message table.
            if (thread != null && thread.Items.Count > 0)
            {
                var record = (BaseWeChatChatRecord)thread.Record;
                var tableName = string.Format("Chat_{0}", HashHelper.ComputeMD5(record.id, Encoding.UTF8, false));

                // 检查聊天记录
                var sql = "select count(*) from sqlite_master where type = 'table' and name = @tablename";
                // Whether the chat's Chat_ table already exists, not the session row, decides if
                // the thread is new. When it exists, the count is returned and nothing is written.
                result = this.msghelper.ExecuteIntScalar(sql, new SQLiteParameter("@tablename", tableName));

                if (result <= 0)
                {
                    var insertsql = "insert into SessionAbstract(UsrName,CreateTime, unreadcount, ConIntRes1, ConIntRes2, ConStrRes1, ConStrRes2) values(@usrname, @createtime, @unreadcount, 0, 0, @strres, @byres)";
                    // The session row is inserted before the message table is created. Time is
                    // stored as seconds since 1970, and the two integer reserve columns are set to
                    // 0.
                    this.chathelper.ExecuteNonQuery(insertsql, new SQLiteParameter("@usrname", record.id), new SQLiteParameter("@createtime", (Int64)DateTimeUtils.ToEpoch1970(record.time)), new SQLiteParameter("@unreadcount", record.unreadcount), new SQLiteParameter("@strres", record.strres), new SQLiteParameter("@byres", record.byres));
                    var createsql = string.Format(CreateChatMsgTable, tableName);
                    result = this.msghelper.ExecuteNonQuery(createsql);
                }
            }
            return result;
        }

        /// <summary>
        /// Expects the chat's Chat_ table to exist already, which AddThread provides when the
        /// thread is updated first.
        /// </summary>
        private int AddItem(IWeChatMsgItem item)
        {
            var threadId = item.ThreadId;
            var tableName = string.Format("Chat_{0}", HashHelper.ComputeMD5(threadId, Encoding.UTF8, false));
            var sql = string.Format(InsertChatMsg, tableName);

            var record = (BaseWeChatMsgRecord)item.Record;
            var body = record.body;

            // Adds the "number:\n" prefix only for received messages in a group, matching how Fill
            // strips it.
            if (record.sendstate != SmsSendState.Sent)
            {
                if (threadId.Contains("@chatroom"))
                {
                    // For example, a received group message from "wxid_a" with body "hi" is stored
                    // as "wxid_a:\nhi".
                    body = record.number + ":\n" + record.body;
                }
            }

            // Des 0 for sent and 1 for anything else, the same split Fill reads back.
            var des = record.sendstate == SmsSendState.Sent ? 0 : 1;

            var parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@tablever", record.tableid),
                new SQLiteParameter("@svrid", record.serverid),
                new SQLiteParameter("@createtime", (Int64)DateTimeUtils.ToEpoch1970(record.time)),
                new SQLiteParameter("@msg", body),
                new SQLiteParameter("@status", DbType.AnsiString),
                new SQLiteParameter("@imgstatus", DbType.AnsiString),
                new SQLiteParameter("@type", (int)record.msgType.ToMsgType()),
                new SQLiteParameter("@des", des)
            };

            return this.msghelper.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Empties the session table and drops every table whose name matches LIKE 'Chat%',
        /// case-insensitive for ASCII in SQLite. It always returns 0.
        /// </summary>
        public int ClearAll()
        {
            // 清除聊天目录下所有聊天记录
            this.chathelper.ExecuteNonQuery("delete from SessionAbstract");

            // 清除聊天记录数据中所有表
            var tables = this.msghelper.ExecuteList<string>("select name from sqlite_master where type = 'table' and name like 'Chat%'");
            // The table names are read in full before any drop, so the list does not change while
            // the loop runs.
            foreach (var table in tables)
            {
                this.msghelper.ExecuteNonQuery("drop table " + table);
            }

            return 0;
        }

        /// <summary>
        /// 开始更新数据库
        /// </summary>
        public void BeginUpdate()
        {
        }

        /// <summary>
        /// 更新数据库中
        /// </summary>
        public void EndUpdate()
        {
        }
        #endregion
        #endregion
    }
}
