using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Id, SyncId, AddedTime, Duration, Title, Path and flags match the aliases of the recording
    /// queries. Only the iOS 15 query sets FolderId (0 outside a folder); none sets LocalPath.
    /// </summary>
    public class BaseIOSRecordingRecord : DataRecord
    {
        [global::System.Reflection.Obfuscation]
        public long Id;
        [global::System.Reflection.Obfuscation]
        public long SyncId;
        /// <summary>
        /// Read as local time, because the query converts ZDATE from seconds since 2001-01-01 to a
        /// local date-time string.
        /// </summary>
        [global::System.Reflection.Obfuscation]
        public DateTime AddedTime;
        [global::System.Reflection.Obfuscation]
        public double Duration;
        [global::System.Reflection.Obfuscation]
        public string Title;
        [global::System.Reflection.Obfuscation]
        public string Path;
        /// <summary>
        /// Only the ZCLOUDRECORDING query (major version 12 and up) selects this, so below that it
        /// stays 0. A value below 0 marks a recently deleted recording.
        /// </summary>
        [global::System.Reflection.Obfuscation]
        public int flags;

        [global::System.Reflection.Obfuscation]
        public int FolderId;

        [global::System.Reflection.Obfuscation]
        public string LocalPath;
    }
}
