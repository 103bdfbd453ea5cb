/*
 * Answers whether a media capability accepts given files or extensions. GetSupportFileExtensions
 * turns the capability's extension list into a lower-cased lookup, built once per capability
 * instance and cached in a shared dictionary under a lock. The IsSupport methods and
 * GetSupportFiles all query that lookup, where a "*" entry accepts everything.
 * GetSupportFileFilter instead reads the raw list to build a file-dialog filter string.
 */
namespace ZALRELIN.Device
{
    using System;
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    using ZALRELIN.Common;

    public static class IMediaCapacitabilityHelper
    {
        private static readonly object syncObject = new object();
		/// <summary>
		/// Created on first use and never emptied, so each instance's lookup is built once and
		/// returned by all later calls.
		/// </summary>
		private static Dictionary<IMediaCapacitability, IDictionary<string, bool>> supportsFileExtensionsDict;

        public static IDictionary<string,bool> GetSupportFileExtensions(this IMediaCapacitability This) {            
            lock (syncObject) {
                if (supportsFileExtensionsDict != null) {
                    IDictionary<string, bool> result;
                    if (supportsFileExtensionsDict.TryGetValue(This, out result))
                        return result;
                }

                IDictionary<string, bool> supportFileExtensions = new Dictionary<string, bool>();
                string[] extensions = This.SupportFileExtensions;
                if (extensions != null) {
                    foreach (string extension in extensions) {
                        // Empty entries are skipped. Entries that lower-case to the same text,
                        // such as "jpg" and "JPG", make Add throw; nothing is cached before that
                        // point, so the next call rebuilds the lookup and throws again.
                        if (!string.IsNullOrEmpty(extension))
                            supportFileExtensions.Add(StringUtils.SafeToLower(extension),true);
                    }
                }

                if (supportsFileExtensionsDict == null)
                    supportsFileExtensionsDict = new Dictionary<IMediaCapacitability, IDictionary<string, bool>>();

                supportsFileExtensionsDict[This] = supportFileExtensions;
                return supportFileExtensions;
            }
        }

        public static ICollection<string> GetSupportFiles(this IMediaCapacitability This, ICollection<string> files) {
            List<string> result = new List<string>();

            // With a "*" entry the caller's own collection comes back, not a copy; otherwise a new
            // list holds the matches in input order.
            IDictionary<string, bool> supportFileExtensions = GetSupportFileExtensions(This);

            //support all files
            if (supportFileExtensions.ContainsKey("*"))
                return files;

            // Each file's dotless extension is lower-cased and looked up, so only list entries
            // written without a dot can match; a file with no extension needs an empty key, which
            // is never stored.
            foreach (string file in files) {
                string lowerFileExtensionWithoutDot = UnixPath.GetExtensionWithoutDot(file).ToLower();
                if (supportFileExtensions.ContainsKey(lowerFileExtensionWithoutDot))
                    result.Add(file);
            }
            return result;
        }

        public static bool IsSupportFile(this IMediaCapacitability This, string fileName) {
            IDictionary<string, bool> supportFileExtensions = GetSupportFileExtensions(This);

            //support all files
            if (supportFileExtensions.ContainsKey("*"))
                return true;

            string lowerFileExtensionWithoutDot = UnixPath.GetExtensionWithoutDot(fileName).ToLower();
            return supportFileExtensions.ContainsKey(lowerFileExtensionWithoutDot);
        }

        public static bool IsSupportFileExtension(this IMediaCapacitability This, string fileExtension) {
            IDictionary<string, bool> supportFileExtensions = GetSupportFileExtensions(This);

            //support all files
            if (supportFileExtensions.ContainsKey("*"))
                return true;

            // The argument is lower-cased but not stripped, so a leading dot makes it miss.
            return supportFileExtensions.ContainsKey(fileExtension.ToLower());
        }

        /// <summary>
        /// Example: filterName "Images" with extensions "jpg" and "png" gives "Images
        /// (*.jpg;*.png)|*.jpg;*.png". A null list gives "Images ()|". Entries are used raw,
        /// without the lower-casing or empty-skipping of the lookup.
        /// </summary>
        public static string GetSupportFileFilter(this IMediaCapacitability This, string filterName) {
            StringBuilder list = new StringBuilder();
            list.Append(filterName);
            list.Append(" (");

            StringBuilder filter = new StringBuilder();
            foreach (string ext in This.SupportFileExtensions ?? new string[0])
            {
                if (filter.Length > 0)
                    filter.Append(";");
                filter.AppendFormat("*.{0}", ext);
            }

            list.Append(filter.ToString());
            list.Append(")|");
            list.Append(filter);
            return list.ToString();
        }

        public static bool IsDenyNotSupported(this IMediaCapacitability This)
        {
            // True only when the DenyNotSupported bit is set in Capacitabilities.
            return (This.Capacitabilities & MediaCapacitabilities.DenyNotSupported) == MediaCapacitabilities.DenyNotSupported;
        }
    }
}
