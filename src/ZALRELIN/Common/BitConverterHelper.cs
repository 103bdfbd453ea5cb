namespace ZALRELIN.Common
{
    public static class BitConverterHelper
    {
        /// <summary>
        /// Reads count bytes (at most four) from startIndex as one little-endian number.
        /// </summary>
        public static uint ToUInt32(byte[] value, int startIndex, int count)
        {
            uint result = 0;
            for (int i = count - 1; i >= 0; i--)
                result = (result << 8) | value[startIndex + i];
            return result;
        }
    }
}
