using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base.Contacts
{
    /// <summary>
    /// Reads one contacts database file. When recoverOnly is set, only rows marked deleted are
    /// returned, and the records are flagged as recovered. All results are lazy, so enumerate them
    /// before Dispose.
    /// </summary>
    internal class AndroidContactDB : IDisposable
    {
        private string dbPath;
        private SqliteHelper helper;
        private bool recoverOnly;


        /// <summary>
        /// dbPath is kept so Exists can check the file later. The helper is created here whether or
        /// not the file exists.
        /// </summary>
        public AndroidContactDB(string dbPath, bool recoverOnly)
        {
            this.dbPath = dbPath;
            this.recoverOnly = recoverOnly;
            this.helper = new SqliteHelper(dbPath);
        }

        public void Dispose()
        {
            this.helper.Dispose();
        }

        public bool Exists { get { return File.Exists(this.dbPath); } }

        /// <summary>
        /// This counts every row in contacts, whether or not recoverOnly is set.
        /// </summary>
        public int Count { get { return this.helper.ExecuteIntScalar("select count(*) from contacts"); } }

        /// <summary>
        /// Accounts are read as-is. Accounts with the same _id, name and type appear only once.
        /// </summary>
        public IEnumerable<BaseAccountRecord> GetAccounts()
        {
            String sql = "SELECT distinct _id, account_name, account_type from accounts";
            // isdeleted is tested as a truth value, so any nonzero value counts as deleted.
            if (this.recoverOnly) sql += " where isdeleted";

            foreach (var account in helper.ExecuteDataReader<account>(sql))
            {
                var record = new BaseAccountRecord();
                account.Fill(record);
                yield return record;
            }
        }

        /// <summary>
        /// Builds one BaseContactRecord per raw contact, with its name, photo bytes and all
        /// property lists attached.
        /// </summary>
        public IEnumerable<BaseContactRecord> GetItems()
        {
            // One row per raw contact; min(isdeleted) is nonzero only when every joined row for
            // that group is marked deleted. The photo URIs are built in SQL, so no content
            // provider is queried.
            String sql = @"SELECT min(name_raw_contact.isdeleted) as isdeleted,name_raw_contact._id,contacts.custom_ringtone, name_raw_contact.display_name_source, name_raw_contact.display_name, name_raw_contact.display_name_alt, name_raw_contact.phonetic_name, name_raw_contact.phonetic_name_style, name_raw_contact.sort_key AS sort_key, name_raw_contact.sort_key_alt AS sort_key_alt, has_phone_number, name_raw_contact_id, lookup, photo_id, photo_file_id, contacts.send_to_voicemail AS send_to_voicemail, contacts.starred AS starred, (CASE WHEN photo_file_id IS NULL THEN (CASE WHEN photo_id IS NULL OR photo_id=0 THEN NULL ELSE 'content://com.android.contacts/contacts/'||contacts._id|| '/photo' END) ELSE 'content://com.android.contacts/display_photo/'||photo_file_id END) AS photo_uri, (CASE WHEN photo_id IS NULL OR photo_id=0 THEN NULL ELSE 'content://com.android.contacts/contacts/'||contacts._id|| '/photo' END) AS photo_thumb_uri, 0 AS is_user_profile FROM contacts JOIN raw_contacts AS name_raw_contact ON(name_raw_contact_id=name_raw_contact._id)";
            sql += " group by name_raw_contact._id, name_raw_contact.display_name, name_raw_contact_id, name_raw_contact.display_name_source";
            // In recover mode the HAVING keeps only groups whose minimum isdeleted is nonzero, so
            // a contact with even one live row is left out.
            if (this.recoverOnly) sql += " having min(name_raw_contact.isdeleted)";

            foreach (var contact in helper.ExecuteDataReader<contact>(sql))
            {
                // The query already limits recover mode to deleted rows, so this sets the flag
                // that becomes IsRecovered on the record.
                if (this.recoverOnly) contact.isdeleted = true;

                var record = new BaseContactRecord();
                // contact.Fill reads name fields without a null check, so a contact with no name
                // row gets an empty nameproperty instead of null.
                contact.name = QueryName(contact._id) ?? new nameproperty();
                contact.icondata = GetIconData(contact._id);

                contact.Fill(record);

                // Each of these is a lazy iterator that queries only when enumerated. Enumerate
                // them before Dispose, because they run against the same helper.
                record.groups = GetGroups(contact._id);
                record.numbers = GetNumbers(contact._id);
                record.emails = GetEmails(contact._id);
                record.websites = GetWebSites(contact._id);
                record.sips = GetSips(contact._id);
                record.nicknames = GetNickNames(contact._id);
                record.notes = GetNotes(contact._id);
                record.dates = GetDates(contact._id);
                record.ims = GetIms(contact._id);
                record.address = GetAddress(contact._id);
                record.organizations = GetOrganizations(contact._id);
                yield return record;
            }
        }

        public IEnumerable<BaseContactNormalPropertyRecord> GetNumbers(int contactId)
        {
            return GetNormalProps(contactId, "vnd.android.cursor.item/phone_v2");
        }

        public IEnumerable<BaseContactTextPropertyRecord> GetNickNames(int contactId)
        {
            foreach (var item in QueryNormalProps(contactId, "vnd.android.cursor.item/nickname"))
            {
                // Rows whose _id reads as 0 are skipped, so they never become records.
                if (item._id == 0) continue;

                var record = new BaseContactTextPropertyRecord();
                item.Fill(record);
                yield return record;
            }
        }

        public IEnumerable<BaseContactNormalPropertyRecord> GetEmails(int contactId)
        {
            return GetNormalProps(contactId, "vnd.android.cursor.item/email_v2");
        }

        public IEnumerable<BaseContactNormalPropertyRecord> GetWebSites(int contactId)
        {
            return GetNormalProps(contactId, "vnd.android.cursor.item/website");
        }

        public IEnumerable<BaseContactNormalPropertyRecord> GetSips(int contactId)
        {
            return GetNormalProps(contactId, "vnd.android.cursor.item/sip_address");
        }

        public IEnumerable<BaseContactTextPropertyRecord> GetNotes(int contactId)
        {
            foreach (var item in QueryNormalProps(contactId, "vnd.android.cursor.item/note"))
            {
                if (item._id == 0) continue;

                var record = new BaseContactTextPropertyRecord();
                item.Fill(record);
                yield return record;
            }
        }

        public IEnumerable<BaseContactNormalPropertyRecord> GetDates(int contactId)
        {
            return GetNormalProps(contactId, "vnd.android.cursor.item/contact_event");
        }

        public IEnumerable<BaseContactGroupPropertyRecord> GetGroups(int contactId)
        {
            foreach (var item in QueryNormalProps(contactId, "vnd.android.cursor.item/group_membership"))
            {
                if (item._id == 0) continue;

                var record = new BaseContactGroupPropertyRecord();
                item.Fill(record);
                yield return record;
            }
        }

        public IEnumerable<BaseContactIMPropertyRecord> GetIms(int contactId)
        {
            foreach (var item in QueryIms(contactId))
            {
                if (item._id == 0) continue;

                var record = new BaseContactIMPropertyRecord();
                item.Fill(record);
                yield return record;
            }
        }

        public IEnumerable<BaseContactAddressPropertyRecord> GetAddress(int contactId)
        {
            foreach (var item in QueryAddress(contactId))
            {
                if (item._id == 0) continue;

                var record = new BaseContactAddressPropertyRecord();
                item.Fill(record);
                yield return record;
            }
        }

        public IEnumerable<BaseContactOrganizationRecord> GetOrganizations(int contactId)
        {
            foreach (var item in QueryOrganizations(contactId))
            {
                var record = new BaseContactOrganizationRecord();
                item.Fill(record);
                yield return record;
            }
        }

        /// <summary>
        /// Reads IM rows for one raw contact. data5 and data6 feed the service provider through
        /// improperty.Fill.
        /// </summary>
        private IEnumerable<improperty> QueryIms(int contactId)
        {
            var sql = @"select distinct a._id as _id, a.is_primary, a.data1 as value,
a.data2 as name, a.data5 as serviceid, a.data6 as servicename
from [data] as a
inner join mimetypes as b
on a.mimetype_id=b._id
where b.mimetype='vnd.android.cursor.item/im'
and a.[raw_contact_id]=@contact_id";

            return this.helper.ExecuteDataReader<improperty>(sql, new SQLiteParameter("@contact_id", contactId));
        }

        /// <summary>
        /// Reads postal address rows for one raw contact. The data columns map to the address
        /// fields by alias.
        /// </summary>
        private IEnumerable<addressproperty> QueryAddress(int contactId)
        {
            var sql = @"select distinct a._id as _id, a.is_primary, a.data1 as value,
a.data2 as name, a.data3 as extendeddata, a.data4 as street, a.data5 as pobox, a.data6 neighborhood, a.data7 as city, a.data8 as province, a.data9 as postcode, a.data10 as country
from [data] as a
inner join mimetypes as b
on a.mimetype_id=b._id
where b.mimetype='vnd.android.cursor.item/postal-address_v2'
and a.[raw_contact_id]=@contact_id";

            return this.helper.ExecuteDataReader<addressproperty>(sql, new SQLiteParameter("@contact_id", contactId));
        }

        /// <summary>
        /// Reads at most one name row. The result can be null when the contact has no name row.
        /// </summary>
        private nameproperty QueryName(int contactId)
        {
            var sql = @"select distinct a._id as _id, a.is_primary, a.data1 as full_name,
a.data2 as given_name, a.data3 as family_name, a.data4 as prefix, a.data5 as middle_name, a.data6 as suffix,
a.data7 phonetic_given, a.data8 as phonetic_middle, a.data9 as phonetic_family
from [data] as a
inner join mimetypes as b
on a.mimetype_id=b._id
where b.mimetype='vnd.android.cursor.item/name'
and a.[raw_contact_id]=@contact_id";

            return this.helper.ExecuteDataItem<nameproperty>(sql, new SQLiteParameter("@contact_id", contactId));
        }

        /// <summary>
        /// Reads organization rows for one raw contact. data3 is not selected.
        /// </summary>
        private IEnumerable<organizationproperty> QueryOrganizations(int contactId)
        {
            var sql = @"select distinct a._id as _id, a.is_primary, a.data1 as company,
a.data2 as name, a.data4 as title, a.data5 as department, a.data6 as job, a.data7 as symbol, a.data8 as companypronunciation,
a.data9 as officelocation
from [data] as a
inner join mimetypes as b
on a.mimetype_id=b._id
where b.mimetype='vnd.android.cursor.item/organization'
and a.[raw_contact_id]=@contact_id";

            return this.helper.ExecuteDataReader<organizationproperty>(sql, new SQLiteParameter("@contact_id", contactId));
        }

        /// <summary>
        /// Shared query for the kinds stored as value, type and label in data1 to data3. The
        /// mimetype is passed as a parameter.
        /// </summary>
        private IEnumerable<normalproperty> QueryNormalProps(int contactId, String mimetype)
        {
            var sql = @"select distinct a._id as _id, a.is_primary, a.data1 as value,
a.data2 as name, a.data3 as labelname
from [data] as a
inner join mimetypes as b
on a.mimetype_id=b._id
where b.mimetype=@mimetype
and a.[raw_contact_id]=@contact_id";

            return this.helper.ExecuteDataReader<normalproperty>(sql, new SQLiteParameter("@mimetype", mimetype), new SQLiteParameter("@contact_id", contactId));
        }

        private IEnumerable<BaseContactNormalPropertyRecord> GetNormalProps(int contactId, String mimetype)
        {
            foreach (var item in QueryNormalProps(contactId, mimetype))
            {
                // Only the property kinds read through GetNormalProps are flagged here. Nicknames,
                // notes, groups, addresses, IMs and organizations keep the isdeleted value they
                // were read with.
                if (this.recoverOnly) item.isdeleted = true;

                var record = new BaseContactNormalPropertyRecord();
                item.Fill(record);
                yield return record;
            }
        }

        private byte[] GetIconData(int contactId)
        {
            var sql = @"select cast(a.data15 as blob) as icondata
from [data] as a
inner join mimetypes as b
on a.mimetype_id=b._id
where b.mimetype='vnd.android.cursor.item/photo'
and a.[raw_contact_id]=@contact_id";

            // Only the first matching photo row is returned, cast to blob so the value comes back
            // as bytes.
            return (byte[])this.helper.ExecuteScalar(sql, new SQLiteParameter("@contact_id", contactId));
        }

        /// <summary>
        /// The field names must match the column names selected in GetAccounts.
        /// </summary>
        private class account
        {
            #region Just for Android
            [Obfuscation]
            public int _id;
            [Obfuscation]
            public String account_name;
            [Obfuscation]
            public String account_type;

            #endregion

            public void Fill(BaseAccountRecord record)
            {
                record.id = this._id;
                record.name = this.account_name;
                record.type = this.account_type;
            }
        }

        /// <summary>
        /// Base for all data rows. It carries the deleted flag, the row id and the primary marker.
        /// </summary>
        private class property
        {
            #region Just for Android
            [Obfuscation]
            public bool isdeleted;
            [Obfuscation]
            public int _id;
            [Obfuscation]
            public int is_primary;
            #endregion

            public void Fill(BaseContactPropertyRecord record)
            {
                record.IsRecovered = this.isdeleted;
                record.id = this._id;
                record.primary = this.is_primary;
            }
        }

        private class namedproperty : property
        {
            #region Just for Android
            [Obfuscation]
            public String name;
            #endregion

            public void Fill(BaseContactNamedPropertyRecord record)
            {
                base.Fill(record);
                record.name = this.name;
            }
        }

        private class textproperty : property
        {
            #region Just for Android
            [Obfuscation]
            public String value;
            #endregion

            public void Fill(BaseContactTextPropertyRecord record)
            {
                base.Fill(record);

                record.value = this.value;
            }
        }

        /// <summary>
        /// Gets value, name and label handling from normalproperty, and adds the service provider.
        /// </summary>
        private class improperty : normalproperty
        {
            #region Just for Android
            [Obfuscation]
            public String serviceid;
            [Obfuscation]
            public String servicename;
            #endregion

            public void Fill(BaseContactIMPropertyRecord record)
            {
                // The cast selects the BaseContactNormalPropertyRecord overload of Fill, so name
                // and value are set. Without it the call would not reach that overload.
                base.Fill((BaseContactNormalPropertyRecord)record);
                // The service name is preferred. The service id is used only when the name is null
                // or empty.
                record.serviceprovider = !String.IsNullOrEmpty(this.servicename) ? this.servicename : this.serviceid;
            }
        }

        private class organizationproperty : namedproperty
        {
            #region Just for Android
            [Obfuscation]
            public String company;
            [Obfuscation]
            public String title;
            [Obfuscation]
            public String job;
            [Obfuscation]
            public String department;
            [Obfuscation]
            public String symbol;
            [Obfuscation]
            public String officelocation;
            [Obfuscation]
            public String companypronunciation;
            #endregion

            public void Fill(BaseContactOrganizationRecord record)
            {
                base.Fill(record);

                record.company = this.company;
                record.title = this.title;
                record.job = this.job;
                record.department = this.department;
                record.symbol = this.symbol;
                record.officelocation = this.officelocation;
                record.companypronunciation = this.companypronunciation;
            }
        }

        /// <summary>
        /// The Fill overloads differ by record type. Which one runs depends on the static type of
        /// the argument.
        /// </summary>
        private class normalproperty : namedproperty
        {
            #region Just for Android
            [Obfuscation]
            public String labelname;
            [Obfuscation]
            public String value;
            #endregion

            public void Fill(BaseContactNormalPropertyRecord record)
            {
                base.Fill(record);
                // A label of "0" counts as no label, so the name column is used. For example,
                // labelname "0" with name "2" gives "2", and labelname "Work" gives "Work".
                record.name = (!String.IsNullOrEmpty(this.labelname) && this.labelname != "0") ? this.labelname : this.name;
                record.value = this.value;
            }

            /// <summary>
            /// This overload does not call base.Fill, so only these four fields are copied and no
            /// name is set.
            /// </summary>
            public void Fill(BaseContactTextPropertyRecord record)
            {
                record.IsRecovered = this.isdeleted;
                record.id = this._id;
                record.primary = this.is_primary;
                record.value = this.value;
            }

            /// <summary>
            /// Like the text overload, this skips base.Fill. The group id comes from the value
            /// column, which is data1.
            /// </summary>
            public void Fill(BaseContactGroupPropertyRecord record)
            {
                record.IsRecovered = this.isdeleted;
                record.id = this._id;
                record.primary = this.is_primary;
                // If value does not parse as an integer, TryParse leaves groupid at 0.
                int.TryParse(this.value, out record.groupid);
            }
        }

        private class addressproperty : normalproperty
        {
            #region Just for Android
            [Obfuscation]
            public String street;
            [Obfuscation]
            public String city;
            [Obfuscation]
            public String province;
            [Obfuscation]
            public String country;
            [Obfuscation]
            public String postcode;
            [Obfuscation]
            public String pobox;
            [Obfuscation]
            public String neighborhood;
            [Obfuscation]
            public String extendeddata;
            #endregion

            public void Fill(BaseContactAddressPropertyRecord record)
            {
                // The cast selects the normal-property overload, which fills id, primary, name and
                // value before the address fields.
                base.Fill((BaseContactNormalPropertyRecord)record);
                record.city = this.city;
                record.street = this.street;
                record.province = this.province;
                record.country = this.country;
                record.sublocality = String.Empty;
                record.postcode = this.postcode;
                record.pobox = this.pobox;
                record.neighborhood = this.neighborhood;
                record.extendeddata = this.extendeddata;
            }
        }

        private class nameproperty : property
        {
            #region Just for Android
            [Obfuscation]
            public string full_name;
            [Obfuscation]
            public string given_name;
            [Obfuscation]
            public string family_name;
            [Obfuscation]
            public string middle_name;
            [Obfuscation]
            public string prefix;
            [Obfuscation]
            public string suffix;
            [Obfuscation]
            public string phonetic_given;
            [Obfuscation]
            public string phonetic_middle;
            [Obfuscation]
            public string phonetic_family;
            #endregion
        }

        /// <summary>
        /// The fields are filled by column name from the GetItems query. name and icondata are set
        /// afterwards by GetItems.
        /// </summary>
        private class contact
        {
            #region Just for Android
            [Obfuscation]
            public bool isdeleted;
            [Obfuscation]
            public int _id;
            [Obfuscation]
            public int sourceid;
            [Obfuscation]
            public int contactid;
            [Obfuscation]
            public int version;

            [Obfuscation]
            public String account_name;
            [Obfuscation]
            public String account_type;
            [Obfuscation]
            public byte[] icondata;
            /// <summary>
            /// name is not read from the query. GetItems fills it through QueryName.
            /// </summary>
            [NonSerialized]
            public nameproperty name;

            [Obfuscation]
            public String custom_ringtone;
            [Obfuscation]
            public String display_name_source;
            [Obfuscation]
            public String display_name;
            [Obfuscation]
            public String display_name_alt;
            [Obfuscation]
            public String phonetic_name;
            [Obfuscation]
            public String phonetic_name_style;
            [Obfuscation]
            public String photo_id;
            [Obfuscation]
            public String lookup;
            [Obfuscation]
            public int starred;
            [Obfuscation]
            public int has_phone_number;
            [Obfuscation]
            public long contact_last_updated_timestamp;
            [Obfuscation]
            public String photo_uri;
            [Obfuscation]
            public String photo_thumb_uri;
            #endregion

            public void Fill(BaseContactRecord record)
            {
                record.IsRecovered = this.isdeleted;
                record.id = this._id;
                record.contactid = this.contactid;
                record.sourceid = this.sourceid;
                record.version = this.version;

                record.account_name = this.account_name;
                record.account_type = this.account_type;
                // name is never null here, because GetItems sets it before calling Fill.
                record.name = new ContactName(name.full_name, name.given_name, name.middle_name, name.family_name, name.prefix, name.suffix);
                record.phonetic_family = name.phonetic_family;
                record.phonetic_given = name.phonetic_given;
                record.phonetic_middle = name.phonetic_middle;

                // Any nonzero starred value counts as starred.
                record.starred = this.starred != 0;
                record.ringtone = this.custom_ringtone;
                // The icon is taken from photo_uri; the picture bytes from icondata.
                record.icon = this.photo_uri;
                record.icondata = this.icondata;

                // Creation and last-write times are both set from the one stored timestamp.
                record.creationTime = record.lastWriteTime = DateTimeUtils.DateTimeFrom1970(this.contact_last_updated_timestamp);
            }
        }
    }
}
