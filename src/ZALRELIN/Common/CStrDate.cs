using System;
using System.Globalization;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Wraps a pointer to a NUL-terminated UTF-8 date string in device memory. The struct does not
    /// own the memory, so the pointer must stay valid while this value is read.
    /// </summary>
    public struct CStrDate
    {
        IntPtr ptr;

        public CStrDate(IntPtr ptr)
        {
            this.ptr = ptr;
        }

        public static DateTime ToDateTime(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Only the exact "yyyy-MM-dd HH:mm:ss" form is accepted, read as local time.
                    // For example "2015-03-07 14:05:09" parses, but "2015-3-7 14:05" throws and
                    // falls to the catch.
                    return DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                }
                catch (Exception e)
                {
                    Loger.Error(string.Format("Cannt convert {0} to datetime:", value), e);
                }
            }
            // Empty, null and unparsable input all give default(DateTime), so callers cannot tell
            // a bad date from a missing one.
            return new DateTime();
        }

        public static implicit operator string(CStrDate value)
        {
            return value.ToString();
        }

        public static implicit operator DateTime(CStrDate value)
        {
            String v = (String)value;
            if (!String.IsNullOrEmpty(v))
            {
                return ToDateTime(v);
            }

            return new DateTime();
        }

        public override unsafe string ToString()
        {
            if (ptr != IntPtr.Zero)
            {
                return StringUtils.StringFromUTF8(ptr);
            }
            return null;
        }

        public unsafe bool IsNullOrEmpty()
        {
            // A null pointer, or a string whose first byte is the NUL terminator, counts as empty.
            return ptr == IntPtr.Zero || *(byte*)ptr == 0;
        }
    }
}
