using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Base
{
    [System.Reflection.Obfuscation]
    public class DBContactAccount
    {
        [System.Reflection.Obfuscation]
        public int Id;
        [System.Reflection.Obfuscation]
        public string Name;
        [System.Reflection.Obfuscation]
        public string exIdentify;
        [System.Reflection.Obfuscation]
        public string AccountIdentifier;
        [System.Reflection.Obfuscation]
        public int Type;
        [System.Reflection.Obfuscation]
        public string syncTag;
        [System.Reflection.Obfuscation]
        public string UUID;
        [System.Reflection.Obfuscation]
        public string AccountName;

        public DBContactAccount()
        {
        }
    }
    [System.Reflection.Obfuscation]
    public class DBContactGroupItem
    {
        [System.Reflection.Obfuscation]
        public int Id;
        [System.Reflection.Obfuscation]
        public string Name;
        [System.Reflection.Obfuscation]
        public int StoreID;
        [System.Reflection.Obfuscation]
        public int storeType;

        [System.Reflection.Obfuscation]
        public List<string> members;

        /// <summary>
        /// Derived from Id and excluded from XML. For example, Id 7 gives "Group/7".
        /// </summary>
        [XmlIgnore]
        public string Key
        {
            get
            {
                return String.Format("Group/{0}", Id);
            }
        }
    }

    [System.Reflection.Obfuscation]
    public class DBContactItem
    {
        [System.Reflection.Obfuscation]
        public int Id;
        [System.Reflection.Obfuscation]
        public int storeId;
        [System.Reflection.Obfuscation]
        public int storeType;
        [System.Reflection.Obfuscation]
        public string First;
        [System.Reflection.Obfuscation]
        public string Last;
        [System.Reflection.Obfuscation]
        public string Middle;
        [System.Reflection.Obfuscation]
        public string FirstPro;
        [System.Reflection.Obfuscation]
        public string LastPro;
        [System.Reflection.Obfuscation]
        public string MiddlePro;
        [System.Reflection.Obfuscation]
        public string Prefix;
        [System.Reflection.Obfuscation]
        public string Suffix;
        [System.Reflection.Obfuscation]
        public string Maiden;
        [System.Reflection.Obfuscation]
        public string Nickname;
        [System.Reflection.Obfuscation]
        public string note;
        [System.Reflection.Obfuscation]
        public byte[] PictureData;
        /// <summary>
        /// These times are plain doubles. Any unit or epoch has to match whatever writes them.
        /// </summary>
        [System.Reflection.Obfuscation]
        public double createTime;
        [System.Reflection.Obfuscation]
        public double modifyTime;
        [System.Reflection.Obfuscation]
        public double Birthday;

        #region Organization Information
        /// <summary>
        /// Organization Name
        /// </summary>
        [System.Reflection.Obfuscation]
        public string org;
        /// <summary>
        /// Department Name
        /// </summary>
        [System.Reflection.Obfuscation]
        public string depart;
        /// <summary>
        /// Job Title
        /// </summary>
        [System.Reflection.Obfuscation]
        public string JobTitle;
        #endregion


        /// <summary>
        /// There is no XmlIgnore here, but a get-only property is skipped by XmlSerializer anyway.
        /// For example, Id 42 gives "42".
        /// </summary>
        public string Key
        {
            get { return Id.ToString(); }
        }
        [System.Reflection.Obfuscation]
        public string exIdentify;
        [System.Reflection.Obfuscation]
        public string guid;
    }
    [System.Reflection.Obfuscation]
    public class DBContactGroupPropertyItem
    {
        [System.Reflection.Obfuscation]
        public int Id;
    }
    [System.Reflection.Obfuscation]
    public class DBContactBasePropertyItem
    {
        [System.Reflection.Obfuscation]
        public int UID;
        [System.Reflection.Obfuscation]
        public int identifier;
        [System.Reflection.Obfuscation]
        public string label;

        /// <summary>
        /// XmlSerializer only looks at public members, so this field is never serialized either
        /// way. It caches the mapped label name.
        /// </summary>
        [XmlIgnore]
        private string name;

        /// <summary>
        /// This public field is not written to XML, so it is empty after loading until it is set
        /// again.
        /// </summary>
        [XmlIgnore]
        public string Key;
        [XmlIgnore]
        public string Name
        {
            // The name is resolved from label on the first read and then cached, so later changes
            // to label are not reflected. When label is null or empty, the result is null and the
            // lookup is tried again on the next read.
            get
            {
                if (name == null && !string.IsNullOrEmpty(label))
                {
                    name = DBPropertyLabelMapping.GetLabelName(label);
                }
                return name;
            }
        }
    }
    [System.Reflection.Obfuscation]
    public class DBContactNormalPropertyItem : DBContactBasePropertyItem
    {
        [System.Reflection.Obfuscation]
        public string Value;
    }
    [System.Reflection.Obfuscation]
    public class DBContactDatePropertyItem : DBContactBasePropertyItem
    {
        [System.Reflection.Obfuscation]
        public double Value;
    }
    [System.Reflection.Obfuscation]
    public class DBContactAddressPropertyItem : DBContactBasePropertyItem
    {
        [System.Reflection.Obfuscation]
        public string Country;
        /// <summary>
        /// State/Provice 
        /// </summary>
        [System.Reflection.Obfuscation]
        public string Province;
        /// <summary>
        /// City/Town
        /// </summary>
        [System.Reflection.Obfuscation]
        public string City;

        [System.Reflection.Obfuscation]
        public string SubLocality;

        /// <summary>
        /// Street/Area
        /// </summary>
        [System.Reflection.Obfuscation]
        public string Street;
        [System.Reflection.Obfuscation]
        public string Address;
        [System.Reflection.Obfuscation]
        public string PostalCode;
        /// <summary>
        /// Post Office Box Number
        /// </summary>
        [System.Reflection.Obfuscation]
        public string POBox;

        [System.Reflection.Obfuscation]
        public string ExtendedData;

        [System.Reflection.Obfuscation]
        public string CountryCode;
    }
    [System.Reflection.Obfuscation]
    public class DBContactIMPropertyItem : DBContactBasePropertyItem
    {
        [System.Reflection.Obfuscation]
        public string ServiceProvider;

        [System.Reflection.Obfuscation]
        public string Value;
    }
}
