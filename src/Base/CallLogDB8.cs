using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// call log .db for iOS 8 and later
    /// </summary>
    internal class CallLogDB8 : CallLogDB, ICallLogDB
    {
        public CallLogDB8(string dbPath, Version version, bool needCheckCreateDB)
            : base(dbPath, version)
        {
            if (needCheckCreateDB)
            {
                CheckCreateDB(dbPath);
            }
        }

        /// <summary>
        /// init the query call log database.
        /// </summary>
        /// <param name="backupInfo">backup info</param>
        public CallLogDB8(IIOSBackupStorage backupInfo, bool needCheckCreateDB)
            : base(backupInfo.GetBackupFilePath(IOSBackupFileIds.CallHistoryDB),
            backupInfo.ProductVersion)
        {
            if (needCheckCreateDB)
            {
                CheckCreateDB(dbPath);
            }
        }

        /// <summary>
        /// Decides whether the file must be built from scratch. A missing file, a zero-length file,
        /// or one whose ZCALLRECORD probe fails with SQLITE_CORRUPT counts as new. Any other open
        /// or query error is logged and the existing file is left untouched.
        /// </summary>
        private void CheckCreateDB(string path)
        {
            FileInfo dbInfo = new FileInfo(path);
            bool isNewDB = (!dbInfo.Exists || dbInfo.Length == 0);
            SqliteHelper helper = new SqliteHelper(path, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc);
            if (!isNewDB)
            {
                try
                {
                    // Probe query. It only has to succeed or throw; a corrupt file surfaces here
                    // as an SQLiteException before any real read or write runs.
                    helper.ExecuteNonQuery("select * from ZCALLRECORD limit 1");
                }
                catch (SQLiteException e)
                {
                    Loger.WriteLine($"Open the db {path} error: ", e);
                    // Only corruption triggers a rebuild. Other result codes, such as a locked or
                    // busy file, keep isNewDB false so user data is never deleted for a transient
                    // error.
                    if (e.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        isNewDB = true;
                        // The connection has to be released before the delete, otherwise the open
                        // handle can keep the file from being removed.
                        helper.DisConnect();
                        dbInfo.Delete();
                    }
                }
            }

            if (isNewDB)
            {
                try
                {
                    // The backup or target folder may not exist yet for a new database; CreateFile
                    // would fail without it.
                    if (!dbInfo.Directory.Exists)
                    {
                        dbInfo.Directory.Create();
                    }
                    // Creates an empty SQLite file at the path. Everything below fills it with
                    // tables, a schema version and Core Data style metadata.
                    SQLiteConnection.CreateFile(path);
                    // Default model version identifier, used when no databaseInfo plist sits next
                    // to the database. The same value is also written into a new plist and into
                    // NSStoreModelVersionIdentifiers below.
                    int dbver = 13;
                    string verFile = Path.Combine(dbInfo.DirectoryName, "com.apple.callhistory.databaseInfo.plist");
                    if (File.Exists(verFile))
                    {
                        // get the db version from verFile
                        NSDictionary dbInfoPlist = NSDictionary.FromFile(verFile);
                        // An existing plist wins over the default. TryGetValue falls back to the
                        // current dbver when the key is absent, so dbver always holds a value.
                        dbver = dbInfoPlist.TryGetValue("DatabaseVersionPerm", dbver);
                    }
                    else
                    {
                        // Writes both the Perm and the Temp version keys with the same value, so
                        // the sibling plist and the metadata written below agree on the
                        // identifier.
                        NSDictionary dbInfoPlist = new NSDictionary();
                        dbInfoPlist["DatabaseVersionPerm"] = dbver;
                        dbInfoPlist["DatabaseVersionTemp"] = dbver;
                        dbInfoPlist.Save(verFile, NSPropertyListFormat.Xml);
                    }
                    // The schema is chosen by the device's major version: 12 and later, 9 to 11,
                    // or below 9. The table sets differ; for example, ZHANDLE and
                    // Z_2REMOTEPARTICIPANTHANDLES exist only in the 12+ set. This choice must stay
                    // in step with the version checks in GetItems, GetDeletedItems, AddHandle and
                    // ClearAll.
                    if (this.version.Major >= 12)
                    {
                        helper.ExecuteNonQuery(createDB12Sqls);
                        this.helper.ExecuteNonQuery("PRAGMA schema_version = 17");
                    }
                    else if (this.version.Major >= 9)
                    {
                        helper.ExecuteNonQuery(createDB9Sqls);
                        this.helper.ExecuteNonQuery("PRAGMA schema_version = 13");
                    }
                    else
                    {
                        helper.ExecuteNonQuery(createDB8Sqls);
                        this.helper.ExecuteNonQuery("PRAGMA schema_version = 7");
                    }

                    // Builds the binary plist stored in Z_METADATA.Z_PLIST. Its keys follow the
                    // Core Data store metadata layout, so the framework version, model hashes and
                    // identifiers must match the schema created above.
                    NSDictionary metadata = new NSDictionary();
                    int frameworkVersion;
                    // Framework version per major version, for example 10 gives 754 and 11 gives
                    // 849. These breakpoints are finer than the three schema branches, so 10 and
                    // 11 share a schema but carry different values here.
                    if (this.version.Major >= 12)
                        frameworkVersion = 865;
                    else if (this.version.Major >= 11)
                        frameworkVersion = 849;
                    else if (this.version.Major >= 10)
                        frameworkVersion = 754;
                    else if (this.version.Major >= 9)
                        frameworkVersion = 641;
                    else
                        frameworkVersion = 519;
                    metadata.Add("NSPersistenceFrameworkVersion", frameworkVersion);
                    metadata.Add("_NSAutoVacuumLevel", 2);
                    metadata.Add("NSStoreModelVersionHashesVersion", 3);
                    metadata.Add("NSStoreType", "SQLite");

                    // Identifier list holding one string, the dbver read or defaulted above; for
                    // example 13 becomes "13".
                    NSArray ids = new NSArray();
                    ids.Add(dbver.ToString());

                    NSDictionary hashes = new NSDictionary();
                    // One entity hash per entity table created above. The 12+ branch adds "Handle"
                    // because only that schema has ZHANDLE; the entity names match the Z_NAME
                    // values seeded into Z_PRIMARYKEY.
                    if (this.version.Major >= 12)
                    {
                        hashes.Add("CallDBProperties", Convert.FromBase64String("17ZAiizJtZXQ/bYqB4+u9pT9gnF72V/GbEDt7BEeUYE="));
                        hashes.Add("CallRecord", Convert.FromBase64String("fRmjqA+ugYesIHAs/AyOD3fBorNqtCYHIbqmOeCNPWE="));
                        hashes.Add("Handle", Convert.FromBase64String("vokv2G+uea7PFV1SHOEtBZxl4w+VFASwF6OgGamHx3Y="));
                    }
                    else if (this.version.Major >= 9)
                    {
                        hashes.Add("CallDBProperties", Convert.FromBase64String("17ZAiizJtZXQ/bYqB4+u9pT9gnF72V/GbEDt7BEeUYE="));
                        hashes.Add("CallRecord", Convert.FromBase64String("w4FhAXDyvyw3LME/afszixv/XyxnaoLTgF9CvHr1hhs="));
                    }
                    else
                    {
                        hashes.Add("CallDBProperties", Convert.FromBase64String("17ZAiizJtZXQ/bYqB4+u9pT9gnF72V/GbEDt7BEeUYE="));
                        hashes.Add("CallRecord", Convert.FromBase64String("C4aoSi2412ESl8kIewl8SVQhCLuucdUDsvK8vdj90X4="));
                    }

                    metadata.Add("NSStoreModelVersionIdentifiers", ids);
                    metadata.Add("NSStoreModelVersionHashes", hashes);
                    byte[] buffer = metadata.GetBytes(NSPropertyListFormat.Binary);

                    // Z_VERSION 1 is the single metadata row. A fresh lowercase hyphenated GUID is
                    // used as the store UUID for every rebuilt file.
                    helper.ExecuteNonQuery("INSERT INTO Z_METADATA (Z_VERSION, Z_UUID, Z_PLIST) VALUES(1, @Z_UUID, @Z_PLIST);",
                        new SQLiteParameter("@Z_UUID", Guid.NewGuid().ToString("d")),
                        new SQLiteParameter("@Z_PLIST", buffer)
                        );
                }
                catch (Exception ex)
                {
                    // Creation failures are logged and swallowed. The constructor still completes,
                    // and the database may be left partially built.
                    Loger.Write(ex);
                }
            }
            // Runs on every path, including the non-new and failed cases, so the checking
            // connection never stays open.
            helper.Dispose();
        }


        /// <summary>
        /// Schema used below major version 9. ZADDRESS is VARCHAR here and there is no ZLOCATION,
        /// ZSERVICE_PROVIDER, ZCALL_CATEGORY or ZHANDLE_TYPE column. Z_PRIMARYKEY is seeded with
        /// Z_MAX 0 for entities 1 and 2.
        /// </summary>
        private static readonly string[] createDB8Sqls =
            {
                @"CREATE TABLE ZCALLDBPROPERTIES ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTIMER_ALL FLOAT, ZTIMER_INCOMING FLOAT, ZTIMER_LAST FLOAT, ZTIMER_LIFETIME FLOAT, ZTIMER_OUTGOING FLOAT );",
                @"CREATE TABLE ZCALLRECORD ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZANSWERED INTEGER, ZCALLTYPE INTEGER, ZDISCONNECTED_CAUSE INTEGER, ZFACE_TIME_DATA INTEGER, ZNUMBER_AVAILABILITY INTEGER, ZORIGINATED INTEGER, ZREAD INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZADDRESS VARCHAR, ZDEVICE_ID VARCHAR, ZISO_COUNTRY_CODE VARCHAR, ZNAME VARCHAR, ZUNIQUE_ID VARCHAR );",
                @"CREATE INDEX ZCALLRECORD_ZDATE_INDEX ON ZCALLRECORD (ZDATE);",
                @"CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
                @"CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);",
                @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(1, 'CallDBProperties', 0, 0);",
                @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(2, 'CallRecord', 0, 0);",
            };

        /// <summary>
        /// Row image of ZCALLRECORD built from a UI item plus a record. Field names must equal the
        /// column names because the generic table update maps them by name, which is why each field
        /// opts out of renaming.
        /// </summary>
        private class ZCALLRECORD
        {
            public ZCALLRECORD(ICallItem item, BaseCalllogRecord record, string countryCode)
            {
                // First pass at the answered flag from the record's duration and type. It is
                // reassigned from item.CallType further down.
                this.ZANSWERED = (record.duration.TotalMilliseconds > 0 && (record.calltype == CallType.Incom || record.calltype == CallType.Outgo)) ? 1 : 0;
                this.ZCALLTYPE = (int)record.extcalltype;
                // Stores the item time as the 2001 epoch offset wrapped in a 1970-based UTC
                // DateTime, so the machine's zone does not shift it. The helper opened with
                // UnixEpoch format then writes the 2001-relative seconds; GetItems reverses this
                // with DateTimeFrom2001.
                this.ZDATE = DateTimeUtils.DateTimeFromEpoch(DateTimeUtils.ToEpoch2001(item.Time), DateTimeKind.Utc);
                this.ZADDRESS = record.number;
                // Whole seconds only; the fraction is truncated, so 12.9 s is stored as 12.
                this.ZDURATION = (long)record.duration.TotalSeconds;
                ZISO_COUNTRY_CODE = countryCode;
                ZUNIQUE_ID = item.UID;
                // Every row needs a unique id; the 12+ schema puts a unique index on ZUNIQUE_ID. A
                // missing id becomes a new uppercase GUID.
                if (string.IsNullOrEmpty(ZUNIQUE_ID))
                {
                    this.ZUNIQUE_ID = Guid.NewGuid().ToString().ToUpper();
                }
                this.ZREAD = (item.Read) ? 1 : 0;
                this.ZANSWERED = (item.CallType == CallType.Incom) ? 1 : 0;
                // Outgoing and unanswered calls are both stored as originated. GetItems maps
                // originated rows with zero duration back to DontAnswer.
                this.ZORIGINATED = (item.CallType == CallType.Outgo || item.CallType == CallType.DontAnswer) ? 1 : 0;
                // Entity 2 is CallRecord in the seeded Z_PRIMARYKEY.
                this.Z_ENT = 2;
                this.Z_OPT = 1;
                this.ZCALL_CATEGORY = 1;
                this.ZHANDLE_TYPE = 2;
                this.ZSERVICE_PROVIDER = record.serviceprovider;
                this.ZFACE_TIME_DATA = 0;
                // With no provider given, an address containing '@' is taken as a FaceTime handle
                // and anything else, including an empty number, as telephony.
                if (string.IsNullOrEmpty(this.ZSERVICE_PROVIDER))
                {
                    if (!string.IsNullOrEmpty(record.number) && record.number.Contains("@"))
                    {
                        this.ZSERVICE_PROVIDER = "com.apple.FaceTime";
                    }
                    else
                    {
                        this.ZSERVICE_PROVIDER = "com.apple.Telephony";
                    }
                }

                switch (this.ZSERVICE_PROVIDER)
                {
                    case "com.apple.FaceTime":
                        ZHANDLE_TYPE = 3;

                        // For FaceTime, a call type of 0 or 1 is promoted to 8, and type 8 gets
                        // category 2. Other call types keep category 1.
                        if (this.ZCALLTYPE <= 1)
                        {
                            this.ZCALLTYPE = 8;
                        }
                        if (this.ZCALLTYPE == 8)
                        {
                            this.ZCALL_CATEGORY = 2;
                        }
                        break;
                    case "com.apple.Telephony":
                        break;
                }

                // The handle type is finally decided by the address alone, '@' giving 3 and
                // anything else 2. This overrides the value set in the provider switch.
                if (!string.IsNullOrEmpty(record.number) && record.number.Contains("@"))
                {
                    this.ZHANDLE_TYPE = 3;
                }
                else
                {
                    this.ZHANDLE_TYPE = 2;
                }
                switch (this.ZSERVICE_PROVIDER)
                {
                    case "":
                    case "com.apple.FaceTime":
                    case "com.apple.Telephony":
                        // An empty location is stored as the placeholder string, and GetItems
                        // turns that placeholder back into an empty string.
                        this.ZLOCATION = (string.IsNullOrEmpty(record.location)) ? "<<RecentsNumberLocationNotFound>>" : record.location;
                        break;
                }
            }

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_PK;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_ENT;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_OPT;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZANSWERED;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZCALLTYPE;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZDISCONNECTED_CAUSE;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZFACE_TIME_DATA;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZNUMBER_AVAILABILITY;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZORIGINATED;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZREAD;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public DateTime ZDATE;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public long ZDURATION;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZADDRESS;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZDEVICE_ID;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZISO_COUNTRY_CODE;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZLOCATION;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZNAME;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZUNIQUE_ID;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZCALL_CATEGORY;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZHANDLE_TYPE;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZSERVICE_PROVIDER;
        }

        /// <summary>
        /// Schema for major versions 9 to 11. It adds the category, handle type, location and
        /// provider columns, makes ZADDRESS a BLOB and ZUNIQUE_ID UNIQUE, and adds Z_MODELCACHE.
        /// </summary>
        private static readonly string[] createDB9Sqls =
        {
                @"CREATE TABLE ZCALLDBPROPERTIES ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTIMER_ALL FLOAT, ZTIMER_INCOMING FLOAT, ZTIMER_LAST FLOAT, ZTIMER_LIFETIME FLOAT, ZTIMER_OUTGOING FLOAT );",
                @"CREATE TABLE ZCALLRECORD ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZANSWERED INTEGER, ZCALL_CATEGORY INTEGER, ZCALLTYPE INTEGER, ZDISCONNECTED_CAUSE INTEGER, ZFACE_TIME_DATA INTEGER, ZHANDLE_TYPE INTEGER, ZNUMBER_AVAILABILITY INTEGER, ZORIGINATED INTEGER, ZREAD INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZDEVICE_ID VARCHAR, ZISO_COUNTRY_CODE VARCHAR, ZLOCATION VARCHAR, ZNAME VARCHAR, ZSERVICE_PROVIDER VARCHAR, ZUNIQUE_ID VARCHAR UNIQUE, ZADDRESS BLOB );",
                @"CREATE INDEX ZCALLRECORD_ZDATE_INDEX ON ZCALLRECORD (ZDATE);",
                @"CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
                @"CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
                @"CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);",
                @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(1, 'CallDBProperties', 0, 0);",
                @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(2, 'CallRecord', 0, 0);",
            };

        /// <summary>
        /// Schema for major version 12 and later. It adds ZHANDLE, the call-to-handle link table,
        /// the participant UUID columns and a unique index on ZUNIQUE_ID, and seeds Handle as
        /// entity 3.
        /// </summary>
        private static readonly string[] createDB12Sqls =
            {
                @"CREATE TABLE ZCALLDBPROPERTIES ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTIMER_ALL FLOAT, ZTIMER_INCOMING FLOAT, ZTIMER_LAST FLOAT, ZTIMER_LIFETIME FLOAT, ZTIMER_OUTGOING FLOAT );",
                @"CREATE TABLE ZCALLRECORD ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZANSWERED INTEGER, ZCALL_CATEGORY INTEGER, ZCALLTYPE INTEGER, ZDISCONNECTED_CAUSE INTEGER, ZFACE_TIME_DATA INTEGER, ZHANDLE_TYPE INTEGER, ZNUMBER_AVAILABILITY INTEGER, ZORIGINATED INTEGER, ZREAD INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZISO_COUNTRY_CODE VARCHAR, ZLOCATION VARCHAR, ZNAME VARCHAR, ZSERVICE_PROVIDER VARCHAR, ZUNIQUE_ID VARCHAR, ZLOCALPARTICIPANTUUID BLOB, ZOUTGOINGLOCALPARTICIPANTUUID BLOB, ZADDRESS BLOB, ZLOCAL_ADDRESS BLOB );",
                @"CREATE INDEX Z_CallRecord_byDateIndex ON ZCALLRECORD (ZDATE COLLATE BINARY ASC);",
                @"CREATE INDEX Z_CallRecord_byLocalParticipantUUIDIndex ON ZCALLRECORD (ZLOCALPARTICIPANTUUID COLLATE BINARY ASC);",
                @"CREATE INDEX Z_CallRecord_byOutgoingLocalParticipantUUIDIndex ON ZCALLRECORD (ZOUTGOINGLOCALPARTICIPANTUUID COLLATE BINARY ASC);",
                @"CREATE INDEX Z_CallRecord_date ON ZCALLRECORD (ZDATE COLLATE BINARY ASC);",
                @"CREATE INDEX Z_CallRecord_localParticipantUUID ON ZCALLRECORD (ZLOCALPARTICIPANTUUID COLLATE BINARY ASC);",
                @"CREATE INDEX Z_CallRecord_outgoingLocalParticipantUUID ON ZCALLRECORD (ZOUTGOINGLOCALPARTICIPANTUUID COLLATE BINARY ASC);",
                @"CREATE UNIQUE INDEX Z_CallRecord_UNIQUE_unique_id ON ZCALLRECORD (ZUNIQUE_ID COLLATE BINARY ASC);",
                @"CREATE TABLE ZHANDLE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTYPE INTEGER, ZNORMALIZEDVALUE VARCHAR, ZVALUE BLOB );",
                @"CREATE INDEX Z_Handle_byNormalizedValueIndex ON ZHANDLE (ZNORMALIZEDVALUE COLLATE BINARY ASC);",
                @"CREATE INDEX Z_Handle_byValueIndex ON ZHANDLE (ZVALUE COLLATE BINARY ASC);",
                @"CREATE INDEX Z_Handle_normalizedValue ON ZHANDLE (ZNORMALIZEDVALUE COLLATE BINARY ASC);",
                @"CREATE INDEX Z_Handle_value ON ZHANDLE (ZVALUE COLLATE BINARY ASC);",
                @"CREATE TABLE Z_2REMOTEPARTICIPANTHANDLES ( Z_2REMOTEPARTICIPANTCALLS INTEGER, Z_3REMOTEPARTICIPANTHANDLES INTEGER, PRIMARY KEY (Z_2REMOTEPARTICIPANTCALLS, Z_3REMOTEPARTICIPANTHANDLES) );",
                @"CREATE INDEX Z_2REMOTEPARTICIPANTHANDLES_Z_3REMOTEPARTICIPANTHANDLES_INDEX ON Z_2REMOTEPARTICIPANTHANDLES (Z_3REMOTEPARTICIPANTHANDLES, Z_2REMOTEPARTICIPANTCALLS);",
                @"CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
                @"CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
                @"CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);",
                @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(1, 'CallDBProperties', 0, 0);",
                @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(2, 'CallRecord', 0, 0);",
                @"INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(3, 'Handle', 0, 0);",
            };

        /// <summary>
        /// Links one call row to one handle row. The link is inserted only after the handle insert
        /// succeeds.
        /// </summary>
        private static readonly string insertCallHandle =
            "insert into Z_2REMOTEPARTICIPANTHANDLES(Z_2REMOTEPARTICIPANTCALLS, Z_3REMOTEPARTICIPANTHANDLES) values(@callid, @handleid)";

        private class Z_2REMOTEPARTICIPANTHANDLES
        {
            public Z_2REMOTEPARTICIPANTHANDLES(int callid, int handleid)
            {
                this.Z_2REMOTEPARTICIPANTCALLS = callid;
                this.Z_3REMOTEPARTICIPANTHANDLES = handleid;
            }

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_2REMOTEPARTICIPANTCALLS;
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_3REMOTEPARTICIPANTHANDLES;
        }

        private static readonly string insertHandleSql =
            "insert into ZHANDLE(Z_ENT, Z_OPT, ZTYPE, ZNORMALIZEDVALUE, ZVALUE) values(@ent, @opt, @type, @address, @addressvalue)";


        /// <summary>
        /// Row image of ZHANDLE, used both for inserting and for reading orphan handles in
        /// GetDeletedItems. The parameterless constructor serves the reader.
        /// </summary>
        private class ZHANDLE
        {
            public ZHANDLE() { }

            public ZHANDLE(ZCALLRECORD record, string countryCode)
            {
                // Entity 3 is Handle in the seeded Z_PRIMARYKEY.
                this.Z_ENT = 3;
                this.Z_OPT = 1;
                this.ZTYPE = record.ZHANDLE_TYPE;
                // Empty and '@' addresses are stored raw with no normalized value, and null
                // becomes an empty string. Only phone-like addresses go through number
                // normalization.
                if (string.IsNullOrEmpty(record.ZADDRESS) || record.ZADDRESS.Contains("@"))
                {
                    this.ZNORMALIZEDVALUE = null;
                    this.ZVALUE = record.ZADDRESS ?? string.Empty;
                }
                else
                {
                    var defaultISO = GetCurrentCountry(countryCode);
                    MsgNumber msgNum = new MsgNumber(record.ZADDRESS, record.ZADDRESS, defaultISO);
                    string ignore;
                    msgNum.GetAll(defaultISO, out this.ZNORMALIZEDVALUE, out this.ZVALUE, out ignore);
                }
            }

            private string GetCurrentCountry(string countryCode)
            {
                // With no country code, the machine's current region is used as a lowercase
                // two-letter code, for example "us".
                if (string.IsNullOrEmpty(countryCode))
                    return RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower();
                else
                    return countryCode;
            }

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_PK;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_ENT;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_OPT;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int ZTYPE;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZNORMALIZEDVALUE;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public string ZVALUE;
        }

        /// <summary>
        /// Clears calls and resets every Z_MAX to 0, so keys start over after clearing.
        /// </summary>
        private static readonly string[] clearAllSqls =
            {
                "delete FROM ZCALLRECORD",
                "update Z_PRIMARYKEY set Z_MAX=0",
            };

        /// <summary>
        /// On 12+, handles and link rows are removed as well, so no orphan handles remain to be
        /// reported by GetDeletedItems.
        /// </summary>
        private static readonly string[] clearAllSqlsiOS12 =
           {
                "delete FROM ZHANDLE",
                "delete from Z_2REMOTEPARTICIPANTHANDLES",
                "delete FROM ZCALLRECORD",
                "update Z_PRIMARYKEY set Z_MAX=0",
            };

        private class ZCALLDBPROPERTIES
        {
            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_PK;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_ENT;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public int Z_OPT;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public float ZTIMER_ALL;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public float ZTIMER_INCOMING;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public float ZTIMER_LAST;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public float ZTIMER_LIFETIME;

            [Obfuscation(Feature = "renaming", ApplyToMembers = false)]
            public float ZTIMER_OUTGOING;
        }

        /// <summary>
        /// Highest Z_PK added in this session. Commit writes it to Z_PRIMARYKEY; it stays 0 if
        /// nothing was added.
        /// </summary>
        private int maxKey = 0;
        /// <summary>
        /// Call after a batch of updates. It records the last added key and makes sure the
        /// CallDBProperties row with key 1 exists.
        /// </summary>
        public void Commit()
        {
            if (maxKey > 0)
            {
                UpdateMaxPK(maxKey);
            }
            UpdateCallProperties(1);
        }

        private static readonly byte[] modelcache =
            {
                141, 152, 9, 116, 20, 69, 26, 199, 191, 154, 158, 238, 233, 187, 155, 0, 33, 132, 27, 66,
                56, 3, 12, 73, 72, 34, 65, 200, 65, 184, 3, 36, 67, 8, 33, 100, 232, 204, 116, 146,
                9, 147, 153, 48, 71, 32, 136, 82, 236, 202, 42, 203, 238, 178, 232, 250, 86, 121, 172, 98,
                242, 80, 113, 85, 100, 81, 46, 65, 240, 88, 81, 81, 228, 84, 57, 20, 80, 238, 83, 197,
                231, 138, 136, 110, 117, 79, 146, 65, 22, 216, 204, 123, 245, 102, 186, 170, 250, 87, 95, 253,
                191, 175, 190, 170, 154, 242, 90, 175, 39, 24, 26, 50, 228, 32, 32, 176, 0, 5, 86, 160,
                129, 65, 151, 208, 229, 226, 132, 58, 61, 16, 244, 248, 125, 197, 9, 254, 242, 106, 221, 21,
                10, 206, 72, 208, 2, 174, 42, 15, 169, 118, 36, 132, 252, 181, 49, 128, 254, 176, 122, 157,
                234, 5, 27, 176, 208, 6, 58, 65, 15, 232, 3, 125, 161, 31, 12, 134, 20, 72, 133, 251,
                32, 31, 102, 65, 25, 56, 97, 54, 104, 80, 14, 243, 96, 62, 212, 195, 2, 88, 4, 143,
                194, 82, 120, 12, 30, 135, 85, 240, 15, 120, 14, 158, 135, 127, 194, 58, 88, 15, 175, 195,
                86, 216, 14, 111, 193, 30, 248, 1, 254, 3, 63, 194, 117, 248, 9, 110, 192, 207, 112, 19,
                126, 129, 95, 17, 32, 132, 44, 136, 66, 86, 68, 35, 6, 217, 16, 139, 98, 32, 140, 218,
                162, 46, 168, 43, 234, 134, 250, 161, 254, 104, 0, 74, 65, 169, 104, 36, 26, 133, 198, 161,
                241, 200, 129, 166, 161, 50, 228, 68, 30, 84, 141, 106, 80, 61, 90, 128, 30, 64, 15, 163,
                37, 232, 47, 104, 57, 122, 18, 61, 133, 26, 80, 35, 122, 9, 189, 140, 54, 162, 77, 104,
                39, 122, 11, 125, 136, 118, 163, 61, 104, 31, 58, 132, 14, 163, 47, 209, 87, 232, 107, 116,
                110, 90, 130, 47, 236, 245, 30, 4, 14, 120, 16, 64, 4, 9, 100, 80, 64, 45, 201, 47,
                28, 237, 11, 121, 66, 30, 61, 232, 84, 59, 228, 23, 230, 233, 33, 87, 85, 129, 62, 55,
                172, 7, 67, 14, 189, 166, 214, 171, 133, 140, 150, 118, 249, 133, 69, 17, 253, 198, 185, 117,
                210, 191, 194, 67, 158, 138, 18, 92, 94, 45, 24, 196, 22, 12, 184, 10, 207, 57, 4, 49,
                132, 219, 22, 218, 65, 123, 136, 133, 14, 16, 7, 29, 33, 190, 168, 78, 243, 18, 214, 172,
                160, 110, 168, 61, 73, 171, 173, 245, 248, 42, 75, 8, 56, 84, 239, 240, 207, 209, 125, 211,
                155, 220, 130, 121, 92, 137, 41, 204, 169, 232, 32, 129, 116, 134, 46, 4, 210, 21, 186, 65,
                119, 130, 240, 234, 190, 202, 80, 149, 99, 142, 94, 31, 196, 172, 106, 193, 214, 253, 208, 147,
                116, 234, 5, 137, 196, 250, 65, 77, 238, 108, 128, 4, 232, 141, 105, 204, 96, 155, 83, 85,
                115, 52, 175, 55, 55, 123, 74, 192, 95, 171, 7, 140, 185, 149, 24, 21, 5, 186, 203, 31,
                112, 239, 135, 254, 48, 0, 6, 66, 82, 73, 196, 124, 159, 86, 163, 23, 71, 126, 234, 193,
                233, 249, 133, 89, 129, 128, 86, 223, 64, 58, 12, 42, 206, 47, 156, 108, 194, 35, 175, 12,
                1, 187, 83, 237, 148, 95, 56, 193, 231, 159, 231, 155, 64, 140, 105, 154, 77, 97, 40, 64,
                68, 170, 172, 183, 55, 194, 80, 72, 134, 65, 247, 238, 228, 84, 227, 239, 222, 234, 84, 251,
                58, 157, 166, 56, 206, 160, 215, 31, 114, 134, 12, 137, 156, 41, 174, 161, 41, 206, 140, 116,
                183, 203, 169, 185, 236, 186, 179, 60, 45, 45, 217, 233, 140, 104, 48, 12, 18, 27, 32, 13,
                210, 177, 128, 19, 177, 237, 8, 12, 39, 117, 153, 48, 2, 238, 135, 145, 48, 10, 178, 32,
                27, 114, 136, 46, 163, 73, 25, 67, 252, 61, 14, 198, 195, 4, 152, 8, 114, 105, 147, 215,
                235, 243, 201, 228, 77, 239, 230, 24, 243, 55, 158, 242, 252, 129, 72, 19, 209, 118, 90, 80,
                15, 140, 243, 85, 248, 103, 229, 23, 22, 134, 203, 245, 150, 56, 105, 223, 18, 13, 99, 181,
                96, 213, 36, 191, 219, 140, 7, 2, 141, 10, 110, 66, 11, 116, 34, 46, 153, 94, 52, 102,
                204, 234, 73, 154, 79, 171, 212, 221, 17, 109, 201, 219, 186, 215, 28, 128, 188, 105, 14, 81,
                79, 188, 104, 120, 178, 59, 9, 171, 158, 88, 196, 9, 24, 97, 56, 0, 147, 205, 9, 79,
                129, 34, 40, 37, 94, 26, 100, 68, 195, 26, 152, 10, 5, 80, 8, 14, 152, 134, 37, 44,
                99, 5, 171, 184, 205, 26, 152, 14, 197, 48, 3, 74, 96, 38, 142, 193, 29, 112, 71, 220,
                9, 119, 193, 221, 202, 66, 158, 26, 50, 190, 63, 28, 170, 244, 19, 147, 102, 68, 30, 73,
                84, 52, 53, 120, 124, 46, 191, 97, 107, 211, 163, 215, 83, 161, 27, 191, 74, 154, 30, 181,
                96, 232, 40, 25, 222, 5, 110, 208, 161, 2, 42, 161, 10, 60, 80, 13, 115, 136, 198, 94,
                168, 1, 31, 248, 161, 150, 56, 34, 0, 65, 162, 115, 24, 130, 5, 206, 41, 78, 181, 35,
                137, 166, 80, 40, 224, 41, 15, 135, 244, 34, 99, 29, 180, 168, 236, 84, 149, 91, 218, 28,
                245, 181, 58, 81, 111, 92, 112, 114, 109, 136, 136, 170, 121, 139, 155, 253, 83, 150, 95, 152,
                171, 87, 104, 97, 111, 200, 124, 191, 172, 69, 226, 38, 207, 197, 18, 79, 24, 13, 142, 128,
                230, 11, 86, 248, 3, 196, 86, 163, 129, 248, 46, 207, 171, 85, 6, 73, 136, 225, 88, 245,
                26, 110, 215, 6, 125, 207, 145, 24, 105, 143, 219, 98, 80, 1, 183, 189, 77, 13, 50, 94,
                126, 184, 166, 92, 15, 244, 130, 166, 79, 36, 228, 31, 128, 133, 230, 24, 45, 150, 230, 234,
                65, 87, 192, 99, 90, 217, 8, 15, 194, 67, 70, 180, 223, 165, 221, 12, 147, 102, 107, 111,
                169, 111, 157, 140, 75, 76, 25, 151, 224, 88, 220, 46, 98, 120, 28, 137, 134, 184, 168, 215,
                90, 71, 89, 110, 82, 150, 71, 41, 241, 132, 18, 127, 155, 199, 91, 135, 122, 202, 68, 61,
                21, 69, 117, 38, 168, 206, 183, 69, 75, 235, 80, 141, 38, 170, 49, 138, 234, 74, 80, 93,
                111, 137, 180, 136, 248, 47, 192, 90, 167, 218, 150, 44, 151, 112, 72, 43, 247, 234, 185, 30,
                151, 25, 28, 129, 250, 70, 210, 244, 34, 12, 34, 17, 19, 173, 107, 94, 31, 47, 193, 203,
                240, 202, 234, 213, 184, 71, 132, 241, 34, 188, 218, 96, 244, 221, 79, 154, 254, 5, 27, 224,
                181, 25, 100, 233, 4, 137, 179, 124, 149, 184, 151, 83, 77, 200, 203, 72, 78, 78, 73, 201,
                202, 72, 202, 75, 182, 15, 75, 74, 201, 78, 79, 75, 202, 26, 58, 52, 53, 105, 104, 110,
                94, 118, 110, 74, 186, 61, 35, 119, 116, 94, 132, 180, 17, 54, 153, 65, 219, 100, 77, 161,
                201, 104, 132, 205, 176, 197, 136, 129, 219, 27, 72, 64, 69, 126, 52, 15, 188, 205, 24, 238,
                127, 210, 114, 4, 253, 38, 236, 48, 39, 26, 9, 249, 91, 66, 165, 1, 118, 26, 240, 59,
                53, 29, 109, 74, 117, 111, 223, 150, 236, 122, 147, 100, 215, 27, 222, 51, 211, 221, 7, 240,
                33, 236, 54, 210, 29, 89, 54, 211, 124, 30, 178, 167, 57, 194, 181, 94, 61, 72, 246, 136,
                222, 164, 232, 102, 134, 113, 225, 62, 216, 125, 107, 134, 249, 4, 190, 130, 210, 117, 106, 12,
                236, 133, 125, 100, 25, 28, 128, 131, 112, 8, 62, 133, 207, 224, 115, 56, 12, 71, 224, 40,
                28, 131, 47, 224, 75, 56, 14, 39, 224, 36, 238, 139, 251, 225, 254, 120, 0, 30, 136, 147,
                240, 32, 60, 24, 15, 193, 118, 60, 20, 39, 227, 20, 156, 138, 135, 225, 52, 156, 142, 51,
                12, 212, 215, 112, 10, 78, 195, 25, 56, 11, 231, 224, 60, 92, 128, 139, 112, 9, 46, 195,
                21, 184, 10, 223, 192, 183, 240, 29, 92, 131, 239, 241, 125, 120, 4, 30, 133, 115, 240, 104,
                60, 6, 143, 195, 19, 240, 36, 60, 5, 23, 226, 105, 120, 58, 158, 129, 103, 226, 89, 216,
                137, 53, 220, 141, 136, 225, 51, 23, 170, 83, 171, 211, 60, 94, 173, 220, 227, 37, 186, 16,
                101, 61, 65, 191, 211, 229, 15, 251, 66, 129, 122, 242, 237, 214, 203, 42, 52, 151, 238, 52,
                66, 202, 233, 214, 66, 218, 140, 176, 57, 127, 167, 199, 237, 8, 232, 154, 187, 152, 100, 139,
                121, 36, 221, 186, 103, 86, 105, 62, 183, 151, 116, 36, 25, 136, 80, 72, 190, 175, 243, 144,
                247, 106, 3, 254, 58, 143, 91, 15, 76, 215, 220, 238, 128, 30, 12, 58, 8, 67, 47, 246,
                250, 93, 154, 161, 125, 137, 63, 224, 169, 244, 248, 72, 149, 123, 150, 139, 120, 212, 233, 50,
                54, 47, 127, 160, 126, 134, 91, 55, 95, 247, 184, 139, 141, 122, 3, 90, 236, 14, 7, 180,
                72, 58, 136, 113, 123, 130, 46, 191, 207, 71, 146, 190, 238, 38, 239, 132, 131, 186, 195, 216,
                124, 239, 185, 104, 144, 64, 22, 77, 58, 146, 145, 98, 44, 26, 164, 24, 139, 70, 117, 115,
                100, 183, 203, 196, 195, 137, 251, 134, 223, 89, 145, 123, 48, 81, 123, 20, 107, 48, 65, 70,
                241, 38, 51, 158, 48, 71, 182, 177, 108, 51, 160, 128, 239, 55, 202, 29, 4, 109, 137, 232,
                123, 155, 219, 211, 52, 183, 55, 74, 52, 209, 137, 134, 185, 109, 208, 64, 3, 157, 141, 179,
                8, 58, 235, 54, 199, 168, 208, 58, 83, 237, 38, 207, 110, 152, 26, 177, 51, 215, 40, 81,
                183, 222, 219, 170, 244, 38, 74, 166, 73, 201, 52, 173, 162, 186, 71, 64, 121, 70, 49, 163,
                162, 117, 140, 60, 147, 145, 23, 201, 94, 6, 96, 172, 81, 90, 34, 234, 222, 144, 73, 77,
                222, 156, 106, 66, 166, 154, 222, 124, 63, 226, 205, 241, 4, 51, 254, 214, 120, 108, 157, 48,
                51, 77, 210, 204, 168, 48, 19, 141, 114, 135, 88, 190, 151, 97, 50, 42, 111, 194, 85, 160,
                74, 130, 171, 32, 56, 104, 99, 99, 35, 196, 124, 60, 25, 231, 55, 47, 133, 166, 132, 134,
                188, 70, 66, 107, 63, 218, 231, 10, 212, 155, 9, 233, 150, 29, 248, 24, 225, 86, 146, 113,
                170, 160, 26, 249, 72, 119, 55, 25, 209, 67, 70, 114, 145, 172, 159, 142, 106, 137, 193, 50,
                25, 205, 139, 194, 80, 139, 230, 161, 121, 80, 51, 211, 216, 251, 199, 249, 220, 250, 124, 221,
                141, 19, 219, 80, 15, 147, 65, 129, 35, 54, 20, 112, 120, 42, 158, 106, 174, 190, 34, 146,
                237, 201, 87, 235, 68, 89, 108, 138, 178, 56, 42, 138, 195, 40, 45, 11, 184, 117, 142, 94,
                102, 66, 150, 69, 29, 93, 100, 148, 91, 22, 127, 235, 92, 253, 132, 137, 121, 162, 25, 147,
                137, 139, 9, 166, 248, 183, 137, 163, 117, 179, 122, 198, 36, 61, 19, 157, 85, 137, 81, 162,
                73, 167, 117, 246, 172, 53, 41, 107, 163, 246, 148, 18, 74, 105, 75, 194, 250, 255, 91, 120,
                58, 4, 208, 6, 19, 178, 161, 25, 210, 30, 151, 17, 72, 89, 75, 178, 107, 93, 142, 216,
                110, 66, 182, 55, 67, 178, 241, 108, 2, 153, 125, 199, 68, 217, 58, 129, 118, 153, 192, 93,
                81, 129, 202, 141, 98, 38, 217, 230, 176, 253, 216, 220, 246, 179, 50, 210, 115, 211, 242, 114,
                236, 73, 118, 59, 217, 251, 83, 236, 89, 217, 73, 233, 67, 134, 102, 37, 229, 36, 103, 100,
                37, 143, 206, 201, 74, 77, 207, 202, 105, 126, 99, 47, 238, 245, 155, 219, 19, 217, 35, 209,
                126, 72, 124, 22, 29, 192, 21, 216, 22, 121, 254, 212, 120, 182, 147, 156, 100, 51, 119, 116,
                116, 4, 29, 53, 207, 133, 45, 247, 156, 232, 65, 197, 190, 6, 29, 67, 95, 68, 78, 48,
                119, 237, 99, 158, 29, 239, 208, 16, 25, 237, 56, 58, 249, 44, 58, 129, 61, 184, 186, 192,
                158, 28, 25, 240, 20, 58, 93, 26, 61, 130, 232, 161, 70, 116, 6, 157, 53, 143, 72, 209,
                186, 105, 36, 131, 235, 145, 179, 21, 58, 143, 46, 220, 229, 42, 210, 128, 46, 26, 134, 221,
                177, 205, 60, 231, 16, 139, 116, 119, 86, 211, 95, 7, 251, 208, 21, 152, 232, 8, 248, 253,
                33, 140, 128, 37, 23, 222, 158, 228, 60, 99, 252, 91, 48, 18, 197, 163, 238, 200, 142, 50,
                81, 17, 185, 177, 135, 80, 29, 154, 79, 110, 237, 11, 209, 10, 114, 95, 127, 14, 173, 71,
                91, 208, 27, 104, 59, 218, 65, 238, 234, 239, 160, 131, 232, 40, 58, 65, 110, 233, 167, 136,
                209, 87, 209, 79, 232, 87, 11, 178, 80, 22, 218, 18, 103, 233, 101, 25, 104, 73, 179, 140,
                178, 140, 181, 76, 178, 20, 89, 156, 150, 7, 45, 15, 91, 26, 44, 59, 44, 23, 44, 215,
                44, 63, 90, 126, 178, 252, 108, 249, 133, 234, 67, 165, 80, 19, 168, 34, 202, 77, 45, 164,
                150, 82, 171, 169, 77, 212, 191, 169, 93, 212, 7, 212, 110, 234, 99, 234, 19, 106, 31, 117,
                128, 58, 68, 125, 70, 29, 166, 206, 80, 87, 168, 235, 212, 13, 234, 38, 245, 171, 21, 89,
                41, 171, 108, 85, 173, 49, 214, 118, 214, 88, 107, 156, 53, 222, 218, 207, 154, 108, 205, 182,
                78, 181, 150, 90, 151, 90, 255, 100, 125, 193, 186, 213, 186, 203, 186, 215, 122, 220, 122, 133,
                182, 209, 49, 116, 59, 58, 150, 142, 163, 59, 209, 157, 233, 174, 116, 119, 186, 39, 157, 64,
                39, 210, 125, 233, 52, 122, 20, 61, 142, 46, 160, 231, 208, 1, 122, 25, 221, 72, 239, 165,
                247, 211, 7, 233, 67, 244, 103, 244, 97, 250, 40, 253, 5, 125, 156, 62, 207, 196, 50, 113,
                76, 60, 211, 137, 233, 194, 116, 99, 122, 48, 189, 152, 222, 76, 10, 163, 49, 46, 70, 103,
                42, 152, 42, 166, 154, 241, 50, 62, 166, 150, 89, 196, 188, 196, 188, 194, 188, 202, 172, 103,
                54, 48, 175, 51, 155, 152, 45, 204, 27, 204, 123, 204, 39, 204, 105, 230, 18, 115, 221, 198,
                216, 108, 54, 214, 198, 219, 218, 218, 226, 108, 61, 108, 3, 108, 73, 54, 135, 109, 150, 205,
                111, 171, 179, 61, 106, 91, 97, 91, 105, 91, 101, 91, 103, 219, 108, 219, 99, 59, 96, 59,
                207, 198, 178, 189, 217, 62, 108, 63, 118, 0, 155, 196, 14, 102, 237, 108, 50, 155, 202, 166,
                177, 25, 236, 112, 118, 44, 235, 103, 231, 178, 65, 54, 204, 206, 99, 235, 217, 7, 216, 7,
                217, 69, 236, 98, 246, 247, 236, 18, 246, 17, 118, 41, 187, 140, 253, 51, 187, 156, 93, 193,
                62, 206, 110, 101, 183, 177, 111, 178, 59, 217, 183, 217, 119, 217, 247, 216, 247, 217, 15, 217,
                143, 216, 61, 236, 94, 118, 63, 123, 144, 253, 148, 253, 156, 61, 194, 30, 99, 191, 100, 79,
                176, 63, 112, 28, 23, 199, 245, 228, 250, 112, 67, 184, 76, 110, 50, 55, 157, 43, 229, 116,
                174, 150, 123, 136, 123, 148, 91, 193, 173, 228, 214, 113, 175, 113, 39, 185, 175, 185, 211, 220,
                89, 238, 28, 119, 129, 187, 196, 93, 225, 190, 225, 190, 227, 89, 62, 149, 79, 227, 51, 248,
                76, 126, 4, 63, 146, 207, 226, 115, 248, 209, 252, 24, 190, 132, 119, 241, 127, 229, 31, 227,
                255, 198, 255, 157, 127, 146, 95, 201, 175, 226, 159, 230, 87, 243, 13, 252, 122, 126, 3, 127,
                130, 255, 138, 63, 197, 159, 230, 207, 242, 231, 249, 139, 252, 101, 254, 42, 127, 93, 72, 20,
                250, 10, 253, 133, 36, 97, 144, 48, 68, 24, 42, 164, 8, 195, 132, 116, 97, 132, 80, 45,
                120, 5, 159, 224, 23, 230, 10, 65, 33, 44, 204, 19, 234, 133, 223, 9, 235, 132, 245, 194,
                6, 225, 117, 97, 163, 176, 89, 216, 42, 108, 19, 222, 20, 118, 10, 31, 9, 215, 133, 27,
                194, 77, 225, 23, 17, 68, 139, 104, 21, 25, 145, 21, 59, 137, 99, 197, 241, 226, 68, 113,
                178, 56, 69, 44, 16, 29, 98, 145, 88, 44, 150, 136, 229, 226, 28, 177, 70, 92, 34, 110,
                20, 223, 22, 223, 21, 119, 137, 31, 136, 187, 197, 143, 196, 61, 226, 94, 113, 159, 120, 64,
                60, 36, 30, 17, 79, 74, 178, 164, 74, 49, 82, 91, 169, 189, 212, 65, 234, 40, 117, 146,
                186, 72, 137, 82, 161, 52, 77, 154, 46, 21, 75, 37, 82, 169, 84, 38, 205, 150, 202, 165,
                26, 105, 165, 180, 74, 122, 90, 122, 70, 122, 86, 106, 148, 214, 72, 207, 75, 107, 165, 77,
                210, 41, 233, 140, 116, 78, 58, 47, 93, 148, 46, 75, 87, 165, 111, 165, 107, 210, 77, 185,
                191, 60, 80, 30, 36, 15, 150, 237, 114, 178, 156, 42, 167, 201, 25, 114, 182, 236, 151, 231,
                202, 65, 57, 36, 215, 201, 243, 229, 5, 242, 66, 249, 33, 249, 17, 249, 53, 121, 163, 188,
                89, 222, 34, 191, 33, 111, 151, 119, 200, 111, 201, 239, 200, 159, 43, 180, 98, 83, 56, 133,
                87, 68, 69, 86, 84, 37, 70, 105, 167, 116, 84, 122, 42, 9, 202, 4, 197, 161, 20, 41,
                154, 82, 173, 212, 40, 126, 101, 174, 178, 64, 121, 80, 89, 164, 44, 86, 254, 168, 52, 42,
                175, 40, 187, 148, 227, 202, 57, 229, 162, 114, 89, 185, 170, 124, 167, 220, 80, 89, 85, 81,
                59, 171, 61, 213, 1, 106, 182, 58, 70, 45, 83, 107, 213, 176, 186, 32, 114, 49, 182, 88,
                34, 223, 232, 27, 248, 205, 71, 93, 248, 95,
            };

        #region ICallLogDB Members

        public IEnumerable<BaseCalllogRecord> GetItems()
        {
            if (Exists)
            {
                // ZDATE is cast to an integer, dropping fractional seconds, before it is converted
                // from the 2001 epoch.
                string sql = "SELECT Z_PK as id,ZUNIQUE_ID as uid,ZCALLTYPE as calltype,ZANSWERED as answered,ZORIGINATED as originated, cast(ZDATE as Integer) as date,ZDURATION as duration,ZADDRESS as address, ZREAD as read ";
                // Columns are appended only for versions whose schema has them; ZLOCATION from 9
                // and ZSERVICE_PROVIDER from 10.
                if (this.version.Major >= 9)
                {
                    sql += ",ZLOCATION as location";
                }
                if (this.version.Major >= 10)
                {
                    sql += ",ZSERVICE_PROVIDER as provider";
                }
                sql += " FROM ZCALLRECORD";
                foreach (var item in helper.ExecuteDataReader<CallLogDBItem>(sql))
                {
                    CallType type;
                    // Direction comes from ZORIGINATED and answered state from a non-zero
                    // duration. An incoming call with zero duration yields Unkown.
                    if (item.originated == 1)
                    {
                        type = (item.duration != 0) ? CallType.Outgo : CallType.DontAnswer;
                    }
                    else
                    {
                        type = (item.duration != 0) ? CallType.Incom : CallType.Unkown;
                    }
                    BaseCalllogRecord log = new BaseCalllogRecord()
                    {
                        id = item.id,
                        uid = item.uid,
                        calltype = type,
                        duration = TimeSpan.FromSeconds(item.duration),
                        number = item.address,
                        time = DateTimeUtils.DateTimeFrom2001(item.date, DateTimeKind.Utc),
                        location = (item.location != "<<RecentsNumberLocationNotFound>>") ? item.location : string.Empty,
                        read = item.read,
                        serviceprovider = item.provider,
                        extcalltype = (ExtCallType)item.calltype,
                    };
                    yield return log;
                }
            }
        }

        /// <summary>
        /// Lists handles that no call links to, 12+ only; earlier versions yield nothing. Such
        /// handles carry no time or duration, so the minimum time and zero duration stand in.
        /// </summary>
        public IEnumerable<BaseCalllogRecord> GetDeletedItems()
        {
            if (version.Major >= 12)
            {
                foreach (var item in helper.ExecuteDataReader<ZHANDLE>("select Z_PK, ZTYPE,ZNORMALIZEDVALUE, ZVALUE from ZHANDLE where not exists (select rowid from Z_2REMOTEPARTICIPANTHANDLES where Z_3REMOTEPARTICIPANTHANDLES = Z_PK)"))
                {
                    BaseCalllogRecord log = new BaseCalllogRecord()
                    {
                        IsRecovered = true,
                        number = item.ZNORMALIZEDVALUE
                    };
                    // Only handle types 1 and 8 set a call type; any other type keeps the record's
                    // default.
                    switch (item.ZTYPE)
                    {
                        case 1:
                            log.extcalltype = ExtCallType.IncomingCall;
                            break;
                        case 8:
                            log.extcalltype = ExtCallType.IncomingFaceTime;
                            break;
                    }
                    log.time = DateTime.MinValue;
                    log.duration = TimeSpan.Zero;
                    yield return log;
                }
            }
        }

        public int GetCallCount()
        {
            return helper.ExecuteIntScalar("SELECT count(*) FROM ZCALLRECORD");
        }

        /// <summary>
        /// Returns -1 below 12, where no Handle entity exists.
        /// </summary>
        private int GetHandleEnt()
        {
            if (version.Major >= 12)
            {
                return helper.ExecuteIntScalar("select Z_ENT from Z_PRIMARYKEY where Z_NAME = 'Handle'");
            }
            return -1;
        }

        private int GetHandleMaxPK()
        {
            if (version.Major >= 12)
            {
                // Below 12 this returns -1 without querying, since ZHANDLE exists only in the 12+
                // schema.
                return helper.ExecuteIntScalar("select max(Z_PK) from ZHANDLE");
            }
            return -1;
        }

        private int UpdateHandleMaxPK(int maxPK)
        {
            return helper.ExecuteNonQuery("update Z_PRIMARYKEY set Z_MAX=@id where Z_NAME='Handle'",
                    new SQLiteParameter("@id", maxPK)
                    );
        }

        private int GetMaxPK()
        {
            // Used to pick the next key. The value on an empty table depends on how the helper
            // reads a NULL max.
            return helper.ExecuteIntScalar("SELECT max(Z_PK) FROM ZCALLRECORD");
        }

        private int UpdateMaxPK(int maxPK)
        {
            return helper.ExecuteNonQuery("update Z_PRIMARYKEY set Z_MAX=@id where Z_NAME='CallRecord'",
                    new SQLiteParameter("@id", maxPK)
                    );
        }

        /// <summary>
        /// Sets Z_MAX for CallDBProperties and, below 12, inserts that properties row when no row
        /// with this key exists yet.
        /// </summary>
        private int UpdateCallProperties(int maxPK)
        {
            int ret = helper.ExecuteNonQuery("update Z_PRIMARYKEY set Z_MAX=@id where Z_NAME='CallDBProperties'",
                new SQLiteParameter("@id", maxPK)
                );

            // The existence check compares the selected key with maxPK, so a missing row counts as
            // absent.
            if (version.Major < 12 && helper.ExecuteIntScalar("select Z_PK from ZCALLDBPROPERTIES where Z_PK=@id", new SQLiteParameter("@id", maxPK)) != maxPK)
            {
                ZCALLDBPROPERTIES properties = new ZCALLDBPROPERTIES();
                properties.Z_PK = maxPK;
                properties.Z_ENT = 1;
                properties.Z_OPT = 1;
                properties.ZTIMER_ALL = 0;
                properties.ZTIMER_INCOMING = 26573;
                properties.ZTIMER_LAST = 0;
                properties.ZTIMER_LIFETIME = 66218;
                properties.ZTIMER_OUTGOING = 7500;
                ret = SqliteHelperHelper.UpdateTableByDataItem(helper, "ZCALLDBPROPERTIES", DataItemState.Added, properties);
            }
            return ret;
        }

        private int DeleteCallItem(ICallItem callItem)
        {
            // On 12+, link rows go first so the call's handle links do not outlive the call. A
            // failure there is logged and the call row is still deleted.
            if (version.Major >= 12)
            {
                try
                {
                    helper.ExecuteNonQuery("delete from Z_2REMOTEPARTICIPANTHANDLES where Z_2REMOTEPARTICIPANTCALLS=@id",
                                new SQLiteParameter("@id", callItem.Id));
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
            }
            return helper.ExecuteNonQuery("delete from ZCALLRECORD where Z_PK=@id",
                new SQLiteParameter("@id", callItem.Id));
        }


        /// <summary>
        /// Returns the affected row count. Modified rows are diffed against a row image rebuilt
        /// from the original record.
        /// </summary>
        public int UpdateCallItem(ICallItem item, string countryCode)
        {
            int ret = 0;
            switch (item.ItemState)
            {
                case DataItemState.Modified:
                    {
                        ZCALLRECORD org = new ZCALLRECORD(item, (BaseCalllogRecord)item.OriginalRecord, countryCode);
                        ZCALLRECORD record = new ZCALLRECORD(item, (BaseCalllogRecord)item.Record, countryCode);
                        ret = this.UpdateTableByDataItem("ZCALLRECORD", item, org, record);
                    }
                    break;
                case DataItemState.Added:
                    {
                        ZCALLRECORD record = new ZCALLRECORD(item, (BaseCalllogRecord)item.Record, countryCode);
                        // The new key is max(Z_PK) + 1, read just before the insert. Concurrent
                        // writers are not accounted for.
                        record.Z_PK = GetMaxPK() + 1;
                        ret = this.UpdateTableByDataItem("ZCALLRECORD", item, record);
                        // The caller's item gets the new key even if the insert affected no rows.
                        item.Id = record.Z_PK;
                        if (ret > 0)
                        {
                            this.maxKey = record.Z_PK;
                            // On 12+, a handle and link are added only after the call row is in
                            // place, because the link references its Z_PK.
                            if (this.version.Major >= 12)
                            {
                                AddHandle(record, countryCode);
                            }
                        }
                    }
                    break;
                case DataItemState.Deleted:
                    return DeleteCallItem(item);
            }
            return ret;
        }

        private void AddHandle(ZCALLRECORD record, string countryCode)
        {
            if (this.version.Major >= 12)
            {
                try
                {
                    ZHANDLE handle = new ZHANDLE(record, countryCode);
                    var param = new[] {
                        new SQLiteParameter("@ent", handle.Z_ENT),
                        new SQLiteParameter("@opt", handle.Z_OPT),
                        new SQLiteParameter("@type", handle.ZTYPE),
                        new SQLiteParameter("@address", handle.ZNORMALIZEDVALUE),
                        new SQLiteParameter("@addressvalue", handle.ZVALUE),
                    };
                    if (helper.ExecuteNonQuery(insertHandleSql, param) > 0)
                    {
                        // The new handle's key comes from the connection's last insert rowid, so
                        // nothing may run between the insert and this call.
                        int handleID = (int)helper.GetLastInsertRowId();

                        var param2 = new[]
                        {
                            new SQLiteParameter("@callid", record.Z_PK),
                            new SQLiteParameter("@handleid", handleID),
                        };
                        // Z_MAX for Handle is advanced only when the link row also went in.
                        // Failures are logged and do not undo the call insert.
                        if (helper.ExecuteNonQuery(insertCallHandle, param2) > 0)
                        {
                            UpdateHandleMaxPK(handleID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("AddHandle failed: ", ex);
                }
            }
        }


        /// <summary>
        /// Returns the helper's count for the batch. The 12+ set also empties the handle and link
        /// tables.
        /// </summary>
        public int ClearAll()
        {
            if (this.version.Major >= 12)
                return helper.ExecuteNonQuery(clearAllSqlsiOS12);
            else
                return helper.ExecuteNonQuery(clearAllSqls);
        }

        #endregion
    }
}
