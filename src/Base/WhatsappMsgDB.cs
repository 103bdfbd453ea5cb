/*
 * WhatsappMsgDB reads chats, messages and media rows from a WhatsApp message database kept in
 * SQLite, and can write them back. It opens the database either from a given path or from an iOS
 * backup, and can rebuild it with an empty schema. On the read side, SQL rows land in private row
 * classes whose Fill methods copy them into the shared Base*Record types. GetThreads also builds
 * each chat's number list from the group member table and, when one is present, a separate contact
 * database. On the write side, UpdateThread and UpdateItem first load entity numbers and key
 * maxima from Z_PRIMARYKEY into cached fields, then insert or delete rows and keep Z_MAX in step.
 * A thread's group row is written before its chat row, and a media row before its message row, so
 * each later row can point at the earlier key.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data.SQLite;

using ZALRELIN.Localization;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using ZALRELIN.Serialization;


namespace ZALRELIN.Device.Base
{
    #region WhatsappMsgDB

    /// <summary>
    /// Holds the helper for the message database, a second helper for the contact database when
    /// that file is found, and the Z_PRIMARYKEY values cached by InitWhatsappKeys that the write
    /// methods advance. Dispose releases both helpers.
    /// </summary>
    public class WhatsappMsgDB : IWhatsappMsgDB, IDisposable
    {
        /// <summary>
        /// Set once by either constructor. CheckCreateDB and CreateNewDB create the file at this
        /// path, and Exists tests the same path.
        /// </summary>
        string dbPath = string.Empty;
        string contactDBPath = string.Empty;
        Version version;
        SqliteHelper helper;

        /// <summary>
        /// Null when the path constructor is used. GetChatIcon, GetAttachments and
        /// GetAttachmentFileId test for null and then skip every backup file lookup, so icons and
        /// local paths stay unset.
        /// </summary>
        IIOSBackupStorage backupInfo;

        /// <summary>
        /// Set by BeginUpdate and cleared by EndUpdate before it commits, so it is non-null only
        /// while a batch of writes is open.
        /// </summary>
        SQLiteTransaction transaction = null;

        /// <summary>
        /// Stays null unless the contact database path names an existing file. GetContactInfo
        /// returns null in that case, and the numbers and names taken from the message rows are
        /// kept.
        /// </summary>
        SqliteHelper contactHelper = null;

		/// <summary>
		/// Z_ENT numbers for five entities, read by InitWhatsappKeys and written into the Z_ENT
		/// column of new rows. zchatent also acts as the loaded flag: while it is 0, the next
		/// UpdateThread or UpdateItem reads all ten values again.
		/// </summary>
		int groupzent = 0;
        int zmemberent = 0;
        int zchatent = 0;
        int msgent = 0;
        int attachzent = 0;
        /// <summary>
        /// Z_MAX values read at the same time. AddGroupMembers increments maxgroupid and
        /// maxmemberid to choose explicit keys for new rows. AddAttachment overwrites maxattachid
        /// with the key SQLite assigned.
        /// </summary>
        int maxgroupid = 0;
        int maxmemberid = 0;
        int maxmsgid = 0;
        int maxchatid = 0;
        int maxattachid = 0;
        /// <summary>
        /// Set only by the backup constructor. It chooses the second backup file id for the message
        /// database and the WhatsAppSMB group domain in InitDomain.
        /// </summary>
        bool isWAB = false;
        
        /// <summary>
        /// Backup domain that GetChatIcon and GetAttachmentFileId pass with each relative path when
        /// they look up files in the backup.
        /// </summary>
        string domain = "";

        /// <summary>
        /// Opens the message database at dbpath. Dates are stored as Unix epoch in UTC, the journal
        /// runs in WAL mode, and callback and module exceptions are logged. A contact helper is
        /// created only for an existing, non-empty contactDBPath. With needCheckCreateDB true, the
        /// file is rebuilt empty even if it already exists.
        /// </summary>
        public WhatsappMsgDB(string dbpath, string contactDBPath, Version version, bool needCheckCreateDB)
        {
            // InitDomain reads isWAB. In this constructor the field still has its default of false
            // here, so the regular app's domain is always chosen.
            this.InitDomain();
            this.dbPath = dbpath;
            this.contactDBPath = contactDBPath;
            this.version = version;

            // The helper has to exist before CheckCreateDB, because CreateNewDB runs the schema
            // and the first rows through it.
            this.helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch,
                    DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);

            // A missing contact file is not an error. GetThreads then falls back to the JID and
            // push name stored in the message database.
            if (!string.IsNullOrEmpty(contactDBPath) && File.Exists(contactDBPath))
            {
                this.contactHelper = new SqliteHelper(contactDBPath);
            }

            // Runs last, after dbPath and helper are set, because both are needed to decide on and
            // carry out the rebuild.
            this.CheckCreateDB(needCheckCreateDB);
        }

        /// <summary>
        /// Takes every path from the backup instead of from the caller: the message database by
        /// file id, the contact database by IOSBackupFileIds.WhatsAppContactDB, and the version
        /// from the backup's ProductVersion. Keeping backupInfo is what makes picture and media
        /// lookups possible later.
        /// </summary>
        public WhatsappMsgDB(IIOSBackupStorage backupInfo, bool needCheckCreateDB, bool isWAB = false)
        {
            this.isWAB = isWAB;
            // isWAB must be set before this call, because InitDomain chooses the backup domain from
            // it, and GetChatIcon and GetAttachmentFileId use that domain later.
            this.InitDomain();
            this.backupInfo = backupInfo;
            
            if (isWAB)
            {
                // The message database file id depends on isWAB. The contact database file id
                // below is the same for both variants.
                this.dbPath = backupInfo.GetBackupFilePath("724bd3b98b18518b455a87c1f3ac3a0d189c4466");
            }
            else
            {
                this.dbPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.WhatsAppMsgDB);
            }
            this.contactDBPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.WhatsAppContactDB);
            this.version = backupInfo.ProductVersion;

            this.helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch,
                   DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);

            if (!string.IsNullOrEmpty(contactDBPath) && File.Exists(contactDBPath))
            {
                this.contactHelper = new SqliteHelper(contactDBPath);
            }

            this.CheckCreateDB(needCheckCreateDB);
        }

        /// <summary>
        /// Sets domain from isWAB alone. It must run after isWAB is assigned, and before any icon
        /// or attachment lookup reads domain.
        /// </summary>
        void InitDomain()
        {
            if (isWAB)
            {
                domain = "AppDomainGroup-group.net.whatsapp.WhatsAppSMB.shared";
            }
            else
            {
                domain = "AppDomainGroup-group.net.whatsapp.WhatsApp.shared";
            }
        }
        /// <summary>
        /// Releases the contact helper only when one was created. A transaction left open by
        /// BeginUpdate is not touched here.
        /// </summary>
        public void Dispose()
        {
            this.helper.Dispose();
            if (null != this.contactHelper) this.contactHelper.Dispose();
        }

        public string DBPath
        {
            get
            {
                return this.dbPath;
            }
        }

        public string ContactDBPath
        {
            get
            {
                return this.contactDBPath;  
            }
        }

        /// <summary>
        /// Loads each cached Z_ENT and Z_MAX value from Z_PRIMARYKEY, looked up by entity name. For
        /// a database just made by CreateNewDB, the values are: chat 4, group 5, member 6, media 8,
        /// message 9, and every maximum 0. Later calls skip the queries while zchatent is non-zero,
        /// so the keys advanced in memory are not overwritten by stored values.
        /// </summary>
        void InitWhatsappKeys()
        {
            if (zchatent == 0)
            {
                this.groupzent = this.helper.ExecuteIntScalar("select Z_ENT as groupzent from  Z_PRIMARYKEY where Z_NAME = 'WAGroupInfo'");
                this.zmemberent = this.helper.ExecuteIntScalar("select Z_ENT as zmemberent from  Z_PRIMARYKEY where Z_NAME = 'WAGroupMember'");
                this.zchatent = this.helper.ExecuteIntScalar("select Z_ENT as zchatent from  Z_PRIMARYKEY where Z_NAME = 'WAChatSession'");
                this.msgent = this.helper.ExecuteIntScalar("select Z_ENT as zmsgent from  Z_PRIMARYKEY where Z_NAME = 'WAMessage'");
                this.attachzent = this.helper.ExecuteIntScalar("select Z_ENT as attachzent from  Z_PRIMARYKEY where Z_NAME = 'WAMediaItem'");
                this.maxgroupid = this.helper.ExecuteIntScalar("select Z_MAX as maxgroupid from Z_PRIMARYKEY where Z_NAME = 'WAGroupInfo'");
                this.maxmemberid = this.helper.ExecuteIntScalar("select Z_MAX as maxmemberid from Z_PRIMARYKEY where Z_NAME = 'WAGroupMember'");
                this.maxmsgid = this.helper.ExecuteIntScalar("select Z_MAX as maxmsgid from Z_PRIMARYKEY where Z_NAME = 'WAMessage'");
                this.maxchatid = this.helper.ExecuteIntScalar("select Z_MAX as maxchatid from Z_PRIMARYKEY where Z_NAME = 'WAChatSession'");
                this.maxattachid = this.helper.ExecuteIntScalar("select Z_MAX as maxattachid from Z_PRIMARYKEY where Z_NAME = 'WAMediaItem'");
            }
        }

        /// <summary>
        /// Rebuilds when asked, or when the file is missing or empty. With needCheckCreateDB false
        /// and a 1 MB file present, nothing changes. With a 0-byte file present, the schema is
        /// created.
        /// </summary>
        void CheckCreateDB(bool needCheckCreateDB)
        {
            FileInfo fi = new FileInfo(this.dbPath);
            if (needCheckCreateDB || (!fi.Exists || fi.Length == 0))
            {
                CreateNewDB();
            }
        }

        /// <summary>
        /// Builds a fresh database in four ordered steps: the directory, an empty file, every table
        /// and index, then the Z_PRIMARYKEY and Z_METADATA rows. Those rows need their tables to
        /// exist already. It returns true on success. On any exception it logs and returns false,
        /// and CheckCreateDB does not look at the result.
        /// </summary>
        bool CreateNewDB()
        {
            try
            {
                // The directory is created first so that creating the file cannot fail on a
                // missing folder.
                string dir = Path.GetDirectoryName(this.dbPath);

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // SQLiteConnection.CreateFile writes a zero-byte file, replacing any file already
                // at the path. This is why needCheckCreateDB true discards the existing content.
                SQLiteConnection.CreateFile(this.dbPath);

                // Z_PRIMARYKEY and Z_METADATA are created near the end of this array, so the
                // inserts below can only run after the whole array has run.
                this.helper.ExecuteNonQuery(WhatsappMsgSql.CreateMessageDBSqls);
                
                // Adds the 15 entity rows with their fixed Z_ENT numbers and Z_MAX 0, which
                // InitWhatsappKeys reads later.
                this.helper.ExecuteNonQuery(WhatsappMsgSql.InitZ_PRIMARYKEYTable);

                //insert into Z_METADATA
                SQLiteParameter[] param = new SQLiteParameter[]
                {
                    new SQLiteParameter("@Z_UUID", Guid.NewGuid().ToString("d")),
                    new SQLiteParameter("@Z_PLIST", GetTableZMETADATAPlist())
                };
                // Exactly one metadata row, with Z_VERSION 1, a new lower-case hyphenated GUID as
                // Z_UUID, and the binary plist from GetTableZMETADATAPlist.
                helper.ExecuteNonQuery("INSERT INTO Z_METADATA (Z_VERSION, Z_UUID, Z_PLIST) VALUES(1, @Z_UUID, @Z_PLIST);", param);
                
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Create new Whatsapp db failed: ", ex);
            }

            return false;
        }

        /// <summary>
        /// Builds the Z_PLIST blob. An inner dictionary holds one fixed byte value for each of the
        /// 15 entity names that InitZ_PRIMARYKEYTable registers. It is stored under
        /// NSStoreModelVersionHashes, alongside fixed store settings, and the whole dictionary is
        /// serialized as a binary property list.
        /// </summary>
        byte[] GetTableZMETADATAPlist()
        {
            NSDictionary dic = new NSDictionary();
            dic.Add("WABlackListItem", Convert.FromBase64String("tUA3p+9kSuWHiSPnaawz92JFG1ZbX1lYqXQ5LZKKJrI="));
            dic.Add("WAChatProperties", Convert.FromBase64String("F4Z/TeC3UHNEjwQKYM7jaTKQUjuIIS1dGFGW9cRKyYg="));
            dic.Add("WAChatPushConfig", Convert.FromBase64String("JsOqXCugh9yblQizJpgydq9NOq4tRR/+KkB7NzcnxdE="));
            dic.Add("WAChatSession", Convert.FromBase64String("cIH0yhAdR0Dfnppo1uoKn4fOJFs+OlnxpgGe7hPEX1M="));
            dic.Add("WAGroupInfo", Convert.FromBase64String("rR8insFrF+ZMe8OojOCPPev7xdUqTzRb7K4wXYfFEIA="));
            dic.Add("WAGroupMember", Convert.FromBase64String("CW4183OS9qQQI5hK7r4Nf04YfTF0H4KGruSiI1MzCxo="));
            dic.Add("WAGroupMembersChange", Convert.FromBase64String("d1Vvxbp9ZVNTSrDTv4Jj1NwSQEpxlldFu5JZZPknqqI="));
            dic.Add("WAMediaItem", Convert.FromBase64String("5A9IQaGE0ilROaoxThmUjjmUzF3NRxpSQpm4Hm+/VTo="));
            dic.Add("WAMessage", Convert.FromBase64String("m2CUa9KXTWD/Vq5Z5ZryQja+NOM6GqT3YyG8HlFRq4U="));
            dic.Add("WAMessageDataItem", Convert.FromBase64String("egi1cp6MenetyRhAXkB9eJagoZZDqFnG+CJYItwG5c4="));
            dic.Add("WAMessageInfo", Convert.FromBase64String("wp9GrwH/lqQ6AewpbnZAa+bqaZrRk6MIB2R06ezJ+GM="));
            dic.Add("WAProfilePictureItem", Convert.FromBase64String("1hxXtAGIcw9H05Jk/hqNbr9DulKQfO62nZryrt9ENt0="));
            dic.Add("WAProfilePushName", Convert.FromBase64String("a0yoL9zv2lEbusS9T6ty+DSQ1gNEl033Y4T2CmwJAt4="));
            dic.Add("WAVCardMention", Convert.FromBase64String("+fHT1s28GefKfUQONYjLiZRrI1Bo0lM3JNA3ZS+ZhPg="));
            dic.Add("WAZ1PaymentTransaction", Convert.FromBase64String("oquz/d0WrCIdfQ39lX8EeacTnIRuZo6/A21CeXmBZkQ="));
            // A one-element array of model identifier strings, stored under
            // NSStoreModelVersionIdentifiers.
            NSArray arr=new NSArray();
            arr.Add("2.12.14");
            NSDictionary dic2 = new NSDictionary();
            dic2.Add("BizChatSystemMessageAddedForTwoTiers", true);
            dic2.Add("GroupsRequested", 1545705150.334673);
            dic2.Add("ListsRequested", true);
            dic2.Add("MediaSectionID", true);
            dic2.Add("NSPersistenceFrameworkVersion", 866);
            dic2.Add("NSStoreModelVersionHashes", dic);
            dic2.Add("NSStoreModelVersionHashesVersion", 3);
            dic2.Add("NSStoreModelVersionIdentifiers", arr);
            dic2.Add("NSStoreType", "SQLite");
            // A DateTime value of midnight UTC on 2001-01-01. It is the same reference date that
            // the SQL adds 978307200 seconds to when converting stored dates.
            dic2.Add("VCardsMentionsIndex", new DateTime(2001, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc));
            dic2.Add("_NSAutoVacuumLevel", 2);
            dic2.Add("s.docIDOffset", 4);
            dic2.Add("wa.futureproofVersion", 1);
            dic2.Add("wa.repairedIndexes", 1);
            // Binary format is chosen explicitly. The resulting bytes are bound as the @Z_PLIST
            // parameter.
            return dic2.GetBytes(NSPropertyListFormat.Binary);
        }

        /// <summary>
        /// Only checks that the file is present. A file that exists but is empty still reports
        /// true.
        /// </summary>
        public bool Exists
        {
            get
            {
                return File.Exists(this.dbPath);
            }
        }

        #region ParsePath


        /// <summary>
        /// One row of selectWhatsappChats. Each field lines up with a column alias of that query,
        /// and picturepath comes from the profile picture join, so it can be null.
        /// </summary>
        private class WhatsappChat
        {
            [System.Reflection.Obfuscation]
            public int id;

            [System.Reflection.Obfuscation]
            public int flag;

            [System.Reflection.Obfuscation]
            public int groupid;

            [System.Reflection.Obfuscation]
            public int lastmsgid;

            [System.Reflection.Obfuscation]
            public DateTime time;
            
            [System.Reflection.Obfuscation]
            public string contactId;

            [System.Reflection.Obfuscation]
            public string contactJID;

            [System.Reflection.Obfuscation]
            public SmsChatType chattype;

            [System.Reflection.Obfuscation]
            public string chatname;

            [System.Reflection.Obfuscation]
            public string snippet;  //+ 最后消息

            [System.Reflection.Obfuscation]
            public int hidden; //+ 是否隐藏此聊天

            [System.Reflection.Obfuscation]
            public string picturepath;
            
            /// <summary>
            /// Copies the row into a thread record. The chat type is worked out again from the JID
            /// instead of being taken from the stored chattype, so the record and GetThreads'
            /// member branch can disagree for a chat whose session type and JID suffix differ.
            /// </summary>
            public void Fill(BaseWhatsappMsgThreadRecord record)
            {
                record.id = this.id;
                record.chatName = this.chatname;
                record.chatType = GetChatType(this.contactJID);
                record.contactuid = this.contactId;
                record.contactwhatsappid = this.contactJID;
                record.flag = this.flag;
                record.groupid = this.groupid;
                record.lastmsgid = this.lastmsgid;
                record.time = this.time;
                record.snippet = this.snippet;
                // ZHIDDEN is stored as an integer, and any non-zero value counts as hidden.
                record.hidden = this.hidden != 0;
            }

            SmsChatType GetChatType(string contactJID)
            {
                SmsChatType ret = SmsChatType.P2P;

                if (!string.IsNullOrEmpty(contactJID))
                {
                    // The exact status JID is tested before the "@broadcast" suffix, because it
                    // also ends with that suffix and would otherwise become BroadCast. The suffix
                    // checks are case-sensitive.
                    if (string.Equals("status@broadcast", contactJID, StringComparison.OrdinalIgnoreCase))
                    {
                        ret = SmsChatType.HiddenGroup;
                    }
                    else if (contactJID.EndsWith("@broadcast"))
                    {
                        ret = SmsChatType.BroadCast;
                    }
                    else if (contactJID.EndsWith("@g.us"))
                    {

                        ret = SmsChatType.Group;
                    }
                }

                return ret;
            }
        }
        
        /// <summary>
        /// Used in two places: as a group member row from ZWAGROUPMEMBER, and by GetContactInfo as
        /// a contact row, where only id, name and number are filled.
        /// </summary>
        class WhatsappMember
        {
            [System.Reflection.Obfuscation]
            public int id;

            [System.Reflection.Obfuscation]
            public string number;

            [System.Reflection.Obfuscation]
            public string name;

            [System.Reflection.Obfuscation]
            public string contactId;

            [System.Reflection.Obfuscation]
            public int isadmin;

            [System.Reflection.Obfuscation]
            public string picturepath;
        }


        /// <summary>
        /// EncryptTips and GroupMemberAdded share the value 2. A stored event type of 2 therefore
        /// takes the EncryptTips branch in WhatsappMsg.Fill. Values not listed here still load as
        /// numbers but set no notice type.
        /// </summary>
        enum GroupEventType
        {
            None = 0,
            GroupNameChanged = 1,
            EncryptTips = 2,
            GroupMemberAdded = 2,
            GroupCreated = 12,
            GroupMemberRemoved = 7,
            BroadcastCreated = 8,
            GroupAdminAdded = 10,
            GroupAdminRemoved = 11,
            GroupExited = 3,
            GroupIconChanged=4,
            GroupDescChanged=17,
        }

        /// <summary>
        /// The implicit members continue from Image = 1, so Video is 2, Audio 3, vCard 4, Location
        /// 5 and GroupEvent 6. AddItem writes these same numbers back as ZMESSAGETYPE.
        /// </summary>
        enum WhatsappMsgType
        {
            Text = 0,
            Image = 1,
            Video,
            Audio,
            vCard,
            Location,
            GroupEvent,
            Document = 8,
            Notice = 10,
            Emotion = 15,
            MessageRemoved = 14,
        }

        /// <summary>
        /// One row of selectWhatsappMsgFromChatid. memberJID and memberName come from the group
        /// member and push name joins, so they are null when the message has no group member.
        /// </summary>
        class WhatsappMsg
        {
            [System.Reflection.Obfuscation]
            public int id;

            [System.Reflection.Obfuscation]
            public int docid;

            [System.Reflection.Obfuscation]
            public int flag;

            [System.Reflection.Obfuscation]
            public GroupEventType grouptype;

            [System.Reflection.Obfuscation]
            public bool isfromme;

            [System.Reflection.Obfuscation]
            public int msgstatus;

            [System.Reflection.Obfuscation]
            public WhatsappMsgType msgtype;

            [System.Reflection.Obfuscation]
            public int sort;

            [System.Reflection.Obfuscation]
            public int parentmsgid;

            [System.Reflection.Obfuscation]
            public DateTime msgtime;

            [System.Reflection.Obfuscation]
            public DateTime sendtime;

            [System.Reflection.Obfuscation]
            public string fromJID;

            [System.Reflection.Obfuscation]
            public string msgname;      //发送人 Z_PUSHNAME

            [System.Reflection.Obfuscation]
            public string stanzaid;

            [System.Reflection.Obfuscation]
            public string text;

            [System.Reflection.Obfuscation]
            public string toJID;   //聊天时， fromJID:对方Number  toJID:自己number

            [System.Reflection.Obfuscation]
            public string memberJID;
            [System.Reflection.Obfuscation]
            public string memberName;

            /// <summary>
            /// Maps stored numbers onto the shared message record. It sets the type, the notice
            /// type, the recipient and, from isfromme and msgstatus, the send state and read flag.
            /// </summary>
            public void Fill(BaseWhatsappMessageRecord record)
            {
                record.id = id;
                record.docid = docid;
                record.flag = flag;
                record.number = fromJID;
                record.contactName = msgname;
                
                // A stored type that matches no case, such as 7, leaves record.msgType at whatever
                // the new record already held.
                switch (msgtype)
                {
                    case WhatsappMsgType.Audio: record.msgType = MsgType.Audio; break;

                    case WhatsappMsgType.Document: record.msgType = MsgType.Document; break;

                    case WhatsappMsgType.Emotion: record.msgType = MsgType.Emotion; break;

                    case WhatsappMsgType.GroupEvent: record.msgType = MsgType.GroupEvent; break;

                    case WhatsappMsgType.Image: record.msgType = MsgType.Image; break;

                    case WhatsappMsgType.Location: record.msgType = MsgType.Location; break;

                    case WhatsappMsgType.Notice: record.msgType = MsgType.Notice; break;

                    // A removed message is shown as a notice rather than as its own message type.
                    case WhatsappMsgType.MessageRemoved: record.msgType = MsgType.Notice; record.noticeType = MsgNoticeType.MsgRemoved; break;

                    case WhatsappMsgType.Text: record.msgType = MsgType.Text; break;

                    case WhatsappMsgType.Video: record.msgType = MsgType.Video; break;

                    case WhatsappMsgType.vCard: record.msgType = MsgType.vCard; break;

                }

                // For group events the recipient is the member the event concerns. isfromme is
                // then replaced by whether such a member exists, so the send-state block below
                // treats member events as outgoing.
                if (msgtype == WhatsappMsgType.GroupEvent)
                {
                    record.tonumber = this.memberJID;
                    record.toname = this.memberName;
                    this.isfromme = !string.IsNullOrEmpty(memberJID);

                    // Event types without a case here leave noticeType unset. This includes 0 and
                    // any number missing from GroupEventType.
                    switch (grouptype)
                    {
                        case GroupEventType.GroupAdminAdded: record.noticeType = MsgNoticeType.SetGroupAdmin; break;

                        case GroupEventType.GroupAdminRemoved: record.noticeType = MsgNoticeType.CancelGroupAdmin; break;

                        case GroupEventType.GroupCreated: record.noticeType = MsgNoticeType.CreateGroup; break;

                        case GroupEventType.GroupExited: record.noticeType = MsgNoticeType.ExitGroup; break;

                        case GroupEventType.GroupDescChanged: record.noticeType = MsgNoticeType.ChangeGroupDesc; break;

                        case GroupEventType.GroupIconChanged: record.noticeType = MsgNoticeType.ChangeGroupHeadImage; break;

                        case GroupEventType.GroupNameChanged: record.noticeType = MsgNoticeType.ChangeGroupName; break;

                        case GroupEventType.EncryptTips: record.noticeType = MsgNoticeType.EncryptTips; break;

                        case GroupEventType.GroupMemberRemoved: record.noticeType = MsgNoticeType.RemoveGroupMember; break;

                        case GroupEventType.BroadcastCreated: record.noticeType = MsgNoticeType.CreateBroadcast; break;

                    }
                }
                else
                {
                    // For ordinary messages the recipient is the stored ZTOJID.
                    record.tonumber = this.toJID;
                }

                record.parentmsgid = this.parentmsgid;
                record.time = this.msgtime;

                record.sort = this.sort;
                record.stanzaid = this.stanzaid;
                record.text = this.text;

                // Outgoing messages default to Success. For example, status 1 gives Sending,
                // status 9 gives Failed, and status 8 stays Success.
                if (isfromme)
                {
                    record.sendstate = SmsSendState.Success;
                    switch (this.msgstatus)
                    {
                        case 1:
                            record.sendstate = SmsSendState.Sending;
                            break;
                        case 9: 
                            record.sendstate = SmsSendState.Failed; 
                            break;
                    }
                }
                else
                {
                    // Incoming messages are Recevied, and they count as read unless the status is
                    // 6. For example, status 6 is unread and status 8 is read.
                    record.sendstate = SmsSendState.Recevied;
                    record.read = this.msgstatus != 6;
                }
            }


        }

        /// <summary>
        /// One row of selectWhatsappAttachmentFromMsgid, with fields named after that query's
        /// column aliases. createtime comes from ZMEDIAURLDATE.
        /// </summary>
        class WhatsappAttachment
        {
            [System.Reflection.Obfuscation]
            public int id;

            [System.Reflection.Obfuscation]
            public int filesize;

            [System.Reflection.Obfuscation]
            public int origin;

            [System.Reflection.Obfuscation]
            public int duration;

            [System.Reflection.Obfuscation]
            public double latitude;

            [System.Reflection.Obfuscation]
            public double longitude;

            [System.Reflection.Obfuscation]
            public DateTime createtime;

            [System.Reflection.Obfuscation]
            public string authorname;

            [System.Reflection.Obfuscation]
            public string attachmentpath;

            [System.Reflection.Obfuscation]
            public string attachmenturl;

            [System.Reflection.Obfuscation]
            public string title;

            [System.Reflection.Obfuscation]
            public string vcardname;

            [System.Reflection.Obfuscation]
            public string vcardstring;

            [System.Reflection.Obfuscation]
            public string thumbpath;

            [System.Reflection.Obfuscation]
            public int msgid;

            /// <summary>
            /// Copies the media row into an attachment record and fills in the derived fields: file
            /// name, a title fallback, extension, MIME type, media type and duration.
            /// GetAttachments may replace the media type afterwards.
            /// </summary>
            public void Fill(BaseWhatsappMsgAttachmentRecord record)
            {
                record.id = this.id;
                record.fileSize = this.filesize;
                record.path = this.attachmentpath;
                record.attachmenturl = this.attachmenturl;
                record.authorname = this.authorname;
                // Both times get the media URL date. AddAttachment later writes modifiedTime back
                // as ZMEDIAURLDATE, which keeps the round trip consistent.
                record.createTime = record.modifiedTime = this.createtime;
                record.latitude = this.latitude;
                record.longitude = this.longitude;
                record.thumbpath = thumbpath;
                record.fileName = UnixPath.GetFileName(this.attachmentpath);
                record.title = this.title;
                // The title falls back in order: the stored title, then the file name, then the
                // vCard name, then the author name. For example, a null title with path
                // "Media/x/a.jpg" gives "a.jpg". A null title with no path and a vCard name of
                // "Ann" gives "Ann".
                if (string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(record.fileName))
                {
                    record.title = record.fileName;
                }
                else if (string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(vcardname))
                {
                    record.title = vcardname;
                }

                if (string.IsNullOrEmpty(record.title))
                {
                    record.title = this.authorname;
                }
                record.vcardname = vcardname;
                // The raw vCard text is wrapped as attachment data. AddAttachment reads it back
                // through data.Text.
                record.data = BaseAttachmentData.From(this.vcardstring);
                record.msgid = this.msgid;

                // The type info is chained from the path: the extension gives the MIME type, which
                // gives the media type. A path with no extension leaves each later step without
                // input.
                record.extension = UnixPath.GetExtensionWithoutDot(record.path);
                record.mimeType = MimeTypes.MimeTypeByExtension(record.extension);
                record.mediaType = MediaTypeHelper.MediaTypeByMimeType(record.mimeType);
                
                // ZMOVIEDURATION is taken as whole seconds. For example, 95 becomes 1 minute 35
                // seconds.
                record.duration = TimeSpan.FromSeconds(duration);
            }

           
        }

        #endregion
        /// <summary>
        /// SQL text for every query and write. Stored dates count seconds from 2001-01-01, so reads
        /// add 978307200 to turn them into Unix time, and writes pass DateTimeUtils.ToEpoch2001
        /// values.
        /// </summary>
        static class WhatsappMsgSql
        {
            public const string selectWhatsappChats = "select a.Z_PK as id, a.ZFLAGS as flag, a.ZHIDDEN as hidden, a.ZSESSIONTYPE as chattype, a.ZGROUPINFO as groupid, a.ZLASTMESSAGE as lastmsgid, DATETIME(a.ZLASTMESSAGEDATE + 978307200, 'unixepoch', 'localtime') as time, a.ZCONTACTJID as contactJID, a.ZPARTNERNAME as chatname, b.ZTEXT as snippet, a.ZCONTACTIDENTIFIER as contactId, c.[ZPATH] as picturepath  from ZWACHATSESSION as a left join ZWAMESSAGE as b on (a.Z_PK=b.ZCHATSESSION and a.ZLASTMESSAGE=b.Z_PK) left join ZWAPROFILEPICTUREITEM as c on a.ZCONTACTJID = c.ZJID  where ZCONTACTJID not like '%@status'";

            public const string selectChatMembers = "select a.Z_PK as id, a.ZMEMBERJID as number, a.ZCONTACTNAME as name, a.ZCONTACTIDENTIFIER as contactId, a.ZISADMIN as isadmin, c.ZPATH as picturepath from ZWAGROUPMEMBER as a left join ZWACHATSESSION as b on a.ZCHATSESSION=b.Z_PK left join ZWAPROFILEPICTUREITEM as c on a.ZMEMBERJID=c.ZJID where a.ZISACTIVE <> 0 and a.ZCHATSESSION=@chatid";
            /// <summary>
            /// Every message of one chat in ZSORT order. The joins add the JID of the group member
            /// the row points at, and that member's push name.
            /// </summary>
            public const string selectWhatsappMsgFromChatid = "select a.Z_PK as id, ZDOCID as docid, ZFLAGS as flag, ZGROUPEVENTTYPE as grouptype, ZISFROMME as isfromme, ZMESSAGESTATUS as msgstatus, ZMESSAGETYPE as msgtype, ZSORT as sort, ZMEDIAITEM as attachmentid, ZPARENTMESSAGE as parentmsgid, DATETIME(ZMESSAGEDATE + 978307200, 'unixepoch', 'localtime') as msgtime, DATETIME(ZSENTDATE + 978307200, 'unixepoch', 'localtime') as sendtime, ZFROMJID as fromJID, a.ZPUSHNAME as msgname, ZSTANZAID as stanzaid, ZTEXT as text, ZTOJID as toJID, b.ZMEMBERJID as memberJID, c.ZPUSHNAME as memberName from ZWAMESSAGE as a left join ZWAGROUPMEMBER as b on a.ZGROUPMEMBER=b.Z_PK left join ZWAPROFILEPUSHNAME as c on b.ZMEMBERJID=c.ZJID where a.ZCHATSESSION = @chatid order by sort";
             
            /// <summary>
            /// Media rows are matched by their ZMESSAGE column, so this finds every media row that
            /// points at the message, not only the one in the message's ZMEDIAITEM.
            /// </summary>
            public const string selectWhatsappAttachmentFromMsgid = "select Z_PK as id, ZFILESIZE as filesize, ZMEDIAORIGIN as origin, ZMOVIEDURATION as duration, ZLATITUDE as latitude, ZLONGITUDE as longitude, DATETIME(ZMEDIAURLDATE + 978307200, \"unixepoch\", \"localtime\") as createtime, ZAUTHORNAME as authorname,  ZMEDIALOCALPATH as attachmentpath, ZMEDIAURL as attachmenturl, ZTITLE as title, ZVCARDNAME as vcardname, ZVCARDSTRING as vcardstring, ZXMPPTHUMBPATH as thumbpath, ZMESSAGE as msgid from ZWAMEDIAITEM  where ZMESSAGE = @msgid";
            
            #region 插入、删除记录
            
            #region clear
            /// <summary>
            /// Unconditional deletes, one per table, used by ClearAll.
            /// </summary>
            public const string clearChat = @"delete from ZWACHATSESSION";
            public const string clearMessage = @"delete from ZWAMESSAGE";
            public const string clearAttachment = @"delete from ZWAMEDIAITEM";
            public const string clearGroup = @"delete from ZWAGROUPINFO";
            public const string clearGroupMember = @"delete from ZWAGROUPMEMBER";

            public const string clearAttachmentUrl = @"delete from ZWAMESSAGEDATAITEM";
            public const string clearMsgInfo = @"delete from ZWAMESSAGEINFO";

            /// <summary>
            /// Statements that reset each table's Z_MAX to 0.
            /// </summary>
            public const string clearChatUpdate = "update Z_PRIMARYKEY set Z_MAX = 0 where Z_NAME = 'WAChatSession'";
            public const string clearMessageUpdate = "update Z_PRIMARYKEY set Z_MAX = 0 where Z_NAME = 'WAMessage'";
            public const string clearAttachmentUpdate = "update Z_PRIMARYKEY set Z_MAX = 0 where Z_NAME = 'WAMediaItem'";
            public const string clearGroupUpdate = "update Z_PRIMARYKEY set Z_MAX = 0 where Z_NAME = 'WAGroupInfo'";
            public const string clearGroupMemberUpdate = "update Z_PRIMARYKEY set Z_MAX = 0 where Z_NAME = 'WAGroupMember'";

            public const string clearAttachmentUrlUpdate = "update Z_PRIMARYKEY set Z_MAX = 0 where Z_NAME = 'WAMessageDataItem'";
            public const string clearMsgInfoUpdate = "update Z_PRIMARYKEY set Z_MAX = 0 where Z_NAME = 'WAMessageInfo'";
            #endregion

            #region info 
            /// <summary>
            /// The group key is given explicitly from the cached maximum plus one. The matching
            /// Z_MAX update has to follow, or the next InitWhatsappKeys on a new instance would
            /// hand out the same key again.
            /// </summary>
            public const string insertGroupInfo = "insert into ZWAGROUPINFO(Z_PK, Z_ENT, Z_OPT, ZSTATE, ZCHATSESSION, ZCREATIONDATE, ZSUBJECTTIMESTAMP, ZCREATORJID, ZPICTUREID,ZSOURCEJID, ZSUBJECTOWNERJID) values(@maxgroupid, @groupzent, @groupzopt, 0, @chatid, @createtime, @subjecttime, @createJID, @pictureid, @srcJID, @subjectownerJID)";
            public const string updateGroupMaxid = "update Z_PRIMARYKEY set Z_MAX = @maxid where Z_NAME = 'WAGroupInfo'";

            public const string selectGroupZent = "select Z_ENT as groupzent from  Z_PRIMARYKEY where Z_NAME = 'WAGroupInfo'";
            public const string selectGroupMaxId = "select Z_MAX as maxgroupid from Z_PRIMARYKEY where Z_NAME = 'WAGroupInfo'";
            #endregion

            #region member
            /// <summary>
            /// New members are always stored as active, so selectChatMembers, which skips inactive
            /// rows, finds them.
            /// </summary>
            public const string insertGroupMember = @"insert into ZWAGROUPMEMBER(Z_PK, Z_ENT, Z_OPT, ZCONTACTABID, ZISACTIVE, ZISADMIN, ZCHATSESSION, ZCONTACTIDENTIFIER,ZCONTACTNAME, ZMEMBERJID) values(@maxmemberid, @zmemberent, @zmemberopt, 0, 1, @isadmin, @chatid, @contactuid, @contactname, @memberJID)";
            public const string updateGroupMemberMaxid = "update Z_PRIMARYKEY set Z_MAX = @maxid where Z_NAME = 'WAGroupMember'";

            public const string selectGroupMemberZent = "select Z_ENT as zmemberent from  Z_PRIMARYKEY where Z_NAME = 'WAGroupMember'";
            public const string selectGroupMemberMaxId = "select Z_MAX as maxmemberid from Z_PRIMARYKEY where Z_NAME = 'WAGroupMember'";
            #endregion

            #region chat
            public const string insertChat = "Insert into ZWACHATSESSION(Z_PK, Z_ENT, Z_OPT, ZARCHIVED, ZCONTACTABID,  ZFLAGS, ZHIDDEN, ZIDENTITYVERIFICATIONEPOCH, ZIDENTITYVERIFICATIONSTATE, ZMESSAGECOUNTER, ZREMOVED, ZSESSIONTYPE, ZSPOTLIGHTSTATUS, ZUNREADCOUNT, ZGROUPINFO, ZLASTMESSAGE, ZLASTMESSAGEDATE, ZCONTACTIDENTIFIER, ZCONTACTJID, ZETAG, ZPARTNERNAME)  values(@maxchatid, @zchatent, @zchatopt, 0, 0, 1296, 0, 0, 0,  @msgcount, 0, @chattype, @status, 0, @groupinfo, @lastmsgid, @lastmsgtime, @contactuid, @contactJID, @etag, @partnername)";
            public const string updateChatMaxid = "update Z_PRIMARYKEY set Z_MAX = @maxid where Z_NAME = 'WAChatSession'";

            public const string selectChatZent = "select Z_ENT as zchatent from  Z_PRIMARYKEY where Z_NAME = 'WAChatSession'";
            public const string selectChatMaxId = "select Z_MAX as maxchatid from Z_PRIMARYKEY where Z_NAME = 'WAChatSession'";
            #endregion  

            #region message
            /// <summary>
            /// Z_PK is not listed, so SQLite assigns the next rowid of this INTEGER PRIMARY KEY
            /// table. Most counters are written as 0, and ZDATAITEMVERSION as 2.
            /// </summary>
            public const string insertMessage = "insert into ZWAMESSAGE(Z_ENT, Z_OPT, ZCHILDMESSAGESDELIVEREDCOUNT, ZCHILDMESSAGESPLAYEDCOUNT, ZCHILDMESSAGESREADCOUNT, ZDATAITEMVERSION, ZDOCID, ZENCRETRYCOUNT, ZFILTEREDRECIPIENTCOUNT, ZFLAGS, ZGROUPEVENTTYPE, ZISFROMME, ZMESSAGEERRORSTATUS,ZMESSAGESTATUS, ZMESSAGETYPE, ZSORT, ZSPOTLIGHTSTATUS, ZCHATSESSION, ZGROUPMEMBER, ZMEDIAITEM, ZMESSAGEDATE, ZSENTDATE,ZFROMJID, ZPHASH, ZPUSHNAME, ZSTANZAID, ZTEXT, ZTOJID) values(@zmsgent, @zmsgopt, 0, 0, 0, 2, 0, 0, 0, 0, 0, @isfromme, 0, 0, @msgtype, @sort, 0, @chatid, @groupmemberid, @attachmentid, @msgtime,@sendtime,  @fromJID, @hash, @pushname, @stanzaid, @text, @toJID)";
            public const string updateMsgMaxid = "update Z_PRIMARYKEY set Z_MAX = @maxid where Z_NAME = 'WAMessage'";

            public const string selectMsgZent = "select Z_ENT as zmsgent from  Z_PRIMARYKEY where Z_NAME = 'WAMessage'";
            public const string selectMsgMaxId = "select Z_MAX as maxmsgid from Z_PRIMARYKEY where Z_NAME = 'WAMessage'";
            #endregion
            
            #region attachment
            /// <summary>
            /// Z_PK is not listed here either. ZMEDIAORIGIN is always written as 1, and
            /// ZASPECTRATIO and ZHACCURACY as 0.
            /// </summary>
            public const string insertAttachment = "insert into ZWAMEDIAITEM(Z_ENT, Z_OPT, ZFILESIZE, ZMEDIAORIGIN, ZMOVIEDURATION, ZMESSAGE, ZASPECTRATIO, ZHACCURACY, ZLATITUDE, ZLONGITUDE, ZMEDIAURLDATE, ZMEDIALOCALPATH, ZMEDIAURL, ZTITLE, ZVCARDNAME, ZVCARDSTRING, ZXMPPTHUMBPATH, ZMEDIAKEY, ZMETADATA) values(@attachzent, @attachzopt, @filesize, 1, @duration, @msgid, 0, 0, @latitude, @longitude,  @mediaurltime, @attachmentpath, @mediaurl, @title, @vcardname, @vcardstring, @thumbpath, @mediakey, @metadata)";
            public const string updateAttachmentMaxid = "update Z_PRIMARYKEY set Z_MAX = @maxid where Z_NAME = 'WAMediaItem'";

            public const string selectAttachmentZent = "select Z_ENT as attachzent from  Z_PRIMARYKEY where Z_NAME = 'WAMediaItem'";
            public const string selectAttachmentMaxId = "select Z_MAX as maxattachid from Z_PRIMARYKEY where Z_NAME = 'WAMediaItem'";
            #endregion
            #endregion
            
            #region 删除记录
            /// <summary>
            /// Statements that remove a chat and the message, group and member rows that point at
            /// it, all keyed by the chat id.
            /// </summary>
            public const string deleteChat = "delete from ZWACHATSESSION where Z_PK = @chatid";
            public const string deleteMessage = "delete from ZWAMESSAGE where ZCHATSESSION = @chatid";
            public const string deleteGroupMember = "delete from ZWAGROUPMEMBER where ZCHATSESSION  = @chatid";
            public const string deleteGroup = "delete from ZWAGROUPINFO where ZCHATSESSION  = @chatid";
            /// <summary>
            /// Statements keyed by the message id. The first three remove the rows that point at a
            /// message, and deleteMsg removes the message itself.
            /// </summary>
            public const string deleteAttachment = "delete from  ZWAMEDIAITEM where ZMESSAGE = @msgid";
            
            public const string deleteAttachmentUrl = "delete from ZWAMESSAGEDATAITEM where ZMESSAGE = @msgid";
            public const string deleteMsgInfo = "delete from ZWAMESSAGEINFO where ZMESSAGE = @msgid";
            public const string deleteMsg = "delete from ZWAMESSAGE where Z_PK = @msgid";
            /// <summary>
            /// Points an existing media row at a message, used once the message's new key is known.
            /// </summary>
            public const string updateAttachmentMsgid = "update ZWAMEDIAITEM set ZMESSAGE = @msgid where Z_PK = @attachid";
            #endregion
            #region 初始化数据表

            /// <summary>
            /// Registers the 15 entities with Z_ENT 1 to 15, no super-entity, and Z_MAX 0. The
            /// names and their order match the dictionary in GetTableZMETADATAPlist.
            /// </summary>
            public static readonly string[] InitZ_PRIMARYKEYTable = new string[]
            {
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(1, 'WABlackListItem', 0, 0);",
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(2, 'WAChatProperties', 0, 0);",
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(3, 'WAChatPushConfig', 0, 0);",
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(4, 'WAChatSession', 0, 0);",
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(5, 'WAGroupInfo', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(6, 'WAGroupMember', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(7, 'WAGroupMembersChange', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(8, 'WAMediaItem', 0, 0);",
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(9, 'WAMessage', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(10, 'WAMessageDataItem', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(11, 'WAMessageInfo', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(12, 'WAProfilePictureItem', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(13, 'WAProfilePushName', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(14, 'WAVCardMention', 0, 0);", 
                  "insert into Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) values(15, 'WAZ1PaymentTransaction', 0, 0);"
             };

            /// <summary>
            /// Every table and index of an empty store, run in array order by CreateNewDB. The last
            /// three statements create the metadata, model cache and primary key tables that the
            /// other setup rows go into.
            /// </summary>
            public static readonly string[] CreateMessageDBSqls = new string[]
            {
                "CREATE TABLE ZWABLACKLISTITEM ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZJID VARCHAR );", 
                "CREATE TABLE ZWACHATPROPERTIES ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZALERTS INTEGER, ZENABLED INTEGER, ZCHATSESSION INTEGER, ZMUTEDATE TIMESTAMP, ZSOUNDNAME VARCHAR );", 
                "CREATE INDEX ZWACHATPROPERTIES_ZCHATSESSION_INDEX ON ZWACHATPROPERTIES (ZCHATSESSION);", 
                "CREATE TABLE ZWACHATPUSHCONFIG ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZALERTS INTEGER, ZMUTEDUNTIL TIMESTAMP, ZJID VARCHAR, ZRINGTONE VARCHAR, ZSOUND VARCHAR );", 
                "CREATE TABLE ZWACHATSESSION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZARCHIVED INTEGER, ZCONTACTABID INTEGER, ZFLAGS INTEGER, ZHIDDEN INTEGER, ZIDENTITYVERIFICATIONEPOCH INTEGER, ZIDENTITYVERIFICATIONSTATE INTEGER, ZMESSAGECOUNTER INTEGER, ZREMOVED INTEGER, ZSESSIONTYPE INTEGER, ZSPOTLIGHTSTATUS INTEGER, ZUNREADCOUNT INTEGER, ZGROUPINFO INTEGER, ZLASTMESSAGE INTEGER, ZPROPERTIES INTEGER, ZLASTMESSAGEDATE TIMESTAMP, ZLOCATIONSHARINGENDDATE TIMESTAMP, ZCONTACTIDENTIFIER VARCHAR, ZCONTACTJID VARCHAR, ZETAG VARCHAR, ZLASTMESSAGETEXT VARCHAR, ZPARTNERNAME VARCHAR, ZSAVEDINPUT VARCHAR );", 
                "CREATE INDEX ZWACHATSESSION_ZGROUPINFO_INDEX ON ZWACHATSESSION (ZGROUPINFO);", 
                "CREATE INDEX ZWACHATSESSION_ZLASTMESSAGE_INDEX ON ZWACHATSESSION (ZLASTMESSAGE);", 
                "CREATE INDEX ZWACHATSESSION_ZPROPERTIES_INDEX ON ZWACHATSESSION (ZPROPERTIES);", 
                "CREATE INDEX Z_WAChatSession_contactJID ON ZWACHATSESSION (ZCONTACTJID COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAChatSession_identityVerificationEpoch ON ZWACHATSESSION (ZIDENTITYVERIFICATIONEPOCH COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAChatSession_identityVerificationState ON ZWACHATSESSION (ZIDENTITYVERIFICATIONSTATE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAChatSession_lastMessageDate ON ZWACHATSESSION (ZLASTMESSAGEDATE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAChatSession_removed ON ZWACHATSESSION (ZREMOVED COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAChatSession_sessionType ON ZWACHATSESSION (ZSESSIONTYPE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAChatSession_spotlightStatus ON ZWACHATSESSION (ZSPOTLIGHTSTATUS COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAGROUPINFO ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZSTATE INTEGER, ZCHATSESSION INTEGER, ZLASTMESSAGEOWNER INTEGER, ZCREATIONDATE TIMESTAMP, ZSUBJECTTIMESTAMP TIMESTAMP, ZCREATORJID VARCHAR, ZOWNERJID VARCHAR, ZPICTUREID VARCHAR, ZPICTUREPATH VARCHAR, ZSOURCEJID VARCHAR, ZSUBJECTOWNERJID VARCHAR );", 
                "CREATE INDEX ZWAGROUPINFO_ZCHATSESSION_INDEX ON ZWAGROUPINFO (ZCHATSESSION);", 
                "CREATE INDEX ZWAGROUPINFO_ZLASTMESSAGEOWNER_INDEX ON ZWAGROUPINFO (ZLASTMESSAGEOWNER);", 
                "CREATE TABLE ZWAGROUPMEMBER ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCONTACTABID INTEGER, ZISACTIVE INTEGER, ZISADMIN INTEGER, ZSENDERKEYSENT INTEGER, ZCHATSESSION INTEGER, ZRECENTGROUPCHAT INTEGER, ZCONTACTIDENTIFIER VARCHAR, ZCONTACTNAME VARCHAR, ZFIRSTNAME VARCHAR, ZMEMBERJID VARCHAR );", 
                "CREATE INDEX ZWAGROUPMEMBER_ZCHATSESSION_INDEX ON ZWAGROUPMEMBER (ZCHATSESSION);",
                "CREATE INDEX ZWAGROUPMEMBER_ZRECENTGROUPCHAT_INDEX ON ZWAGROUPMEMBER (ZRECENTGROUPCHAT);", 
                "CREATE INDEX Z_WAGroupMember_memberJID ON ZWAGROUPMEMBER (ZMEMBERJID COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAGROUPMEMBERSCHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZCHANGEDATE TIMESTAMP, ZGROUPJID VARCHAR, ZMEMBERJIDS VARCHAR, ZPHASHBEFORECHANGE VARCHAR );", 
                "CREATE INDEX Z_WAGroupMembersChange_changeDate ON ZWAGROUPMEMBERSCHANGE (ZCHANGEDATE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAGroupMembersChange_changeType ON ZWAGROUPMEMBERSCHANGE (ZCHANGETYPE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAGroupMembersChange_groupJID ON ZWAGROUPMEMBERSCHANGE (ZGROUPJID COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAMEDIAITEM ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCLOUDSTATUS INTEGER, ZFILESIZE INTEGER, ZMEDIAORIGIN INTEGER, ZMOVIEDURATION INTEGER, ZMESSAGE INTEGER, ZASPECTRATIO FLOAT, ZHACCURACY FLOAT, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZMEDIAURLDATE TIMESTAMP, ZAUTHORNAME VARCHAR, ZCOLLECTIONNAME VARCHAR, ZMEDIALOCALPATH VARCHAR, ZMEDIAURL VARCHAR, ZTHUMBNAILLOCALPATH VARCHAR, ZTITLE VARCHAR, ZVCARDNAME VARCHAR, ZVCARDSTRING VARCHAR, ZXMPPTHUMBPATH VARCHAR, ZMEDIAKEY BLOB, ZMETADATA BLOB );", 
                "CREATE INDEX ZWAMEDIAITEM_ZMESSAGE_INDEX ON ZWAMEDIAITEM (ZMESSAGE);", 
                "CREATE INDEX Z_WAMediaItem_cloudStatus ON ZWAMEDIAITEM (ZCLOUDSTATUS COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMediaItem_vCardName ON ZWAMEDIAITEM (ZVCARDNAME COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAMESSAGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHILDMESSAGESDELIVEREDCOUNT INTEGER, ZCHILDMESSAGESPLAYEDCOUNT INTEGER, ZCHILDMESSAGESREADCOUNT INTEGER, ZDATAITEMVERSION INTEGER, ZDOCID INTEGER, ZENCRETRYCOUNT INTEGER, ZFILTEREDRECIPIENTCOUNT INTEGER, ZFLAGS INTEGER, ZGROUPEVENTTYPE INTEGER, ZISFROMME INTEGER, ZMESSAGEERRORSTATUS INTEGER, ZMESSAGESTATUS INTEGER, ZMESSAGETYPE INTEGER, ZSORT INTEGER, ZSPOTLIGHTSTATUS INTEGER, ZSTARRED INTEGER, ZCHATSESSION INTEGER, ZGROUPMEMBER INTEGER, ZLASTSESSION INTEGER, ZMEDIAITEM INTEGER, ZMESSAGEINFO INTEGER, ZPARENTMESSAGE INTEGER, ZMESSAGEDATE TIMESTAMP, ZSENTDATE TIMESTAMP, ZFROMJID VARCHAR, ZMEDIASECTIONID VARCHAR, ZPHASH VARCHAR, ZPUSHNAME VARCHAR, ZSTANZAID VARCHAR, ZTEXT VARCHAR, ZTOJID VARCHAR );", 
                "CREATE INDEX ZWAMESSAGE_ZCHATSESSION_INDEX ON ZWAMESSAGE (ZCHATSESSION);", 
                "CREATE INDEX ZWAMESSAGE_ZGROUPMEMBER_INDEX ON ZWAMESSAGE (ZGROUPMEMBER);", 
                "CREATE INDEX ZWAMESSAGE_ZLASTSESSION_INDEX ON ZWAMESSAGE (ZLASTSESSION);", 
                "CREATE INDEX ZWAMESSAGE_ZMEDIAITEM_INDEX ON ZWAMESSAGE (ZMEDIAITEM);", 
                "CREATE INDEX ZWAMESSAGE_ZMESSAGEINFO_INDEX ON ZWAMESSAGE (ZMESSAGEINFO);", 
                "CREATE INDEX ZWAMESSAGE_ZPARENTMESSAGE_INDEX ON ZWAMESSAGE (ZPARENTMESSAGE);", 
                "CREATE INDEX Z_WAMessage_docID ON ZWAMESSAGE (ZDOCID COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_messageDate ON ZWAMESSAGE (ZMESSAGEDATE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_messageErrorStatus ON ZWAMESSAGE (ZMESSAGEERRORSTATUS COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_messageStatus ON ZWAMESSAGE (ZMESSAGESTATUS COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_messageType ON ZWAMESSAGE (ZMESSAGETYPE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_sort ON ZWAMESSAGE (ZSORT COLLATE BINARY ASC);",
                "CREATE INDEX Z_WAMessage_stanzaID ON ZWAMESSAGE (ZSTANZAID COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_starred ON ZWAMESSAGE (ZSTARRED COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_dataItemVersion_messageDate ON ZWAMESSAGE (ZDATAITEMVERSION COLLATE BINARY ASC, ZMESSAGEDATE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_spotlightStatus_messageDate ON ZWAMESSAGE (ZSPOTLIGHTSTATUS COLLATE BINARY ASC, ZMESSAGEDATE COLLATE BINARY ASC);",
                "CREATE INDEX Z_WAMessage_chatSession_starred_messageDate ON ZWAMESSAGE (ZCHATSESSION COLLATE BINARY ASC, ZSTARRED COLLATE BINARY ASC, ZMESSAGEDATE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_chatSession_mediaSectionID_sort ON ZWAMESSAGE (ZCHATSESSION COLLATE BINARY ASC, ZMEDIASECTIONID COLLATE BINARY ASC, ZSORT COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessage_chatSession_sort ON ZWAMESSAGE (ZCHATSESSION COLLATE BINARY ASC, ZSORT COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAMESSAGEDATAITEM ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZINDEX INTEGER, ZOWNSTHUMBNAIL INTEGER, ZTYPE INTEGER, ZMESSAGE INTEGER, ZDATE TIMESTAMP, ZCHATJID VARCHAR, ZCONTENT1 VARCHAR, ZCONTENT2 VARCHAR, ZMATCHEDTEXT VARCHAR, ZSECTIONID VARCHAR, ZSENDERJID VARCHAR, ZSUMMARY VARCHAR, ZTHUMBNAILPATH VARCHAR, ZTITLE VARCHAR );", 
                "CREATE INDEX ZWAMESSAGEDATAITEM_ZMESSAGE_INDEX ON ZWAMESSAGEDATAITEM (ZMESSAGE);", 
                "CREATE INDEX Z_WAMessageDataItem_chatJID_type_sectionID_date ON ZWAMESSAGEDATAITEM (ZCHATJID COLLATE BINARY ASC, ZTYPE COLLATE BINARY ASC, ZSECTIONID COLLATE BINARY ASC, ZDATE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAMessageDataItem_senderJID_type_sectionID_date ON ZWAMESSAGEDATAITEM (ZSENDERJID COLLATE BINARY ASC, ZTYPE COLLATE BINARY ASC, ZSECTIONID COLLATE BINARY ASC, ZDATE COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAMESSAGEINFO ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZMESSAGE INTEGER, ZRECEIPTINFO BLOB );", 
                "CREATE INDEX ZWAMESSAGEINFO_ZMESSAGE_INDEX ON ZWAMESSAGEINFO (ZMESSAGE);", 
                "CREATE TABLE ZWAPROFILEPICTUREITEM ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZREQUESTDATE TIMESTAMP, ZJID VARCHAR, ZPATH VARCHAR, ZPICTUREID VARCHAR );", 
                "CREATE INDEX Z_WAProfilePictureItem_jid ON ZWAPROFILEPICTUREITEM (ZJID COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAPROFILEPUSHNAME ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZJID VARCHAR, ZPUSHNAME VARCHAR );", 
                "CREATE INDEX Z_WAProfilePushName_jid ON ZWAPROFILEPUSHNAME (ZJID COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAVCARDMENTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZISFROMME INTEGER, ZTRUSTEDWHENINDEXED INTEGER, ZMEDIAITEM INTEGER, ZDATE TIMESTAMP, ZSENDERJID VARCHAR, ZWHATSAPPID VARCHAR );", 
                "CREATE INDEX ZWAVCARDMENTION_ZMEDIAITEM_INDEX ON ZWAVCARDMENTION (ZMEDIAITEM);", 
                "CREATE INDEX Z_WAVCardMention_date ON ZWAVCARDMENTION (ZDATE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAVCardMention_whatsAppID ON ZWAVCARDMENTION (ZWHATSAPPID COLLATE BINARY ASC);", 
                "CREATE TABLE ZWAZ1PAYMENTTRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZAMOUNT_1000 INTEGER, ZSTATUS INTEGER, ZTYPE INTEGER, ZTIMESTAMP TIMESTAMP, ZBANKTRANSACTIONID VARCHAR, ZCREDENTIALID VARCHAR, ZCURRENCY VARCHAR, ZERRORCODE VARCHAR, ZGROUPJID VARCHAR, ZMESSAGESTANZAID VARCHAR, ZRECEIVERJID VARCHAR, ZSENDERJID VARCHAR, ZTRANSACTIONID VARCHAR, ZMETADATA BLOB );", 
                "CREATE INDEX Z_WAZ1PaymentTransaction_credentialId ON ZWAZ1PAYMENTTRANSACTION (ZCREDENTIALID COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAZ1PaymentTransaction_messageStanzaId ON ZWAZ1PAYMENTTRANSACTION (ZMESSAGESTANZAID COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAZ1PaymentTransaction_status ON ZWAZ1PAYMENTTRANSACTION (ZSTATUS COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAZ1PaymentTransaction_transactionId ON ZWAZ1PAYMENTTRANSACTION (ZTRANSACTIONID COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAZ1PaymentTransaction_type ON ZWAZ1PAYMENTTRANSACTION (ZTYPE COLLATE BINARY ASC);", 
                "CREATE INDEX Z_WAZ1PaymentTransaction_type_status ON ZWAZ1PAYMENTTRANSACTION (ZTYPE COLLATE BINARY ASC, ZSTATUS COLLATE BINARY ASC);", 
                "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
                "CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
                "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);"
            };
            #endregion
        }

        #region iDataProvider

        /// <summary>
        /// A lazy iterator: the chat query runs as the caller enumerates. For each chat it also
        /// runs a member query and one contact lookup per number, so the connection stays busy
        /// until enumeration ends.
        /// </summary>
        public IEnumerable<BaseWhatsappMsgThreadRecord> GetThreads()
        {
            foreach (var chat in this.helper.ExecuteDataReader<WhatsappChat>(WhatsappMsgSql.selectWhatsappChats))
            {
                var record = new BaseWhatsappMsgThreadRecord();
                chat.Fill(record);
                // The icon is only resolved when the object was built from a backup. Otherwise it
                // is null.
                record.chatIcon = this.GetChatIcon(chat.picturepath);

				// The record's own number list is filled in place. Nothing is assigned back to the
				// record.
				MsgNumberList list = record.numberInfos;

                // This uses the stored ZSESSIONTYPE, not the JID-based type that Fill wrote into
                // the record. Every non-P2P session gets its members listed.
                if (chat.chattype != SmsChatType.P2P)
                {
                    const string selectChatMembers = "select a.Z_PK as id, a.ZMEMBERJID as number, a.ZCONTACTNAME as name, a.ZCONTACTIDENTIFIER as contactId, a.ZISADMIN as isadmin, c.ZPATH as picturepath from ZWAGROUPMEMBER as a left join ZWACHATSESSION as b on a.ZCHATSESSION=b.Z_PK left join ZWAPROFILEPICTUREITEM as c on a.ZMEMBERJID=c.ZJID where a.ZISACTIVE <> 0 and a.ZCHATSESSION=@chatid";

                    // Only active members are returned, each with its profile picture path when a
                    // picture row exists for its JID.
                    foreach (var member in this.helper.ExecuteDataReader<WhatsappMember>(selectChatMembers, new SQLiteParameter("@chatid", chat.id)))
                    {
                        string number = member.number;
                        // By default the displayed name is the member JID trimmed at '@' by
                        // StringUtils.TrimAfter, and the push name is the stored contact name.
                        string name = StringUtils.TrimAfter(member.number, '@');
                        string npushname = member.name;
                        var headimagepath = member.picturepath;

                        // A match in the contact database replaces both: the name with the
                        // contact's phone number and the push name with the contact's full name.
                        var contactInfo = this.GetContactInfo(member.contactId);
                        if (null != contactInfo)
                        {
                            name = contactInfo.number;
                            npushname = contactInfo.name;
                        }

                        var detail = new MsgNumber(member.id, number, name, npushname);
                        detail.HeadImage = this.GetChatIcon(headimagepath);
                        detail.IsAdmin = member.isadmin != 0;
                        list.Add(detail);
                    }

                }
                else
                {
                   
                    // A one-to-one chat gets a single entry built from the chat's own JID and
                    // partner name, with the same contact override as group members.
                    string number = chat.contactJID;
                    string name = StringUtils.TrimAfter(chat.contactJID, '@');
                    string npushname = chat.chatname;
                    
                    
                    var contact = this.GetContactInfo(chat.contactId);
                    if (null != contact)
                    {
                        name = contact.number;
                        npushname = contact.name;
                    }

                    // This entry has id 0, because it does not come from a member row.
                    list.Add(new MsgNumber(0, number, name, npushname));
                }
                

                yield return record;
            }
        }

        /// <summary>
        /// Picture paths are stored without an extension. The .jpg file is tried first and then the
        /// .thumb file. A thumbnail is returned even when neither file exists, and a null or empty
        /// path gives null, as does the path constructor, which has no backupInfo.
        /// </summary>
        BaseThumbnailImage GetChatIcon(string picturepath)
        {
            if (!string.IsNullOrEmpty(picturepath) && this.backupInfo != null)
            {
                var fileinfo = this.backupInfo.GetBackupFile(domain, picturepath + ".jpg");
                if (!fileinfo.Exists)
                    fileinfo = this.backupInfo.GetBackupFile(domain, picturepath + ".thumb");
                return new BaseThumbnailImage(fileinfo, null);
            }

            return null;
        }
        
        /// <summary>
        /// 读取短信
        /// </summary>
        public IEnumerable<BaseWhatsappMessageRecord> GetItems(IWhatsappThread thread)
        {
            // Lazily yields every message of the thread in ZSORT order. Media rows are not
            // included here and are fetched per message by GetAttachments.
            foreach (WhatsappMsg msg in this.helper.ExecuteDataReader<WhatsappMsg>(WhatsappMsgSql.selectWhatsappMsgFromChatid, new SQLiteParameter("@chatid", thread.Id)))
            {
                var result = new BaseWhatsappMessageRecord();
                msg.Fill(result);
                yield return result;
            }
        }

        /// <summary>
        /// Yields the media rows that point at the message. Text messages give an empty sequence
        /// without any query.
        /// </summary>
        public IEnumerable<BaseWhatsappMsgAttachmentRecord> GetAttachments(IWhatsappMsgItem msgItem)
        {
            if (msgItem.MsgType != MsgType.Text)
            {
                foreach (WhatsappAttachment attachment in this.helper.ExecuteDataReader<WhatsappAttachment>(WhatsappMsgSql.selectWhatsappAttachmentFromMsgid, new SQLiteParameter("@msgid", msgItem.Id)))
                {
                    var result = new BaseWhatsappMsgAttachmentRecord();
                    attachment.Fill(result);

                    // The message type overrides the media type that Fill derived from the file
                    // extension. Only unmatched types keep the MIME-based guess.
                    switch (msgItem.MsgType)
                    {
                        case MsgType.Image:
                            result.mediaType = MediaType.Image;
                            break;
                        case MsgType.Video:
                            result.mediaType = MediaType.Video;
                            break;
                        case MsgType.Audio:
                            result.mediaType = MediaType.Audio;
                            break;
                        case MsgType.Document:
                            result.mediaType = MediaType.Document;
                            break;
                        case MsgType.vCard:
                            result.mediaType = MediaType.vCard;
                            break;
                        case MsgType.Location:
                            result.mediaType = MediaType.Location;
                            break;
                        case MsgType.Emotion:
                            result.mediaType = MediaType.Emotion;
                            break;
                        // For other types, the default is Other, and a known MIME type replaces
                        // it. For example, "image/png" on a notice message gives the media type of
                        // that MIME type.
                        default:
                            result.mediaType = MediaType.Other;
                            if (!string.IsNullOrEmpty(result.mimeType))
                            {
                                result.mediaType = MediaTypeHelper.MediaTypeByMimeType(result.mimeType);
                            }
                            break;

                    }

                    // Local paths are resolved only for backups, through the file id of the
                    // normalized media path. Without a backup, localpath and localthumb stay
                    // unset.
                    if (this.backupInfo != null)
                    {
                        if (!string.IsNullOrEmpty(attachment.attachmentpath))
                        {
                            result.localpath = this.backupInfo.GetBackupFilePath(this.GetAttachmentFileId(attachment.attachmentpath));
                        }
                        if (!string.IsNullOrEmpty(attachment.thumbpath))
                        {
                            result.localthumb = this.backupInfo.GetBackupFilePath(this.GetAttachmentFileId(attachment.thumbpath));
                        }
                    }

                    yield return result;
                }

            }
        }

        /// <summary>
        /// Normalizes a stored media path to the backup's relative form and returns its file id, or
        /// an empty string. For example, "/Media/1/a.jpg" loses the leading slash, gets the Message
        /// prefix and becomes "Message/Media/1/a.jpg", which is looked up. "Library/x.jpg" does not
        /// start with that prefix and gives an empty string.
        /// </summary>
        string GetAttachmentFileId(string path)
        {
            string fileid = string.Empty;

            if (this.backupInfo != null && !string.IsNullOrEmpty(path))
            {
                var relativePath = path;
                if (path.StartsWith("/")) relativePath = path.Substring(1);
                if (relativePath.StartsWith("Media/")) relativePath = UnixPath.Combine("Message", relativePath);

                if (relativePath.StartsWith("Message/Media/"))
                {
                    fileid = this.backupInfo.GetBackupFileId(this.domain, relativePath);
                }
            }

            return fileid;
        }

        /// <summary>
        /// Looks up a contact by its identifier in the separate contact database. The full name
        /// goes into name and the phone number into number. Without a contact helper the result is
        /// null, and callers then keep the values from the message database.
        /// </summary>
        WhatsappMember GetContactInfo(string contactId)
        {
            if (this.contactHelper != null)
            {
                const string selectContact = "select Z_PK as id, ZFULLNAME as name, ZPHONENUMBER as number from ZWAADDRESSBOOKCONTACT as a where a.ZIDENTIFIER=@contactId";
                return this.contactHelper.ExecuteDataItem<WhatsappMember>(selectContact, new SQLiteParameter("@contactId", contactId));
            }

            return null;
        }

        #region GetCount
        /// <summary>
        /// Sums ZFILESIZE over media rows with a positive size, as a 64-bit total. An empty table
        /// gives 0.
        /// </summary>
        public long GetTotalAttachmentSize()
        {
            long ret = 0;

            const string selectCount = "select ZFILESIZE as filesize from ZWAMEDIAITEM where filesize > 0";

            using (var reader = this.helper.ExecuteReader(selectCount))
            {
                while (reader.Read())
                {
                    ret += reader.GetInt64(0);
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Counts every media row, whatever its size or message.
        /// </summary>
        public int GetAttachmentCount()
        {
            const string selectCount = "select count(*) from ZWAMEDIAITEM";
            return this.helper.ExecuteIntScalar(selectCount);
        }

        /// <summary>
        /// 获取聊天数量
        /// </summary>
        /// <returns></returns>
        public int GetChatCount()
        {
            const string selectCount = "select count(*) from ZWACHATSESSION";
            return this.helper.ExecuteIntScalar(selectCount);
        }

        /// <summary>
        /// Counts every message of one chat, including rows without text.
        /// </summary>
        public int GetMsgCount(int chatid)
        {
            const string selectCount = "select count(*) from ZWAMESSAGE where ZCHATSESSION = @chatid ";
            return this.helper.ExecuteIntScalar(selectCount, new SQLiteParameter("@chatid", chatid));
        }

        /// <summary>
        /// Counts messages across all chats, but only rows whose ZTEXT is not null.
        /// </summary>
        public int GetMsgCount()
        {
            const string selectCount = "select count(*) from ZWAMESSAGE where ZTEXT is not null";
            return this.helper.ExecuteIntScalar(selectCount);
        }
        #endregion

        #region Update
        int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object currentObj)
        {
            return this.UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }

        /// <summary>
        /// The SQLite rowid is a 64-bit value narrowed to int here.
        /// </summary>
        int GetLastInsertRowId()
        {
            return (int)this.helper.GetLastInsertRowId();
        }
        
        /// <summary>
        /// Writes one item through the helper. For a new item with at least one affected row, the
        /// item's Id is set to the rowid SQLite just assigned.
        /// </summary>
        int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
        {
            var ret = this.helper.UpdateTableByDataItem(tableName, dataItem.ItemState, originalObj, currentObj);

            if (ret > 0 && DataItemState.New == dataItem.ItemState) dataItem.Id = GetLastInsertRowId();

            return ret;
        }
        /// <summary>
        /// Removes the chat's messages, group row and members, and then the chat row. Only the
        /// count from the last delete, 0 or 1, is returned.
        /// </summary>
        int DeleteThread(IWhatsappThread thread)
        {
            var param = new SQLiteParameter[] { new SQLiteParameter("@chatid", thread.Id) };

            this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteMessage, param);

            this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteGroup, param);

            this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteGroupMember, param);

            return this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteChat, param);

        }

        /// <summary>
        /// The media, data-item and info rows are removed by message id, then the message row.
        /// Only the count from that last delete is returned.
        /// </summary>
        int DeleteItem(IWhatsappMsgItem item)
        {
            SQLiteParameter[] param = new SQLiteParameter[]
            {
                new SQLiteParameter("@msgid", item.Id)
            };

            this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteAttachment, param);

            this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteAttachmentUrl, param);

            this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteMsgInfo, param);

            return this.helper.ExecuteNonQuery(WhatsappMsgSql.deleteMsg, param);

        }

        /// <summary>
        /// Inserts a group info row and one member row per number, and returns the new group key,
        /// or 0 when no group was written. Example: with a cached Z_MAX of 4 for groups and 10 for
        /// members, a thread with three numbers gets group key 5 and member keys 11, 12 and 13. The
        /// first member becomes the admin.
        /// </summary>
        int AddGroupMembers(IWhatsappThread thread)
        {
            int ret = 0;
            // Threads with one number or none get no group. The 0 returned is stored as the chat's
            // ZGROUPINFO.
            if (thread.NumberInfos != null && thread.NumberInfos.Count > 1)
            {
                // The key is taken before the insert is tried. If the insert affects no row, the
                // counter stays advanced and 0 is returned.
                this.maxgroupid++;

                // The first number is treated as the group's creator, source and subject owner.
                IMsgNumber creator = thread.NumberInfos[0];

                //插入群信息
                SQLiteParameter[] cparam = 
            {
                new SQLiteParameter("@maxgroupid", this.maxgroupid),
                new SQLiteParameter("@groupzent", this.groupzent),
                new SQLiteParameter("@groupzopt", 3),
                new SQLiteParameter("@chatid", thread.Id),
                new SQLiteParameter("@createtime", DateTimeUtils.ToEpoch2001(thread.Time)),
                new SQLiteParameter("@subjecttime", DateTimeUtils.ToEpoch2001(thread.Time)),
                new SQLiteParameter("@createJID", creator.Number),
                new SQLiteParameter("@pictureid", string.Empty),
                new SQLiteParameter("@srcJID", creator.Number),
                new SQLiteParameter("@subjectownerJID", creator.Number)
            };

                // thread.Id must already hold the chat key, because the group row points at it
                // before AddThread writes the chat.
                if (this.helper.ExecuteNonQuery(WhatsappMsgSql.insertGroupInfo, cparam) > 0)
                {
                    // The stored Z_MAX is raised right after each insert, so the table and counter
                    // stay in step even if a later member insert throws.
                    this.helper.ExecuteNonQuery(WhatsappMsgSql.updateGroupMaxid, new SQLiteParameter("@maxid", this.maxgroupid));

                    ret = this.maxgroupid;

                    //插入群员信息
                    int isadmin = 0;  //群主是管理员
                    // Only the first member gets isadmin 1. The reset at the top of each pass
                    // keeps the rest at 0.
                    bool isfirst = true;
                    foreach (var member in thread.NumberInfos)
                    {
                        this.maxmemberid++;

                        isadmin = 0;

                        if (isfirst)
                        {
                            isfirst = false;
                            isadmin = 1;
                        }

                        // Each member row takes the contact identifier and name from the thread.
                        // Only the JID comes from the member itself.
                        SQLiteParameter[] mparam = 
                    {
                        new SQLiteParameter("@maxmemberid", this.maxmemberid),
                        new SQLiteParameter("@zmemberent", this.zmemberent),
                        new SQLiteParameter("@zmemberopt", 2),
                        new SQLiteParameter("@isadmin", isadmin),
                        new SQLiteParameter("@chatid", thread.Id),
                        new SQLiteParameter("@contactuid", thread.ContactId),
                        new SQLiteParameter("@contactname", thread.ContactName),
                        new SQLiteParameter("@memberJID", member.Number)
                    };
                        this.helper.ExecuteNonQuery(WhatsappMsgSql.insertGroupMember, mparam);
                        this.helper.ExecuteNonQuery(WhatsappMsgSql.updateGroupMemberMaxid, new SQLiteParameter("@maxid", this.maxmemberid));
                    }
                } //群信息

            }

            return ret;
        }

        /// <summary>
        /// Inserts the chat row with the thread's own Id as its key and groupid as its group link.
        /// Example: a group thread with 10 items is written with Z_OPT 20, message counter 10,
        /// spotlight status 1 and the given group key.
        /// </summary>
        int AddThread(IWhatsappThread thread, int groupid)
        {
            // Group chats get spotlight status 1 and all other chats get -5.
            int status = -5;
            if (thread.ChatType == SmsChatType.Group)
            {
                status = 1;
            }

            SQLiteParameter[] param = 
            {
                new SQLiteParameter("@maxchatid", thread.Id),
                new SQLiteParameter("@zchatent", this.zchatent),
                new SQLiteParameter("@zchatopt", thread.Items.Count*2),
                new SQLiteParameter("@msgcount", thread.Items.Count),
                new SQLiteParameter("@chattype", thread.ChatType),
                new SQLiteParameter("@status", status),
                new SQLiteParameter("@groupinfo", groupid),
                new SQLiteParameter("@lastmsgid", thread.LastMsgId),
                new SQLiteParameter("@lastmsgtime", DateTimeUtils.ToEpoch2001(thread.Time)),
                new SQLiteParameter("@contactuid", thread.ContactId),
                new SQLiteParameter("@contactJID", thread.ContactJID),
                new SQLiteParameter("@etag", null),
                new SQLiteParameter("@partnername",thread.ChatName)
            };

            var ret = this.helper.ExecuteNonQuery(WhatsappMsgSql.insertChat, param);

            // With an explicit INTEGER PRIMARY KEY, the last insert rowid is that key, so Z_MAX
            // becomes thread.Id.
            this.helper.ExecuteNonQuery(WhatsappMsgSql.updateChatMaxid, new SQLiteParameter("@maxid", this.helper.GetLastInsertRowId()));

            return ret;

        }

        /// <summary>
        /// Writes one message row for each attachment, each pointing at its own new media row, or a
        /// single row when there are none. A message with two attachments thus becomes two message
        /// rows, and the returned count is 2.
        /// </summary>
        int AddItem(IWhatsappMsgItem item)
        {
            var ret = 0;
            var threadid = item.ThreadId;
            BaseWhatsappMessageRecord record = (BaseWhatsappMessageRecord)item.Record;

            // The media row is inserted first so its key can be stored in the message row's
            // ZMEDIAITEM.
            if (item.Attachments.Count > 0)
            {
                foreach (IWhatsappAttachment child in item.Attachments)
                {
                    int newattachid;
                    this.AddAttachment(child, out newattachid);
                    ret += this.AddItem(record, threadid, newattachid);
                }
            }
            else
            {
                ret += this.AddItem(record, threadid, null);
            }
            // The UPDATE run inside AddItem does not change SQLite's last insert rowid, so Z_MAX
            // is set to the key of the last message inserted.
            this.helper.ExecuteNonQuery(WhatsappMsgSql.updateMsgMaxid, new SQLiteParameter("@maxid", this.helper.GetLastInsertRowId()));

            return ret;
        }

        /// <summary>
        /// Z_PK is left out, so SQLite assigns the message key. The group member is always 0, and
        /// the sent date is the same as the message date. Media kinds keep their stored type, the
        /// reverse of the reader's mapping; every other kind is written as text.
        /// </summary>
        int AddItem(BaseWhatsappMessageRecord record, int chatid, object attachmentId)
        {
            var ret = 0;
            int groupid = 0;
            // Types with no case here, such as GroupEvent or Notice, are written as Text (0).
            WhatsappMsgType msgtype = WhatsappMsgType.Text;
            switch (record.msgType)
            {
                case MsgType.Image: msgtype = WhatsappMsgType.Image; break;
                case MsgType.Video: msgtype = WhatsappMsgType.Video; break;
                case MsgType.Audio: msgtype = WhatsappMsgType.Audio; break;
                case MsgType.vCard: msgtype = WhatsappMsgType.vCard; break;
                case MsgType.Location: msgtype = WhatsappMsgType.Location; break;
                case MsgType.Document: msgtype = WhatsappMsgType.Document; break;
                case MsgType.Emotion: msgtype = WhatsappMsgType.Emotion; break;
            }
            // The chat key is passed separately because the record itself is not tied to a chat id
            // here.
            SQLiteParameter[] param = 
            {
                new SQLiteParameter("@zmsgent", this.msgent),
                new SQLiteParameter("@zmsgopt", 3),
                new SQLiteParameter("@isfromme", record.isfromme),
                new SQLiteParameter("@sort", record.sort),
                new SQLiteParameter("@msgtype", (int)msgtype),
                new SQLiteParameter("@chatid", chatid),
                new SQLiteParameter("@groupmemberid", groupid),
                new SQLiteParameter("@attachmentid", attachmentId),
                new SQLiteParameter("@msgtime", DateTimeUtils.ToEpoch2001(record.time)),
                new SQLiteParameter("@sendtime", DateTimeUtils.ToEpoch2001(record.time)),
                new SQLiteParameter("@fromJID", record.number),
                new SQLiteParameter("@hash", null),
                new SQLiteParameter("@pushname", record.contactName),
                new SQLiteParameter("@stanzaid", record.stanzaid),
                new SQLiteParameter("@text", record.text),
                new SQLiteParameter("@toJID", record.tonumber)
            };

            ret += this.helper.ExecuteNonQuery(WhatsappMsgSql.insertMessage, param);
            // The media row was written before its message, under the message's old id, so it is
            // pointed at the key SQLite gave the message.
            if (attachmentId != null)
                this.helper.ExecuteNonQuery(WhatsappMsgSql.updateAttachmentMsgid, new SQLiteParameter("@msgid", this.helper.GetLastInsertRowId()), new SQLiteParameter("@attachid", attachmentId));

            return ret;
        }

        /// <summary>
        /// Z_PK is left out here as well. The new key is read back from SQLite, saved as the cached
        /// maximum and as Z_MAX, and returned through attachmentId. A media row without a date
        /// (read as DateTime.MinValue) is written back without one.
        /// </summary>
        int AddAttachment(IWhatsappAttachment attachment, out int attachmentId)
        {
            // This is the message id the item had before it was written. The message insert later
            // re-points the media row at the new key.
            var msgid = attachment.MsgId;
            BaseWhatsappMsgAttachmentRecord record = (BaseWhatsappMsgAttachmentRecord)attachment.Record;

            SQLiteParameter[] param = 
            {
                new SQLiteParameter("@attachzent", this.attachzent),
                new SQLiteParameter("@attachzopt", 8),
                new SQLiteParameter("@filesize", record.fileSize),
                new SQLiteParameter("@duration", record.duration),
                new SQLiteParameter("@msgid", msgid),
                new SQLiteParameter("@latitude", record.latitude),
                new SQLiteParameter("@longitude", record.longitude),
                new SQLiteParameter("@mediaurltime", record.modifiedTime == DateTime.MinValue ? (object)null : DateTimeUtils.ToEpoch2001(record.modifiedTime)),
                new SQLiteParameter("@attachmentpath", record.path),
                new SQLiteParameter("@mediaurl", record.attachmenturl),
                new SQLiteParameter("@title", record.title),
                new SQLiteParameter("@vcardname", record.vcardname),
                new SQLiteParameter("@vcardstring", record.data != null ? record.data.Text : null),
                new SQLiteParameter("@thumbpath", record.thumbpath),
                new SQLiteParameter("@mediakey", null),
                new SQLiteParameter("@metadata", null)
            };

            // The media row's key comes from SQLite, not from the cached maximum, so gaps or
            // earlier rows cannot cause a key clash.
            var ret = this.helper.ExecuteNonQuery(WhatsappMsgSql.insertAttachment, param);

            this.maxattachid = (int)this.helper.GetLastInsertRowId();

            this.helper.ExecuteNonQuery(WhatsappMsgSql.updateAttachmentMaxid, new SQLiteParameter("@maxid", this.maxattachid));

            attachmentId = this.maxattachid;

            return ret;
        }

        /// <summary>
        /// Applies a thread's pending state. Deleted removes it. New writes the group first and
        /// then the chat, because the chat row stores the group key. Updated changes nothing and
        /// returns 0.
        /// </summary>
        public int UpdateThread(IWhatsappThread thread)
        {
            // The cached entity numbers and maxima have to be loaded before any insert, because
            // the inserts write Z_ENT from them and AddGroupMembers counts keys up from them.
            this.InitWhatsappKeys();

            var ret = 0;
           
            switch (thread.ItemState)
            {
                case DataItemState.Deleted:  //删除
                    ret = this.DeleteThread(thread);
                    break;

                case DataItemState.New: //新建
                    int groupid = this.AddGroupMembers(thread);
                    ret = this.AddThread(thread, groupid);
                    break;

                case DataItemState.Updated:  //修改
                    break;

            }

            return ret;
        }

        /// <summary>
        /// Applies a message's pending state the same way. Deleted removes the message and its
        /// related rows, New inserts it with its attachments, and Updated returns 0 without
        /// writing.
        /// </summary>
        public int UpdateItem(IWhatsappMsgItem item)
        {
            this.InitWhatsappKeys();
            int ret = 0;
            switch (item.ItemState)
            {
                case DataItemState.Deleted:  //删除
                    ret = this.DeleteItem(item);
                    break;

                case DataItemState.New: //新建
                    ret = this.AddItem(item);
                    break;

                case DataItemState.Updated:  //修改
                    break;

            }

            return ret;
        }

        public int UpdateAttachment(IWhatsappAttachment attachment)
        {
            int ret = 1;

            return ret;
        }

        /// <summary>
        /// Empties seven tables: media, data items, chats, groups, members, messages and message
        /// info. The clear*Update statements are not run here, so Z_PRIMARYKEY keeps its earlier
        /// Z_MAX values. It always returns 0.
        /// </summary>
        public int ClearAll()
        {
            this.helper.ExecuteNonQuery(WhatsappMsgSql.clearAttachment);
            this.helper.ExecuteNonQuery(WhatsappMsgSql.clearAttachmentUrl);
            this.helper.ExecuteNonQuery(WhatsappMsgSql.clearChat);
            this.helper.ExecuteNonQuery(WhatsappMsgSql.clearGroup);
            this.helper.ExecuteNonQuery(WhatsappMsgSql.clearGroupMember);
            this.helper.ExecuteNonQuery(WhatsappMsgSql.clearMessage);
            this.helper.ExecuteNonQuery(WhatsappMsgSql.clearMsgInfo);

            return 0;
        }

        #endregion

        /// <summary>
        /// Opens the helper's connection and starts a transaction on it. The transaction is kept in
        /// a field for EndUpdate to finish.
        /// </summary>
        public void BeginUpdate()
        {
            this.helper.Open();
            this.transaction = this.helper.Connection.BeginTransaction();
        }

        /// <summary>
        /// Commits the open transaction, and does nothing when none is open. The field is cleared
        /// before the commit, so a second call or a failure cannot reuse it. On a commit error the
        /// transaction is rolled back and the error rethrown, and it is disposed in every case.
        /// </summary>
        public void EndUpdate()
        {
            var ts = this.transaction;
            if (null != ts)
            {
                try
                {
                    this.transaction = null;
                    ts.Commit();
                }
                catch (Exception)
                {
                    ts.Rollback();
                    throw;
                }
                finally
                {
                    ts.Dispose();
                }
            }
        }

        #endregion

    }

    #endregion
}
