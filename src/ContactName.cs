using System.Text;
using System;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// ContactName 是一个可操作拆分的全名。当全名为空时，
    /// 可以通过 First、Middle 和 Last 组装 Full。
    /// </summary>
    public struct ContactName
    {
        string first;
        string middle;
        string last;
        string full;
        string prefix;
        string suffix;

        public ContactName(string full, string firstName, string lastName)
            : this(full, firstName, string.Empty, lastName, string.Empty, string.Empty)
        { }

        public ContactName(string full, string firstName, string middleName, string lastName)
            : this(full, firstName, middleName, lastName, string.Empty, string.Empty)
        { }

        /// <summary>
        /// Null parts are stored as empty strings, so the getters never return null unless a setter
        /// later assigns null.
        /// </summary>
        public ContactName(string full, string firstName, string middleName, string lastName, string prefix, string suffix)
        {
            this.full = full == null ? string.Empty : full;
            this.first = firstName == null ? string.Empty : firstName;
            this.middle = middleName == null ? string.Empty : middleName;
            this.last = lastName == null ? string.Empty : lastName;
            this.prefix = prefix == null ? string.Empty : prefix;
            this.suffix = suffix == null ? string.Empty : suffix;
        }

        #region Override Method

        public override string ToString()
        {
            return this.Full;
        }

        #endregion

        #region Public Properties

        public string First
        {
            get { return first; }
            set { first = value; }
        }

        public string Middle
        {
            get { return middle; }
            set { middle = value; }
        }

        public string Last
        {
            get { return last; }
            set { last = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }

        /// <summary>
        /// The raw stored full name, without falling back to one built from the parts.
        /// </summary>
        public string FullInternal
        {
            get
            {
                return full;
            }
            set
            {
                this.full = value;
            }
        }

        /// <summary>
        /// Returns the stored full name if it is non-empty. Otherwise it builds one from the parts,
        /// with no space between CJK neighbours.
        /// </summary>
        public string Full
        {
            get
            {
                return GetFullName(this.full, this.first, this.middle, this.last, this.prefix, this.suffix, true, NameOrder.Normal);
            }
            set
            {
                full = value;
            }
        }
        #endregion

        #region Private Static Methods

        static void AppendName(StringBuilder builder, string value, bool noSpaceForFastEast, bool lastContainsCJK, bool containsCJK)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (builder.Length > 0 && !char.IsWhiteSpace(builder[builder.Length - 1]) && !char.IsWhiteSpace(value[0]))
                {
                    if (!noSpaceForFastEast || !(containsCJK || lastContainsCJK))
                        builder.Append(' ');
                }
                builder.Append(value);
            }
        }
        #endregion

        #region Public Static Methods

        public static string GetFullName(string firstName, string middleName, string lastName, string prefix, string suffix, bool noSpaceForFastEast, NameOrder order)
        {
            // CJK flags are worked out per part so that spacing can be decided for each pair of
            // neighbours.
            bool lastContainsCJK = StringUtils.ContainsCJK(lastName);
            bool firstContainsCJK = StringUtils.ContainsCJK(firstName);
            bool middleContainsCJK = StringUtils.ContainsCJK(middleName);
            bool prefixContainsCJK = StringUtils.ContainsCJK(prefix);
            bool suffixContainsCJK = StringUtils.ContainsCJK(suffix);
            bool containsCJK = lastContainsCJK | firstContainsCJK | middleContainsCJK | prefixContainsCJK | suffixContainsCJK;

            StringBuilder fullNameBuilder = new StringBuilder();
            // Any CJK part, an explicit Reverse order, or Normal order under a CJK culture puts
            // the last name before the first. For example Last "Wang", First "Wei" gives "王伟" with
            // no space when both are CJK, and "Wang Wei" for Latin letters under a CJK culture.
            if (containsCJK || order == NameOrder.Reverse || (order == NameOrder.Normal && StringUtils.IsCJKCulture()))
            {
                // The prefix is never joined without a space to what comes before it, since it is
                // always first.
                AppendName(fullNameBuilder, prefix, false, false, prefixContainsCJK);
                // Each call passes the previous part's CJK flag as lastContainsCJK. This is the
                // previous slot, so if that slot is empty the check still uses its flag, not that
                // of the nearest non-empty part.
                AppendName(fullNameBuilder, lastName, noSpaceForFastEast, prefixContainsCJK, lastContainsCJK);
                AppendName(fullNameBuilder, firstName, noSpaceForFastEast, lastContainsCJK, firstContainsCJK);
                AppendName(fullNameBuilder, middleName, noSpaceForFastEast, firstContainsCJK, middleContainsCJK);
                AppendName(fullNameBuilder, suffix, noSpaceForFastEast, middleContainsCJK, suffixContainsCJK);
            }
            else
            {
                // Western order is "Prefix First Middle Last Suffix", always space-separated.
                AppendName(fullNameBuilder, prefix, false, false, false);
                AppendName(fullNameBuilder, firstName, false, false, false);
                AppendName(fullNameBuilder, middleName, false, false, false);
                AppendName(fullNameBuilder, lastName, false, false, false);
                AppendName(fullNameBuilder, suffix, false, false, false);
            }

            return fullNameBuilder.ToString();
        }

        public static string GetFullName(string fullName, string firstName, string middleName, string lastName, bool noSpaceForFastEast, NameOrder order)
        {
            // A non-empty full name always wins over the parts.
            if (!string.IsNullOrEmpty(fullName))
                return fullName;
            return GetFullName(firstName, middleName, lastName, string.Empty, string.Empty, noSpaceForFastEast, order);
        }

        public static string GetFullName(string fullName, string firstName, string middleName, string lastName, string prefix, string suffix, bool noSpaceForFastEast, NameOrder order)
        {
            if (!string.IsNullOrEmpty(fullName))
                return fullName;
            return GetFullName(firstName, middleName, lastName, prefix, suffix, noSpaceForFastEast, order);
        }

        #endregion
    }
}
