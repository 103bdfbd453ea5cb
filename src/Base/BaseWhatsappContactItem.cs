namespace ZALRELIN.Device.Base
{
    using System;

    /// <summary>
    /// Contact item backed by a BaseWhatsappContactRecord. Only the properties that map onto record
    /// fields work; every other interface member throws NotImplementedException, so callers going
    /// through IContact or IAccount must stick to the mapped ones.
    /// </summary>
    public class BaseWhatsappContactItem<T> : DataItem<T>, IWhatsappContactItem, IContact2, IContact, IDataItem, IRecoveryDataItem, IIntIdKeyDataItem, ZALRELIN.Device.IAccount, ZALRELIN.Device.IMobileItemSync where T: BaseWhatsappContactRecord, new()
    {
        public BaseWhatsappContactItem()
        {
        }

        /// <summary>
        /// Wraps an existing record. Property setters write straight into that record, so any
        /// change is visible to everyone holding the same record.
        /// </summary>
        public BaseWhatsappContactItem(T record) : base(record)
        {
        }

        /// <summary>
        /// Row key taken from the contact table's primary key column.
        /// </summary>
        public int Id
        {
            get
            {
                return base.Record.id;
            }
            set
            {
                base.Record.id = value;
            }
        }

        /// <summary>
        /// Contact identifier as read from the backup's identifier column.
        /// </summary>
        public string UID
        {
            get
            {
                return base.Record.uid;
            }
            set
            {
                base.Record.uid = value;
            }
        }

        public string WhatsappID
        {
            get
            {
                return base.Record.whatsappid;
            }
            set
            {
                base.Record.whatsappid = value;
            }
        }

        public string PhoneNumber
        {
            get
            {
                return base.Record.phonenumber;
            }
            set
            {
                base.Record.phonenumber = value;
            }
        }

        public string StateText
        {
            get
            {
                return base.Record.statetext;
            }
            set
            {
                base.Record.statetext = value;
            }
        }

        /// <summary>
        /// Holds the status timestamp that WhatsappContactDB fills from the modifyStateTime column,
        /// which is already shifted and converted to local time by the query.
        /// </summary>
        public DateTime CreateStateTime
        {
            get
            {
                return base.Record.createstatetime;
            }
            set
            {
                base.Record.createstatetime = value;
            }
        }

        /// <summary>
        /// Sort value copied from the contact table's sort column; it is not recomputed here.
        /// </summary>
        public int SortSign
        {
            get
            {
                return base.Record.sortorder;
            }
            set
            {
                base.Record.sortorder = value;
            }
        }

        /// <summary>
        /// Section heading from the backup, used alongside SortSign for grouping.
        /// </summary>
        public string SortSectionTitle
        {
            get
            {
                return base.Record.sortsectiontitle;
            }
            set
            {
                base.Record.sortsectiontitle = value;
            }
        }

        #region IContact

        /// <summary>
        /// The members below up to GivenName are unsupported and throw on any access, getters
        /// included.
        /// </summary>
        public string MaidenName
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public IContactIMPropertyList SocialProfiles
        {
            get { throw new NotImplementedException(); }
        }

        public IContactNormalPropertyList RelatedNames
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Given name as stored in the record; it is not derived from FullName.
        /// </summary>
        public string GivenName
        {
            get
            {
                return base.Record.givenname;
            }
            set
            {
                base.Record.givenname = value;
            }
        }


        /// <summary>
        /// Always reads as empty so that name formatting which includes a middle name still works,
        /// but the setter throws, so a copy that writes every name part will fail here.
        /// </summary>
        public string MiddleName
        {
            get
            {
                return string.Empty;
            }
            set
            {
                throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Family name comes from whatever the query put into the record's familyname field.
        /// </summary>
        public string FamilyName
        {
            get
            {
                return base.Record.familyname;
            }
            set
            {
                base.Record.familyname = value;
            }
        }

        /// <summary>
        /// FullName and FormalName read and write the same record field, so setting one changes the
        /// other.
        /// </summary>
        public string FullName
        {
            get
            {
                return base.Record.fullname;
            }
            set
            {
                base.Record.fullname = value;
            }
        }

        /// <summary>
        /// Alias of FullName; there is no separate formal-name storage.
        /// </summary>
        public string FormalName
        {
            get
            {
                return base.Record.fullname;
            }
            set
            {
                base.Record.fullname = value;
            }
        }

        /// <summary>
        /// Picture, ringtone, timestamps, name affixes and pronunciations are all unsupported; both
        /// get and set throw.
        /// </summary>
        public byte[] PictureData
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Picture
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string RingTone
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// CreateTime throws even though the record has createstatetime; that value is exposed only
        /// through CreateStateTime.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Prefix
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Suffix
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string GivenPronunciation
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string FamilyPronunciation
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string MiddlePronunciation
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The flag and list properties below throw as well, so generic contact export code cannot
        /// enumerate phone numbers or emails through this type; use PhoneNumber instead.
        /// </summary>
        public bool Favorited
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public IContactGroupPropertyList Groups
        {
            get { throw new NotImplementedException(); }
        }

        public IContactNormalPropertyList PhoneNumbers
        {
            get { throw new NotImplementedException(); }
        }

        public IContactNormalPropertyList Emails
        {
            get { throw new NotImplementedException(); }
        }

        public IContactIMPropertyList IMAddresses
        {
            get { throw new NotImplementedException(); }
        }

        public IContactAddressPropertyList Addresses
        {
            get { throw new NotImplementedException(); }
        }

        public IContactOrganizationPropertyList Organizations
        {
            get { throw new NotImplementedException(); }
        }

        public IContactNormalPropertyList Websites
        {
            get { throw new NotImplementedException(); }
        }

        public IContactStringPropertyList NickNames
        {
            get { throw new NotImplementedException(); }
        }

        public IContactStringPropertyList Notes
        {
            get { throw new NotImplementedException(); }
        }

        public IContactDatePropertyList Dates
        {
            get { throw new NotImplementedException(); }
        }

        public IContactNormalPropertyList Sips
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
        #region IAccount

        /// <summary>
        /// Account members are unsupported on this item.
        /// </summary>
        public string AccountName
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string AccountType
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region IMobileItemSync Members

        /// <summary>
        /// Saving back to the device is unsupported and throws before any task is created, so the
        /// completed callback is never invoked.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
