using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    public class NotesDB8 : NotesDB, INotesDB, IDisposable
    {
        /// <summary>
        /// This schema is only applied when the store file is missing, empty or corrupt. Indexes on
        /// the owner and store columns support the body join and per-store lookups.
        /// </summary>
        private static readonly string[] createDBSqls = new string[]
        {
            "CREATE TABLE ZACCOUNT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTYPE INTEGER, ZDEFAULTSTORE INTEGER, ZACCOUNTIDENTIFIER VARCHAR, ZCONSTRAINTSPATH VARCHAR, ZNAME VARCHAR )",
            "CREATE INDEX ZACCOUNT_ZDEFAULTSTORE_INDEX ON ZACCOUNT (ZDEFAULTSTORE)",
            "CREATE TABLE ZNEXTID ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCOUNTER INTEGER )",
            "CREATE TABLE ZNOTE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCONTAINSCJK INTEGER, ZCONTENTTYPE INTEGER, ZDELETEDFLAG INTEGER, ZEXTERNALFLAGS INTEGER, ZEXTERNALSEQUENCENUMBER INTEGER, ZEXTERNALSERVERINTID INTEGER, ZINTEGERID INTEGER, ZISBOOKKEEPINGENTRY INTEGER, ZBODY INTEGER, ZSTORE INTEGER, ZCREATIONDATE TIMESTAMP, ZMODIFICATIONDATE TIMESTAMP, ZAUTHOR VARCHAR, ZGUID VARCHAR, ZSERVERID VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR )",
            "CREATE INDEX ZNOTE_ZINTEGERID_INDEX ON ZNOTE (ZINTEGERID)",
            "CREATE INDEX ZNOTE_ZBODY_INDEX ON ZNOTE (ZBODY)",
            "CREATE INDEX ZNOTE_ZSTORE_INDEX ON ZNOTE (ZSTORE)",
            "CREATE TABLE ZNOTEATTACHMENT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCONTENTID VARCHAR, ZFILENAME VARCHAR, ZMIMETYPE VARCHAR )",
            "CREATE INDEX ZNOTEATTACHMENT_ZNOTE_INDEX ON ZNOTEATTACHMENT (ZNOTE)",
            "CREATE TABLE ZNOTEBODY ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZOWNER INTEGER, ZCONTENT VARCHAR, ZEXTERNALCONTENTREF VARCHAR, ZEXTERNALREPRESENTATION BLOB )",
            "CREATE INDEX ZNOTEBODY_ZOWNER_INDEX ON ZNOTEBODY (ZOWNER)",
            "CREATE TABLE ZNOTECHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZSTORE INTEGER, ZNOTEINTEGERIDS BLOB, ZNOTESERVERIDS BLOB, ZNOTESERVERINTIDS BLOB )",
            "CREATE INDEX ZNOTECHANGE_ZSTORE_INDEX ON ZNOTECHANGE (ZSTORE)",
            "CREATE TABLE ZPROPERTY ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZPROPERTYKEY VARCHAR, ZPROPERTYVALUE BLOB )",
            "CREATE TABLE ZSTORE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZACCOUNT INTEGER, ZEXTERNALIDENTIFIER VARCHAR, ZNAME VARCHAR, ZSYNCANCHOR VARCHAR )",
            "CREATE INDEX ZSTORE_ZACCOUNT_INDEX ON ZSTORE (ZACCOUNT)",
            "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB)",
            "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER)"
        };

        public NotesDB8(string dbPath, Version version, bool needCheckCreateDB)
            : base(dbPath, version)
        {
            if (needCheckCreateDB)
            {
                this.CheckCreateDB();
            }
        }

        /// <summary>
        /// The store is looked up inside the backup by this fixed key, and the backup's product
        /// version is passed through to the base class.
        /// </summary>
        public NotesDB8(IIOSBackupStorage backupInfo, bool needCheckCreateDB)
            : this(backupInfo.GetBackupFilePath(IOSBackupFileIds.NotesDB), backupInfo.ProductVersion, needCheckCreateDB)
        {
        }

        private void CheckCreateDB()
        {
            FileInfo fileInfo = new FileInfo(this.dbPath);
            // A missing or zero-length file counts as needing a fresh schema. Only an existing,
            // non-empty file is probed.
            bool needCreate = !fileInfo.Exists || fileInfo.Length == 0L;
            if (!needCreate && this.helper.Connection.State != ConnectionState.Open)
            {
                try
                {
                    // Reading ZNOTE probes whether the file opens as a usable database. Only a
                    // Corrupt result code marks it for re-creation; other SQLite errors are logged
                    // and the file is left as it is.
                    this.helper.ExecuteIntScalar("select * from ZNOTE", new SQLiteParameter[0]);
                }
                catch (SQLiteException ex)
                {
                    Loger.WriteLine(string.Format("Open the db {0} error: ", this.dbPath), ex);
                    if (ex.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        needCreate = true;
                        // Disconnecting first releases the handle on the file, so the delete that
                        // follows can succeed.
                        this.helper.DisConnect();
                        fileInfo.Delete();
                    }
                }
            }
            if (needCreate)
            {
                try
                {
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }
                    // CreateFile writes an empty database, and the full schema is then applied in
                    // one batch. Any failure here is logged and swallowed, so the constructor
                    // never throws from this step.
                    SQLiteConnection.CreateFile(this.dbPath);
                    this.helper.ExecuteNonQuery(NotesDB8.createDBSqls, new SQLiteParameter[0]);
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
            }
        }

        /// <summary>
        /// This store exposes a single fixed folder, id 1, and GetItems lists every note whatever
        /// folder is passed.
        /// </summary>
        public IEnumerable<BaseIOSNoteFolderRecord> GetFolders()
        {
            BaseIOSNoteFolderRecord folder = new BaseIOSNoteFolderRecord();
            folder.id = 1;
            folder.title = "Notes";
            folder.syncid = string.Empty;
            folder.category = MediaFolderCategory.Notes;
            yield return folder;
        }

        public IEnumerable<BaseNoteRecord> GetItems(INoteFolder folder)
        {
            // When the store does not exist, the sequence is empty rather than null.
            if (!this.Exists)
            {
                yield break;
            }
            // Notes are returned newest-modified first, in the order set by the query.
            foreach (NotesDB8.NoteDBItem dbItem in this.helper.ExecuteDataReader<NotesDB8.NoteDBItem>(NotesDB8.NoteSql.GetNotes, new SQLiteParameter[0]))
            {
                BaseNoteRecord record = new BaseNoteRecord();
                dbItem.Fill(record);
                yield return record;
            }
        }

        public IEnumerable<BaseIOSNoteAttachmentRecord> GetAttachments(INoteItem item)
        {
            return null;
        }

        public IEnumerable<BaseIOSNoteAttachmentThumbnailRecord> GetThumbnails(BaseIOSNoteAttachmentRecord item)
        {
            return null;
        }

        /// <summary>
        /// The note row and its body rows are removed by the same id. The return value is the sum
        /// of rows affected by both deletes, so one note with one body yields 2.
        /// </summary>
        public int DeleteCallItem(INoteItem noteItem)
        {
            int num = 0;
            SQLiteParameter[] parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", noteItem.Id)
            };
            num += this.helper.ExecuteNonQuery(NotesDB8.NoteSql.DeleteNote, parameters);
            // Bodies are matched on ZOWNER, the owning note's primary key, not on the body's own
            // key.
            return num + this.helper.ExecuteNonQuery(NotesDB8.NoteSql.DeleteNoteBody, parameters);
        }

        public int GetLastInsertRowId()
        {
            // The 64-bit row id is narrowed to int.
            return (int)this.helper.GetLastInsertRowId();
        }

        public int GetMaxPK()
        {
            // An empty table makes max() return NULL, and the result is then whatever
            // ExecuteIntScalar yields for a null scalar.
            return this.helper.ExecuteIntScalar("SELECT max(ROWID) FROM ZNOTE", new SQLiteParameter[0]);
        }

        public int GetNotesCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) from ZNOTE", new SQLiteParameter[0]);
        }

        public int GetNotesAttachmentsCount()
        {
            return 0;
        }

        public int UpdateAttachment(BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord> attachment)
        {
            return 0;
        }

        public int UpdateItem(INoteItem item)
        {
            return 0;
        }

        public int UpdateFolder(INoteFolder folder)
        {
            return 0;
        }

        /// <summary>
        /// Notes, bodies and change records are all cleared. Only the delete counts are summed; the
        /// Z_PRIMARYKEY updates do not add to the result.
        /// </summary>
        public int ClearAll()
        {
            int num = 0;
            num += this.helper.ExecuteNonQuery(NotesDB8.NoteSql.ClearNotes);
            num += this.helper.ExecuteNonQuery(NotesDB8.NoteSql.ClearNoteBodies);
            num += this.helper.ExecuteNonQuery(NotesDB8.NoteSql.ClearNoteChanges);
            SQLiteParameter[] parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@max", (object)0)
            };
            // Z_PRIMARYKEY keeps the highest key handed out per entity, by name, so "Note" and
            // "NoteBody" are reset separately.
            this.helper.ExecuteNonQuery(NotesDB8.NoteSql.UpdateId_PrimaryKey, parameters);
            this.helper.ExecuteNonQuery(NotesDB8.NoteSql.UpdateBodyId_PrimaryKey, parameters);
            return num;
        }

        public void Commit()
        {
        }

        private static class NoteSql
        {
            /// <summary>
            /// ZCREATIONDATE and ZMODIFICATIONDATE hold seconds since 2001-01-01 UTC; adding
            /// 978307200, the seconds from 1970-01-01 to 2001-01-01, lets SQLite read them as Unix
            /// time. For example, a stored 0 becomes 1970-01-01 + 978307200 s = 2001-01-01 00:00
            /// UTC, then shifted to local time. The LEFT JOIN keeps notes that have no body row,
            /// and their content comes back null.
            /// </summary>
            public static string GetNotes = "SELECT a.Z_PK as id, b.Z_PK as bodyId, a.ZDELETEDFLAG as isDelete, a.ZSTORE as store, DATETIME(a.ZCREATIONDATE + 978307200, \"unixepoch\", \"localtime\") as creatTime, DATETIME(a.ZMODIFICATIONDATE + 978307200, \"unixepoch\", \"localtime\") as modifyTime, a.ZAUTHOR as author, a.ZSUMMARY as summary, a.ZTITLE as title, b.ZCONTENT as content FROM ZNOTE a LEFT JOIN ZNOTEBODY b ON a.Z_PK = b.ZOWNER  ORDER BY a.ZMODIFICATIONDATE DESC";

            public static string DeleteNote = "DELETE FROM ZNOTE WHERE Z_PK = @id";

            public static string DeleteNoteBody = "DELETE FROM ZNOTEBODY WHERE ZOWNER = @id";

            public static string ClearNotes = "DELETE FROM ZNOTE";

            public static string ClearNoteBodies = "DELETE FROM ZNOTEBODY";

            public static string ClearNoteChanges = "DELETE FROM ZNOTECHANGE";

            public static string UpdateId_PrimaryKey = "UPDATE Z_PRIMARYKEY SET Z_MAX = @max WHERE Z_NAME = \"Note\"";

            public static string UpdateBodyId_PrimaryKey = "UPDATE Z_PRIMARYKEY SET Z_MAX = @max WHERE Z_NAME = \"NoteBody\"";
        }

        private class NoteDBItem
        {
            /// <summary>
            /// Fields are filled by name from the query's column aliases, so each name must match
            /// its alias in GetNotes.
            /// </summary>
            [Obfuscation]
            public int id;

            [Obfuscation]
            public int bodyId;

            [Obfuscation]
            public int isDelete;

            [Obfuscation]
            public int store;

            [Obfuscation]
            public DateTime creatTime;

            [Obfuscation]
            public DateTime modifyTime;

            [Obfuscation]
            public string author;

            [Obfuscation]
            public string summary;

            [Obfuscation]
            public string title;

            [Obfuscation]
            public string content;

            /// <summary>
            /// The note keeps the raw body text. When the body is empty and a title exists, the
            /// title is used as the content instead.
            /// </summary>
            public void Fill(BaseNoteRecord item)
            {
                item.id = this.id;
                item.addedTime = this.creatTime;
                item.modifiedTime = this.modifyTime;
                item.author = this.author;
                item.summary = this.summary;
                item.title = this.title;
                // Notes in this store are always reported as unencrypted.
                item.encryption = false;
                item.content = this.content;
                NoteHelper.CutHTMLLables(ref this.content);
                if (string.IsNullOrEmpty(this.content) && !string.IsNullOrEmpty(item.title))
                {
                    item.content = item.title;
                }
            }
        }
    }
}
