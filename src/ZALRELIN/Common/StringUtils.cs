using System.Collections;
using System.Linq;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace System
{
    public static class StringUtils
    {
        /// <summary>
        /// True when the text holds a Chinese, Japanese or Korean character (CJK ideographs,
        /// kana, hangul, or their compatibility and full-width forms).
        /// </summary>
        public static bool ContainsCJK(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            foreach (char c in value)
            {
                if ((c >= '\u2E80' && c <= '\u9FFF')       // radicals, CJK symbols, kana, ideographs
                    || (c >= '\uAC00' && c <= '\uD7AF')    // hangul syllables
                    || (c >= '\u1100' && c <= '\u11FF')    // hangul jamo
                    || (c >= '\uF900' && c <= '\uFAFF')    // compatibility ideographs
                    || (c >= '\uFF00' && c <= '\uFFEF'))   // half- and full-width forms
                    return true;
            }
            return false;
        }

        /// <summary>True when the current UI culture is Chinese, Japanese or Korean.</summary>
        public static bool IsCJKCulture()
        {
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                case "ja":
                case "ko":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The items' texts joined by the separator.</summary>
        public static string Join(string separator, IEnumerable values)
        {
            return string.Join(separator, values.Cast<object>());
        }

        /// <summary>The text before the first occurrence of the character; the whole text when absent.</summary>
        public static string TrimAfter(this string value, char c)
        {
            if (value == null)
                return null;
            int index = value.IndexOf(c);
            return index < 0 ? value : value.Substring(0, index);
        }

        /// <summary>The text without the suffix when it ends with it; else the text unchanged.</summary>
        public static string RemoveEnd(this string value, string suffix)
        {
            if (value == null || !value.EndsWith(suffix, StringComparison.Ordinal))
                return value;
            return value.Substring(0, value.Length - suffix.Length);
        }

        /// <summary>Compares two texts, a null text being equal to an empty one.</summary>
        public static bool EqualsIgnoreNull(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty);
        }

        /// <summary>Same length and the same texts in the same order; two nulls are equal.</summary>
        public static bool StringArrayEquals(string[] a, string[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!string.Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }

        /// <summary>Lower case in the invariant culture; null stays null.</summary>
        public static string SafeToLower(this string value)
        {
            return value == null ? null : value.ToLowerInvariant();
        }

        /// <summary>Reads a NUL-terminated UTF-8 string at the pointer.</summary>
        public static string StringFromUTF8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return null;
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
                length++;
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
