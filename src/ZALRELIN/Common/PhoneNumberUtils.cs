using System.Text;
using PhoneNumbers;

namespace ZALRELIN.Common
{
    public static class PhoneNumberUtils
    {
        /// <summary>
        /// The dialable characters of a number: digits, '+', '*', '#', and the wild, wait and pause
        /// characters 'N', ';' and ','. Separators such as spaces, dashes, dots and brackets go.
        /// </summary>
        public static string stripSeparators(string phoneNumber)
        {
            if (phoneNumber == null)
                return null;
            StringBuilder builder = new StringBuilder(phoneNumber.Length);
            foreach (char c in phoneNumber)
            {
                if ((c >= '0' && c <= '9') || c == '+' || c == '*' || c == '#' || c == 'N' || c == ';' || c == ',')
                    builder.Append(c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Splits an international number ("+86 138 0013 8000") into its two-letter region in
        /// lower case ("cn") and its national number ("13800138000"). A number that does not
        /// parse gives an empty region and the number without separators.
        /// </summary>
        public static void ParseNumber(string number, out string countryCode, out string nationalNumber)
        {
            countryCode = string.Empty;
            nationalNumber = stripSeparators(number);
            if (string.IsNullOrEmpty(number))
                return;
            try
            {
                var util = PhoneNumberUtil.GetInstance();
                var parsed = util.Parse(number, null);
                string region = util.GetRegionCodeForNumber(parsed);
                if (!string.IsNullOrEmpty(region) && region != "ZZ" && region != "001")
                    countryCode = region.ToLowerInvariant();
                nationalNumber = util.GetNationalSignificantNumber(parsed);
            }
            catch (NumberParseException)
            {
            }
        }
    }
}
