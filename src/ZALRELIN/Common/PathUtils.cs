namespace System.IO
{
    /// <summary>
    /// Path operations on this computer's paths (UnixPath is the one for device paths).
    /// </summary>
    public static class PathUtils
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>Appends ".extension" to the name; an empty extension leaves the name as it is.</summary>
        public static string CombineExtension(string name, string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return name;
            return name + "." + extension.TrimStart('.');
        }

        /// <summary>The extension without its dot ("jpg"), or empty.</summary>
        public static string GetExtensionWithoutDot(this string path)
        {
            return (Path.GetExtension(path) ?? string.Empty).TrimStart('.');
        }

        /// <summary>Replaces the characters this system does not allow in a file name.</summary>
        public static string ReplaceFileNameInvalidChars(string fileName, char replacement)
        {
            return Replace(fileName, Path.GetInvalidFileNameChars(), replacement);
        }

        /// <summary>Replaces the characters this system does not allow in a path.</summary>
        public static string ReplacePathInvalidChars(this string path, char replacement)
        {
            return Replace(path, Path.GetInvalidPathChars(), replacement);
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
