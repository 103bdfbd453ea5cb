using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Hashes as hexadecimal text, in upper or lower case.
    /// </summary>
    public static class HashHelper
    {
        /// <summary>
        /// Each byte gives two hex digits, with a leading zero where needed. MD5 therefore gives 32
        /// characters and SHA1 gives 40.
        /// </summary>
        static string ToHex(byte[] hash, bool upperCase)
        {
            StringBuilder builder = new StringBuilder(hash.Length * 2);
            string format = upperCase ? "X2" : "x2";
            foreach (byte b in hash)
                builder.Append(b.ToString(format));
            return builder.ToString();
        }

        /// <summary>
        /// The same text hashes differently under different encodings; callers must use the
        /// encoding the other side used.
        /// </summary>
        public static string ComputeMD5(string text, Encoding encoding, bool upperCase)
        {
            using (MD5 md5 = MD5.Create())
                return ToHex(md5.ComputeHash(encoding.GetBytes(text)), upperCase);
        }

        public static string ComputeSHA1(string text, Encoding encoding, bool upperCase)
        {
            using (SHA1 sha1 = SHA1.Create())
                return ToHex(sha1.ComputeHash(encoding.GetBytes(text)), upperCase);
        }

        /// <summary>
        /// The whole file is read. File.OpenRead throws when the path is missing.
        /// </summary>
        public static string ComputeFileMD5(string path, bool upperCase)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
                return ToHex(md5.ComputeHash(stream), upperCase);
        }
    }
}
