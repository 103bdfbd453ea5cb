using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    internal class CallLogDB7 : CallLogDB, ICallLogDB, IDisposable
    {
        private int maxKey;

        /// <summary>
        /// The timer triggers round each duration up to whole minutes with integer division. For
        /// example, 61 seconds gives ((61+59)/60)*60 = 120 and 60 gives 60. A zero duration adds
        /// ((0+59)/60)*60 = 0, so the triggers that do not test duration still add nothing for it.
        /// </summary>
        private static readonly string[] createDB5Sqls = new[]
                                                             {
                                                                 // table
                                                                 "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT);",
                                                                 // index
                                                                 "CREATE INDEX date_index on call(date);",
                                                                 // trigger
                                                                 "CREATE TRIGGER timer_last_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((NEW.duration + 59)/60)*60) WHERE key = 'timer_last'; END;",
                                                                 "CREATE TRIGGER timer_outgoing_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 1) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_outgoing')) WHERE key = 'timer_outgoing'; END;",
                                                                 "CREATE TRIGGER timer_incoming_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_incoming')) WHERE key = 'timer_incoming'; END;",
                                                                 "CREATE TRIGGER timer_all_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_all')) WHERE key = 'timer_all'; END;",
                                                                 "CREATE TRIGGER timer_lifetime_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_lifetime')) WHERE key = 'timer_lifetime'; END;",
                                                                 // table
                                                                 "CREATE TABLE data (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, pdp_ip INTEGER, bytes_rcvd REAL, bytes_sent REAL, bytes_last_rcvd REAL, bytes_last_sent REAL, bytes_lifetime_rcvd REAL, bytes_lifetime_sent REAL);",
                                                                 "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
                                                                 // trigger
                                                                 "CREATE TRIGGER data_up_trigger UPDATE ON _SqliteDatabaseProperties WHEN (NEW.key = 'data_up_last') BEGIN UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_up_all')) WHERE key = 'data_up_all'; UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_up_lifetime')) WHERE key = 'data_up_lifetime'; END;",
                                                                 "CREATE TRIGGER data_down_trigger UPDATE ON _SqliteDatabaseProperties WHEN (NEW.key = 'data_down_last') BEGIN UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_down_all')) WHERE key = 'data_down_all'; UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_down_lifetime')) WHERE key = 'data_down_lifetime'; END;",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('call_history_limit', 100);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_last', 60);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_outgoing', 180);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_incoming', 0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_all', 180);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_lifetime', 180);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_last_reset', 0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_up_last', 0.0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_down_last', 0.0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_up_all', 0.0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_down_all', 0.0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_up_lifetime', 0.0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_down_lifetime', 0.0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('data_last_reset', 0.0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', 9);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_UniqueIdentifier', 'A9F608A1-2106-4E97-A2E9-C875653AB0CF');",
                                                             };

        /// <summary>
        /// This has the same triggers as the lower schema. The call table adds read, assisted,
        /// face_time_data and originalAddress, and only the two version properties are seeded.
        /// </summary>
        private static readonly string[] createDB6Sqls = new[]
                                                             {
                                                                 // table
                                                                 "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT, read INTEGER, assisted INTEGER, face_time_data BLOB, originalAddress TEXT);",
                                                                 // index
                                                                 "CREATE INDEX date_index on call(date);",
                                                                 // trigger
                                                                 "CREATE TRIGGER timer_last_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((NEW.duration + 59)/60)*60) WHERE key = 'timer_last'; END;",
                                                                 "CREATE TRIGGER timer_outgoing_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 1) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_outgoing')) WHERE key = 'timer_outgoing'; END;",
                                                                 "CREATE TRIGGER timer_incoming_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_incoming')) WHERE key = 'timer_incoming'; END;",
                                                                 "CREATE TRIGGER timer_all_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_all')) WHERE key = 'timer_all'; END;",
                                                                 "CREATE TRIGGER timer_lifetime_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_lifetime')) WHERE key = 'timer_lifetime'; END;",
                                                                 // table
                                                                 "CREATE TABLE data (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, pdp_ip INTEGER, bytes_rcvd REAL, bytes_sent REAL, bytes_last_rcvd REAL, bytes_last_sent REAL, bytes_lifetime_rcvd REAL, bytes_lifetime_sent REAL);",
                                                                 "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
                                                                 // trigger
                                                                 "CREATE TRIGGER data_up_trigger UPDATE ON _SqliteDatabaseProperties WHEN (NEW.key = 'data_up_last') BEGIN UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_up_all')) WHERE key = 'data_up_all'; UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_up_lifetime')) WHERE key = 'data_up_lifetime'; END;",
                                                                 "CREATE TRIGGER data_down_trigger UPDATE ON _SqliteDatabaseProperties WHEN (NEW.key = 'data_down_last') BEGIN UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_down_all')) WHERE key = 'data_down_all'; UPDATE _SqliteDatabaseProperties SET value = (SELECT NEW.value + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'data_down_lifetime')) WHERE key = 'data_down_lifetime'; END;",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', '11');",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_UniqueIdentifier', '9DA6DC0F-E481-44A3-96A7-36383F999897');"
                                                             };

        /// <summary>
        /// Only this schema seeds __CPRecordSequenceNumber, the row that Commit updates.
        /// </summary>
        private static readonly string[] createDB7Sqls = new[]
                                                             {
                                                                 // table
                                                                 "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT, read INTEGER, assisted INTEGER, face_time_data BLOB, originalAddress TEXT);",
                                                                 // index
                                                                 "CREATE INDEX date_index on call(date);",
                                                                 // trigger
                                                                 "CREATE TRIGGER timer_last_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((NEW.duration + 59)/60)*60) WHERE key = 'timer_last'; END;",
                                                                 "CREATE TRIGGER timer_outgoing_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 1) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_outgoing')) WHERE key = 'timer_outgoing'; END;",
                                                                 "CREATE TRIGGER timer_incoming_trigger INSERT ON call WHEN (NEW.flags & (1 << 0) == 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration)+59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_incoming')) WHERE key = 'timer_incoming'; END;",
                                                                 "CREATE TRIGGER timer_all_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_all')) WHERE key = 'timer_all'; END;",
                                                                 "CREATE TRIGGER timer_lifetime_trigger INSERT ON call WHEN (NEW.duration != 0) BEGIN UPDATE _SqliteDatabaseProperties SET value = (((((SELECT NEW.duration) + 59)/60)*60) + (SELECT value FROM _SqliteDatabaseProperties WHERE key = 'timer_lifetime')) WHERE key = 'timer_lifetime'; END;",
                                                                 "CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('call_history_limit', 100);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_last', 60);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_outgoing', 180);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_incoming', 0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_all', 180);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_lifetime', 180);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('timer_last_reset', 0);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_ClientVersion', 12);",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('_UniqueIdentifier', 'A9F608A1-2106-4E97-A2E9-C875653AB0CF');",
                                                                 "INSERT INTO _SqliteDatabaseProperties(key, value) VALUES('__CPRecordSequenceNumber', 1);"
                                                             };

        public CallLogDB7(string dbPath, Version version, bool needCheckCreateDB)
            : base(dbPath, version)
        {
            if (needCheckCreateDB)
            {
                CheckCreateDB();
            }
        }

        /// <summary>
        /// The database path is resolved from the backup by this fixed file key, and the system
        /// version comes from the same backup.
        /// </summary>
        public CallLogDB7(IIOSBackupStorage backupInfo, bool needCheckCreateDB)
            : base(backupInfo.GetBackupFilePath(IOSBackupFileIds.CallHistory7DB), backupInfo.ProductVersion)
        {
            if (needCheckCreateDB)
            {
                CheckCreateDB();
            }
        }

        private void CheckCreateDB()
        {
            FileInfo fileInfo = new FileInfo(dbPath);
            // A zero-length file counts as missing, so an empty placeholder left in the backup
            // gets the full schema instead of being probed.
            bool isCreating = !fileInfo.Exists || (fileInfo.Length == 0);

            // The probe runs only for an existing file whose connection is not already open. An
            // open connection is taken as proof that the file is readable.
            if (!isCreating && this.helper.Connection.State != System.Data.ConnectionState.Open)
            {
                try
                {
                    // This is a cheap probe query. It has no purpose other than to make SQLite
                    // raise an error on a damaged file before any real read or write.
                    this.helper.ExecuteIntScalar("select count(*) from call");
                }
                catch (SQLiteException se)
                {
                    Loger.WriteLine(string.Format("Open the db {0} error: ", this.dbPath), se);
                    // Only a Corrupt result code triggers a rebuild. Other SQLite errors are
                    // logged and the file is kept as it is, so an unreadable but intact history is
                    // never thrown away.
                    if (se.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        isCreating = true;
                        // The connection must be closed before the delete. An open handle on the
                        // file would make the delete fail on Windows.
                        this.helper.DisConnect();
                        fileInfo.Delete();
                    }
                }
            }

            if (isCreating)
            {
                try
                {
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }
                    // CreateFile makes an empty database file. The statements below then build
                    // every table, index, trigger and property row in it.
                    SQLiteConnection.CreateFile(dbPath);
                    // The schema is picked by major system version. Major 7 and above get a call
                    // table with no data table and a __CPRecordSequenceNumber row. Major 6 gets
                    // the wider call table plus the data table. Anything lower gets the narrow
                    // call table, without read, assisted, face_time_data or originalAddress.
                    if (version.Major >= 7)
                    {
                        helper.ExecuteNonQuery(createDB7Sqls);
                    }
                    else if (version.Major >= 6)
                    {
                        helper.ExecuteNonQuery(createDB6Sqls);
                    }
                    else
                    {
                        helper.ExecuteNonQuery(createDB5Sqls);
                    }
                }
                catch (Exception ex)
                {
                    // Creation errors are logged and swallowed. The object is still constructed,
                    // and later queries run against whatever was created before the failure.
                    Loger.Write(ex);
                }
            }
        }

        public IEnumerable<BaseCalllogRecord> GetDeletedItems()
        {
            // This always returns an empty sequence, so callers get no deleted records from this
            // database.
            return new BaseCalllogRecord[0];
        }

        public IEnumerable<BaseCalllogRecord> GetItems()
        {
            if (this.Exists)
            {
                // ROWID is exposed as id and flags as calltype, so the result columns match the
                // CallLogDBItem fields by name.
                string sql = "select ROWID as id,address,flags as calltype,duration,date";
                // The read column is selected only from major 6 on, because the lower schema's
                // call table has no such column and the query would fail.
                if (this.version.Major >= 6)
                {
                    sql += ",read";
                }
                sql += " from call";

                foreach (CallLogDBItem item in this.helper.ExecuteDataReader<CallLogDBItem>(sql))
                {
                    CallType calltype;
                    // Bit 0 of flags set means outgoing, as the timer triggers count it. Duration
                    // then splits each direction: a zero duration with bit 0 set reads as Refused,
                    // and a zero duration with bit 0 clear reads as Missed.
                    if ((item.calltype & 1) == 1)
                    {
                        calltype = (item.duration != 0) ? CallType.Outbound : CallType.Refused;
                    }
                    else if ((item.calltype & 1) == 0)
                    {
                        calltype = (item.duration != 0) ? CallType.Inbound : CallType.Missed;
                    }
                    else
                    {
                        calltype = CallType.None;
                    }

                    BaseCalllogRecord record = new BaseCalllogRecord()
                                                   {
                                                       id = item.id,
                                                       calltype = calltype,
                                                       duration = TimeSpan.FromSeconds(item.duration),
                                                       number = item.address,
                                                       time = DateTimeUtils.DateTimeFrom1970(item.date),

                                                       //version 6
                                                       read = item.read,
                                                       extcalltype = ExtCallType.Phone,
                                                   };

                    yield return record;
                }
            }
        }
        #region private 

        #region call db

        /// <summary>
        /// This maps one row of the call table for writes. Field names must match column names
        /// exactly, because the generic update builds its SQL from them.
        /// </summary>
        private class callTable
        {
            [System.Reflection.Obfuscation]
            public int ROWID;
            [System.Reflection.Obfuscation]
            public string address;
            [System.Reflection.Obfuscation]
            public long date;
            [System.Reflection.Obfuscation]
            public long duration;
            [System.Reflection.Obfuscation]
            public int flags;
            [System.Reflection.Obfuscation]
            public int id;
            [System.Reflection.Obfuscation]
            public string name;
            [System.Reflection.Obfuscation]
            public string country_code;
            [System.Reflection.Obfuscation]
            public string network_code;
            [System.Reflection.Obfuscation]
            public int read;
            [System.Reflection.Obfuscation]
            public int assisted;
            [System.Reflection.Obfuscation]
            public byte[] face_time_data;
            [System.Reflection.Obfuscation]
            public string originalAddress;
            [System.Reflection.Obfuscation]
            public int answered;

            public callTable(ICallItem item, BaseCalllogRecord record, string countryCode)
            {
                // A call counts as answered only when it has a positive duration and is Inbound or
                // Outbound. Missed and Refused calls are never answered, whatever their duration.
                answered = (record.duration.TotalMilliseconds > 0 && (record.calltype == CallType.Inbound || record.calltype == CallType.Outbound)) ? 1 : 0;
                // The time comes from the item, not the record, so the original and modified rows
                // built for an update share the same date.
                date = (long)DateTimeUtils.ToEpoch1970(item.Time);
                address = record.number;
                name = string.Empty;
                // The cast truncates to whole seconds, so 90.9 seconds is stored as 90.
                duration = (int)record.duration.TotalSeconds;
                country_code = countryCode;
                // network_code is always written as "00", and name and originalAddress are always
                // written empty.
                network_code = "00";
                read = item.Read ? 1 : 0;

                originalAddress = string.Empty;

                // These flag values are what GetItems decodes and the phone writes. Outbound and
                // Refused 5 have bit 0 set, while Inbound and Missed 4 have it clear, so each type
                // reads back as itself when its duration fits.
                switch (item.CallType)
                {
                    case CallType.Outbound:
                        flags = 5;
                        break;

                    case CallType.Inbound:
                        flags = 4;
                        break;

                    case CallType.Missed:
                        flags = 4;
                        break;

                    case CallType.Refused:
                        flags = 5;
                        break;

                    // Any other call type leaves flags at 0, which reads back as Inbound or
                    // Missed.
                    default:
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the max PK.
        /// </summary>
        private int GetMaxPK()
        {
            return this.helper.ExecuteIntScalar("SELECT max(ROWID) FROM call");
        }

        public int GetCallCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) from call");
        }

        private int DeleteCallItem(ICallItem callItem)
        {
            return this.helper.ExecuteNonQuery("delete from call where ROWID=@id",
                            new SQLiteParameter("@id", callItem.Id));
        }

        private int GetLastInsertRowId()
        {
            return (int)this.helper.GetLastInsertRowId();
        }

        public int UpdateCallItem(ICallItem item, string countryCode)
        {
            int result = 0;
            // Deleted returns the delete count straight away. Any state not listed here returns 0
            // and writes nothing.
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    return this.DeleteCallItem(item);
                case DataItemState.Modified:
                    {
                        // Both the before and after images are built, so the generic update can
                        // compare them and write only the columns that changed.
                        callTable origRecord = new callTable(item, (BaseCalllogRecord)item.OriginalRecord, countryCode);
                        callTable record = new callTable(item, (BaseCalllogRecord)item.Record, countryCode);
                        result = this.UpdateTableByDataItem("call", item, origRecord, record);
                    }
                    break;
                case DataItemState.New:
                    {
                        callTable newRecord = new callTable(item, (BaseCalllogRecord)item.Record, countryCode);
                        // The id column is set to one past the current highest ROWID. ROWID itself
                        // is left to AUTOINCREMENT.
                        newRecord.id = this.GetMaxPK() + 1;
                        result = this.UpdateTableByDataItem("call", item, newRecord);
                        // UpdateTableByDataItem has given the item the inserted row's ROWID.
                        newRecord.ROWID = item.Id;

                        // The key is remembered only when the insert reported affected rows.
                        if (result > 0)
                        {
                            this.maxKey = newRecord.ROWID;
                        }
                    }
                    break;
            }

            return result;
        }

        public int ClearAll()
        {
            // This removes every call row. Under AUTOINCREMENT, SQLite keeps its sequence counter,
            // so new rows continue numbering after the old highest ROWID.
            return this.helper.ExecuteNonQuery("delete from call");
        }

        private int UpdateMaxPK(int maxPK)
        {
            // Only schemas of major 7 and above contain this key. On lower schemas the update
            // matches no row and returns 0.
            return this.helper.ExecuteNonQuery("update _SqliteDatabaseProperties set value=@id where key='__CPRecordSequenceNumber'",
                    new SQLiteParameter("@id", maxPK));
        }

        public void Commit()
        {
            // Commit should run after all adds and deletes, so the sequence number is one past the
            // highest ROWID left. For example, with rows up to 41 it is set to 42.
            this.UpdateMaxPK(this.GetMaxPK() + 1);
        }

        #endregion
    }
}
