/*
 * Opens a call-log SQLite database through SqliteHelper with Unix-epoch UTC dates and picks a
 * concrete database class by major version. The static GetDB overloads return CallLogDB8 for major
 * 8 and above and CallLogDB7 otherwise, starting from either a path or a backup storage.
 * UpdateTableByDataItem writes one data item according to its state and, after an insert, copies
 * the new row id back into the item. The helper is released by Dispose or by the finalizer.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    abstract class CallLogDB
    {
        protected string dbPath;
        protected Version version;
        protected SqliteHelper helper;

        public CallLogDB(string dbPath, Version version)
        {
            this.dbPath = dbPath;
            this.version = version;

            //WAL mode is supported starting with SQLite version 3.7.0
            SQLiteJournalModeEnum journalMode = SQLiteJournalModeEnum.Default;
            // Major version 6 and above open in write-ahead-log journal mode, and lower versions
            // keep the default mode. Example: version 7.1 gets Wal here and CallLogDB7 from GetDB.
            if (version.Major >= 6)
            {
                journalMode = SQLiteJournalModeEnum.Wal;
            }

            this.helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch,
                DateTimeKind.Utc, journalMode,
                SQLiteConnectionFlags.Default);
        }

        ~CallLogDB()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted: the helper is disposed on both the explicit and the
        /// finalizer path.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (helper != null)
            {
                helper.Dispose();
            }
        }
        #region
        public static ICallLogDB GetDB(Version version, string dbPath)
        {
            return GetDB(version, dbPath, false);
        }

        public static ICallLogDB GetDB(Version version, string dbPath, bool needCheckCreate)
        {
            // Example: major 8 or 9 gives CallLogDB8, and 7 or anything lower gives CallLogDB7.
            if (version.Major >= 8)
            {
                return new CallLogDB8(dbPath, version, needCheckCreate);
            }
            else
            {
                return new CallLogDB7(dbPath, version, needCheckCreate);
            }
        }

        public static ICallLogDB GetDB(IIOSBackupStorage backupInfo, bool needCheckCreate)
        {
            if (backupInfo.ProductVersion.Major >= 8)
            {
                return new CallLogDB8(backupInfo, needCheckCreate);
            }
            else
            {
                return new CallLogDB7(backupInfo, needCheckCreate);
            }
        }
        #endregion

        public bool Exists { get { return File.Exists(this.dbPath); } }

        private int GetLastInsertRowId()
        {
            return (int)this.helper.GetLastInsertRowId();
        }

        #region UpdateTableByDataItem

        internal int UpdateTableByDataItem(string tableName, IDataItem dataItem, object currentObj)
        {
            return UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }

        /// <summary>
        /// originalObj may be null, as the shorter overload passes it. The row id is read straight
        /// after the write so that no later insert replaces it first. It is stored only for Added
        /// items that expose a writable int Id, and only when at least one row changed.
        /// </summary>
        internal int UpdateTableByDataItem(string tableName, IDataItem dataItem, object originalObj, object currentObj)
        {
            int rows = this.helper.UpdateTableByDataItem(tableName, dataItem.ItemState, originalObj, currentObj);
            if (rows > 0 && dataItem.ItemState == DataItemState.Added)
            {
                IRWIntIdKeyDataItem id = dataItem as IRWIntIdKeyDataItem;
                if (id != null)
                {
                    id.Id = GetLastInsertRowId();
                }
            }
            return rows;
        }

        #endregion

        /// <summary>
        /// Holds one call-log row in raw form: duration and date as long, and call type,
        /// originated, opt and category as int.
        /// </summary>
        protected class CallLogDBItem
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string uid;
            [Obfuscation]
            public string address;
            [Obfuscation]
            public int calltype;
            [Obfuscation]
            public long duration;
            [Obfuscation]
            public long date;
            [Obfuscation]
            public bool answered;
            [Obfuscation]
            public int originated;
            [Obfuscation]
            public int opt;
            [Obfuscation]
            public bool read;
            [Obfuscation]
            public string location;
            [Obfuscation]
            public int category;
            [Obfuscation]
            public string provider;
        }
    }
}
