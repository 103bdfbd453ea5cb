/*
 * Extension methods that find files inside an iOS backup through IIOSBackupStorage, turning a
 * domain and relative path into a file id and then into a path or file object. Built on that, they
 * read the camera roll thumbnail configuration, pick a thumbnail file under the V2 folder with a
 * fallback to V1, and locate the messages database for the account named in the LineAccountPList
 * file.
 */
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    public static class IIOSBackupStorageHelper
    {
		/// <summary>
		/// Shared by every call to GetThumbnailsPhotoPath, so those lookups run one at a time
		/// across threads.
		/// </summary>
		private static readonly object syncObject = new object();

        public static string GetBackupFilePath(this IIOSBackupStorage storage, string domain, string relativePath)
        {
            return storage.GetBackupFilePath(storage.GetBackupFileId(domain, relativePath));
        }

        public static IMutableFileInfo GetBackupFile(this IIOSBackupStorage storage, string domain, string relativePath)
        {
            return storage.GetBackupFile(storage.GetBackupFileId(domain, relativePath));
        }

        /// <summary>
        /// Returns 0 when the configuration file is absent. When the file exists but the key is
        /// missing or 0, 5005 is used instead, so a nonzero result means the file was found.
        /// </summary>
        public static int GetThumbnailFormatKey(this IIOSBackupStorage storage)
        {
            int key = 0;
            //  Media/PhotoData/Thumbnails/thumbnailConfiguration
            string configPath = GetBackupFilePath(storage, "CameraRollDomain", "Media/PhotoData/Thumbnails/thumbnailConfiguration");
            if (File.Exists(configPath))
            {
                using (Stream stream = File.OpenRead(configPath))
                {
                    // The configuration file is read as a binary property list.
                    NSDictionary dict = NSDictionary.FromStream(stream, NSPropertyListFormat.Binary);
                    key = dict.TryGetValue("PLThumbnailManagerThumbnailFormatKey", 0);
                    if (key == 0)
                    {
                        key = 5005;
                    }
                }
            }
            return key;
        }

        /// <summary>
        /// With key 0 the input path is returned unchanged. Otherwise path "A/B" with key 5005
        /// first tries Media/PhotoData/Thumbnails/V2/A/B/5005.JPG. If that file is missing on disk,
        /// the V1 path is returned without checking whether it exists.
        /// </summary>
        public static string GetThumbnailsPhotoPath(this IIOSBackupStorage storage, string path)
        {
            lock (syncObject)
            {
                string photoPath = path;
                int key = storage.ThumbnailFormatKey;

                if (key != 0)
                {
                    // v2
                    string thumail_path = UnixPath.Combine("Media/PhotoData/Thumbnails/V2", path, string.Format("{0}.JPG", key));
                    photoPath = GetBackupFilePath(storage, "CameraRollDomain", thumail_path);

                    if (!File.Exists(photoPath))
                    {
                        // v1
                        thumail_path = UnixPath.Combine("Media/PhotoData/Thumbnails/V1", path, string.Format("{0}.JPG", key));
                        photoPath = GetBackupFilePath(storage, "CameraRollDomain", thumail_path);
                    }
                }

                return photoPath;
            }
        }

        /// <summary>
        /// accountMid is set to empty first so it has a value on every return. The method returns
        /// empty when the plist file is missing, when parsing gives null, or when there is no "mid"
        /// value.
        /// </summary>
        public static string GetLineDBFileId(this IIOSBackupStorage storage, out string accountMid)
        {
            accountMid = string.Empty;
            IMutableFileInfo linePrefsFile = storage.GetBackupFile(IOSBackupFileIds.LineAccountPList);
            if (((IFileSystemInfoExists)linePrefsFile).Exists)
            {
                NSDictionary linePrefs = NSDictionary.FromFile(((IFileSystemInfo)linePrefsFile).FullName);
                if (linePrefs != null)
                {
                    accountMid = linePrefs.TryGetString("mid");
                    if (!string.IsNullOrEmpty(accountMid))
                    {
                        // A mid of "u1" gives Library/Application
                        // Support/PrivateStore/P_u1/Messages/Line.sqlite.
                        string relativePath = UnixPath.Combine(@"Library/Application Support/PrivateStore", string.Format("P_{0}", accountMid), "Messages", "Line.sqlite");
                        return storage.GetBackupFileId("AppDomainGroup-group.com.linecorp.line", relativePath);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Passes the id from GetLineDBFileId, including an empty one, straight to
        /// GetBackupFilePath.
        /// </summary>
        public static string GetLineDBFullPath(this IIOSBackupStorage storage, out string accountMid)
        {
            string line_file_id = GetLineDBFileId(storage, out accountMid);
            return storage.GetBackupFilePath(line_file_id);
        }
    }
}
