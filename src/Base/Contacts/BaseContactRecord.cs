using System;
using System.Collections.Generic;
using System.Text;

namespace ZALRELIN.Device.Base.Contacts
{
    /// <summary>
    /// Each property list may be left null by a reader, and the ToJoinString helpers throw on null,
    /// so check before exporting.
    /// </summary>
    internal class BaseContactRecord : DataRecord
    {
        public int id;
        public int sourceid;
        public int contactid;
        public int version;

        public string account_name;
        public string account_type;

        public ContactName name;
        // Japanese phonetic name
        public string phonetic_family;
        public string phonetic_middle;
        public string phonetic_given;

        public string ringtone;

        /// <summary>
        /// When both are set, icondata holds the picture bytes and icon holds a file path.
        /// </summary>
        public byte[] icondata;		// inline image
        public string icon;			// image absolute path

        public bool starred;

        public DateTime creationTime;
        public DateTime lastWriteTime;

        public IEnumerable<BaseContactGroupPropertyRecord> groups;
        public IEnumerable<BaseContactNormalPropertyRecord> numbers;
        public IEnumerable<BaseContactNormalPropertyRecord> emails;
        public IEnumerable<BaseContactNormalPropertyRecord> websites;
        public IEnumerable<BaseContactNormalPropertyRecord> sips;
        public IEnumerable<BaseContactIMPropertyRecord> ims;
        public IEnumerable<BaseContactNormalPropertyRecord> dates;
        public IEnumerable<BaseContactTextPropertyRecord> nicknames;
        public IEnumerable<BaseContactTextPropertyRecord> notes;
        public IEnumerable<BaseContactAddressPropertyRecord> address;
        public IEnumerable<BaseContactOrganizationRecord> organizations;
    }

    internal static class BaseContactRecordHelper
    {
        /// <summary>
        /// Writes one line per item as "name-value", each ending with the platform newline; an
        /// empty sequence gives an empty string and a null sequence throws.
        /// </summary>
        public static string ToJoinString(this IEnumerable<BaseContactNormalPropertyRecord> This)
        {
            StringBuilder builder = new StringBuilder();
            foreach (BaseContactNormalPropertyRecord item in This)
            {
                builder.AppendFormat("{0}-{1}", item.name, item.value);
                builder.AppendLine();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Fields always come in this fixed order, with empty slots kept when a part is null, so a
        /// consumer can split on commas by position: country, province, city, sublocality, street,
        /// pobox, postcode. neighborhood and extendeddata are never written.
        /// </summary>
        public static string ToJoinString(this IEnumerable<BaseContactAddressPropertyRecord> This)
        {
            StringBuilder builder = new StringBuilder();
            foreach (BaseContactAddressPropertyRecord item in This)
            {
                builder.AppendFormat("{0}-{1}", item.name, item.value);
                builder.AppendFormat(",{0}", item.country);
                builder.AppendFormat(",{0}", item.province);
                builder.AppendFormat(",{0}", item.city);
                builder.AppendFormat(",{0}", item.sublocality);
                builder.AppendFormat(",{0}", item.street);
                builder.AppendFormat(",{0}", item.pobox);
                builder.AppendFormat(",{0}", item.postcode);
                builder.AppendLine();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes only the value, one per line; a null value gives an empty line.
        /// </summary>
        public static string ToJoinString(this IEnumerable<BaseContactTextPropertyRecord> This)
        {
            StringBuilder builder = new StringBuilder();
            foreach (BaseContactTextPropertyRecord item in This)
            {
                builder.AppendFormat("{0}", item.value);
                builder.AppendLine();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Fixed order after "name-company": department, job, title, officelocation,
        /// companypronunciation, symbol. Values that hold a comma make the line ambiguous.
        /// </summary>
        public static string ToJoinString(this IEnumerable<BaseContactOrganizationRecord> This)
        {
            StringBuilder builder = new StringBuilder();
            foreach (BaseContactOrganizationRecord item in This)
            {
                builder.AppendFormat("{0}-{1}", item.name, item.company);
                builder.AppendFormat(",{0}", item.department);
                builder.AppendFormat(",{0}", item.job);
                builder.AppendFormat(",{0}", item.title);
                builder.AppendFormat(",{0}", item.officelocation);
                builder.AppendFormat(",{0}", item.companypronunciation);
                builder.AppendFormat(",{0}", item.symbol);
                builder.AppendLine();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes "name-value,serviceprovider", one line per item.
        /// </summary>
        public static string ToJoinString(this IEnumerable<BaseContactIMPropertyRecord> This)
        {
            StringBuilder builder = new StringBuilder();
            foreach (BaseContactIMPropertyRecord item in This)
            {
                builder.AppendFormat("{0}-{1}", item.name, item.value);
                builder.AppendFormat(",{0}", item.serviceprovider);
                builder.AppendLine();
            }
            return builder.ToString();
        }
    }

    internal class BaseContactPropertyRecord : DataRecord
    {
        public int id;
        public int primary;
    }

    internal class BaseContactGroupPropertyRecord : BaseContactPropertyRecord
    {
        public int groupid;
    }

    internal class BaseContactNamedPropertyRecord : BaseContactPropertyRecord
    {
        public string name;
    }

    internal class BaseContactTextPropertyRecord : BaseContactPropertyRecord
    {
        public string value;
    }

    internal class BaseContactNormalPropertyRecord : BaseContactNamedPropertyRecord
    {
        public string value;
    }

    internal class BaseContactIMPropertyRecord : BaseContactNormalPropertyRecord
    {
        public string serviceprovider;
    }

    internal class BaseContactOrganizationRecord : BaseContactNamedPropertyRecord
    {
        public string company;
        public string title;
        public string job;
        public string department;
        public string symbol;

        public string officelocation;
        public string companypronunciation;
    }

    internal class BaseContactAddressPropertyRecord : BaseContactNormalPropertyRecord
    {
        public string street;
        public string city;
        public string province;
        public string country;
        public string postcode;
        public string pobox;
        public string neighborhood;
        public string extendeddata;
        public string sublocality;
    }
}
