using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Read access to the backup's ZWAADDRESSBOOKCONTACT table through SqliteHelper. Dispose it to
    /// release the helper.
    /// </summary>
    public class WhatsappContactDB : IWhatsappContactDB, IDisposable
    {
        public WhatsappContactDB(string dbpath, Version version, bool needCheckCreateDB)
        {
            this.dbPath = dbpath;
            this.version = version;

            // The helper is set up with Unix-epoch UTC dates and WAL journaling; the connection
            // settings are fixed here rather than taken from the arguments.
            this.helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.Default);
        }

        /// <summary>
        /// Only checks that the file is present; it does not check that the table exists.
        /// </summary>
        public bool Exists
        {
            get { return File.Exists(dbPath); }
        }

        /// <summary>
        /// 获取Whatsapp联系人条数
        /// </summary>
        public int GetWhatsappContactsCount()
        {
            // Counts every row in the table with no filter, so the result can differ from what a
            // filtered listing would return.
            string sql = string.Format("select count(*) from ZWAADDRESSBOOKCONTACT");
            return helper.ExecuteIntScalar(sql, null);
        }

        /// <summary>
        /// Row shape for selectContactItems. Field names must match the query's column aliases,
        /// which is why each is kept from renaming.
        /// </summary>
        public class ContactItem
        {
            [System.Reflection.Obfuscation]
            public int id;
            [System.Reflection.Obfuscation]
            public int sortnumber;
            [System.Reflection.Obfuscation]
            public DateTime modifyStateTime;
            [System.Reflection.Obfuscation]
            public string stateText;
            [System.Reflection.Obfuscation]
            public string fullName;
            [System.Reflection.Obfuscation]
            public string givenName;
            [System.Reflection.Obfuscation]
            public string familyName;
            [System.Reflection.Obfuscation]
            public string sortsectiontitle;
            [System.Reflection.Obfuscation]
            public string uid;
            [System.Reflection.Obfuscation]
            public string phoneNumber;
            [System.Reflection.Obfuscation]
            public string whatsappid;

            /// <summary>
            /// Copies the row into a storage record. Field names differ between the two, for
            /// example modifyStateTime goes to createstatetime and sortnumber goes to sortorder.
            /// </summary>
            public void Fill(BaseWhatsappContactRecord record)
            {
                record.id = this.id;
                record.fullname = this.fullName;
                record.givenname = this.givenName;
                record.familyname = this.familyName;
                record.uid = this.uid;
                record.whatsappid = this.whatsappid;
                record.phonenumber = this.phoneNumber;
                record.statetext = this.stateText;
                record.createstatetime = this.modifyStateTime;
                record.sortorder = this.sortnumber;
                record.sortsectiontitle = this.sortsectiontitle;
            }
        }

        /// <summary>
        /// The timestamp column is offset by 978307200 seconds before being read as Unix time and
        /// rendered in local time. A NULL timestamp yields NULL.
        /// </summary>
        private const string selectContactItems = "select Z_PK as id, "
               + "ZSORT as sortnumber, "
               + "DATETIME(ZABOUTTIMESTAMP + 978307200, \"unixepoch\", \"localtime\") as modifyStateTime, "
               + "ZABOUTTEXT as stateText, "
               + "ZSECTIONTITLE as sortsectiontitle, "
               + "ZFULLNAME as fullName, "
               + "ZGIVENNAME as givenName, "
               + "ZHIGHLIGHTEDNAME as familyName, "
               + "ZIDENTIFIER as uid, "
               + "ZPHONENUMBER as phoneNumber, "
               + "ZWHATSAPPID as whatsappid from ZWAADDRESSBOOKCONTACT";

        /// <summary>
        /// Returns a new list on every call. An empty table gives an empty list, not null.
        /// </summary>
        public IList<BaseWhatsappContactRecord> GetItems()
        {
            List<BaseWhatsappContactRecord> records = new List<BaseWhatsappContactRecord>();
            foreach (var each in this.helper.ExecuteDataList<ContactItem>(selectContactItems))
            {
                var rec = new BaseWhatsappContactRecord();
                each.Fill(rec);
                records.Add(rec);
            }

            return records;
        }

        public int UpdateItem(BaseWhatsappContactItem<BaseWhatsappContactRecord> item)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Deletes every contact row in the backup database and returns the number of rows removed.
        /// </summary>
        public int ClearAll()
        {
            return this.helper.ExecuteNonQuery("delete from ZWAADDRESSBOOKCONTACT");
        }

        /// <summary>
        /// Batch updates are unsupported; BeginUpdate and EndUpdate both throw.
        /// </summary>
        public void BeginUpdate()
        {
            throw new NotImplementedException();

        }

        public void EndUpdate()
        {

            throw new NotImplementedException();

        }

        public void Dispose()
        {
            this.helper.Dispose();
        }

        #region Private fields
        protected SqliteHelper helper;
        private string dbPath;
        private Version version;

        #endregion
    }
}
