using System.IO;
using System.IO.Compression;

namespace ZALRELIN.Common
{
    public static class ZipHelper
    {
        /// <summary>Unpacks gzip data.</summary>
        public static byte[] DeGZipCompress(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                return ReadAll(gzip);
        }

        /// <summary>
        /// Unpacks zlib data (a two-byte header, then deflate); data without a zlib header is read
        /// as raw deflate.
        /// </summary>
        public static byte[] DeZipCompress(byte[] data)
        {
            int offset = 0;
            if (data.Length >= 2 && (data[0] & 0x0F) == 8 && ((data[0] << 8) | data[1]) % 31 == 0)
                offset = 2;
            using (var input = new MemoryStream(data, offset, data.Length - offset))
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
                return ReadAll(deflate);
        }

        static byte[] ReadAll(Stream stream)
        {
            using (var output = new MemoryStream())
            {
                stream.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
