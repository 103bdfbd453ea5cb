using System;

namespace ZALRELIN.Common
{
    /// <summary>
    /// UUIDs as iOS keeps them: text in upper case, bytes in network (big-endian) order, where
    /// System.Guid keeps its first three groups little-endian.
    /// </summary>
    public static class GuidHelper
    {
        public static string ToUUIDString(Guid guid)
        {
            return guid.ToString("D").ToUpperInvariant();
        }

        /// <summary>The Guid of 16 bytes in network order.</summary>
        public static Guid Parse(byte[] bytes)
        {
            return new Guid(SwapOrder(bytes));
        }

        /// <summary>The 16 bytes, in network order, of a UUID text.</summary>
        public static byte[] GetBytes(string uuid)
        {
            return SwapOrder(new Guid(uuid).ToByteArray());
        }

        static byte[] SwapOrder(byte[] bytes)
        {
            byte[] result = (byte[])bytes.Clone();
            Array.Reverse(result, 0, 4);
            Array.Reverse(result, 4, 2);
            Array.Reverse(result, 6, 2);
            return result;
        }
    }
}
