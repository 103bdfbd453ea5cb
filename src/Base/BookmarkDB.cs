/*
 * Wraps a bookmarks SQLite file, opened from a path or a device backup, for reading, editing and
 * clearing bookmarks. Each constructor opens a helper in WAL mode and builds the select query for
 * the device version. It can first check the file, rebuilding it with the full schema and seed
 * folders when it is missing, empty or corrupt. GetItems turns each row into a
 * BaseIOSBookmarkRecord through BookmarkDBItem.Fill, and UpdateItem writes the other way through
 * BookmarksTable, whose special folder titles reverse the ones Fill gives. After a batch of
 * UpdateItem calls, EndUpdate recounts every folder's children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.IO;

namespace ZALRELIN.Device.Base
{
    public class BookmarkDB : IBookmarkDB, IDisposable
    {
        protected string dbPath; //Current database's path
        protected Version version;//Current device version
        /// <summary>
        /// Connection used by every query; CheckCreateDB opens its own short-lived helper instead.
        /// </summary>
        protected ZALRELIN.Common.Data.SqliteHelper helper = null;

        /// <summary>
        /// One row of SelectBookmarksSql; its field names match that query's columns and aliases
        /// (parentid, uid, position), so the query and this class must change together; icon is
        /// only selected from major version 5.
        /// </summary>
        private class BookmarkDBItem
        {
            [System.Reflection.Obfuscation]
            public int id;
            [System.Reflection.Obfuscation]
            public int parentid;
            [System.Reflection.Obfuscation]
            public string uid;
            [System.Reflection.Obfuscation]
            public string title;
            [System.Reflection.Obfuscation]
            public string url;
            [System.Reflection.Obfuscation]
            public int num_children;
            [System.Reflection.Obfuscation]
            public BookmarkType type;
            [System.Reflection.Obfuscation]
            public specialtype special_id;
            [System.Reflection.Obfuscation]
            public int position;
            [System.Reflection.Obfuscation]
            public int editable;
            [System.Reflection.Obfuscation]
            public int deletable;
            [System.Reflection.Obfuscation]
            public bool syncable;
            [System.Reflection.Obfuscation]
            public byte[] icon;
            /// <summary>
            /// Copies the row into a record, then gives each of the three special folders the
            /// BookmarksBar kind and a display title in place of the stored one; any other
            /// special_id, Normal included, keeps its stored title and gets the Normal kind.
            /// BookmarksTable maps these titles back when writing.
            /// </summary>
            public void Fill(BaseIOSBookmarkRecord item)
            {
                item.id = this.id;
                item.parentid = this.parentid;
                item.syncId = this.uid;
                item.childrencount =this.num_children;
                item.title = this.title;
                item.url = this.url;
                item.type = this.type;
                item.position = this.position;
                item.editable = this.editable;
                item.deletable = this.deletable;
                item.syncable = this.syncable;
                item.specialtype = this.special_id;
                item.icon = this.icon;

                switch (special_id)
                {
                    case specialtype.Favorites:
                        {
                            item.kind = BookmarkKind.BookmarksBar;
                            item.title = "Favorites";
                            break;
                        }
                    case specialtype.ReadingList:
                        {
                            item.kind = BookmarkKind.BookmarksBar;
                            item.title = "Reading List";
                            break;
                        }
                    case specialtype.FrequentlyVisitedSites:
                        {
                            item.kind = BookmarkKind.BookmarksBar;
                            item.title = "Frequently Visited Sites";
                            break;
                        }
                    default:
                        {
                            item.kind = BookmarkKind.Normal;
                            break;
                        }
                }

            }
        }
        /// <summary>
        /// Values of the special_id column; 1 and 3 are the seeded bookmarks bar and reading list
        /// rows in CreateDBSqls, and values not listed fall to the default branches of Fill and
        /// BookmarksTable.
        /// </summary>
        public enum specialtype
        {
            Normal = 0,
            Favorites = 1,
            ReadingList = 3,
            FrequentlyVisitedSites = 5
        }
        /// <summary>
        /// Each instance keeps the query that InitSqls built for its own version.
        /// </summary>
        private string SelectBookmarksSql = null;
        /// <summary>
        /// needCheckCreateDB runs CheckCreateDB after the main helper exists; InitSqls must run
        /// before GetItems, because SelectBookmarksSql starts as null.
        /// </summary>
        public BookmarkDB(string dbPath, Version version, bool needCheckCreateDB)
        {
            this.dbPath = dbPath;
            this.version = version;
            this.helper = new ZALRELIN.Common.Data.SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            this.InitSqls(version);
            if (needCheckCreateDB)
            {
                this.CheckCreateDB(dbPath);
            }
        }

        /// <summary>
        /// Same steps as the path constructor, with the file path and version taken from the
        /// backup.
        /// </summary>
        public BookmarkDB(IIOSBackupStorage backupInfo, bool needCheckCreateDB)
        {
            this.dbPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.BookmarkDB);
            this.version = backupInfo.ProductVersion;
            this.helper = new ZALRELIN.Common.Data.SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Wal, SQLiteConnectionFlags.LogCallbackException | SQLiteConnectionFlags.LogModuleException);
            this.InitSqls(version);
            if (needCheckCreateDB)
            {
                CheckCreateDB(dbPath);
            }
        }

        /// <summary>
        /// A missing or zero-length file always needs building. An existing file is probed with a
        /// count on bookmarks, and only a Corrupt result code marks it for rebuilding, after the
        /// probe's helper is disconnected and the file deleted. Other SQLite errors, such as a
        /// missing bookmarks table, are only logged and leave the file as it is.
        /// </summary>
        private void CheckCreateDB(string path)
        {
            FileInfo fi = new FileInfo(path);
            bool needCreateOrFix = (!fi.Exists) || (fi.Length == 0);
            ZALRELIN.Common.Data.SqliteHelper tmpHelper = new ZALRELIN.Common.Data.SqliteHelper(path, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc);
            if (!needCreateOrFix)
            {
                try
                {
                    tmpHelper.ExecuteIntScalar("select count(*) from bookmarks");
                }
                catch (System.Data.SQLite.SQLiteException ex)
                {
                    Common.Loger.WriteLine(string.Format("Open the db {0} error: ", path), ex);
                    if (ex.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        needCreateOrFix = true;
                        tmpHelper.DisConnect();
                        fi.Delete();
                    }
                }
            }
            if (needCreateOrFix)
            {
                try
                {
                    // The directory is created first, since the file cannot be created inside a
                    // missing folder.
                    if (!fi.Directory.Exists)
                    {
                        fi.Directory.Create();
                    }
                    // CreateFile leaves an empty file, then the batch builds tables, indexes,
                    // triggers and the three seed rows; any failure here is logged, not thrown.
                    SQLiteConnection.CreateFile(path);
                    tmpHelper.ExecuteNonQuery(CreateDBSqls);
                }
                catch (Exception ex)
                {
                    Common.Loger.Write(ex);
                }
            }
            // Releases the probe helper; the main helper stays open.
            tmpHelper.Dispose();
        }




        /// <summary>
        /// The finalizer and Dispose() both reach Dispose(bool), and the helper is disposed
        /// whenever it is non-null, whatever disposing is.
        /// </summary>
        ~BookmarkDB()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose(bool disposing)
        {
            if (this.helper != null)
            {
                this.helper.Dispose();
            }
        }
        public void BeginUpdate()
        { }
        /// <summary>
        /// BeginUpdate does nothing; EndUpdate recounts num_children for every folder, so call it
        /// after a batch of inserts, moves or deletes.
        /// </summary>
        public void EndUpdate()
        {
            this.helper.ExecuteNonQuery(UpdateChildrenNumSql);
        }
        /// <summary>
        /// Correlated subquery: for each folder row (type 1), bookmarks.[id] is that outer row's
        /// id, matched against b.parent; rows of any type count. Example: a folder holding two
        /// bookmarks and one subfolder gets 3.
        /// </summary>
        private static string UpdateChildrenNumSql = "update bookmarks set num_children=(select count(id) from bookmarks as b where b.parent=bookmarks.[id]) where [type]=1";
        /// <summary>
        /// Lazy iterator: nothing is queried until enumeration, and a missing file yields no items
        /// instead of an error. Only rows with a parent are read, so the root row (parent null) is
        /// never returned.
        /// </summary>
        public System.Collections.Generic.IEnumerable<BaseIOSBookmarkRecord> GetItems()
        {
            if (Exists)
            {
                var rows = helper.ExecuteDataReader<BookmarkDBItem>(SelectBookmarksSql);
                foreach (var row in rows)
                {
                    BaseIOSBookmarkRecord item = new BaseIOSBookmarkRecord();
                    row.Fill(item);
                    yield return item;
                }
            }
        }
        private int GetMaxPK()
        { 
            return (helper.ExecuteIntScalar("SELECT max(ROWID) FROM bookmarks"));

        }
        /// <summary>
        /// Counts plain bookmarks (type 0) only; folders and the parentless root are left out.
        /// </summary>
        public int GetBookmarksCount()
        {
            return helper.ExecuteIntScalar("select count(*) from bookmarks where type = 0 and parent is not null");

        }
        /// <summary>
        /// Counts only the direct bookmark children (type 0) of the item's id, not subfolders or
        /// deeper descendants, unlike EndUpdate, which counts children of any type.
        /// </summary>
        public int GetChildrensCount(IBookmark item)
        {
            System.Data.SQLite.SQLiteParameter[] parameters = new System.Data.SQLite.SQLiteParameter[]{
                new System.Data.SQLite.SQLiteParameter("@id", item.Id)
            };
            return helper.ExecuteIntScalar("select count(*) from bookmarks where type = 0 and parent=@id",parameters);
        }
        private static string DeleteBookmarsSql = "delete from bookmarks where id = @id";

        /// <summary>
        /// For an ordinary folder, every descendant id from GetAllChildrenIds is deleted one
        /// statement at a time, then the item itself; a BookmarksBar-kind folder loses only its own
        /// row and its children stay. The result sums the affected-row counts, e.g. a folder with
        /// two bookmarks returns 3. The schema's delete triggers also remove matching title words
        /// and ancestor rows.
        /// </summary>
        public int DeletItem(IBookmark item)
        {
            int result = 0;
            if (item.Type == BookmarkType.Folder && item.Kind !=BookmarkKind.BookmarksBar)
            {
                var ids = GetAllChildrenIds(item.Id);
                foreach (var id in ids)
                {
                    System.Data.SQLite.SQLiteParameter[] parameters = new System.Data.SQLite.SQLiteParameter[]{
                        new System.Data.SQLite.SQLiteParameter("@id", id)
                    };
                    result += helper.ExecuteNonQuery(DeleteBookmarsSql, parameters);
                }
            }

            var deleteParameters = new SQLiteParameter[]{
                new SQLiteParameter("@id", item.Id)
            };
            result += helper.ExecuteNonQuery(DeleteBookmarsSql, deleteParameters);

            return result;
        }
        /// <summary>
        /// Row id of the last insert on this helper's connection, narrowed from long to int.
        /// </summary>
        public int GetLastInsertRowId()
        {
            return (int)helper.GetLastInsertRowId();
        }
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object currentObj)
        {
            return this.UpdateTableByDataItem(tableName, dataItem, null, currentObj);
        }

        /// <summary>
        /// The shared helper writes currentObj, compared against originalObj when one is given,
        /// according to the item's state. After a successful insert the new ROWID becomes the
        /// item's Id, so this must run on the same connection that did the insert.
        /// </summary>
        private int UpdateTableByDataItem(string tableName, IRWIntIdKeyDataItem dataItem, object originalObj, object currentObj)
        {
            int result = ZALRELIN.Common.Data.SqliteHelperHelper.UpdateTableByDataItem(helper, tableName, dataItem.ItemState, originalObj, currentObj);
            if (result > 0 && dataItem.ItemState == DataItemState.Added)
            {
                dataItem.Id = GetLastInsertRowId();
            }
            return result;
        }
        /// <summary>
        /// Dispatches on ItemState: Deleted goes to DeletItem, Modified writes the original and
        /// current snapshots, and Added inserts the current one; any other state writes nothing and
        /// returns 0. For folders, ChildrenCount is refreshed from GetChildrensCount before the
        /// current snapshot is built.
        /// </summary>
        public int UpdateItem(BaseIOSBookmark<BaseIOSBookmarkRecord> item)
        {
            int result = 0;
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    {
                        result = DeletItem(item);
                        break;
                    }
                case DataItemState.Modified:
                    {
                        BaseIOSBookmarkRecord originalRecord = item.OriginalRecord;
                        BookmarksTable originalObj = new BookmarksTable(item, originalRecord);
                        if (item.Type == Base.BookmarkType.Folder)
                        {
                            item.ChildrenCount = GetChildrensCount(item);
                        }
                        BaseIOSBookmarkRecord currentRecord = item.Record;
                        BookmarksTable currentObj = new BookmarksTable(item, currentRecord);
                        result = UpdateTableByDataItem("bookmarks", (IRWIntIdKeyDataItem)item, originalObj, currentObj);
                        break;
                    }
                case DataItemState.Added:
                    {
                        if (item.Type == BookmarkType.Folder)
                        {
                            item.ChildrenCount = GetChildrensCount(item);
                        }
                        BaseIOSBookmarkRecord currentRecord = item.Record;
                        BookmarksTable currentObj = new BookmarksTable(item, currentRecord);
                        result = UpdateTableByDataItem("bookmarks", (IRWIntIdKeyDataItem)item, currentObj);
                        break;
                    }
            }
            return result;
        }
        /// <summary>
        /// Three deletes: every title word, every bookmark except the root (id 0) and rows marked
        /// not deletable such as the seeded bookmarks bar and reading list, and every ancestor row.
        /// </summary>
        private static string[] ClearAllSql = new string[] { "DELETE FROM bookmark_title_words", "DELETE FROM bookmarks where id <> 0 and deletable <> 0", "DELETE FROM folder_ancestors" };
        public int ClearAll()
        {
            return helper.ExecuteNonQuery(ClearAllSql);
        }

        /// <summary>
        /// Row written back to bookmarks; each field is named after a bookmarks column in
        /// CreateDBSqls. The constructor copies the record's values and fixes the flags: editable
        /// and deletable 1, not hidden, added 1, not deleted, syncable false, and fetched_icon true
        /// only when an icon is present.
        /// </summary>
        private class BookmarksTable
        {
            [System.Reflection.Obfuscation]
            public int id;
            [System.Reflection.Obfuscation]
            public specialtype special_id;
            [System.Reflection.Obfuscation]
            public int parent;
            [System.Reflection.Obfuscation]
            public int type;
            [System.Reflection.Obfuscation]
            public string title;
            [System.Reflection.Obfuscation]
            public string url;
            [System.Reflection.Obfuscation]
            public int num_children;
            [System.Reflection.Obfuscation]
            public int editable;
            [System.Reflection.Obfuscation]
            public int deletable;
            [System.Reflection.Obfuscation]
            public int hidden;
            [System.Reflection.Obfuscation]
            public int order_index;
            [System.Reflection.Obfuscation]
            public string external_uuid;
            [System.Reflection.Obfuscation]
            public int read;
            [System.Reflection.Obfuscation]
            public int added;
            [System.Reflection.Obfuscation]
            public int deleted;
            [System.Reflection.Obfuscation]
            public int dav_generation;
            [System.Reflection.Obfuscation]
            public int archive_status;
            [System.Reflection.Obfuscation] 
            public int web_filter_status;
            [System.Reflection.Obfuscation]
            public bool syncable;
            [System.Reflection.Obfuscation]
            public int hidden_ancestor_count;
            [System.Reflection.Obfuscation]
            public bool fetched_icon;
            [System.Reflection.Obfuscation]
            public byte[] icon;
            public BookmarksTable(BaseIOSBookmark<BaseIOSBookmarkRecord> item,BaseIOSBookmarkRecord record)
            {
                this.id = record.id;
                this.parent = record.parentid;
                this.external_uuid = record.syncId;
                this.title = record.title;
                this.url = record.url;
                this.type = (int)record.type;
                this.num_children = record.childrencount;
                this.order_index = record.position;
                this.editable = 1;
                this.deletable = 1;
                this.hidden = 0;
                this.added = 1;
                this.deleted = 0;
                this.hidden_ancestor_count = 0;
                this.syncable = false;
                this.icon = record.icon;
                this.fetched_icon = record.icon !=null;
                this.special_id = record.specialtype;
                // Special folders get their stored titles back, the reverse of Fill's display
                // titles: Favorites is written as BookmarksBar, the seeded bar's title, and the
                // reading list and frequently visited folders are also hidden. Any other
                // special_id keeps the record's title.
                switch (special_id)
                {
                    case specialtype.Favorites:
                        {
                            this.title = "BookmarksBar";
                            break;
                        }
                    case specialtype.ReadingList:
                        {
                            this.title = "com.apple.ReadingList";
                            this.hidden = 1;

                            break;
                        }
                    case specialtype.FrequentlyVisitedSites:
                        {
                            this.title = "com.apple.FrequentlyVisitedSites";
                            this.hidden = 1;
                            break;
                        }

                }

            }
        }

        /// <summary>
        /// True when the database file is on disk; GetItems checks it before querying.
        /// </summary>
        public bool Exists
        {
            get { return File.Exists(dbPath); }
        }

        /// <summary>
        /// Depth-first collection of descendants: direct bookmarks, then direct subfolders, then
        /// each subfolder's own descendants. Example: folder 10 holding bookmark 11 and subfolder
        /// 12, which holds bookmark 13, gives [11, 12, 13]. Rows whose type is neither 0 nor 1 are
        /// not collected.
        /// </summary>
        private List<int> GetAllChildrenIds(int folderId)
        {
            List<int> result = new List<int>();
            System.Data.SQLite.SQLiteParameter[] parameters = new System.Data.SQLite.SQLiteParameter[]{
                new System.Data.SQLite.SQLiteParameter("@id", folderId)
            };
            List<int> bookmarks = helper.ExecuteIntList(SelectFolderChildrenBookmarksSql, parameters);
            result.AddRange(bookmarks);
            List<int> folders = helper.ExecuteIntList(SelectFolderChildrenFolderSql, parameters);
            result.AddRange(folders);
            foreach (var id in folders)
            {
                result.AddRange(GetAllChildrenIds(id));
            }
            return result;
        }

        private static string SelectFolderChildrenBookmarksSql = "select id from bookmarks where parent = @id and type = 0";
        private static string SelectFolderChildrenFolderSql = "select id from bookmarks where parent = @id and type = 1";

        /// <summary>
        /// Builds the select for the device version: from major version 5 the icon column is added,
        /// so 4.x reads no icon and 5.0 does. Rows with a null parent (the root) are left out.
        /// </summary>
        private void InitSqls(System.Version version)
        {
            string bookmarks = "select id, special_id, parent as parentid, title, url, num_children, external_uuid as uid, type, order_index as position, editable, deletable";
            if (version.Major >= 5)
            {
                bookmarks = bookmarks + ", icon";
            }
            this.SelectBookmarksSql = bookmarks + " from bookmarks where parent is not null";
        }
        /// <summary>
        /// Batch that CheckCreateDB runs on a new file. It creates the bookmarks table and its
        /// indexes, two delete triggers that clear a bookmark's title words and ancestor rows, and
        /// the title-word, ancestor, generation and sync property tables. It then inserts the root
        /// (id 0), the bookmarks bar (id 1, special 1) and the reading list (id 2, special 3). The
        /// two seed folders are neither editable nor deletable, so ClearAll keeps them.
        /// </summary>
        private static string[] CreateDBSqls = new string[]{
                    "CREATE TABLE bookmarks (id INTEGER PRIMARY KEY,special_id INTEGER DEFAULT 0,parent INTEGER, type INTEGER,title TEXT,url TEXT COLLATE NOCASE,num_children INTEGER DEFAULT 0,editable INTEGER DEFAULT 1,deletable INTEGER DEFAULT 1,hidden INTEGER DEFAULT 0,hidden_ancestor_count INTEGER DEFAULT 0,order_index INTEGER NOT NULL,external_uuid TEXT,read INTEGER DEFAULT NULL,last_modified REAL DEFAULT NULL,server_id TEXT, sync_key TEXT,sync_data BLOB,added INTEGER DEFAULT 1,deleted INTEGER DEFAULT 0,extra_attributes BLOB DEFAULT NULL,local_attributes BLOB DEFAULT NULL,fetched_icon BOOL DEFAULT 0, icon BLOB DEFAULT NULL,dav_generation INTEGER DEFAULT 0,locally_added BOOL DEFAULT 0,archive_status INTEGER DEFAULT 0,syncable BOOL DEFAULT 1,web_filter_status INTEGER DEFAULT 0, modified_attributes UNSIGNED BIG INT DEFAULT 0);",
                    "CREATE INDEX special_id_index ON bookmarks (special_id);",
                    "CREATE INDEX autocomplete_index ON bookmarks (url);",
                    "CREATE INDEX folder_list_index ON bookmarks (parent, type, order_index);",
                    "CREATE INDEX group_index ON bookmarks (parent, order_index);",
                    "CREATE INDEX sync_index ON bookmarks (external_uuid);",
                    "CREATE INDEX server_id_index ON bookmarks(server_id);",
                    "CREATE INDEX dav_generation_index ON bookmarks(dav_generation);",
                    "CREATE TRIGGER fkd_bookmark_title_words_bookmark_id BEFORE DELETE ON bookmarks      FOR EACH ROW BEGIN DELETE FROM bookmark_title_words WHERE bookmark_id = OLD.id;      END;",
                    "CREATE TRIGGER fkd_ancestors_folder_id BEFORE DELETE ON bookmarks FOR EACH ROW BEGIN DELETE FROM folder_ancestors WHERE folder_id = OLD.id; END;",
                    "CREATE TABLE bookmark_title_words (id INTEGER PRIMARY KEY, bookmark_id INTEGER NOT NULL CONSTRAINT fk_bookmark_id REFERENCES bookmarks(id) ON DELETE CASCADE, word TEXT, word_index INTEGER);",
                    "CREATE INDEX title_word_index ON bookmark_title_words(word);",
                    "CREATE INDEX title_bookmark_id_index ON bookmark_title_words(bookmark_id);",
                    "CREATE TABLE folder_ancestors (id INTEGER PRIMARY KEY, folder_id INTEGER NOT NULL CONSTRAINT fk_ancestors_folder_id REFERENCES bookmarks(id) ON DELETE CASCADE, ancestor_id INTEGER NOT NULL);",
                    "CREATE INDEX ancestor_folder_id_index on folder_ancestors(folder_id);",
                    "CREATE INDEX ancestor_ancestor_id_index on folder_ancestors(ancestor_id);",
                    "CREATE TABLE generations (generation INTEGER NOT NULL);",
                    "CREATE TABLE sync_properties (key TEXT NOT NULL, value TEXT NOT NULL);",
                    "CREATE INDEX sync_properties_key_index ON sync_properties (key);",
                    //root
                    "INSERT INTO bookmarks(id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid) VALUES(0, 0, null, 1, 'Root', null, 2, 1, 1, 0, 'Root')",
                    //Bookmark bar
                    "INSERT INTO bookmarks(id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid) VALUES(1, 1, 0, 1, 'BookmarksBar', '', 0, 0, 0, 0, '79E80367-2E7F-414E-9189-7A0972762551')",
                    //Reading List
                    "INSERT INTO bookmarks(id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid) VALUES(2, 3, 0, 1, 'com.apple.ReadingList', '', 0, 0, 0, 1, '1DDA1D69-C9AB-4117-AB31-489591C67BF6')"
    };
    }
}
