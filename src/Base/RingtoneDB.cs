using System;
using System.IO;

using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base {
    /// <summary>
    /// Reads ringtone counts and entries from up to two binary property-list files in a phone
    /// backup; either file may be absent.
    /// </summary>
    public class RingtoneDB : IDisposable {
        private IIOSBackupStorage backupInfo;
        private string path1;
        private string path2;

        public RingtoneDB(IIOSBackupStorage backupInfo) {
            this.backupInfo = backupInfo;
            this.path1 = backupInfo.GetBackupFilePath(IOSBackupFileIds.RingtonesPList);
            this.path2 = backupInfo.GetBackupFilePath(IOSBackupFileIds.PurchasesRingtonesPList);
        }

        public void Dispose() {
        }

        public bool Exists {
            get {
                // True when at least one of the two backup files is present.
                return File.Exists(path1) || File.Exists(path2);
            }
        }

        public int GetCount() {
            // Sums both files; a missing file or one without a "Ringtones" dictionary adds zero,
            // so the result is 0 when neither applies.
            return GetCount(path1) + GetCount(path2);
        }

        private int GetCount(string path) {
            int count = 0;

            if (File.Exists(path)) {
                using (Stream stream = File.OpenRead(path)) {
                    // A file lacking the "Ringtones" key yields null here rather than throwing,
                    // leaving the count at zero.
                    NSDictionary dic = NSDictionary.FromStream(stream, NSPropertyListFormat.Binary).TryGetValue("Ringtones", default(NSDictionary));

                    if (dic != null) {
                        count = dic.Count;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Lazily yields all entries of the first file, then all of the second, so order follows
        /// the file order.
        /// </summary>
        public System.Collections.Generic.IEnumerable<RingtoneInfo> GetItems() {
            foreach (RingtoneInfo info in RingtoneInfo.FromFile(this.path1)) {
                yield return info;
            }

            foreach (RingtoneInfo info in RingtoneInfo.FromFile(this.path2)) {
                yield return info;
            }
        }
    }
}
