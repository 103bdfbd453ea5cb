using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An iOS backup folder: Info.plist at its top tells the device; each file is stored under its
    /// id, the lowercase hex SHA-1 of "domain-relativePath", in a sub-folder named by the id's first
    /// two characters (from iOS 10) or at the top (before).
    /// </summary>
    public class IOSBackupStorage : IIOSBackupStorage
    {
        readonly string fullName;
        readonly bool hashFolders;
        int? thumbnailFormatKey;

        /// <summary>
        /// Reads folder's Info.plist; a folder without one throws FileNotFoundException.
        /// </summary>
        public IOSBackupStorage(string folder)
        {
            this.fullName = Path.GetFullPath(folder);
            string infoPath = Path.Combine(this.fullName, "Info.plist");
            if (!File.Exists(infoPath))
                throw new FileNotFoundException("no Info.plist in " + this.fullName, infoPath);
            NSDictionary info = NSDictionary.FromFile(infoPath);
            if (info == null)
                throw new InvalidDataException("Info.plist in " + this.fullName + " holds no dictionary");
            this.Name = info.TryGetString("Device Name");
            this.ProductType = info.TryGetString("Product Type");
            this.Model = info.TryGetString("Product Name");
            this.SerialNumber = info.TryGetString("Serial Number");
            this.UniqueDeviceID = info.TryGetString("Unique Identifier");
            Version version;
            if (Version.TryParse(info.TryGetString("Product Version") ?? string.Empty, out version))
                this.ProductVersion = version;
            else
                this.ProductVersion = new Version(0, 0);
            this.hashFolders = this.ProductVersion.Major >= 10;
        }

        public string FullName
        {
            get { return this.fullName; }
        }

        public string UniqueDeviceID { get; private set; }

        public string Name { get; private set; }

        public Version ProductVersion { get; private set; }

        public string ProductType { get; private set; }

        public string Model { get; private set; }

        public string SerialNumber { get; private set; }

        public int ThumbnailFormatKey
        {
            get
            {
                if (this.thumbnailFormatKey == null)
                    this.thumbnailFormatKey = this.GetThumbnailFormatKey();
                return this.thumbnailFormatKey.Value;
            }
        }

        public string GetBackupFileId(string domain, string relativePath)
        {
            using (var sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + relativePath));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The file's path in the folder, whether or not it exists yet.
        /// </summary>
        public string GetBackupFilePath(string fileId)
        {
            if (this.hashFolders && fileId.Length >= 2)
                return Path.Combine(this.fullName, fileId.Substring(0, 2), fileId);
            return Path.Combine(this.fullName, fileId);
        }

        public IMutableFileInfo GetBackupFile(string fileId)
        {
            return new FileConsumer(GetBackupFilePath(fileId));
        }
    }
}
