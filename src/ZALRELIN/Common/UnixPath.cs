using System.Text;

namespace System.IO
{
    /// <summary>
    /// Path operations with '/' as the only separator, for paths on the device and in backups,
    /// whatever the host system.
    /// </summary>
    public static class UnixPath
    {
        const char DirectorySeparatorChar = '/';

        static readonly char[] InvalidFileNameChars = { '\0', '/' };
        static readonly char[] InvalidPathChars = { '\0' };

        /// <summary>
        /// Joins the parts with single '/' separators. Null or empty parts are skipped, and a part
        /// that starts with '/' starts the path afresh, as Path.Combine does.
        /// </summary>
        public static string Combine(params string[] paths)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string part in paths)
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                if (part[0] == DirectorySeparatorChar)
                    builder.Length = 0;
                else if (builder.Length > 0 && builder[builder.Length - 1] != DirectorySeparatorChar)
                    builder.Append(DirectorySeparatorChar);
                builder.Append(part);
            }
            return builder.ToString();
        }

        /// <summary>The part after the last '/'.</summary>
        public static string GetFileName(string path)
        {
            if (path == null)
                return null;
            return path.Substring(path.LastIndexOf(DirectorySeparatorChar) + 1);
        }

        /// <summary>
        /// The part before the last '/' ("/" for a file at the root); empty for a bare name.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (path == null)
                return null;
            int index = path.LastIndexOf(DirectorySeparatorChar);
            if (index < 0)
                return string.Empty;
            if (index == 0)
                return DirectorySeparatorChar.ToString();
            return path.Substring(0, index);
        }

        /// <summary>The extension of the file name with its dot (".jpg"), or empty.</summary>
        public static string GetExtension(string path)
        {
            string name = GetFileName(path);
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            int index = name.LastIndexOf('.');
            if (index < 0 || index == name.Length - 1)
                return string.Empty;
            return name.Substring(index);
        }

        /// <summary>The extension of the file name without its dot ("jpg"), or empty.</summary>
        public static string GetExtensionWithoutDot(string path)
        {
            return GetExtension(path).TrimStart('.');
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            string name = GetFileName(path);
            if (name == null)
                return null;
            int index = name.LastIndexOf('.');
            return index < 0 ? name : name.Substring(0, index);
        }

        /// <summary>
        /// Replaces the file name's extension with the given one ("gif" or ".gif"), or adds it when
        /// there is none; a null extension removes it.
        /// </summary>
        public static string ChangeExtension(string path, string extension)
        {
            if (path == null)
                return null;
            int slash = path.LastIndexOf(DirectorySeparatorChar);
            int dot = path.LastIndexOf('.');
            if (dot > slash)
                path = path.Substring(0, dot);
            return CombineExtension(path, extension);
        }

        /// <summary>Appends ".extension" to the name; an empty extension leaves the name as it is.</summary>
        public static string CombineExtension(string name, string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return name;
            return name + "." + extension.TrimStart('.');
        }

        /// <summary>Replaces the characters a Unix file name cannot hold ('/' and NUL).</summary>
        public static string ReplaceFileNameInvalidChars(string fileName, char replacement)
        {
            return Replace(fileName, InvalidFileNameChars, replacement);
        }

        /// <summary>Replaces the characters a Unix path cannot hold (NUL).</summary>
        public static string ReplacePathInvalidChars(string path, char replacement)
        {
            return Replace(path, InvalidPathChars, replacement);
        }

        static string Replace(string value, char[] invalid, char replacement)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            foreach (char c in invalid)
                value = value.Replace(c, replacement);
            return value;
        }
    }
}
