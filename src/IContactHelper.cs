using System.Text;

namespace ZALRELIN.Device
{
    using Device.Base; 
    
    internal static class IContactAddressPropertyListHelper
    {
        /// <summary>
        /// Each address becomes one line,
        /// "Name-Address,Country,Province,City,SubLocality,Street,POBox,PostalCode". Null fields
        /// format as empty, leaving consecutive commas.
        /// </summary>
        public static string ToJoinString(this IContactAddressPropertyList This)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IAddressProperty item in This)
            {
                sb.AppendFormat("{0}-{1}", item.Name, item.Address);
                sb.AppendFormat(",{0}", item.Country);
                sb.AppendFormat(",{0}", item.Province);
                sb.AppendFormat(",{0}", item.City);
                sb.AppendFormat(",{0}", item.SubLocality);
                sb.AppendFormat(",{0}", item.Street);
                sb.AppendFormat(",{0}", item.POBox);
                sb.AppendFormat(",{0}", item.PostalCode);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }

    public static class IContactHelper
    {
        /// <summary>
        /// Always uses Prefix, Family, Given, Middle, Suffix order with single spaces and no CJK
        /// handling. The result is only stable enough for comparing names, not for display.
        /// </summary>
        public static string GetFullNameForCompare(this IContact This)
        {
            StringBuilder sb = new StringBuilder();
            AppendName(sb, This.Prefix, false, false, false);
            AppendName(sb, This.FamilyName, false, false, false);
            AppendName(sb, This.GivenName, false, false, false);
            AppendName(sb, This.MiddleName, false, false, false);
            AppendName(sb, This.Suffix, false, false, false);
            return sb.ToString();
        }

        /// <summary>
        /// A space is inserted only when neither side already has whitespace at the join. With
        /// noSpaceForFastEast set, the space is also dropped when either neighbouring part contains
        /// CJK. For example "Li" + "Lei" gives "Li Lei".
        /// </summary>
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
    }

    internal static class IContactIMPropertyListHelper
    {
        /// <summary>
        /// One line per IM entry, "Name-Value,ServiceProvider".
        /// </summary>
        public static string ToJoinString(this IContactIMPropertyList This)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IContactIMProperty item in This)
            {
                sb.AppendFormat("{0}-{1}", item.Name, item.Value);
                sb.AppendFormat(",{0}", item.ServiceProvider);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }

    internal static class IContactNormalPropertyListHelper
    {
        /// <summary>
        /// One line per entry, "Name-Value".
        /// </summary>
        public static string ToJoinString(this IContactNormalPropertyList This)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IContactNormalProperty item in This)
            {
                sb.AppendFormat("{0}-{1}", item.Name, item.Value);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }

    internal static class IContactOrgnizationPropertyListHelper
    {
        /// <summary>
        /// One line per organization,
        /// "Name-Company,Department,Job,Title,OfficeLocation,CompanyPronunciation,Symbol".
        /// </summary>
        public static string ToJoinString(this IContactOrganizationPropertyList This)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IOrganizationProperty item in This)
            {
                sb.AppendFormat("{0}-{1}", item.Name, item.Company);
                sb.AppendFormat(",{0}", item.Department);
                sb.AppendFormat(",{0}", item.Job);
                sb.AppendFormat(",{0}", item.Title);
                sb.AppendFormat(",{0}", item.OfficeLocation);
                sb.AppendFormat(",{0}", item.CompanyPronunciation);
                sb.AppendFormat(",{0}", item.Symbol);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }

    internal static class IContactStringPropertyListHelper
    {
        /// <summary>
        /// One value per line, each followed by a newline, including the last.
        /// </summary>
        public static string ToJoinString(this IContactStringPropertyList This)
        {
            StringBuilder sb = new StringBuilder();
            foreach (IContactStringProperty item in This)
            {
                sb.AppendFormat("{0}", item.Value);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
