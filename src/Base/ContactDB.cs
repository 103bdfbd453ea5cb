using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;   
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;
namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 联系人数据库
    /// </summary>
    public class ContactDB : IContactDB, IDisposable
    {
        private string accountDBPath;
        private string addressBookDBPath;
        private string imageDBPath;
        private Version version;
        private SqliteHelper accountHelper;
        private SqliteHelper addressHelper;
        private SqliteHelper imageHelper;

        #region SQL
        /* 基本信息表
         * !!!Table BaseInfoTable(ABPerson)
         * BaseInfoKey: Id
         * BaseInfoType: int
         */

        /* ABPerson表中的通讯录信息
         * !!!Table ABPerson.ContactInfo
         * BaseInfoKey: Id
         * BaseInfoType: DBContactItem
         */
        private string GetBaseInfo_ABPerson;
        private const string GetBaseInfo_ABPersonFields =
            "SELECT a.ROWID as Id, First, Last, Middle, FirstPhonetic as FirstPro, MiddlePhonetic as MiddlePro, LastPhonetic as LastPro, Organization as org, Department as depart, Note as note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, CreationDate as createTime, ModificationDate as modifyTime, a.ExternalIdentifier as exIdentify, StoreID as storeId, DisplayName as displayName, a.ExternalModificationTag as exModifyTag, a.ExternalUUID as uuid, FirstSortSection as firstSec, LastSortSection as lastSec, FirstSortLanguageIndex as firstIndex, LastSortLanguageIndex as lastIndex, PersonLink, ImageURI as uri, IsPreferredName, b.Name as storeName, b.Type as storeType ";
        private const string GetBaseInfo_ABPerson9Fields =
            ", a.PreviousFamilyName as Maiden ";
        private const string GetBaseInfo_ABPerson10Fields =
            ", a.guid as guid ";
        private const string GetBaseInfo_ABPersonFrom =
            " FROM ABPerson a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";
        private string GetInfoExpLocal_ABPerson;
        private string GetLocalInfo_ABPerson;


        /* !!!Table Count
        * BaseInfoKey: ""
        * BaseInfoType: int
        */

        private const string GetAllPersonCount = "select count(*)" + GetBaseInfo_ABPersonFrom;
        private const string GetExpLocalPersonCount = "select count(*)" + GetBaseInfo_ABPersonFrom + " WHERE b.Type != 0";
        private const string GetLocalPersonCount = "select count(*)" + GetBaseInfo_ABPersonFrom + " WHERE b.Type = 0";


        /* ABStore表中的通讯录账户的基本信息
         * !!!Table ABStore.Accounts
         * BaseInfoKey: no
         * BaseInfoType: DBContactAccount
         */
        private string SelectAccounts;
        private string SelectLocalAccount;
        private string SelectOtherAccount;
        private string SelectAllAccount;

        private string SelectAccountsEx;
        private string SelectLocalAccountEx;
        private string SelectOtherAccountEx;
        private string SelectAllAccountEx;
        /* !!!Table ABGroups
         * BaseInfoKey: no
         * BaseInfoType: DBContactGroupItem
         */
        private static string GetGroups_ABGroup =
            "SELECT a.ROWID as Id, a.Name, a.ExternalIdentifier as exIdentify, StoreID, ExternalUUID as uuid, a.ExternalModificationTag as tag, b.Name as storeName, b.Type as storeType FROM ABGroup a LEFT JOIN ABStore b ON a.StoreID = b.ROWID ";
        private static string SelectLocalGroups =
            GetGroups_ABGroup + " WHERE b.Type = 0";
        private static string SelectExpLocGroups =
            GetGroups_ABGroup + "WHERE b.Type != 0";
        /* !!!Table Group.Memebers
         * !!!Table Member.Groups
         * BaseInfoKey:
         * BaseInfoType: DBMemberItem
         */
        private static string GetMembersByGroupId_ABGroupMembers =
            "SELECT member_id as id FROM ABGroupMembers WHERE group_id = @group_id";

        private static string GetGroupsByMemberId_ABGroupMembers =
            "SELECT UID, group_id as id FROM ABGroupMembers WHERE member_id = @member_id";
        /* !!!Table ContactProperty.Date
         * BaseInfoKey: UID
         * BaseInfoType: DBContactDatePropertyItem
         */
        private static string GetDates_ABMultiValue =
            "SELECT a.UID, a.value as Value, a.identifier as identifier, b.value as label FROM ABMultiValue a LEFT JOIN ABMultiValueLabel b ON a.label = b.rowid WHERE a.record_id = @recordId AND a.property = @property ";
        private static string GetALLSubProperties_ABMultiValueEntry =
            "SELECT b.value as name, a.value as Value FROM ABMultiValueEntry a LEFT JOIN ABMultiValueEntryKey b ON a.key = b.rowid ";
        private static string GetSubPropertiesByUID_ABMultiValueEntry =
            GetALLSubProperties_ABMultiValueEntry + " WHERE a.parent_id = @parent_id";
        /* image db
         * !!!Table OthersInfo.Image
         * BaseInfoKey: no
         * BaseInfoType: byte[]
         */
        private static string GetThumbImg =
            "SELECT data FROM ABThumbnailImage WHERE record_id = @record_id";
        private static string GetSrcImg =
            "SELECT data FROM ABFullSizeImage WHERE record_id = @record_id";
        #endregion


        #region Delete联系人
        public static string DeleteGroups =
            @"DELETE FROM ABGroupMembers WHERE member_id = @id";
        public static string DeletePerson =
            @"DELETE FROM ABPerson WHERE ROWID = @id";
        public static string SelectSubItems = @"SELECT UID as uid FROM ABMultiValue WHERE record_id = @id";
        public static string DeleteSbuItems =
            @"DELETE FROM ABMultiValueEntry WHERE parent_id = @uid";
        public static string DeleteHeadSubItem =
            @"DELETE FROM ABMultiValue WHERE record_id = @id";
        public static string DeletePersonBasic =
            @"DELETE FROM ABPersonBasicChanges WHERE record = @id";
        public static string DeleteSearchSql1 =
            @"DELETE FROM ABPersonFullTextSearch_content WHERE docid = @id";
        public static string DeleteSearchSql2 =
            @"DELETE FROM ABPersonFullTextSearch_docsize WHERE docid = @id";
        public static string DeleteSearchKey =
            @"DELETE FROM ABPersonSearchKey WHERE person_id = @id";
        public static string DeleteImageSql1 =
            @"DELETE FROM ABThumbnailImage WHERE record_id = @id";
        public static string DeleteImageSql2 =
            @"DELETE FROM ABFullSizeImage WHERE record_id = @id";
        public static string InsertDeleteiCloud =
            @"insert into ABPersonChanges(record, type, ExternalIdentifier, StoreID) values(@id, 2, @exIdentify, @accountId)";
        public static string InsertDeleteiCloudGroup =
            @"insert into ABGroupChanges(record, type, ExternalIdentifier, StoreID) values(@groupid, 2, @exIdentify, @accountId)";

        public static string InserDeleteiCloudGroup_iOS10 =
            @"insert into ABGroupChanges(record, type, sequence_number, ExternalIdentifier, StoreID) values(@groupid, 2, @seqnum, @exIdentify, @accountId)";

        public static string InserDeleteiCloud_iOS10 =
        @"insert into ABPersonChanges(record, type, sequence_number, ExternalIdentifier, StoreID, guid, Changes) values(@id, 2, @seqnum, @exIdentify, @accountId, @guid, 0)";

        public static string InsertClientSequence =
            @"Insert into ClientSequence(sequence_number, client_identifier) values(@seqnum, @clientid)";

        public static string UpdateClientSequence =
            @"Update ClientSequence set client_identifier = @clientid where sequence_number = @seqnum";
        public static string selectCountClientSeqence =
             "select count(*) from ClientSequence where sequence_number = @seqnum";

        public static string UpdateMaxSeqnum =
            @"Update _SqliteDatabaseProperties set value = @seqnum where key = '__CPRecordSequenceNumber'";

        public static string selectMaxSeqnum =
            "select value as seqnum from _SqliteDatabaseProperties where key = '__CPRecordSequenceNumber'";

        public static string selectClientId =
            "select client_identifier as clientid from ClientCursor where store_id = ";
        public static string selectStoreId = "select ROWID from ABStore where Type = 4";
        #endregion
        /// <summary>
        /// The SQLite function is registered under the shared helper lock so that concurrent
        /// registration does not race.
        /// </summary>
        static ContactDB()
        {
            //add function "ab_update_value_from_trigger"
            // Thread safety
            lock (SqliteHelper.SyncRoot)
            {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(ab_update_value_from_trigger));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ContactDB(string accountDBPath, string addressBookDBPath, string imageDBPath, Version version)
        {
            Init(accountDBPath, addressBookDBPath, imageDBPath, version);
        }

        /// <summary>
        /// The account database is optional and is opened only if its file exists. The address and
        /// image helpers are always created, and the queries are then built from the version.
        /// </summary>
        private void Init(string accountDBPath, string addressBookDBPath, string imageDBPath, Version version)
        {
            this.accountDBPath = accountDBPath;
            this.addressBookDBPath = addressBookDBPath;
            this.imageDBPath = imageDBPath;
            this.version = version;
            if(!String.IsNullOrEmpty(accountDBPath) && File.Exists(accountDBPath))
            {
                accountHelper = new SqliteHelper(accountDBPath);
            }
            addressHelper = new SqliteHelper(addressBookDBPath);
            imageHelper = new SqliteHelper(imageDBPath);
            InitSql(version);
        }
        
        /// <summary>
        /// The backup file names identify the account, address book and image databases in that
        /// order, matching the constructor parameters.
        /// </summary>
        public ContactDB(IIOSBackupStorage backupInfo)
            : this(backupInfo.GetBackupFilePath(IOSBackupFileIds.AccountsDB),
                   backupInfo.GetBackupFilePath(IOSBackupFileIds.AddressBookDB),
                   backupInfo.GetBackupFilePath(IOSBackupFileIds.AddressBookImagesDB),
                   backupInfo.ProductVersion)
        {
        }

        /// <summary>
        /// Each helper is closed once and nulled, so repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (accountHelper != null)
            {
                accountHelper.Close();
                accountHelper = null;
            }
            if (addressHelper != null)
            {
                addressHelper.Close();
                addressHelper = null;
            }
            if (imageHelper != null)
            {
                imageHelper.Close();
                imageHelper = null;
            }
        }

        /// <summary>
        /// 获取当前iOS设备中通讯录数据库文件是否存在
        /// </summary>
        /// <returns></returns>
        public bool Exists
        {
            get { return File.Exists(addressBookDBPath); }
        }

        /// <summary>
        /// 账户数据库是否存在
        /// </summary>
        public bool AccountExists
        {
            // This also requires ABAccount in the address book database, because the extended
            // account queries join that table.
            get { return accountHelper != null && accountHelper.DataBaseExists && addressHelper.TableExists("ABAccount"); }
        }


        #region HACK for DBMalformed
        /// <summary>
        /// Set on the first corrupt-database error from the image database and never cleared.
        /// </summary>
        private bool imageDBMalformed = false;
        #endregion

        #region 联系人

        /// <summary>
        /// 获取指定的联系人数/指定的组
        /// </summary>
        /// <returns></returns>
        public int GetContactCount(SelectDataKind kind)
        {
            // An unlisted kind leaves the query empty.
            string sql = string.Empty;
            switch (kind)
            {
                case SelectDataKind.All:
                    sql = GetAllPersonCount;
                    break;
                case SelectDataKind.ExcludeLocal:
                    sql = GetExpLocalPersonCount;
                    break;
                case SelectDataKind.OnlyLocal:
                    sql = GetLocalPersonCount;
                    break;
            }
            return addressHelper.ExecuteIntScalar(sql);
        }

        /// <summary>
        /// 获取所有账户
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DBContactAccount> GetAccounts(SelectDataKind kind)
        {
            string sql = string.Empty;
            // Same condition as AccountExists. When it holds, the extended queries with
            // AccountIdentifier are used, and each account's name is resolved from the account
            // database.
            bool accountExists = accountHelper != null && accountHelper.DataBaseExists && addressHelper.TableExists("ABAccount");
            if (accountExists)
            {
                switch (kind)
                {
                    case SelectDataKind.All:
                        sql = SelectAllAccountEx;
                        break;
                    case SelectDataKind.ExcludeLocal:
                        sql = SelectOtherAccountEx;
                        break;
                    case SelectDataKind.OnlyLocal:
                        sql = SelectLocalAccountEx;
                        break;
                }          
            }
            else
            {
                switch (kind)
                {
                    case SelectDataKind.All:
                        sql = SelectAllAccount;
                        break;
                    case SelectDataKind.ExcludeLocal:
                        sql = SelectOtherAccount;
                        break;
                    case SelectDataKind.OnlyLocal:
                        sql = SelectLocalAccount;
                        break;
                }
            }
            DeserializationCallback<DBContactAccount> callback = delegate(DBContactAccount item)
            {
                if (accountExists)
                {
                    // UUID is overwritten with AccountIdentifier even when it is empty. The name
                    // is looked up only for a non-empty identifier.
                    var uuid = item.UUID = item.AccountIdentifier;
                    if (!string.IsNullOrEmpty(uuid))
                    {
                        item.AccountName = GetAccountNameByUUID(uuid);
                    }
                }
            };
            return addressHelper.ExecuteDataReader(callback, sql);
        }

        /// <summary>
        /// Only the first matching row is used. When that account has a parent, the parent's
        /// description replaces its own. Errors are logged, and the name found so far is returned,
        /// which is empty if nothing was read.
        /// </summary>
        private string GetAccountNameByUUID(string accountUUID)
        {
            string accountName = string.Empty;

            int parentAccount = 0;

            try
            {
                using (SQLiteDataReader reader = accountHelper.ExecuteReader("select ZPARENTACCOUNT,ZACCOUNTDESCRIPTION as accountdesc from ZACCOUNT WHERE ZIDENTIFIER=@UUID", new SQLiteParameter("@UUID", accountUUID)))
                {
                    while (reader.Read())
                    {
                        parentAccount = reader.GetInt32(0,0);
                        accountName = reader.GetString(1, string.Empty);
                        break;                        
                    }
                }
                if(parentAccount != 0)
                {
                    accountName = accountHelper.ExecuteStringScalar("select ZACCOUNTDESCRIPTION as accountdesc from ZACCOUNT WHERE Z_PK=@pk", new SQLiteParameter("@pk", parentAccount));
                }
                return accountName;
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
                return accountName;
            }
        }

        /// <summary>
        /// 获取所有联系人信息和分组信息
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DBContactGroupItem> GetGroups(SelectDataKind kind)
        {
            string sql = string.Empty;
            switch (kind)
            {
                case SelectDataKind.All:
                    sql = GetGroups_ABGroup;
                    break;
                case SelectDataKind.ExcludeLocal:
                    sql = SelectExpLocGroups;
                    break;
                case SelectDataKind.OnlyLocal:
                    sql = SelectLocalGroups;
                    break;
            }
            DeserializationCallback<DBContactGroupItem> callback = delegate(DBContactGroupItem item)
            {
                // Runs one member query per group row.
                item.members = addressHelper.ExecuteStringList(GetMembersByGroupId_ABGroupMembers, new SQLiteParameter("@group_id", item.Id));
            };
            return addressHelper.ExecuteDataReader(callback, sql);
        }

        /// <summary>
        /// 获取指定的联系人信息
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DBContactItem> GetContacts(SelectDataKind kind)
        {
            string sql = string.Empty;
            switch (kind)
            {
                case SelectDataKind.All:
                    sql = GetBaseInfo_ABPerson;
                    break;
                case SelectDataKind.ExcludeLocal:
                    sql = GetInfoExpLocal_ABPerson;
                    break;
                case SelectDataKind.OnlyLocal:
                    sql = GetLocalInfo_ABPerson;
                    break;
            }
            DeserializationCallback<DBContactItem> callback = delegate(DBContactItem item)
            {
                GetImageData(item);
            };
            return addressHelper.ExecuteDataReader(callback, sql);
        }

        /// <summary>
        /// 获取指定联系人的组信息
        /// </summary>
        /// <param name="contactItem"></param>
        /// <returns></returns>
        public IEnumerable<DBContactGroupPropertyItem> GetGroupProperties(DBContactItem contactItem)
        {
            return addressHelper.ExecuteDataReader<DBContactGroupPropertyItem>(GetGroupsByMemberId_ABGroupMembers, new SQLiteParameter("@member_id", contactItem.Id));
        }


        /// <summary>
        /// 获取指定联系人的属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="contactItem"></param>
        /// <param name="kind"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        private IEnumerable<T> GetContactProperties<T>(DBContactItem contactItem, PropertyKind kind, DeserializationCallback<T> callback) where T : DBContactBasePropertyItem, new()
        {
            // callback 设置 item.Key
            callback += delegate(T item)
            {
                // The key takes the form kind/contactId/identifier. For example, kind 3, contact
                // 12 and identifier 0 give "3/12/0". Invariant formatting keeps the digits the
                // same on every culture.
                item.Key = string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}/{2}", (int)kind, contactItem.Id, item.identifier);
            };
            // All property kinds share the one ABMultiValue query and are filtered by the numeric
            // property value.
            return addressHelper.ExecuteDataReader(callback, GetDates_ABMultiValue, new SQLiteParameter("@recordId", contactItem.Id), new SQLiteParameter("@property", (int)kind));
        }
        public IEnumerable<DBContactNormalPropertyItem> GetNormalProperties(DBContactItem contactItem, PropertyKind kind)
        {
            return GetContactProperties<DBContactNormalPropertyItem>(contactItem, kind, null);
        }
        public IEnumerable<DBContactDatePropertyItem> GetDateProperties(DBContactItem contactItem, PropertyKind kind)
        {
            return GetContactProperties<DBContactDatePropertyItem>(contactItem, kind, null);
        }
        public IEnumerable<DBContactAddressPropertyItem> GetAddressProperties(DBContactItem contactItem, PropertyKind kind)
        {
            DeserializationCallback<DBContactAddressPropertyItem> callback = delegate(DBContactAddressPropertyItem item)
            {
                // The address parts are stored as key and value rows under the multi-value UID.
                // Names not listed below are ignored.
                foreach (DBSubPropertyItem e in addressHelper.ExecuteDataReader<DBSubPropertyItem>(GetSubPropertiesByUID_ABMultiValueEntry, new SQLiteParameter("@parent_id", item.UID)))
                {
                    
                    switch (e.Name)
                    {
                        case SubPropertyName.Country:
                            item.Country = e.Value;
                            break;
                        case SubPropertyName.State:
                            item.Province = e.Value;
                            break;
                        case SubPropertyName.City:
                            item.City = e.Value;
                            break;
                        case SubPropertyName.SubLocality:
                            item.SubLocality = e.Value;
                            break;
                        case SubPropertyName.Street:
                            item.Street = e.Value;
                            break;
                        case SubPropertyName.ZIP:
                            item.PostalCode = e.Value;
                            break;
                        case SubPropertyName.CountryCode:
                            item.CountryCode = e.Value;
                            break;
                    }
                }
            };
            return GetContactProperties<DBContactAddressPropertyItem>(contactItem, kind, callback);
        }
        public IEnumerable<DBContactIMPropertyItem> GetIMProperties(DBContactItem contactItem, PropertyKind kind)
        {
            DeserializationCallback<DBContactIMPropertyItem> callback = delegate(DBContactIMPropertyItem item)
            {
                foreach (DBSubPropertyItem e in addressHelper.ExecuteDataReader<DBSubPropertyItem>(GetSubPropertiesByUID_ABMultiValueEntry, new SQLiteParameter("@parent_id", item.UID)))
                {
                    switch (e.Name)
                    {
                        case SubPropertyName.service:
                            item.ServiceProvider = e.Value;
                            break;
                        case SubPropertyName.username:
                            // username and url both fill Value, so the later row in the result
                            // wins.
                            item.Value = e.Value;
                            break;
                        case SubPropertyName.url:
                            item.Value = e.Value;
                            break;
                    }
                }
            };
            return GetContactProperties<DBContactIMPropertyItem>(contactItem, kind, callback);
        }

        /// <summary>
        /// The thumbnail is used first, then the full-size image. Once a corrupt-database error is
        /// seen, all later lookups are skipped for this instance, so the photos are missing instead
        /// of failing each contact. Other errors are logged, and the contact is returned without a
        /// picture.
        /// </summary>
        private void GetImageData(DBContactItem item)
        {
            if (!imageDBMalformed)
            {
                try
                {
                    object img = imageHelper.ExecuteScalar(GetThumbImg, new SQLiteParameter("@record_id", item.Id));
                    if (img == null)
                    {
                        img = imageHelper.ExecuteScalar(GetSrcImg, new SQLiteParameter("@record_id", item.Id));
                    }
                    if (img != null)
                    {
                        item.PictureData = (byte[])img;
                    }
                }
                catch (SQLiteException ex)
                {
                    if (ex.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        imageDBMalformed = true;
                    }
                    Loger.Write(ex);
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
            }
        }
        #endregion

        #region db sqls
        /// <summary>
        /// Builds the version-dependent queries. Major version 9 adds the PreviousFamilyName
        /// column, and 10 also adds guid. For example, version 10.3 gets both extra columns and 8.4
        /// gets neither. The account queries add ExternalSyncTag from major version 5.
        /// </summary>
        private void InitSql(Version version)
        {
            // 10.0
            if (version.Major >= 10)
            {
                // The two extra column groups are appended in this order because each begins with
                // a comma and must come after the base field list and before FROM.
                GetBaseInfo_ABPerson = GetBaseInfo_ABPersonFields + GetBaseInfo_ABPerson9Fields + GetBaseInfo_ABPerson10Fields + GetBaseInfo_ABPersonFrom;
            }
            // IOs 9.0
            else if (version.Major >= 9)
            {
                GetBaseInfo_ABPerson = GetBaseInfo_ABPersonFields + GetBaseInfo_ABPerson9Fields + GetBaseInfo_ABPersonFrom;
            }
            else
            {
                GetBaseInfo_ABPerson = GetBaseInfo_ABPersonFields + GetBaseInfo_ABPersonFrom;
            }

            GetInfoExpLocal_ABPerson = GetBaseInfo_ABPerson + " WHERE b.Type != 0";
            GetLocalInfo_ABPerson = GetBaseInfo_ABPerson + " WHERE b.Type = 0";


            // Each instance keeps the account queries built for its own version.
            if (version.Major >= 5)
            {
                SelectAccounts = "SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag, ExternalSyncTag as syncTag FROM ABStore WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
            }
            else
            {
                SelectAccounts = "SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag FROM ABStore WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
            }

            SelectLocalAccount = SelectAccounts + " AND Type = 0";
            SelectOtherAccount = SelectAccounts + " AND Type != 0";
            // As with the extended query, the OR adds every local store regardless of usage, and
            // local stores sort first.
            SelectAllAccount = SelectAccounts + " OR Type = 0 ORDER BY Type";

            if (version.Major >= 5)
            {
                SelectAccountsEx =
                  "SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag, ExternalSyncTag as syncTag, ABAccount.AccountIdentifier as AccountIdentifier FROM ABStore left join ABAccount on ABStore.AccountID=ABAccount.ROWID WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
            }
            else
            {
                SelectAccountsEx =
                  "SELECT ABStore.ROWID as Id, Name, ExternalIdentifier as exIdentify, Type, ConstraintsPath as path, ExternalModificationTag as tag, ABAccount.AccountIdentifier as AccountIdentifier FROM ABStore left join ABAccount on ABStore.AccountID=ABAccount.ROWID WHERE (ABStore.ROWID in (SELECT StoreID FROM ABPerson) OR ABStore.ROWID in (SELECT StoreID FROM ABGroup))";
            }

            SelectLocalAccountEx = SelectAccountsEx + " AND Type = 0";
            SelectOtherAccountEx = SelectAccountsEx + " AND Type != 0";
            // With OR and no parentheses, local stores (Type 0) are listed even when no person or
            // group uses them. ORDER BY Type puts the local store first.
            SelectAllAccountEx = SelectAccountsEx + " OR Type = 0 ORDER BY Type";
        }
        #endregion

        #region Delete
        /// <summary>
        /// Below major version 10, or without an address helper, this always returns 1. Otherwise
        /// it returns the stored record sequence number, which the caller passes on to Delete and
        /// EndDeliCloudRecord.
        /// </summary>
        public int GetCurrentSeqNum()
        {
            int seqnum = 1;
            if (version.Major >= 10 && addressHelper != null)
            {
                seqnum = addressHelper.ExecuteIntScalar(selectMaxSeqnum);
            }
            return seqnum;
        }

        public bool Delete(IContactiCloud contact, int seqnum)
        {
            // The change entry is written before the local rows are removed, and it is written
            // whether or not the local delete then succeeds. A failure while writing the change
            // entry throws out of Delete before any local row is touched.
            DeliCloudRecord(contact, seqnum);
            return DelLocalRecord(contact);
        }


        /// <summary>
        /// Removes the contact from the address book and image databases. Child rows go first: the
        /// ABMultiValue UIDs must be read before their parent rows are deleted, because they are
        /// the only link to the ABMultiValueEntry rows. Any exception stops the remaining deletes,
        /// logs the error and returns false, so a failure can leave the contact partly removed.
        /// </summary>
        private bool DelLocalRecord(IContactiCloud contact)
        {
            bool ret = false;
            try
            {
                var id = new SQLiteParameter("@id", ((IIntIdKeyDataItem)contact).Id);
                // This must run before DeleteHeadSubItem, because that statement removes the rows
                // these UIDs are read from.
                List<int> uids = addressHelper.ExecuteIntList(SelectSubItems, id);
                if (uids != null && uids.Count > 0)
                {
                    foreach (int head in uids)
                    {
                        var subparam = new SQLiteParameter("@uid", head);
                        addressHelper.ExecuteNonQuery(DeleteSbuItems, subparam);
                    }                   
                }
                addressHelper.ExecuteNonQuery(DeleteGroups, id);
                addressHelper.ExecuteNonQuery(DeletePerson, id);
                addressHelper.ExecuteNonQuery(DeleteHeadSubItem, id);
                // ABPersonBasicChanges is cleared only below major version 10.
                if (version.Major < 10)
                {
                    addressHelper.ExecuteNonQuery(DeletePersonBasic, id);
                }
                addressHelper.ExecuteNonQuery(DeleteSearchSql1, id);
                addressHelper.ExecuteNonQuery(DeleteSearchSql2, id);
                addressHelper.ExecuteNonQuery(DeleteSearchKey, id);

                // The image rows are in a separate database, so they are not covered by any
                // failure handling on the address book connection.
                imageHelper.ExecuteNonQuery(DeleteImageSql1, id);
                imageHelper.ExecuteNonQuery(DeleteImageSql2, id);

                ret = true;
            }
            catch (Exception ex)
            {
                ZALRELIN.Common.Loger.WriteLine(@"Contact DelLocalRecord failed: ", ex);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// A change entry is written only when the contact has an external identifier and a
        /// non-zero store. Contacts without both are deleted locally with no sync record.
        /// </summary>
        private void DeliCloudRecord(IContactiCloud contact, int seqnum)
        {
            if (!String.IsNullOrEmpty(contact.ExIdentify) && contact.StoreId != 0)
            {
                if (version.Major >= 10)
                {
                    DeliCloudRecordiOS10(contact, seqnum);
                }
                else { DeliCloudRecordiOS9(contact); }
            }
        }

        /// <summary>
        /// Writes the change row with the caller's sequence number and the constant Changes value
        /// 0. It then adds a ClientSequence row for the same number under the local address book
        /// client. This insert is unconditional, so a sequence number that already exists can fail
        /// here unless BeforeDeliCloudRecord handled it.
        /// </summary>
        private void DeliCloudRecordiOS10(IContactiCloud contact, int seqnum)
        {
            string exSql = InserDeleteiCloud_iOS10;

            SQLiteParameter[] deleteParams = new SQLiteParameter[] {
                    new SQLiteParameter("@id", ((IIntIdKeyDataItem)contact).Id),
                    new SQLiteParameter("@exIdentify", contact.ExIdentify),
                    new SQLiteParameter("@accountId", contact.StoreId),
                    new SQLiteParameter("@guid", contact.guid),
                    new SQLiteParameter("@seqnum", seqnum)};

            addressHelper.ExecuteNonQuery(exSql, deleteParams);
            // update sequence number
            string sql = InsertClientSequence;
            string clientid = "com.apple.MobileAddressBook";
            addressHelper.ExecuteNonQuery(sql, new SQLiteParameter("@seqnum", seqnum), new SQLiteParameter("@clientid", clientid));
        }

        private void DeliCloudRecordiOS9(IContactiCloud contact)
        {
            string exSql = InsertDeleteiCloud;

            SQLiteParameter[] deleteParams = new SQLiteParameter[] {
                    new SQLiteParameter("@id", ((IIntIdKeyDataItem)contact).Id),
                    new SQLiteParameter("@exIdentify", contact.ExIdentify),
                    new SQLiteParameter("@accountId", contact.StoreId)};

            addressHelper.ExecuteNonQuery(exSql, deleteParams);
        }
        /// <summary>
        /// Run before a batch of deletes on major version 10 and above. It makes sure
        /// ClientSequence holds the given sequence number, owned by the store's sync client: the
        /// row is updated if it exists and inserted otherwise. A storeid of 0 or less, or a lower
        /// version, is a no-op that returns true. A failure is logged and returns false instead of
        /// throwing.
        /// </summary>
        public bool BeforeDeliCloudRecord(int storeid, int seqnum)
        {
            bool ret = true;
            if (version.Major >= 10 && storeid > 0)
            {
                try
                {
                    string sql = string.Empty;
                    string clientid = GetClientId(storeid);
                    SQLiteParameter[] parameters;
                    // update sequence number
                    if (addressHelper.ExecuteIntScalar(selectCountClientSeqence, new SQLiteParameter("@seqnum", seqnum)) > 0)
                    {
                        sql = UpdateClientSequence;
                        parameters = new SQLiteParameter[] { new SQLiteParameter("@clientid", clientid), new SQLiteParameter("@seqnum", seqnum) };
                    }
                    else
                    {
                        sql = InsertClientSequence;
                        parameters = new SQLiteParameter[] { new SQLiteParameter("@clientid", clientid), new SQLiteParameter("@seqnum", seqnum) };
                    }
                    addressHelper.ExecuteNonQuery(sql, parameters);
                }
                catch (Exception e)
                {
                    ret = false;
                    Loger.WriteLine("BeforeDeliCloudRecord failed: " + e, Common.LogLevel.Exception);
                }
            }
            return ret;
        }

        /// <summary>
        /// Stores the highest sequence number used back into the database property, so later change
        /// entries continue after it. Unlike the Before step, an exception here is not caught, and
        /// the method never returns false.
        /// </summary>
        public bool EndDeliCloudRecord(int maxseq)
        {
            bool ret = true;
            if (version.Major >= 10)
            {
                // update max sequence number
                addressHelper.ExecuteNonQuery(UpdateMaxSeqnum, new SQLiteParameter("@seqnum", maxseq));
            }
            return ret;
        }

        /// <summary>
        /// The default client id is returned only when storeid is 0. For any other store, the
        /// ClientCursor lookup result replaces it, even if no row matches.
        /// </summary>
        private string GetClientId(int storeid)
        {
            string clientid = "com.apple.mobilesync";
            if (addressHelper != null && storeid != 0)
            {
                // The parameter name is appended to the query prefix, so the store id is still
                // bound as a value.
                string sql = selectClientId + "@storeid";
                clientid = addressHelper.ExecuteStringScalar(sql, new SQLiteParameter("@storeid", storeid));
            }
            return clientid;
        }
        #endregion
        #region Private class and sql constants
        private class DBSubPropertyItem
        {
            [Obfuscation]
            public string Name;
            [Obfuscation]
            public string Value;
        }
        #endregion

        #region IM or Address Sub property name constants
        private static class SubPropertyName
        {
            public const string username = "username";
            public const string service = "service";
            public const string url = "url";
            public const string Country = "Country";
            public const string Street = "Street";
            public const string ZIP = "ZIP";
            public const string State = "State";
            public const string City = "City";
            public const string CountryCode = "CountryCode";
            public const string SubLocality = "SubLocality";
        }
        #endregion
    }
}
