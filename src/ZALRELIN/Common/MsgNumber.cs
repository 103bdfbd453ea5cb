using System;
using PhoneNumbers;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A party's number with its contact data. The contact data (ContactName, ContactId,
    /// HeadImage) is filled on demand: the first read of one of them raises InfoInit once, so
    /// that the owner can look the number up.
    /// </summary>
    public class MsgNumber : IMsgNumber
    {
        int id;
        string number;
        string unCanonNumber;
        string name;
        string contactName;
        int contactId;
        string country;
        IThumbnailImage headImage;
        bool isAdmin;
        bool infoInited;

        public event MsgNumberInfoInit InfoInit;

        public MsgNumber()
        {
        }

        /// <summary>A copy of the number's data, without the InfoInit handlers.</summary>
        public MsgNumber(MsgNumber source)
        {
            this.id = source.id;
            this.number = source.number;
            this.unCanonNumber = source.unCanonNumber;
            this.name = source.name;
            this.contactName = source.contactName;
            this.contactId = source.contactId;
            this.country = source.country;
            this.headImage = source.headImage;
            this.isAdmin = source.isAdmin;
            this.infoInited = source.infoInited;
        }

        public MsgNumber(int id, string number, string name)
        {
            this.id = id;
            this.number = number;
            this.name = name;
        }

        public MsgNumber(int id, string number, string name, string contactName)
            : this(id, number, name)
        {
            this.contactName = contactName;
        }

        /// <summary>
        /// A number as the store keeps it, the form it was entered in, and its two-letter region.
        /// </summary>
        public MsgNumber(string number, string unCanonNumber, string country)
        {
            this.number = number;
            this.unCanonNumber = unCanonNumber;
            this.country = country;
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Number
        {
            get { return number; }
            set { number = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Country
        {
            get { return country; }
            set { country = value; }
        }

        public bool IsAdmin
        {
            get { return isAdmin; }
            set { isAdmin = value; }
        }

        public string ContactName
        {
            get { EnsureInfo(); return contactName; }
            set { contactName = value; }
        }

        public int ContactId
        {
            get { EnsureInfo(); return contactId; }
            set { contactId = value; }
        }

        public IThumbnailImage HeadImage
        {
            get { EnsureInfo(); return headImage; }
            set { headImage = value; }
        }

        void EnsureInfo()
        {
            if (infoInited)
                return;
            infoInited = true;
            var handler = InfoInit;
            if (handler != null)
                handler(this);
        }

        /// <summary>
        /// The number in the forms a phone store keeps: canonical is the international (E.164)
        /// form, "+15551234567", when the number parses for its own region (else defaultCountry);
        /// otherwise, and for addresses such as emails, the number without separators. entered is
        /// the number as it was entered, and country the number's two-letter region in lower
        /// case, else the region used.
        /// </summary>
        public void GetAll(string defaultCountry, out string canonical, out string entered, out string country)
        {
            country = string.IsNullOrEmpty(this.country) ? defaultCountry : this.country;
            entered = this.unCanonNumber ?? this.number;
            canonical = this.number;
            if (string.IsNullOrEmpty(this.number) || this.number.Contains("@"))
                return;

            canonical = PhoneNumberUtils.stripSeparators(this.number);
            try
            {
                var util = PhoneNumberUtil.GetInstance();
                var parsed = util.Parse(this.number, string.IsNullOrEmpty(country) ? null : country.ToUpperInvariant());
                if (util.IsPossibleNumber(parsed))
                {
                    canonical = util.Format(parsed, PhoneNumberFormat.E164);
                    string region = util.GetRegionCodeForNumber(parsed);
                    if (!string.IsNullOrEmpty(region) && region != "ZZ" && region != "001")
                        country = region.ToLowerInvariant();
                }
            }
            catch (NumberParseException)
            {
            }
        }

        /// <summary>The number, as a thread's list of parties shows it.</summary>
        public override string ToString()
        {
            return number;
        }
    }
}
