using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Data.SQLite;
using System.Collections.Generic;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 微信通讯录数据库对象。
    /// </summary>
    public class WeChatContactDB : IWeChatContactDB, IDisposable
    {
        string dbPath;
        WeChatAccountRecord account;
        protected SqliteHelper helper;
        IIOSBackupStorage backupInfo;
        /// <summary>
        /// 联系人类型。
        /// </summary>
        private enum AccountType : int
        {
            WeChatId = 0,
            Name = 1,
            NamePinyin = 2,
            AliasFirst = 3,
            AliasUpperFirst = 4,
            Alias = 5,
            Description = 6,
            Tag = 7,
            Unknown = 8
        }
        /// <summary>
        /// 联系人账户信息。
        /// </summary>
        class FriendAccount
        {
            [Obfuscation(Exclude = true)]
            public string value;
            [Obfuscation(Exclude = true)]
            public AccountType type;
        }
        /// <summary>
        /// 联系人数据项。
        /// </summary>
        class FriendItem
        {
            [Obfuscation(Exclude = true)]
            public string username;
            [Obfuscation(Exclude = true)]
            public int type;
            [Obfuscation(Exclude = true)]
            public int flag;
            [Obfuscation(Exclude = true)]
            public int imgstatus;
            [Obfuscation(Exclude = true)]
            public string encodename;
            [Obfuscation(Exclude = true)]
            public byte[] localcontact;
            [Obfuscation(Exclude = true)]
            public byte[] othercontact;
            [Obfuscation(Exclude = true)]
            public byte[] remarkcontact;
            [Obfuscation(Exclude = true)]
            public byte[] headimage;
            [Obfuscation(Exclude = true)]
            public byte[] profile;
            [Obfuscation(Exclude = true)]
            public byte[] social;
            [Obfuscation(Exclude = true)]
            public byte[] chatroom;
            [Obfuscation(Exclude = true)]
            public byte[] brand;
            /// <summary>
            /// 获取账户的类型。
            /// </summary>
            /// <param name="flag"></param>
            /// <returns></returns>
            private AccountType GetAccountType(byte flag) => (flag) switch
            {
                0x12 => AccountType.WeChatId,
                0x22 => AccountType.AliasFirst,
                0x32 => AccountType.NamePinyin,
                0x42 => AccountType.Tag,

                0x0a => AccountType.Name,
                0x1a => AccountType.Alias,
                0x2a => AccountType.AliasUpperFirst,
                0x3a => AccountType.Description,
                _ => AccountType.Unknown,
            };
            /// <summary>
            /// 解析联系人备注。
            /// </summary>
            /// <param name="byRemark"></param>
            /// <returns></returns>
            private List<FriendAccount> ParseContactRemark(byte[] byRemark, string username)
            {
                List<FriendAccount> values = new List<FriendAccount>();
                if (byRemark != null)
                {
                    int len = 0;
                    int index = 0;
                    do
                    {
                        FriendAccount account = new FriendAccount();
                        // Each remark entry is laid out as one tag byte, a varint length, then
                        // that many UTF-8 bytes; e.g. 0x0a 0x03 followed by three bytes yields a
                        // Name of three bytes. The first unrecognised tag stops the whole parse,
                        // so later entries are dropped.
                        byte type = byRemark[index];
                        account.type = this.GetAccountType(type);
                        if (account.type == AccountType.Unknown)
                        {
                            break;
                        }
                        index++;
                        // The length is a varint of seven bits per byte; a truncated blob makes
                        // this read or the copy below throw.
                        len = 0;
                        int shift = 0;
                        byte lenByte;
                        do
                        {
                            lenByte = byRemark[index];
                            index++;
                            len |= (lenByte & 0x7f) << shift;
                            shift += 7;
                        } while ((lenByte & 0x80) != 0);
                        byte[] buf = new byte[len];
                        Array.Copy(byRemark, index, buf, 0, len);
                        account.value = Encoding.UTF8.GetString(buf);
                        // An empty WeChatId entry is replaced by the row's own username so the
                        // record still carries an identifier.
                        if (string.IsNullOrEmpty(account.value) && account.type == AccountType.WeChatId)
                        {
                            account.value = username;
                        }
                        index += len;
                        values.Add(account);
                    } while (index < byRemark.Length);
                }
                return values;
            }
            /// <summary>
            /// 解析头像信息。
            /// </summary>
            /// <param name="byimage"></param>
            /// <returns></returns>
            private string[] ParseContactHeadImage(byte[] byimage)
            {
                List<string> headImageUrls = new List<string>();
                if (byimage != null && byimage.Length > 0)
                {
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(byimage), Encoding.ASCII))
                    {
                        // The first two bytes of the head image blob are skipped unread; only the
                        // following tag byte decides whether a URL string follows.
                        reader.ReadInt16();
                        byte type = reader.ReadByte();
                        // Only the first URL after the header is read, so at most one entry is
                        // ever returned; any other tag yields an empty array.
                        switch (type)
                        {
                            case 0x0a:
                            case 0x12:
                            case 0x1a:
                                {
                                    string str = this.ReadString(reader);
                                    if (!string.IsNullOrEmpty(str))
                                    {
                                        headImageUrls.Add(str);
                                    }
                                }
                                break;
                        }
                    }
                }
                return headImageUrls.ToArray();
            }
            /// <summary>
            /// 读取二进制数据。
            /// </summary>
            /// <param name="reader"></param>
            /// <returns></returns>
            private byte[] ReadData(BinaryReader reader)
            {
                byte type = reader.ReadByte();
                // The length prefix is one byte, so a zero length returns null rather than an
                // empty array, and callers treat that as no string.
                if (type > 0)
                {
                    // A single 0x01 byte straight after the length is consumed and not counted in
                    // the data; PeekChar decodes with the reader's encoding, which is why it is
                    // compared against 1 rather than read as raw bytes.
                    if (reader.PeekChar() == 1)
                    {
                        reader.ReadByte();
                    }
                    return reader.ReadBytes(type);
                }
                return null;
            }
            /// <summary>
            /// 读取字符串。
            /// </summary>
            /// <param name="reader"></param>
            /// <returns></returns>
            private string ReadString(BinaryReader reader)
            {
                byte[] data = this.ReadData(reader);
                if (data != null)
                {
                    return Encoding.UTF8.GetString(data);
                }
                return null;
            }
            /// <summary>
            /// 解析群联系人列表。
            /// </summary>
            /// <returns></returns>
            private string[] ParseContactChatRoom()
            {
                List<string> participants = new List<string>();
                if (this.chatroom != null)
                {
                    //获取群联系人列表。
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(this.chatroom), Encoding.UTF8))
                    {
                        //解析字段
                        byte type = reader.ReadByte();
                        //0x0a表示群列表
                        if (type == 0x0a)
                        {
                            //解析参与者列表
                            string str = this.ReadString(reader);
                            if (!string.IsNullOrEmpty(str))
                            {
                                // Members are stored as one semicolon-separated string; an empty
                                // piece, for example from a trailing semicolon, is still added as
                                // a member.
                                string[] members = str.Split(';');
                                for (int i = 0; i < members.Length; i++)
                                {
                                    participants.Add(members[i]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A contact without a chatroom blob is treated as a list holding only itself,
                    // so callers always get at least one entry in that case.
                    participants.Add(this.username);
                }
                return participants.ToArray();
            }
            /// <summary>
            /// 填充类型。
            /// </summary>
            /// <param name="record"></param>
            /// <param name="db"></param>
            public void Fill(BaseWeChatContactRecord record, WeChatContactDB db)
            {
                record.leveltype = this.type;
                record.username = this.username;
                record.profile = this.profile;
                record.chatroom = this.chatroom;
                record.localcontact = this.localcontact;
                record.imgstatus = this.imgstatus;
                record.othercontact = this.othercontact;
                record.byheadimage = this.headimage;
                record.remarkcontact = this.remarkcontact;
                record.brand = this.brand;
                record.encodename = this.encodename;
                record.flag = this.flag;
                record.social = this.social;
                record.headimages = this.ParseContactHeadImage(this.headimage);
                // Classification goes by the username text: a chatroom suffix wins over the gh_
                // prefix, and everything else counts as an ordinary user.
                if (this.username.ToLower().Contains("@chatroom"))
                {
                    record.type = WechatContactType.Chatroom;
                }
                else if (this.username.ToLower().StartsWith("gh_"))
                {
                    record.type = WechatContactType.Account;
                }
                else
                {
                    record.type = WechatContactType.WeChatUser;
                }
                //解析微信联系人信息。
                foreach (FriendAccount account in this.ParseContactRemark(this.remarkcontact, this.username))
                {
                    //账户名(短号)
                    switch (account.type)
                    {
                        case AccountType.WeChatId:
                            record.wechatid = account.value;
                            break;
                        case AccountType.Name:
                            record.name = account.value;
                            break;
                        case AccountType.Alias:
                            record.alias = account.value;
                            break;
                        case AccountType.Description:
                            record.description = account.value;
                            break;
                    }
                }
                // When no alias entry is present the display name stands in, so alias is null only
                // when name is too.
                if (string.IsNullOrEmpty(record.alias))
                {
                    record.alias = record.name;
                }
                record.numbers = this.ParseContactChatRoom();
                record.names = new MsgNumberList();
                // Only lists with more than one entry are resolved member by member; a one-person
                // list falls through to the branch that adds the contact itself.
                if (record.numbers != null && record.numbers.Length > 1)
                {
                    foreach (var str in record.numbers)
                    {
                        // Each member triggers a separate query and a full Fill of that member, so
                        // a large group costs one lookup per member; members not found in Friend
                        // are left out of names.
                        BaseWeChatContactRecord member = db.GetContactInfo(str);
                        if (member != null)
                        {
                            MsgNumber number = new MsgNumber(0, str, member.name);
                            // If several URLs parse, the last valid one becomes the thumbnail.
                            foreach (string headurl in member.headimages)
                            {
                                if (Uri.TryCreate(headurl, UriKind.Absolute, out Uri uri))
                                {
                                    number.HeadImage = new BaseThumbnailImage(uri);
                                }
                            }
                            record.names.Add(number);
                        }
                    }
                }
                else
                {
                    IMsgNumber number = record.names.Add(0, this.username, record.name);
                    foreach (string headurl in record.headimages)
                    {
                        if (Uri.TryCreate(headurl, UriKind.Absolute, out Uri uri))
                        {
                            number.HeadImage = new BaseThumbnailImage(uri);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Column aliases match the FriendItem field names so the helper can map each row onto
        /// those fields by name.
        /// </summary>
        const string selectContactInfoFromId = "select userName as username, type, certificationFlag as flag, imgStatus as imgstatus, encodeUserName as encodename, dbContactlocal as localcontact, dbContactOther as othercontact, dbContactRemark as remarkcontact, dbContactHeadImage as headimage, dbContactProfile as profile, dbContactSocial as social, dbContactChatRoom as chatroom, dbContactBrand as brand  from Friend where userName = @chatid";
        /// <summary>
        /// Types below 2 and type 4 are left out; GetContactCount uses the same filter so the count
        /// matches this list.
        /// </summary>
        const string selectContactItems = "select userName as username, type, certificationFlag as flag, imgStatus as imgstatus, encodeUserName as encodename, dbContactlocal as localcontact, dbContactOther as othercontact, dbContactRemark as remarkcontact, dbContactHeadImage as headimage, dbContactProfile as profile, dbContactSocial as social, dbContactChatRoom as chatroom, dbContactBrand as brand  from Friend where type >= 2 and type != 4";
        const string insertContactItem = "insert into Friend(userName, type, certificationFlag, imgStatus, encodeUserName, dbContactlocal, dbContactOther, dbContactRemark, dbContactHeadImage, dbContactProfile, dbContactSocial, dbContactChatRoom, dbContactBrand, extFlag) " +
            "values(@username, @type, @flag, @imgstatus, @encodename, @localcontact, @othercontact, @remarkcontact, @headimage, @profile, @social, @chatroom, @brand, 0)";
        /// <summary>
        /// 构造成员对象。
        /// </summary>
        /// <param name="dbpath"></param>
        /// <param name="needCheckCreateDB"></param>
        public WeChatContactDB(string dbpath, bool needCheckCreateDB)
        {
            this.dbPath = dbpath;
            // Both constructors open the database with the same settings: Unix-epoch UTC dates and
            // WAL journaling.
            this.helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
        }
        /// <summary>
        /// 构造成员对象。
        /// </summary>
        /// <param name="backupInfo"></param>
        /// <param name="needCheckCreateDB"></param>
        public WeChatContactDB(IIOSBackupStorage backupInfo, bool needCheckCreateDB)
        {
            this.backupInfo = backupInfo;
            // The contact database path and the current account both come from the message
            // database of the same backup.
            WeChatMsgDB msgdb = new WeChatMsgDB(backupInfo, false);
            this.dbPath = msgdb.ContactPath;
            this.account = msgdb.GetCurrentAccount();
            msgdb.Dispose();
            this.helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
        }
        /// <summary>
        /// 释放数据库资源。
        /// </summary>
        public void Dispose()
        {
            // Only the SQLite helper is released; the backup storage is not disposed here.
            this.helper.Dispose();
        }
        /// <summary>
        /// 获取当前账户。
        /// </summary>
        /// <returns></returns>
        public WeChatAccountRecord GetCurrentAccount()
        {
            return this.account;
        }
        /// <summary>
        /// 提交。
        /// </summary>
        public void Commit()
        {

        }
        /// <summary>
        /// 数据库是否存在。
        /// </summary>
        public bool Exists => File.Exists(this.dbPath);
        /// <summary>
        /// 获取联系人数量。
        /// </summary>
        /// <returns></returns>
        public int GetContactCount()
        {
            // This filter must stay in step with selectContactItems, otherwise the count and the
            // enumerated items disagree.
            return this.helper.ExecuteIntScalar("select count(*) from Friend where type >= 2 and type != 4", null);
        }
        /// <summary>
        /// 获取联系人信息。
        /// </summary>
        /// <param name="chatid"></param>
        /// <returns></returns>
        public BaseWeChatContactRecord GetContactInfo(string chatid)
        {
            FriendItem friend = this.helper.ExecuteDataItem<FriendItem>(selectContactInfoFromId, new SQLiteParameter("@chatid", chatid));
            if (friend != null)
            {
                BaseWeChatContactRecord record = new BaseWeChatContactRecord();
                friend.Fill(record, this);
                return record;
            }
            return null;
        }
        /// <summary>
        /// 获取所有联系人信息。
        /// </summary>
        /// <returns></returns>
        public IEnumerable<BaseWeChatContactRecord> GetItems()
        {
            // Each row is mapped to a FriendItem and then filled into a new record; Fill can run
            // further queries on this same helper for group members.
            return this.helper.ExecuteDataParser<FriendItem, BaseWeChatContactRecord>((item1, item2) =>
            {
                item1.Fill(item2, this);
            }, selectContactItems);
        }
        /// <summary>
        /// 更新联系人。
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int UpdateItem(IWeChatContactItem item)
        {
            BaseWeChatContactRecord record = (BaseWeChatContactRecord)item.Record;
            // Insert only when no row has this username; an existing row is left unchanged and 1
            // is returned as if one row was written.
            if (0 >= this.helper.ExecuteIntScalar("select count(*) from Friend where userName = @username", new SQLiteParameter("@username", item.UserName)))
            {
                // The existence check uses item.UserName but the insert uses record.username, so
                // both must hold the same value for the check to mean anything.
                SQLiteParameter[] parameters = new SQLiteParameter[]{
                    new SQLiteParameter("@username", record.username),
                    new SQLiteParameter("@type", record.leveltype),
                    new SQLiteParameter("@flag", record.flag),
                    new SQLiteParameter("@imgstatus", record.imgstatus),
                    new SQLiteParameter("@encodename", record.encodename),
                    new SQLiteParameter("@localcontact", record.localcontact),
                    new SQLiteParameter("@othercontact", record.othercontact),
                    new SQLiteParameter("@remarkcontact", record.remarkcontact),
                    new SQLiteParameter("@headimage", record.byheadimage),
                    new SQLiteParameter("@profile", record.profile),
                    new SQLiteParameter("@social", record.social),
                    new SQLiteParameter("@chatroom", record.chatroom),
                    new SQLiteParameter("@brand", record.brand)
                };
                return this.helper.ExecuteNonQuery(insertContactItem, parameters);
            }
            return 1;
        }
        /// <summary>
        /// 清除所有数据。
        /// </summary>
        /// <returns></returns>
        public int ClearAll()
        {
            // This deletes every row with type 2 or above, including type 4 rows that the count
            // and the item list leave out.
            return this.helper.ExecuteNonQuery("delete from Friend where type >= 2");
        }
        public void BeginUpdate()
        {
        }
        public void EndUpdate()
        {
        }
    }
}
