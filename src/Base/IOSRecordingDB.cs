/*
 * Reads and edits the voice-memo SQLite store of an iOS backup, choosing tables and queries by the
 * backup's major version: ZRECORDING below 12, ZCLOUDRECORDING from 12, and from 15 also folders
 * in ZFOLDER. A constructor fixes the file path, opens one SqliteHelper kept for the object's
 * life, and creates the file when it is missing or empty, writing the full schema only for 15 and
 * later. Reads return records mapped by column alias, while writes go straight to the file through
 * the helper. Folder and item inserts first call Init, which reloads entity numbers and current
 * maxima so each new key is one past the stored maximum.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common.Data;
using ZALRELIN.Common;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Base
{
    internal class IOSRecordingDB : IIOSRecordingDB, IDisposable
    {
        #region Fields
        /// <summary>
        /// File the helper opens; Exists and CreateRecordingNewDB check this path.
        /// </summary>
        protected string dbPath;
        /// <summary>
        /// One helper per instance, built in the constructor and disposed by Dispose or the
        /// finalizer.
        /// </summary>
        protected SqliteHelper helper;
        /// <summary>
        /// Backup OS version; its Major picks the table, the query, and whether folder work runs at
        /// all.
        /// </summary>
        private Version version;
        /// <summary>
        /// Z_ENT values for folders and cloud recordings; these defaults hold until Init reads the
        /// Z_PRIMARYKEY rows, which happens only from version 15.
        /// </summary>
        private int folderSign = 4;
        private int recordingSign = 1;
        /// <summary>
        /// Highest folder rank, folder key and recording key as last read by Init; AddFolder and
        /// AddItem add one to them before inserting.
        /// </summary>
        private int maxRank = 0;
        private int maxId = 0;
        /// <summary>
        /// Z_ENT of the DatabaseProperty row, used as Z_OPT for recordings added outside a folder.
        /// </summary>
        private int recordingOpt = 0;
        private int maxfolderId = 0;
        #endregion

        #region SQL

        /// <summary>
        /// ZDATE is shifted by a fixed offset so SQLite's unixepoch modifier can read it, then
        /// rendered in local time; every read query skips rows without a path.
        /// </summary>
        private static readonly string RecordingsQuery = "select Z_PK as Id, ZITUNESPERSISTENTID as SyncId, DATETIME(ZDATE + 978307200, 'unixepoch', 'localtime') as AddedTime, ZDURATION as Duration, ZCUSTOMLABEL as Title, ZPATH as Path from ZRECORDING where ZPATH is not null";

        /// <summary>
        /// Same columns as the older query but from ZCLOUDRECORDING and with ZFLAGS added; the
        /// older query has no flags column, so flags stays 0 for those records.
        /// </summary>
        private static readonly string RecordingsQuery12 = "select Z_PK as Id, ZFLAGS as flags, ZITUNESPERSISTENTID as SyncId, DATETIME(ZDATE + 978307200, 'unixepoch', 'localtime') as AddedTime, ZDURATION as Duration, ZCUSTOMLABEL as Title, ZPATH as Path from ZCLOUDRECORDING where ZPATH is not null";

        /// <summary>
        /// The left join keeps recordings that belong to no folder; for them the folder columns
        /// come back null.
        /// </summary>
        private static readonly string RecordingsQuery15 = "select a.Z_PK as Id, a.ZFLAGS as flags, a.ZITUNESPERSISTENTID as SyncId, DATETIME(a.ZDATE + 978307200, 'unixepoch', 'localtime') as AddedTime, a.ZDURATION as Duration, a.ZCUSTOMLABEL as Title, a.ZPATH as Path,  f.Z_PK as folderId, f.ZCOUNTOFRECORDINGS as folderItemsCount, f.ZRANK as rank, f.ZENCRYPTEDNAME as folderName, f.ZUUID as folderUid  " +
                                                      "from ZCLOUDRECORDING as a left join ZFOLDER as f on a.ZFOLDER = f.Z_PK where a.ZPATH is not null ";
        private static readonly string RecordingsClear = "delete from ZRECORDING";

        private static readonly string RecordingsClear12 = "delete from ZCLOUDRECORDING";

        private static readonly string RecordingFolderClear = "delete from ZFOLDER";

        private static readonly string RecordingClearATRANSACTION = "delete from ATRANSACTION";

        private static readonly string RecordingClearACHANGE = "delete from ACHANGE";

        /// <summary>
        /// Sets the stored key maxima back to 0 for five entity names after a clear; the CHANGE,
        /// TRANSACTION and TRANSACTIONSTRING rows are not touched.
        /// </summary>
        private static readonly string RecordingUpdateZ_PRIMARYKEY = "update Z_PRIMARYKEY set Z_MAX = 0 where Z_NAME = 'CloudRecording' or Z_NAME = 'DatabaseProperty' or  Z_NAME = 'Folder' or Z_NAME = 'Recording' or Z_NAME = 'EntityRevision'";

        private static readonly string RecordingDelete = "delete from ZRECORDING where Z_PK = @id";

        private static readonly string RecordingDelete12 = "delete from ZCLOUDRECORDING where Z_PK = @id";

        #region iOS15

        /// <summary>
        /// Schema written into a newly created iOS 15 store. The triggers keep
        /// ZFOLDER.ZCOUNTOFRECORDINGS in step as recordings are inserted, deleted or moved between
        /// folders, and each one calls a custom SQL function that the static constructor registers.
        /// </summary>
        private static readonly string[] createRecoringiOS15 = new string[]
        {
            "CREATE TABLE ACHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZENTITY INTEGER, ZENTITYPK INTEGER, ZTRANSACTIONID INTEGER, ZCOLUMNS BLOB, ZTOMBSTONE0 BLOB, ZTOMBSTONE1 BLOB, ZTOMBSTONE2 BLOB, ZTOMBSTONE3 BLOB );",
            "CREATE TABLE ATRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZAUTHORTS INTEGER, ZBUNDLEIDTS INTEGER, ZCONTEXTNAMETS INTEGER, ZPROCESSIDTS INTEGER, ZTIMESTAMP FLOAT, ZAUTHOR VARCHAR, ZBUNDLEID VARCHAR, ZCONTEXTNAME VARCHAR, ZPROCESSID VARCHAR, ZQUERYGEN BLOB );",
            "CREATE TABLE ATRANSACTIONSTRING ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNAME VARCHAR );",
            "CREATE TABLE ZCLOUDRECORDING ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZFLAGS INTEGER, ZITUNESPERSISTENTID INTEGER, ZSHAREDFLAGS INTEGER, ZFOLDER INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZEVICTIONDATE TIMESTAMP, ZCKRECORDID VARCHAR, ZCUSTOMLABEL VARCHAR, ZENCRYPTEDTITLE VARCHAR, ZPATH VARCHAR, ZUNIQUEID VARCHAR, ZAUDIODIGEST BLOB, ZAUDIOFUTURE BLOB, ZCKRECORDSYSTEMFIELDS BLOB );",
            "CREATE TABLE ZDATABASEPROPERTY ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZKEY VARCHAR, ZVALUE VARCHAR );",
            "CREATE TABLE ZENTITYREVISION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZRECORDING_ID INTEGER, ZREVISION_ID INTEGER, ZREVISION_TYPE INTEGER, ZUNIQUEID VARCHAR );",
            "CREATE TABLE ZFOLDER ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCOUNTOFRECORDINGS INTEGER, ZRANK INTEGER, ZTYPE INTEGER, ZENCRYPTEDNAME VARCHAR, ZUUID VARCHAR );",
            "CREATE TABLE ZRECORDING ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZITUNESPERSISTENTID INTEGER, ZLABELPRESET INTEGER, ZPENDINGRESTORE INTEGER, ZRECORDINGID INTEGER, ZSYNCED INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZCUSTOMLABEL VARCHAR, ZPATH VARCHAR, ZUNIQUEID VARCHAR );",
            "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
            "CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
            "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);",
            "CREATE INDEX ACHANGE_ZTRANSACTIONID_INDEX ON ACHANGE (ZTRANSACTIONID);",
            "CREATE INDEX ATRANSACTION_ZAUTHORTS_INDEX ON ATRANSACTION (ZAUTHORTS);",
            "CREATE INDEX ATRANSACTION_ZBUNDLEIDTS_INDEX ON ATRANSACTION (ZBUNDLEIDTS);",
            "CREATE INDEX ATRANSACTION_ZCONTEXTNAMETS_INDEX ON ATRANSACTION (ZCONTEXTNAMETS);",
            "CREATE INDEX ATRANSACTION_ZPROCESSIDTS_INDEX ON ATRANSACTION (ZPROCESSIDTS);",
            "CREATE INDEX ZCLOUDRECORDING_ZFOLDER_INDEX ON ZCLOUDRECORDING (ZFOLDER);",
            "CREATE UNIQUE INDEX Z_TRANSACTIONSTRING_UNIQUE_NAME ON ATRANSACTIONSTRING (ZNAME COLLATE BINARY ASC);",
            "CREATE INDEX Z_TRANSACTION_TransactionAuthorIndex ON ATRANSACTION (ZAUTHOR COLLATE BINARY ASC);",
            "CREATE INDEX Z_TRANSACTION_TransactionTimestampIndex ON ATRANSACTION (ZTIMESTAMP COLLATE BINARY ASC);",
            "CREATE TRIGGER Z_DA_ZCLOUDRECORDING_Folder_countOfRecordings_PARAMETER_DELETE AFTER DELETE ON ZCLOUDRECORDING FOR EACH ROW WHEN (OLD.ZFOLDER NOT NULL) BEGIN UPDATE ZFOLDER SET ZCOUNTOFRECORDINGS = ZCOUNTOFRECORDINGS - 1 WHERE Z_PK = OLD.ZFOLDER; SELECT NSCoreDataDATriggerUpdatedAffectedObjectValue('ZFOLDER', Z_ENT, Z_PK, 'countOfRecordings', ZCOUNTOFRECORDINGS) FROM ZFOLDER WHERE Z_PK = OLD.ZFOLDER; END;",
            "CREATE TRIGGER Z_DA_ZCLOUDRECORDING_Folder_countOfRecordings_PARAMETER_INSERT AFTER INSERT ON ZCLOUDRECORDING FOR EACH ROW WHEN (NEW.ZFOLDER NOT NULL) BEGIN UPDATE ZFOLDER SET ZCOUNTOFRECORDINGS = IFNULL(ZCOUNTOFRECORDINGS, 0) + 1 WHERE Z_PK = NEW.ZFOLDER; SELECT NSCoreDataDATriggerUpdatedAffectedObjectValue('ZFOLDER', Z_ENT, Z_PK, 'countOfRecordings', ZCOUNTOFRECORDINGS) FROM ZFOLDER WHERE Z_PK = NEW.ZFOLDER; END;",
            "CREATE TRIGGER Z_DA_ZCLOUDRECORDING_Folder_countOfRecordings_PARAMETER_UPDATE_DECREMENT AFTER UPDATE OF ZFOLDER ON ZCLOUDRECORDING FOR EACH ROW WHEN (OLD.ZFOLDER NOT NULL) BEGIN UPDATE ZFOLDER SET ZCOUNTOFRECORDINGS = ZCOUNTOFRECORDINGS - 1 WHERE Z_PK = OLD.ZFOLDER; SELECT NSCoreDataDATriggerUpdatedAffectedObjectValue('ZFOLDER', Z_ENT, Z_PK, 'countOfRecordings', ZCOUNTOFRECORDINGS) FROM ZFOLDER WHERE Z_PK = OLD.ZFOLDER; END;",
            "CREATE TRIGGER Z_DA_ZCLOUDRECORDING_Folder_countOfRecordings_PARAMETER_UPDATE_INCREMENT AFTER UPDATE OF ZFOLDER ON ZCLOUDRECORDING FOR EACH ROW WHEN (NEW.ZFOLDER NOT NULL) BEGIN UPDATE ZFOLDER SET ZCOUNTOFRECORDINGS = ZCOUNTOFRECORDINGS + 1 WHERE Z_PK = NEW.ZFOLDER; SELECT NSCoreDataDATriggerUpdatedAffectedObjectValue('ZFOLDER', Z_ENT, Z_PK, 'countOfRecordings', ZCOUNTOFRECORDINGS) FROM ZFOLDER WHERE Z_PK = NEW.ZFOLDER; END;",
            "CREATE TRIGGER Z_DA_ZFOLDER_Folder_countOfRecordings_SOURCE_INSERT AFTER INSERT ON ZFOLDER FOR EACH ROW BEGIN UPDATE ZFOLDER SET ZCOUNTOFRECORDINGS = (SELECT IFNULL(COUNT(ZFOLDER), 0) FROM ZCLOUDRECORDING WHERE ZFOLDER = NEW.Z_PK) WHERE Z_PK = NEW.Z_PK; SELECT NSCoreDataDATriggerInsertUpdatedAffectedObjectValue('ZFOLDER', Z_ENT, Z_PK, 'countOfRecordings', ZCOUNTOFRECORDINGS) FROM ZFOLDER WHERE Z_PK = NEW.Z_PK; END;"
        };

        /// <summary>
        /// Seeds Z_PRIMARYKEY with entity numbers and zero maxima; on such a store Init reads back
        /// Folder as 4, CloudRecording as 1 and DatabaseProperty as 2.
        /// </summary>
        private static readonly string[] InitSql = new string[]
        {
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(1, 'CloudRecording', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(2, 'DatabaseProperty', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(3, 'EntityRevision', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(4, 'Folder', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(5, 'Recording', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16001, 'CHANGE', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16002, 'TRANSACTION', 0, 0)",
            @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16003, 'TRANSACTIONSTRING', 0, 0)",
        };

        /// <summary>
        /// ZCOUNTOFRECORDINGS is not set here; the ZFOLDER insert trigger fills it by counting the
        /// ZCLOUDRECORDING rows that point at the new key.
        /// </summary>
        private static readonly string insertiOS15FolderSql = "Insert into ZFOLDER(Z_PK, Z_ENT, Z_OPT, ZRANK, ZTYPE, ZENCRYPTEDNAME, ZUUID) values(@folderid, @zent, @zopt,  @rank, @type, @foldername, @uid)";

        /// <summary>
        /// ZITUNESPERSISTENTID and ZSHAREDFLAGS are fixed at 0; ZFOLDER receives the folder key, or
        /// 0 for a recording outside a folder.
        /// </summary>
        private static readonly string insertiOS15RecordingSql = "Insert into ZCLOUDRECORDING(Z_PK, Z_ENT, Z_OPT, ZFLAGS, ZITUNESPERSISTENTID, ZSHAREDFLAGS, ZFOLDER, ZDATE, ZDURATION, ZCUSTOMLABEL, ZPATH, ZUNIQUEID) values(@zpk, @zent, @zopt, @flags,  0, 0, @folderid, @zdate, @duration, @title, @path, @uid)";

        private static readonly string deleteiOS15FolderSql = "delete from ZFOLDER where Z_PK = @folderid";

        /// <summary>
        /// Looks up Z_ENT by entity name; Init uses it for three names.
        /// </summary>
        private static readonly string selectZentId = "select Z_ENT as zent from Z_PRIMARYKEY where Z_NAME = @name";

        /// <summary>
        /// Init reads these maxima so that the next folder or recording insert uses the maximum
        /// plus one.
        /// </summary>
        private static readonly string selectMaxFolderRank = "select max(ZRANK) from ZFOLDER";

        private static readonly string selectMaxFolderId = "select max(Z_PK) from ZFOLDER";

        private static readonly string selectMaxRecordingId = "select max(Z_PK) from ZCLOUDRECORDING";

        /// <summary>
        /// Folder rows aliased to BaseRecordingFolderRecord's field names.
        /// </summary>
        private static readonly string selectFolders = "select Z_PK as folderId, ZCOUNTOFRECORDINGS as itemsCount, ZRANK as rank, ZTYPE as type, ZENCRYPTEDNAME as folderName, ZUUID as uid from ZFOLDER";
        #endregion

        /// <summary>
        /// Registers the trigger functions once per app domain under the shared helper lock. Without
        /// them, the triggers' SELECT names an unknown function, and inserts, deletes and folder
        /// moves on ZCLOUDRECORDING, and inserts on ZFOLDER, fail with it.
        /// </summary>
        static IOSRecordingDB()
        {
            lock (SqliteHelper.SyncRoot)
            {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(NSCoreDataDATriggerUpdatedAffectedObjectValue));
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(NSCoreDataDATriggerInsertUpdatedAffectedObjectValue));
            }
        }
        
        /// <summary>
        /// Opens the given file directly; the store is created if it is absent or empty, with the
        /// iOS 15 schema when version.Major is 15 or more.
        /// </summary>
        public IOSRecordingDB(string dbPath, Version version)
        {
            this.dbPath = dbPath;
            this.version = version;
            // Dates are stored as Unix epoch values in UTC, and the journal runs in WAL mode.
            helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            CreateRecordingNewDB();
        }

        public IOSRecordingDB(IIOSBackupStorage backupInfo)
        {
            // The version is read first because the fallback below chooses the file id by it.
            version = backupInfo.ProductVersion;
           
            // The backup file names are tried in order and the first one present wins. Where none
            // is there, the store is created under the name the backup's version keeps it by.
            dbPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.Recording15DB);//15
            if (!File.Exists(dbPath))//12
            {
                dbPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.Recording12DB);
                if (!File.Exists(dbPath))//9
                {
                    dbPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.RecordingDB);
                }
            }
            // For example, a 14.x backup with none of the three files ends on the Recording12DB
            // path, and an 11.x backup on RecordingDB.
            if (!File.Exists(dbPath))
                dbPath = backupInfo.GetBackupFilePath(version.Major >= 15 ? IOSBackupFileIds.Recording15DB : version.Major >= 12 ? IOSBackupFileIds.Recording12DB : IOSBackupFileIds.RecordingDB);
            helper = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            CreateRecordingNewDB();
        }

        /// <summary>
        /// The finalizer also disposes the helper, covering instances that were never passed to
        /// Dispose.
        /// </summary>
        ~IOSRecordingDB()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not checked, so the helper is disposed on both the Dispose path
        /// and the finalizer path.
        /// </summary>
        public void Dispose(bool disposing)
        {
          
            if (null != helper)
                helper.Dispose();
        }

        public bool Exists => File.Exists(dbPath);

        /// <summary>
        /// Counts only rows with a path, the same filter the read queries use, so the count matches
        /// the number of records GetAllRecordings yields.
        /// </summary>
        public int GetCount()
        {
            string sql;
            if (version.Major >= 12)
                sql = "select count(*) from ZCLOUDRECORDING where ZPATH is not null";
            else
                sql = "select count(*) from ZRECORDING where ZPATH is not null";
            return helper.ExecuteIntScalar(sql);
        }

        /// <summary>
        /// 15 and up adds folder columns, 12 to 14 reads ZCLOUDRECORDING with flags, and below 12
        /// reads ZRECORDING.
        /// </summary>
        public IEnumerable<BaseIOSRecordingRecord> GetAllRecordings()
        {
            var sql = RecordingsQuery;
            if (version.Major >= 15)
                sql = RecordingsQuery15;
            else if (version.Major >= 12)
                sql = RecordingsQuery12;

            return helper.ExecuteDataReader<BaseIOSRecordingRecord>(sql);

        }

        /// <summary>
        /// Below 12, only ZRECORDING is emptied. From 12, ZCLOUDRECORDING is emptied; from 14,
        /// folders, key maxima and the change and transaction logs are cleared as well. An error in
        /// those follow-up steps is logged and the method still returns true. Any other error is
        /// logged and returns false.
        /// </summary>
        public bool ClearRecording()//清除语音备忘录
        {
            try
            {
                if (version.Major >= 12)
                {
                    // Each deleted row fires the delete trigger, which needs the registered
                    // function; folders still exist at this point, so the count update finds their
                    // rows.
                    if (helper.ExecuteNonQuery(RecordingsClear12) >= 0)
                    {
                        try
                        {
                            if (version.Major >= 14)
                            {
                                helper.ExecuteNonQuery(RecordingFolderClear);//ios14 language notes: 删除文件夹（ZFOLDWE）
                                helper.ExecuteNonQuery(RecordingUpdateZ_PRIMARYKEY);
                                helper.ExecuteNonQuery(RecordingClearACHANGE);
                                helper.ExecuteNonQuery(RecordingClearATRANSACTION);
                            }
                        }
                        catch (Exception ex)
                        {
                            Loger.WriteLine("ClearRecording failed: iOS: " + version, ex);
                        }

                        return true;
                    }

                    return false;
                }

                return helper.ExecuteNonQuery(RecordingsClear) >= 0;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ClearRecording failed: ", ex);
                return false;
            }
        }

        /// <summary>
        /// 清除最近删除
        /// iOS13， iPhone：ZFLAGS=29，小于0为删除的录音
        /// </summary>
        /// <returns></returns>
        public bool ClearRecentlyDeleted()
        {
            if (version.Major >= 13)
            {
                // Removes rows with negative ZFLAGS, and the delete trigger lowers the count of
                // any folder they were in. Below 13 nothing runs; the result is true either way,
                // and an error from this delete is not caught here.
                helper.ExecuteNonQuery("delete from ZCLOUDRECORDING where ZFLAGS < 0");
            }
            return true;
        }

        /// <summary>
        /// Deletes from ZRECORDING below 12 and from ZCLOUDRECORDING otherwise. Any non-negative
        /// result counts as success, so an id with no row still returns true when the helper
        /// reports 0.
        /// </summary>
        public bool Delete(int id)
        {
            var sql = RecordingDelete;
            if (version.Major >= 12)
                sql = RecordingDelete12;

            return helper.ExecuteNonQuery(sql, new SQLiteParameter("@id", id)) >= 0;
        }

        /// <summary>
        /// Runs only from 15 and only with a helper. It reloads every value on each call instead of
        /// keeping a running count, so new keys follow the file's current maxima.
        /// </summary>
        private void Init()
        {
            if (version.Major >= 15 && null != helper)
            {
                // Example on a store seeded by InitSql: folderSign becomes 4, recordingSign 1 and
                // recordingOpt 2.
                folderSign = helper.ExecuteIntScalar(selectZentId, new SQLiteParameter("@name", "Folder"));
                recordingSign = helper.ExecuteIntScalar(selectZentId, new SQLiteParameter("@name", "CloudRecording"));
                recordingOpt = helper.ExecuteIntScalar(selectZentId, new SQLiteParameter("@name", "DatabaseProperty"));
                maxRank = helper.ExecuteIntScalar(selectMaxFolderRank);
                maxfolderId = helper.ExecuteIntScalar(selectMaxFolderId);
                maxId = helper.ExecuteIntScalar(selectMaxRecordingId);
            }
        }

        /// <summary>
        /// Creates the file only when it is missing or zero-length, and leaves an existing store
        /// untouched. Below 15 the file is created without any tables. Errors are logged and
        /// swallowed, so the constructor still returns.
        /// </summary>
        private void CreateRecordingNewDB()
        {
            var fi = new FileInfo(dbPath);
            if (!fi.Exists || fi.Length == 0) //第一次调用保留语音备忘录接口
            {
                try
                {
                    if (!fi.Directory.Exists)
                        fi.Directory.Create();
                    // Creates an empty file before the schema statements run through the helper
                    // that was opened on the same path.
                    SQLiteConnection.CreateFile(dbPath);
                    if (version.Major >= 15)
                    {
                        helper.ExecuteNonQuery(createRecoringiOS15);
                        helper.ExecuteNonQuery(InitSql);
                    }
                }
                catch (Exception e)
                {
                    Loger.WriteLine("CreateRecordingNewDB failed:", e);
                }
            }
        }

        /// <summary>
        /// From 15 on, dispatches on the folder's ItemState; below 15, and for any other state, it
        /// returns 0. The result is the new folder key for New, the helper's result for Delete, and
        /// the last item's result for Modify.
        /// </summary>
        public int UpdateFolder(IRecordingFolder folder)
        {
            if (version.Major >= 15)
            {
                var res = 0;
                switch (folder.ItemState)
                {
                    case DataItemState.Delete:
                        res = DeleteFolder(folder);
                        break;
                    case DataItemState.Modify:
                        res = ModifyFolder(folder);
                        break;
                    case DataItemState.New:
                        res = AddFolder(folder);
                        break;
                }
                return res;
            }
            return 0;
        }

        /// <summary>
        /// Handles only the folder's items marked Delete or New and skips the rest. Because res is
        /// overwritten for each item, the method returns the result of the last handled item, or 0
        /// if none was handled.
        /// </summary>
        private int ModifyFolder(IRecordingFolder folder)
        {
            var res = 0;
            if (folder.Items != null && folder.Items.Count > 0)
            {
                foreach (var item in folder.Items)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Delete:
                            res = DeleteItem(item);
                            break;
                        case DataItemState.New:
                            res = AddItem(item, folder.Id);
                            break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Removes only the ZFOLDER row; this statement does not change recordings that point at
        /// it.
        /// </summary>
        private int DeleteFolder(IRecordingFolder folder)
        {
            return helper.ExecuteNonQuery(deleteiOS15FolderSql, new SQLiteParameter("@folderid", folder.Id));
        }

        /// <summary>
        /// Init reloads the maxima, and both are then raised by one. Example: a stored max rank of
        /// 3 and max key of 7 give a folder with key 8 and rank 4, and 8 is returned; if nothing is
        /// inserted the result is 0. Z_OPT is fixed at 2.
        /// </summary>
        private int AddFolder(IRecordingFolder folder)
        {
            Init();
            maxRank++;
            maxfolderId++;
           
            if (helper.ExecuteNonQuery(insertiOS15FolderSql, new SQLiteParameter("@folderid", maxfolderId), new SQLiteParameter("@zent", folderSign)
                , new SQLiteParameter("@zopt", 2), new SQLiteParameter("@rank", maxRank), new SQLiteParameter("@type", (int)folder.type)
                , new SQLiteParameter("@foldername", folder.Title), new SQLiteParameter("@uid", folder.UUID)) > 0)
            {
                return maxfolderId;
            }
            return 0;
        }

        /// <summary>
        /// Always uses the ZCLOUDRECORDING delete; callers reach this method only from version 15.
        /// </summary>
        private int DeleteItem(IRecordingMedia item)
        {
            return helper.ExecuteNonQuery(RecordingDelete12, new SQLiteParameter("@id", item.Id));
        }

        /// <summary>
        /// Adds one recording with key max+1 and returns that key, or returns 0 when nothing is
        /// inserted or when an exception is logged.
        /// </summary>
        private int AddItem(IRecordingMedia item, int folderid)
        {
            try
            {
                Init();
                maxId++;
                var opt = recordingOpt;
                var flags = 4;
                // A positive folder key switches flags from 4 to 12 and sets Z_OPT to the folder
                // entity number.
                if (folderid > 0)
                {
                    opt = folderSign;
                    flags = 12;
                }

                // Only the file name of item.Path is kept, and a name with no extension gets m4a.
                // Example: memos/abc becomes abc.m4a and is stored as
                // /var/mobile/Library/Recordings/abc.m4a, while x/abc.wav stays abc.wav.
                var fileName = UnixPath.GetFileName(item.Path);
                var ext = UnixPath.GetExtensionWithoutDot(item.Path);
                if (string.IsNullOrEmpty(ext))
                {
                    ext = "m4a";
                    fileName = string.Format("{0}.{1}", fileName, ext);
                }

                var path = "/var/mobile/Library/Recordings/" + fileName;
                // ZDATE is converted with ToEpoch2001, and each insert gets a fresh UUID, so
                // adding the same item twice gives two rows with different keys and ids.
                if (helper.ExecuteNonQuery(insertiOS15RecordingSql, new SQLiteParameter("@zpk", maxId), new SQLiteParameter("@zent", recordingSign)
                    , new SQLiteParameter("@zopt", opt), new SQLiteParameter("@flags", flags)
                    , new SQLiteParameter("@folderid", folderid), new SQLiteParameter("@zdate", item.AddedTime.ToEpoch2001())
                    , new SQLiteParameter("@duration", item.Duration), new SQLiteParameter("@title", item.Title)
                    , new SQLiteParameter("@path", path), new SQLiteParameter("@uid", GuidHelper.ToUUIDString(Guid.NewGuid()))) > 0)
                {
                    return maxId;
                }
            }
            catch(Exception ex)
            {
                Loger.WriteLine("Recording AddItem failed: ", ex);
            }
            return 0;
        }


        /// <summary>
        /// Works only from 15 and returns 0 otherwise. An Add action or New state adds the item to
        /// item.FolderId and returns its new key; a Delete action or state deletes it. The Add
        /// check comes first, so an item marked Delete but sent with Add is added. Errors are
        /// logged and give 0.
        /// </summary>
        public int UpdateItem(IRecordingMedia item, SyncItemAction action)
        {
            try
            {
                if (version.Major >= 15)
                {
                    var res = 0;
                    if (SyncItemAction.Add == action || item.ItemState == DataItemState.New)
                    {
                        res = AddItem(item, item.FolderId);
                    }
                    else if (SyncItemAction.Delete == action || item.ItemState == DataItemState.Delete)
                    {
                        res = DeleteItem(item);
                    }
                    return res;
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine("Recording UpdateItem failed:", ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns null below 15, where there is no folder query; callers must check for it.
        /// </summary>
        public IEnumerable<BaseRecordingFolderRecord> GetAllRecordingFolders()
        {
            if (version.Major >= 15)
                return helper.ExecuteDataReader<BaseRecordingFolderRecord>(selectFolders);
            return null;
        }

        /// <summary>
        /// Same as ClearRecording; recently deleted rows go too, because the whole recording table
        /// is emptied.
        /// </summary>
        public bool ClearAll()
        {
            return ClearRecording();
        }

        /// <summary>
        /// There is nothing to do here, because every write above runs directly through the helper.
        /// </summary>
        public void Commit()
        {
           
        }
        #endregion

        /// <summary>
        /// Scalar function called by the triggers after they change a folder count. With five
        /// arguments it returns the fifth, the new ZCOUNTOFRECORDINGS; any other count, or an
        /// exception, yields the string Z_PK. The triggers discard the result of their SELECT.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "NSCoreDataDATriggerUpdatedAffectedObjectValue", Arguments = 5, FuncType = FunctionType.Scalar)]
        private class NSCoreDataDATriggerUpdatedAffectedObjectValue : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                try
                {
                    if (args.Length == 5)
                        return args[4];
                    return "Z_PK";
                }
                catch (Exception e)
                {
                    Loger.WriteLine("NSCoreDataDATriggerUpdatedAffectedObjectValue exception is: " + e.Message, LogLevel.Error);
                }
                return "Z_PK";
            }
        }

        /// <summary>
        /// The same function under the name the ZFOLDER insert trigger calls.
        /// </summary>
        [SQLiteFunctionAttribute(Name = "NSCoreDataDATriggerInsertUpdatedAffectedObjectValue", Arguments = 5, FuncType = FunctionType.Scalar)]
        private class NSCoreDataDATriggerInsertUpdatedAffectedObjectValue : NSCoreDataDATriggerUpdatedAffectedObjectValue
        {
        }
    }
}
