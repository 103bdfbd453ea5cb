/*
 * Reads and writes a notes SQLite store taken from a device backup, handling the table layouts of
 * several system major versions. On the read side, GetFolders walks the account rows and the
 * folders each one owns and caches them in foldersById. GetItems builds a version-specific query
 * for a folder's notes, and NoteDB9Item unpacks each compressed body blob into plain text.
 * GetAttachments and GetThumbnails turn attachment rows into records. On the write side,
 * UpdateFolder and UpdateItem dispatch on ItemState; inserts take keys from maxima read out of the
 * tables, write paired ZICCLOUDSTATE and ZICCLOUDSYNCINGOBJECT rows, then store the new maxima in
 * Z_PRIMARYKEY. The constructor optionally creates an empty store and then loads the entity
 * numbers those rows need.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using ZALRELIN.Common;

using System.IO.Compression;

using System.IO;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Every query and insert picks its SQL at call time from this.version, so one instance is
    /// bound to one store file of one system version, and the add paths depend on the entity
    /// numbers and key maxima cached in the fields below.
    /// </summary>
    public class NotesDB9 : NotesDB, INotesDB
    {
        /// <summary>
        /// Z_ENT numbers looked up by entity name in Z_PRIMARYKEY. Zero means not loaded yet.
        /// InitFolderKeys tests only accountFolderKey for zero before loading every one of these
        /// fields together.
        /// </summary>
        private int accountFolderKey = 0;
        private int userFolderKey = 0;
        private int  noteKey = 0;
        /// <summary>
        /// Z_SUPER of the ICNote row, written as Z_OPT of each new note's ZICCLOUDSTATE row.
        /// </summary>
        private int noteOpt = 0;

        /// <summary>
        /// Loaded together with the other entity numbers; media, attachment and preview-image rows
        /// each have their own Z_ENT and Z_SUPER values, which differ between store versions.
        /// </summary>
        private int mediaKey = 0;
        private int mediaOpt = 0;
        private int attachmentKey = 0;
        private int thumbKey = 0;
        private int thumbOpt = 0;
        /// <summary>
        /// Z_ENT of ICNoteData, bound as Z_ENT of each new ZICNOTEDATA body row.
        /// </summary>
        private int noteDataKey = 0;
        /// <summary>
        /// Z_PK of the row whose identifier is DefaultFolder-LocalAccount, read once with the
        /// entity numbers.
        /// </summary>
        private int localFolderid = 0;
        
        /// <summary>
        /// Highest Z_PK seen in ZICCLOUDSTATE, ZICCLOUDSYNCINGOBJECT and ZICNOTEDATA. InitMaxId
        /// reloads them, each add path bumps them to get fresh keys, and the final values are
        /// written back to Z_MAX, so they are only meaningful between an InitMaxId call and the end
        /// of that add.
        /// </summary>
        private int maxCloud = 0;
        private int maxObject = 0;
        private int maxNoteData = 0;

        /// <summary>
        /// Set once AddLocalRootFolder has run through this instance, so later adds skip the
        /// local-account count query.
        /// </summary>
        private bool bRootFolder = false;
        /// <summary>
        /// Makes the unhide update in ShowHiddenFolder run at most once per instance.
        /// </summary>
        private bool bShowHidden = false;

        /// <summary>
        /// Folder records keyed by Z_PK. GetFolders clears and refills it, InitDicFolders fills it
        /// only while it is empty, and IsExistFolder adds folders it has not seen; the first record
        /// stored for an id is kept.
        /// </summary>
        private Dictionary<int, BaseIOSNoteFolderRecord> foldersById = null;
        /// <summary>
        /// CheckCreateDB has to run before InitFolderKeys, because the entity lookups read
        /// Z_PRIMARYKEY, and a freshly created file only gets those rows from the base-data
        /// inserts.
        /// </summary>
        public NotesDB9(string dbPath, Version version, bool needCheckCreateDB)
            : base(dbPath, version)
        {
            // When the flag is false the file is used as found, even if it is missing or empty;
            // the key lookups then run against whatever the helper opens.
            if(needCheckCreateDB)
            {
                this.CheckCreateDB(needCheckCreateDB);
            }
            this.InitFolderKeys();
            // The folder cache starts empty; InitDicFolders and GetFolders fill it on first use.
            this.foldersById = new Dictionary<int, BaseIOSNoteFolderRecord>();
        }

        /// <summary>
        /// Resolves the notes store path inside the backup by its file id and takes the system
        /// version from the backup's ProductVersion.
        /// </summary>
        public NotesDB9(IIOSBackupStorage backupInfo, bool needCheckCreateDB)
            : this(backupInfo.GetBackupFilePath(IOSBackupFileIds.Notes9DB), backupInfo.ProductVersion, needCheckCreateDB)
        {

        }

        /// <summary>
        /// Decides whether the store must be rebuilt: a missing or zero-length file, or a probe
        /// query that fails with a corruption code. It rebuilds only when the caller's flag also
        /// asks for it, then writes the version's schema and its Z_PRIMARYKEY seed rows.
        /// </summary>
        private void CheckCreateDB(bool needCreate)
        {
            FileInfo dbFile = new FileInfo(this.dbPath);
            // A file that exists but has no bytes counts as missing, so an empty placeholder gets
            // a full schema instead of failing on its first query.
            bool bcreate = !dbFile.Exists || dbFile.Length == 0;

            // The probe runs only on a file that has content and a connection that is not already
            // open; any query against ZICCLOUDSYNCINGOBJECT makes SQLite read the file and report
            // damage.
            if (!bcreate && this.helper.Connection.State != System.Data.ConnectionState.Open)
            {
                try
                {
                    this.helper.ExecuteIntScalar("select MAX(Z_PK) as maxnote from ZICCLOUDSYNCINGOBJECT");
                }
                catch (System.Data.SQLite.SQLiteException ex)
                {
                    // Every SQLite failure of the probe is logged, but only a corruption result
                    // code leads to recreating the file; other errors leave the file as it is.
                    Loger.WriteLine(string.Format("Open the db {0} error: ", this.dbPath), ex);
                    if (ex.ResultCode == SQLiteErrorCode.Corrupt)
                    {
                        needCreate = true;
                        // The connection is dropped before the delete, so the file is not held
                        // open while it is removed and then replaced.
                        this.helper.DisConnect();
                        dbFile.Delete();
                        bcreate = true;
                    }
                }
            }

            // needCreate was forced to true above for a corrupt file; otherwise it is the caller's
            // flag. Example: an existing healthy store gives bcreate false and nothing is written.
            if (needCreate && bcreate)
            {
                try
                {
                    if (!dbFile.Directory.Exists)
                    {
                        dbFile.Directory.Create();
                    }
                    // CreateFile leaves an empty database at the path; the statements below then
                    // lay down the tables.
                    SQLiteConnection.CreateFile(this.dbPath);
                    // Schema choice by major version: 15 and up use create15DBSqls, 14 uses
                    // create14, 13 uses create13, 11 and 12 use create11, and anything lower uses
                    // create10. Example: version 12.4 gets create11DBSqls.
                    if (this.version.Major >= 15)
                    {
                        this.helper.ExecuteNonQuery(create15DBSqls);
                    }
                    else if (this.version.Major >= 14)
                    {
                        this.helper.ExecuteNonQuery(create14DBSqls);
                    }
                    else if (this.version.Major >= 13)
                    {
                        this.helper.ExecuteNonQuery(create13DBSqls);
                    }
                    else if (this.version.Major >= 11)
                    {
                        this.helper.ExecuteNonQuery(create11DBSqls);
                    }
                    else
                    {
                        this.helper.ExecuteNonQuery(create10DBSqls);
                    }


                    // Seed rows for Z_PRIMARYKEY follow the same split but with fewer sets: 15 and
                    // up, then 13 and 14, then everything below 13. Stores below 11 also get the
                    // extra ICNoteChange entity row. Example: version 10.3 runs
                    // createDBBaseDataSqls and then createDB10BaseDataSqls.
                    if (this.version.Major >= 15)
                    {
                        this.helper.ExecuteNonQuery(createDB15BaseDataSqls);
                    }
                    else if (this.version.Major >= 13)
                    {
                        this.helper.ExecuteNonQuery(createDB13BaseDataSqls);
                    }
                    else
                    {
                        this.helper.ExecuteNonQuery(createDBBaseDataSqls);
                        if (this.version.Major < 11)
                        {
                            this.helper.ExecuteNonQuery(createDB10BaseDataSqls);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building the schema is logged and swallowed; the
                    // constructor still goes on to InitFolderKeys against whatever was written.
                    Loger.Write(ex);
                }

            }
        }

        /// <summary>
        /// Reads MAX(Z_PK) from the three tables that receive new rows. Each add path calls this
        /// first, so new keys continue from the store's current contents rather than from stale
        /// field values.
        /// </summary>
        private void InitMaxId()
        {
            this.maxCloud = this.helper.ExecuteIntScalar(NoteSql.GetCloudStateMax);
            this.maxObject = this.helper.ExecuteIntScalar(NoteSql.GetCloudObjectMax);
            this.maxNoteData = this.helper.ExecuteIntScalar(NoteSql.GetNoteDataMax);
        }

        /// <summary>
        /// Loads every entity number in one pass, guarded only by accountFolderKey being zero. If
        /// the ICAccount lookup itself yields zero, the whole set is queried again on the next
        /// call.
        /// </summary>
        private void InitFolderKeys()
        {
            if (this.accountFolderKey == 0)
            {
                // Example on a store seeded by createDB15BaseDataSqls: ICAccount gives 13,
                // ICFolder 14, ICNote 11 and ICNoteData 17. On a store seeded by
                // createDBBaseDataSqls the same names give 10, 11, 8 and 15.
                this.accountFolderKey = this.helper.ExecuteIntScalar(NoteSql.GetAccountFolderKey);
                this.userFolderKey = helper.ExecuteIntScalar(NoteSql.GetUserFolderKey);
                this.noteKey = helper.ExecuteIntScalar(NoteSql.GetNoteKey);
                // Z_SUPER, not Z_ENT, of the ICNote row; with the 15 seed data it is 2, the
                // ICCloudSyncingObject entity.
                this.noteOpt = helper.ExecuteIntScalar(NoteSql.GetNoteTypeOpt);

                this.attachmentKey = helper.ExecuteIntScalar(NoteSql.GetAttachmentKey);
                this.thumbKey = helper.ExecuteIntScalar(NoteSql.GetAttachmentImageKey);
                this.thumbOpt = helper.ExecuteIntScalar(NoteSql.GetAttachmentImageOpt);

                this.mediaKey = helper.ExecuteIntScalar(NoteSql.GetAttachmentMediaKey);
                this.mediaOpt = helper.ExecuteIntScalar(NoteSql.GetAttachmentMediaOpt);

                this.noteDataKey = helper.ExecuteIntScalar(NoteSql.GetNoteDataKey);

                // Z_PK of the default local folder row; zero or whatever the helper returns when
                // no such row exists.
                this.localFolderid = helper.ExecuteIntScalar(NoteSql.GetLocalFolderId);
            }

        }

        /// <summary>
        /// Highest ROWID in ZICCLOUDSYNCINGOBJECT. An empty table, or any non-positive result, is
        /// reported as 4 instead.
        /// </summary>
        public int GetMaxPK()
        {
            string sql = "SELECT max(ROWID) FROM ZICCLOUDSYNCINGOBJECT";
            int rowid = this.helper.ExecuteIntScalar(sql);
            if (rowid <= 0)
            {
                rowid = 4;
            }
            return rowid;
        }
        /// <summary>
        /// Counts body rows in ZICNOTEDATA, not note rows, so a note marked for deletion still
        /// counts for as long as its body row remains.
        /// </summary>
        public int GetNotesCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) from ZICNOTEDATA");
        }

        /// <summary>
        /// Any row with a type UTI counts, so a gallery parent and each of its child attachments
        /// are all included.
        /// </summary>
        public int GetNotesAttachmentsCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) FROM ZICCLOUDSYNCINGOBJECT WHERE ZTYPEUTI is not null");
        }

        /// <summary>
        /// Row shape for the folder queries; the field names match the column aliases those queries
        /// select, and Fill copies a row into a folder record.
        /// </summary>
        private class FolderItem
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public int parentid;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public string syncid;
            [Obfuscation]
            public NoteFolderType foldertype;
            [Obfuscation]
            public bool isdelete;
            /// <summary>
            /// Sets category and kind from foldertype; user folders get only a Real kind here, and
            /// GetFolders later gives them their root's category.
            /// </summary>
            public void Fill(BaseIOSNoteFolderRecord record)
            {
                record.isdelete = isdelete;
                record.id = this.id;
                // Account rows can name themselves as owner, as AddLocalRootFolder writes them;
                // copying that self-reference would make the folder its own parent, so the
                // record's parentid is left as it was.
                if(this.parentid != this.id)
                {
                    record.parentid = this.parentid;
                }
                record.title = this.title;
                record.syncid = this.syncid;
                // The root queries fill foldertype from ZINCLOUD before 15 and from ZFOLDERTYPE
                // from 15 on, so 0 maps to Local and 1 to iCloud. Values outside the enum leave
                // category and kind untouched.
                switch (this.foldertype)
                {
                    case NoteFolderType.Local:
                        record.category = MediaFolderCategory.ContainerRootNotesLocal;
                        record.kind = MediaFolderKind.Dynamic;
                        break;
                    case NoteFolderType.iCloud:
                        record.kind = MediaFolderKind.Dynamic;
                        record.category = MediaFolderCategory.ContainerRootNotesIcloud;
                        break;
                    // Both user-folder values fall through to the same branch: a concrete folder
                    // with no category of its own.
                    case NoteFolderType.UseriCloud:
                    case NoteFolderType.UserLocal:
                        record.kind = MediaFolderKind.Real;
                        break;
                }
            }
        }
        /// <summary>
        /// Declaration order fixes the values 0 to 3, which is what lets the integer columns read
        /// by the folder queries map straight onto these members.
        /// </summary>
        public enum NoteFolderType
        {
            Local,
            iCloud,
            UserLocal,
            UseriCloud
        }
        /// <summary>
        /// Iterator, so nothing is queried until enumeration. The query returns only a note's
        /// top-level attachments, those with no parent attachment. A gallery is never yielded
        /// itself; its children are read with a second query, ordered by media row, and yielded in
        /// its place. Other attachments are yielded directly, in the order the first query returns
        /// them.
        /// </summary>
        public IEnumerable<BaseIOSNoteAttachmentRecord> GetAttachments(INoteItem item)
        {
            if(this.Exists)
            {
                foreach (AttachmentItem tmpitem in this.helper.ExecuteDataReader<AttachmentItem>(NoteSql.GetiOS9NoteAttachment, new SQLiteParameter("@noteid", item.Id)))
                {
                    // Ordinal comparison against the gallery type UTI; a null utitype does not
                    // match and goes to the else branch.
                    if (string.Equals(tmpitem.utitype, "com.apple.notes.gallery"))
                    {
                        foreach (AttachmentItem subitem  in this.helper.ExecuteDataReader<AttachmentItem>(NoteSql.GetiOS9NoteGalleryChildAttachment, new SQLiteParameter("@parentid", tmpitem.id)))
                        {
                            BaseIOSNoteAttachmentRecord record = new BaseIOSNoteAttachmentRecord();
                            subitem.Fill(record);
                            yield return record;
                        }
                    }
                    else
                    {
                        BaseIOSNoteAttachmentRecord record = new BaseIOSNoteAttachmentRecord();
                        tmpitem.Fill(record);
                        yield return record;
                    }
                }
            }
        }
        /// <summary>
        /// Row shape for the note queries. Fill turns a row into a BaseNoteRecord, and the private
        /// helpers below unpack the compressed ZDATA body into text.
        /// </summary>
        private class NoteDB9Item
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public int bodyId;
            [Obfuscation]
            public int deletion;
            [Obfuscation]
            public DateTime creatTime;
            [Obfuscation]
            public DateTime modifyTime;
            [Obfuscation]
            public string syncid;
            [Obfuscation]
            public string summary;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public string snippet;
            [Obfuscation]
            public string tiptext;
            [Obfuscation]
            public int store;
            [Obfuscation]
            public int operationid;
            [Obfuscation]
            public int isiCloud;
            [Obfuscation]
            public byte[] gzipcontent;
            [Obfuscation]
            public int isEncry;
            /// <summary>
            /// Order matters. The decoded body is set first, then replaced by the title for a
            /// locked note, or stripped of HTML tags and backed by the title when it ends up empty.
            /// Any alternate text is put in front last.
            /// </summary>
            public void Fill(BaseNoteRecord item, bool isiOS93)
            {
                item.id = this.id;
                item.syncId = this.syncid;
                item.addedTime = this.creatTime;
                item.modifiedTime = this.modifyTime;
                item.title = this.title;
                item.encryption = false;
                item.summary = this.summary;
                item.snippet = this.snippet;
                // Any positive deletion mark makes the record a recovered note; GetItems later
                // drops such notes when they carry no text at all.
                item.IsRecovered = this.deletion > 0;

                // Decoding never throws; a missing or unreadable blob comes back as an empty
                // string and falls through to the title fallback below.
                item.content = this.DecodeContent(this.gzipcontent);

                if (isiOS93)
                {
                    // isEncry is consulted only when the caller passes the 9.3 flag, and only the
                    // value 1 counts as locked; every other value leaves encryption false.
                    item.encryption = this.isEncry == 1;
                }

                if(item.encryption)
                {
                   // A locked note exposes only its title as content, so the decoded body never
                   // reaches the record.
                   item.content = item.title;
                }
                else
                {
                    // CutHTMLLables edits the string in place through ref. The title fallback runs
                    // after it, so a body made only of tags also falls back to the title.
                    NotesDB.NoteHelper.CutHTMLLables(ref item.content);
                    if (string.IsNullOrEmpty(item.content) && !string.IsNullOrEmpty(item.title))
                    {
                        item.content = item.title;
                    }
                }
                if(!string.IsNullOrEmpty(this.tiptext))
                {
                    // tiptext is only selected by the 15 field list; with it the content reads as
                    // the alternate text, a space, then the body. Example: "chart" and "Q3 plan"
                    // give "chart Q3 plan".
                    item.content = this.tiptext + " " + item.content;
                }

            }

            /// <summary>
            /// Pipeline: GetZipContent inflates the blob, then ReadContentText pulls the text field
            /// out of the inflated bytes. Any exception on the way, from short input, a bad stream
            /// or an index past the end, is logged and becomes an empty string.
            /// </summary>
            private string DecodeContent(byte[] gzipcontent)
            {
                string content = string.Empty;
                try
                {
                    if (gzipcontent != null)
                    {
                        byte[] desccontent = this.GetZipContent(gzipcontent);
                        if (desccontent != null)
                        {
                            content = this.ReadContentText(desccontent);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("DecodeContent failed: " + ex.Message, LogLevel.Error);
                    content = string.Empty;
                }

                return content;
            }


            /// <summary>
            /// Copies exactly contentlen bytes from the start index and decodes them as UTF-8. A
            /// length of zero or less gives an empty string. A length that runs past the end of the
            /// data makes Array.Copy throw, which DecodeContent turns into an empty body.
            /// </summary>
            private string ReadContentText(byte[] bycontent)
            {
                string content = string.Empty;
                int startindex = 0;
                // startindex is the out value from GetContentLen; it is -1 only together with a
                // length of -1, which the test below rejects before the copy uses it.
                int contentlen = this.GetContentLen(bycontent, out startindex);
                if (contentlen > 0)
                {
                    byte[] bytes = new byte[contentlen];
                    Array.Copy(bycontent, startindex, bytes, 0, contentlen);
                    // Encoding.UTF8 replaces invalid byte sequences with U+FFFD instead of
                    // throwing, so a length that lands inside a multi-byte character still gives a
                    // string.
                    content = System.Text.Encoding.UTF8.GetString(bytes);
                }
                else
                {
                    content = string.Empty;
                }
                return content;
            }

            /// <summary>
            /// 0x1f 0x8b begins a gzip stream and 0x08 marks deflate, so such data goes to the gzip
            /// reader and anything else to DeZipCompress. Input shorter than three bytes throws
            /// here, and DecodeContent returns an empty body for it.
            /// </summary>
            private byte[] GetZipContent(byte[] input)
            {
                byte[] desccontent = null;
                if (input[0] == 0x1f && input[1] == 0x8b && input[2] == 0x08)
                {
                    // Gzip data goes to DeGZipCompress; all other data is passed to DeZipCompress
                    // and decoded there.
                    desccontent = ZipHelper.DeGZipCompress(input);
                }
                else
                {
                    desccontent = ZipHelper.DeZipCompress(input);
                }
                return desccontent;
            }

            /// <summary>
            /// Combines two length bytes: nsign is the later byte, below 128, and addnum the
            /// earlier one. The two branches amount to (addnum - 128) + nsign * 128. Example: nsign
            /// 2 and addnum 200 gives 1 * 256 + 72 = 328; nsign 3 and addnum 200 gives 256 + 200 =
            /// 456, which equals 72 + 384.
            /// </summary>
            private int GetNoteLength(int nsign, int addnum)
            {
                int len = 0;

                int noddNum = nsign % 2;
                int addLoopCount = nsign / 2;
                if (noddNum > 0)
                {
                    len = addLoopCount * 256 + addnum;
                }
                else
                {
                    len = addLoopCount * 256 + (addnum - 128);
                }

                return len;
            }

            /// <summary>
            /// 计算且验证第三字节之后的数据；
            /// </summary>
            private int GetNoteLength(byte[] bylen)
            {
                int contentlen = 0;

                if (bylen != null)
                {
                    //>2 即是判断长度大于256，实际长度要根据以后字节确定
                    if (bylen.Length > 2)
                    {
                        // The bytes after the first two are turned into one number by
                        // BitConverterHelper and used as addnum in a second pass of the pair
                        // formula, with the first pair's result as nsign.
                        int morelen = (int)BitConverterHelper.ToUInt32(bylen, 2, bylen.Length - 2);
                        int totalLen = this.GetNoteLength(bylen[0], bylen[1]);
                        contentlen = this.GetNoteLength(totalLen, morelen);
                    }
                    //>1 即是长度 <=256;
                    else if (bylen.Length > 1)
                    {
                        contentlen = GetNoteLength(bylen[0], bylen[1]);
                    }
                    else
                    {
                        // A single byte is always below 128 here, because GetContentLen stops
                        // collecting at the first byte below 128.
                        contentlen = bylen[0];
                    }
                }

                return contentlen;
            }

            /// <summary>
            /// 确定文件内容长度，并返回下一次读取文档内容的其实位置
            /// </summary>
            private int GetContentLen(byte[] byContent, out int nStartIndex)
            {
                // Returns the body length and sets nStartIndex to the first body byte. Both are -1
                // when the payload is 13 bytes or shorter, and ReadContentText turns that into
                // an empty string.
                int contentlen = 0;
                nStartIndex = -1;

                //13:文档里8 0 16 0标识和后面18标识的不得少于13字节
                if (byContent != null && byContent.Length > 13)
                {
                    //文档里 8 0 16 0标识；
                    byte[] marker = new byte[4] { 0x08, 0x00, 0x10, 0x00 };
                    //查找8 0 16 0标识
                    int index = this.FindIndex(byContent, marker, 0);
                    // When the marker is absent startpos stays 0, and because the loop below
                    // increments before reading, the length is then read from byte 1 of the
                    // payload.
                    int startpos = 0;
                    if (index >= 0)
                    {
                        startpos = index + 4;
                        // Stops on the first 0x12 after the marker, and the length bytes begin
                        // right after it. If no 0x12 follows, startpos reaches the end of the
                        // array and the read below throws. DecodeContent catches that and returns
                        // an empty body.
                        for (; startpos < byContent.Length; startpos++)
                        {
                            if (byContent[startpos] == 0x12)
                            {
                                break;
                            }
                        }
                    }

                    //获取记录文档长度的数据开始位置和后面跟入1一位；
                    List<byte> list = new List<byte>();
                    // If every byte from here to the end is 128 or more, the index runs past the
                    // array and throws; DecodeContent turns that into an empty body.
                    do
                    {
                        startpos++;
                        //当前字节
                        list.Add(byContent[startpos]);

                        //每次字节>=128 会继续往下一位检索为结尾为> 128的数据端并统计有几个点字节；
                        if (byContent[startpos] < 128)
                        {
                            break;
                        }
                    }
                    while (true);

                    // The bytes were collected from first to last; reversing them puts the final
                    // byte, the one below 128, at index 0, as GetNoteLength expects.
                    list.Reverse();
                    contentlen = this.GetNoteLength(list.ToArray());

                    //下一个数据是数据文档内容
                    nStartIndex = startpos + 1;
                }
                else
                {
                    contentlen = -1;
                }

                return contentlen;
            }
            /// <summary>
            /// Plain search for the first position at or after startindex where array2 matches,
            /// giving -1 when there is none. The outer loop stops once fewer bytes remain than the
            /// pattern's length, so the inner comparison never reads past the end.
            /// </summary>
            private int FindIndex(byte[] array, byte[] array2, int startindex)
            {
                //开始寻找匹配数据，知道数据索完为止；
                for (var outindex = startindex; outindex < array.Length; outindex++)
                {
                    //当循环的数据大于数据长度时结束；
                    if (outindex + array2.Length > array.Length)
                    {
                        break;
                    }

                    //数据流中每个数据与字节匹配验证
                    int index = 0;
                    for (; index < array2.Length; index++)
                    {
                        if (array[outindex + index] != array2[index])
                        {
                            break;
                        }
                    }
                    // The inner loop reaches the pattern's length only when every byte matched; a
                    // mismatch breaks out early with a smaller index.
                    if (index == array2.Length)
                    {
                        return outindex;
                    }

                }
                return -1;
            }
        }

        /// <summary>
        /// Row shape for GetiOS9AttachmentThumbnails; every aliased column there has a field of the
        /// same name here, and Fill copies each of them without change.
        /// </summary>
        private class ThumbnailItem
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public int attachmentid;
            [Obfuscation]
            public string typename;
            [Obfuscation]
            public string thumbname;
            [Obfuscation]
            public int height;
            [Obfuscation]
            public int width;
            public void Fill(BaseIOSNoteAttachmentThumbnailRecord item)
            {
                item.id = this.id;
                item.attachmentid = this.attachmentid;
                item.typename = this.typename;
                item.thumbname = this.thumbname;
                item.height = this.height;
                item.width = this.width;
            }
        }

        /// <summary>
        /// Row shape for the two attachment queries. folder and filename come from the media row
        /// joined on ZMEDIA, so both are null when an attachment has no media row, and Fill then
        /// builds a file name from the identifier.
        /// </summary>
        private class AttachmentItem
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public int noteid;
            [Obfuscation]
            public int parentid;
            [Obfuscation]
            public string typename;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public string thumbname;
            [Obfuscation]
            public int height;
            [Obfuscation]
            public int width;
            [Obfuscation]
            public string utitype;
            [Obfuscation]
            public string folder;
            [Obfuscation]
            public string filename;
            /// <summary>
            /// Sets Path according to utitype. Drawing types point at the fallback image directory,
            /// the gallery and table types get no path, and any other type points at
            /// Media/&lt;folder&gt;/&lt;filename&gt;. The MIME type is taken from the file
            /// extension first and from the UTI only when that yields nothing.
            /// </summary>
            public void Fill(BaseIOSNoteAttachmentRecord item)
            {
                item.id = this.id;
                item.thumbname = this.thumbname;
                item.folder = this.folder;
                item.parentid = this.parentid;

                switch (utitype)
                {
                    case "com.apple.drawing.2":
                    case "com.apple.drawing":
                        if (string.IsNullOrEmpty(this.filename))
                        {
                            // The generated name is written back into this row's field, so the
                            // FileName and Extension set after the switch use it too. Example:
                            // thumbname "A1B2" with no file name becomes "A1B2.jpg" and extension
                            // "jpg".
                            this.filename = this.thumbname + ".jpg";
                        }
                        item.Path = string.Format("/var/mobile/Applications/group.com.apple.notes/FallbackImages/{0}", this.filename);
                        break;
                    case "com.apple.notes.gallery":
                        if (string.IsNullOrEmpty(this.filename))
                        {
                            // A gallery's file name falls back to its title, and it gets no Path.
                            this.filename = this.title ;
                        }
                        break;
                    case "com.apple.notes.table":
                        break;
                    default:
                        if(string.IsNullOrEmpty(this.filename))
                        {
                            this.filename = this.thumbname + ".jpg";
                        }
                        // Default branch: the media row's identifier is the subdirectory under
                        // Media and its file name the leaf; when there is no media row, folder is
                        // null and only the generated name is available.
                        item.Path = UnixPath.Combine("/var/mobile/Applications/group.com.apple.notes/Media", this.folder, this.filename);
                        break;
                }
                item.FileName = this.filename;
                item.Extension = UnixPath.GetExtensionWithoutDot(this.filename);
                item.MimeType = MimeTypes.MimeTypeByExtension(item.Extension);
                item.Title = this.title;
                item.width = this.width;
                item.height = this.height;
                // A name with no known extension leaves MimeType empty, so the UTI is used
                // instead; MediaType is then taken from whichever of the two produced the result.
                if (string.IsNullOrEmpty(item.MimeType))
                {
                    item.MimeType = MimeTypes.FromUTIType(this.utitype);
                }
                item.MediaType = MediaTypeHelper.MediaTypeByMimeType(item.MimeType);
            }
        }

        /// <summary>
        /// Iterator over preview-image rows whose ZATTACHMENT is the given attachment's Z_PK and
        /// whose identifier is not null; nothing runs until enumeration, and a store that does not
        /// exist yields nothing.
        /// </summary>
        public IEnumerable<BaseIOSNoteAttachmentThumbnailRecord> GetThumbnails(BaseIOSNoteAttachmentRecord item)
        {
            if (this.Exists)
            {
                foreach (ThumbnailItem tmpitem in this.helper.ExecuteDataReader<ThumbnailItem>(NoteSql.GetiOS9AttachmentThumbnails, new SQLiteParameter("@attachmentid", item.id)))
                {
                    BaseIOSNoteAttachmentThumbnailRecord record = new BaseIOSNoteAttachmentThumbnailRecord();
                    tmpitem.Fill(record);
                    yield return record;
                }
            }
        }

        /// <summary>
        /// SQL text shared by the methods above. @ names are bound with SQLiteParameter, and
        /// {0}/{1} slots are filled with entity numbers through string.Format before use, because
        /// the join-table names contain those numbers.
        /// </summary>
        private static class NoteSql
        {
            /// <summary>
            /// Field list for stores 10 to 14. Dates go through SQLite's DATETIME with unixepoch
            /// and localtime after a fixed offset is added, so they come back as local-time text;
            /// body, cloud state and flags come from the joined tables.
            /// </summary>
            public static string GetNotesiOS10Fields = "select a.Z_PK as id, a.ZIDENTIFIER as syncid, a.ZNOTEDATA as bodyId, a.ZMARKEDFORDELETION as deletion,DATETIME(a.ZCREATIONDATE1 + 978307200, \"unixepoch\", \"localtime\") as creatTime,DATETIME(a.ZMODIFICATIONDATE1 + 978307200, \"unixepoch\", \"localtime\") as modifyTime, a.[ZSUMMARY] as summary, a.ZTITLE1 as title, a.ZSNIPPET as snippet,  b.Z_PK as store, b.Z_OPT as operationid, b.ZINCLOUD as isiCloud, c.ZDATA as gzipcontent ";
            /// <summary>
            /// Same as the 10 list plus ZALTTEXT as tiptext, which only the 15 schema has.
            /// </summary>
            public static string GetNotesiOS15Fields = "select a.Z_PK as id, a.ZIDENTIFIER as syncid, a.ZNOTEDATA as bodyId, a.ZMARKEDFORDELETION as deletion,DATETIME(a.ZCREATIONDATE1 + 978307200, \"unixepoch\", \"localtime\") as creatTime,DATETIME(a.ZMODIFICATIONDATE1 + 978307200, \"unixepoch\", \"localtime\") as modifyTime, a.[ZSUMMARY] as summary, a.ZTITLE1 as title, a.ZSNIPPET as snippet, a.ZALTTEXT as tiptext,  b.Z_PK as store, b.Z_OPT as operationid, b.ZINCLOUD as isiCloud, c.ZDATA as gzipcontent ";
            /// <summary>
            /// Below 10 the creation date is read from ZCREATIONDATE instead of ZCREATIONDATE1;
            /// everything else matches the 10 list.
            /// </summary>
            public static string GetNotesiOS9Fields = "select a.Z_PK as id, a.ZIDENTIFIER as syncid, a.ZNOTEDATA as bodyId, a.ZMARKEDFORDELETION as deletion,DATETIME(a.ZCREATIONDATE + 978307200, \"unixepoch\", \"localtime\") as creatTime,DATETIME(a.ZMODIFICATIONDATE1 + 978307200, \"unixepoch\", \"localtime\") as modifyTime, a.[ZSUMMARY] as summary, a.ZTITLE1 as title, a.ZSNIPPET as snippet,  b.Z_PK as store, b.Z_OPT as operationid, b.ZINCLOUD as isiCloud, c.ZDATA as gzipcontent ";
            /// <summary>
            /// Appended to the 9 field list only for versions from 9.3 up to but not including 10;
            /// the 10 and 15 lists replace the base list rather than extending it.
            /// </summary>
            public static string GetNotesiOS93Fields = ", a.ZISPASSWORDPROTECTED as isEncry ";

            /// <summary>
            /// Both joins are left joins, so a note with no body row or no cloud-state row still
            /// comes back, with null columns there.
            /// </summary>
            public static string GetNotesiOS9From = "from ZICCLOUDSYNCINGOBJECT as a left join  ZICNOTEDATA as c on  c.Z_PK = a.ZNOTEDATA left join ZICCLOUDSTATE as b on a.ZCLOUDSTATE = b.Z_PK ";
            /// <summary>
            /// A row passes when it has a positive key and is either marked for deletion or has
            /// body data; rows with neither are left out.
            /// </summary>
            public static string GetNotesiOS9Where = " where a.Z_PK > 0 and (a.ZMARKEDFORDELETION > 0 or c.ZDATA is not null) ";
            public static string GetNoteiOS9Attachid = "select ZTHUMBNAILATTACHMENTIDENTIFIER as artworkid from ZICCLOUDSYNCINGOBJECT where ZMARKEDFORDELETION = 1 and artworkid is not null";
            public static string GetNoteiOS9Attachid2 = "select ZIDENTIFIER as artworkid from  ZICCLOUDSYNCINGOBJECT where Z_PK in  (select ZMEDIA from ZICCLOUDSYNCINGOBJECT where ZNOTE in (select Z_PK from ZICCLOUDSYNCINGOBJECT where ZMARKEDFORDELETION = 1))";

            public static string GetNoteiOS9Deleted = " and a.ZMARKEDFORDELETION = 1 ORDER BY a.ZMODIFICATIONDATE1 DESC ";
            /// <summary>
            /// Closes every note query: requires a title or a non-empty summary, then orders newest
            /// modification first by ZMODIFICATIONDATE1.
            /// </summary>
            public static string GetNoteiOS9Order = " and (a.ZTITLE1 is not null or length(a.[ZSUMMARY])>0) ORDER BY a.ZMODIFICATIONDATE1 DESC ";
            /// <summary>
            /// Top-level attachments of one note: rows with a type UTI and no parent attachment,
            /// each left-joined to its media row for folder identifier and file name.
            /// </summary>
            public static string GetiOS9NoteAttachment = "select a.Z_PK as id, a.ZNOTE as noteid, a.ZMEDIA as attachmenfolderid, a.ZSUMMARY as typename, a.ZTITLE as title, a.ZIDENTIFIER as thumbname, a.ZSIZEHEIGHT as height, a.ZSIZEWIDTH as width, a.ZTYPEUTI as utitype, b.ZIDENTIFIER as folder, b.ZFILENAME as filename,a.ZPARENTATTACHMENT as parentid from ZICCLOUDSYNCINGOBJECT as a left join ZICCLOUDSYNCINGOBJECT as b on a.ZMEDIA=b.Z_PK where a.ZTYPEUTI is not null and a.ZPARENTATTACHMENT is null and a.ZNOTE = @noteid";
            /// <summary>
            /// Children of one gallery attachment, in media-row order; same columns as the
            /// top-level query so both fill AttachmentItem.
            /// </summary>
            public static string GetiOS9NoteGalleryChildAttachment = "select a.Z_PK as id, a.ZNOTE as noteid, a.ZMEDIA as attachmenfolderid, a.ZSUMMARY as typename, a.ZTITLE as title, a.ZIDENTIFIER as thumbname, a.ZSIZEHEIGHT as height, a.ZSIZEWIDTH as width, a.ZTYPEUTI as utitype, b.ZIDENTIFIER as folder, b.ZFILENAME as filename,a.ZPARENTATTACHMENT as parentid from ZICCLOUDSYNCINGOBJECT as a left join ZICCLOUDSYNCINGOBJECT as b on a.ZMEDIA=b.Z_PK where a.ZTYPEUTI is not null and a.ZPARENTATTACHMENT = @parentid ORDER BY a.ZMEDIA ASC";
            /// <summary>
            /// Preview rows for one attachment; identifier must be set, since it is used as the
            /// thumbnail name.
            /// </summary>
            public static string GetiOS9AttachmentThumbnails = "select Z_PK as id, ZATTACHMENT as attachmentid, ZSUMMARY as typename, ZIDENTIFIER as thumbname, ZHEIGHT as height, ZWIDTH as width from ZICCLOUDSYNCINGOBJECT  where ZIDENTIFIER is not null and ZATTACHMENT = @attachmentid";

            /// <summary>
            /// Each of these reads one entity number by its name in Z_PRIMARYKEY, so the code works
            /// whichever number a given store version assigned.
            /// </summary>
            public static string GetAccountFolderKey = "select Z_ENT as rootfoldertype from Z_PRIMARYKEY where Z_NAME = 'ICAccount' ";
            public static string GetUserFolderKey = "select Z_ENT as foldertype from Z_PRIMARYKEY where Z_NAME = 'ICFolder'";
            public static string GetNoteKey = "select Z_ENT as notetype from Z_PRIMARYKEY where Z_NAME = 'ICNote'";

            /// <summary>
            /// From 15 the root folder type comes from the row's own ZFOLDERTYPE, with no join to
            /// cloud state.
            /// </summary>
            public static string GetRootFoldersIOS15 = "select a.Z_PK as id, a.ZOWNER as parentid, a.ZNAME as title, a.ZIDENTIFIER as syncid, a.ZFOLDERTYPE as foldertype from ZICCLOUDSYNCINGOBJECT as a where a.Z_ENT = @accountType order by a.ZSORTORDER";
            /// <summary>
            /// Before 15 the type is ZINCLOUD from the cloud-state row; because this is an inner
            /// join, an account row with no cloud-state row is not returned.
            /// </summary>
            public static string GetRootFolders = "select a.Z_PK as id, a.ZOWNER as parentid, a.ZNAME as title, a.ZIDENTIFIER as syncid, b.ZINCLOUD as foldertype from ZICCLOUDSYNCINGOBJECT as a inner join ZICCLOUDSTATE as b on a.Z_PK = b.ZCLOUDSYNCINGOBJECT where a.Z_ENT = @accountType order by a.ZSORTORDER";
            /// <summary>
            /// Child folders of one owner in sort order. The title comes from ZTITLE2, and the
            /// deletion mark is returned so callers can skip deleted folders.
            /// </summary>
            public static string GetUserFolders = "select Z_PK as id, ZOWNER as parentid, ZTITLE2 as title, ZIDENTIFIER as syncid, ZMARKEDFORDELETION as isdelete from ZICCLOUDSYNCINGOBJECT where ZOWNER = @parentid order by ZSORTORDER";
            public static string GetNoteFolderiOS9 = "select Z_{0}FOLDERS as folderid from Z_{0}NOTES where Z_{1}NOTES  = @noteid";
            public static string GetNoteFolderiOS11 = "select ZFOLDER as folderid from  ZICCLOUDSYNCINGOBJECT where Z_PK = @noteid";
            
            /// <summary>
            /// Adds the join table as a comma join after the left joins; the WHERE part below ties
            /// it to the note rows.
            /// </summary>
            public static string SelectFolderNoteRecordsFrom = " , Z_{0}NOTES as d";
            public static string SelectFolderNoteRecordsWhereiOS9 = " and a.Z_PK = d.Z_{0}NOTES  and d.Z_{1}FOLDERS = @folderid ";
            /// <summary>
            /// From 11 on, the note row's own ZFOLDER column names its folder, so no join table is
            /// needed.
            /// </summary>
            public static string SelectFolderNoteRecordsWhereiOS11 = "  and a.ZFOLDER = @folderid ";
            /// <summary>
            /// For the local root, notes with no folder at all are included along with notes in the
            /// given folder.
            /// </summary>
            public static string SelectLoclRootNoteRecordsWhereiOS11 = " and ((a.ZNOTEDATA >=0 and a.ZFOLDER is null ) or a.ZFOLDER = @folderid)";
            public static string SelectLocalFolderNoteRecords = " and isiCloud != 1 and a.ZMARKEDFORDELETION = 0";
            public static string SelectiCloudFolderNoteRecords = " and isiCloud = 1 and a.ZMARKEDFORDELETION = 0";
            public static string SelectAllFolders = "select Z_PK as folderid from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER != 'TrashFolder-LocalAccount' and ZIDENTIFIER = 'TrashFolder-CloudKit' and ZOWNER = @folderid";
            public static string WhereExist = " and a.ZMARKEDFORDELETION = 0 ";
            /// <summary>
            /// Z_SUPER rather than Z_ENT of the ICNote row, used as the Z_OPT value of note
            /// cloud-state rows.
            /// </summary>
            public static string GetNoteTypeOpt = "select Z_SUPER as noteopt FROM Z_PRIMARYKEY where Z_NAME = 'ICNote'";
            public static string GetAttachmentMediaKey = "select Z_ENT as mediatype FROM Z_PRIMARYKEY where Z_NAME = 'ICMedia'";
            public static string GetAttachmentMediaOpt = "select  Z_SUPER as mediaopt FROM Z_PRIMARYKEY where Z_NAME = 'ICMedia'";
            public static string GetAttachmentKey = "select Z_ENT as attachmenttype FROM Z_PRIMARYKEY where Z_NAME = 'ICAttachment'";
            public static string GetAttachmentImageKey = "select Z_ENT as thumbtype FROM Z_PRIMARYKEY where Z_NAME = 'ICAttachmentPreviewImage'";
            public static string GetAttachmentImageOpt = "select Z_SUPER as thumbopt FROM Z_PRIMARYKEY where Z_NAME = 'ICAttachmentPreviewImage'";
            public static string GetNoteDataKey = "select Z_ENT as notedatatype FROM Z_PRIMARYKEY where Z_NAME = 'ICNoteData'";

            /// <summary>
            /// These three maxima seed InitMaxId; on a table with no rows MAX returns NULL, and the
            /// result is whatever the helper makes of that.
            /// </summary>
            public static string GetCloudStateMax = "select MAX(Z_PK)  as maxcloud from ZICCLOUDSTATE";
            public static string GetCloudObjectMax = "select MAX(Z_PK)  as maxnote from ZICCLOUDSYNCINGOBJECT";
            public static string GetNoteDataMax = "select MAX(Z_PK) as maxnotedataid from ZICNOTEDATA";
            
            /// <summary>
            /// Same lookup as GetLocalNotesFolderId, run once and kept in localFolderid.
            /// </summary>
            public static string GetLocalFolderId = "select Z_PK as localfolderid from  ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'DefaultFolder-LocalAccount'";
            
            /// <summary>
            /// The account column read from a folder row differs by schema: ZACCOUNT3 before 13,
            /// ZACCOUNT4 for 13 and 14, ZACCOUNT5 from 15.
            /// </summary>
            public static string InsertTextSelectAccountId = "select ZACCOUNT3 as id from ZICCLOUDSYNCINGOBJECT where Z_PK = @folderid";
            public static string InsertTextSelectiOS15AccountId = "select ZACCOUNT5 as id from ZICCLOUDSYNCINGOBJECT where Z_PK = @folderid";
            public static string InsertTextSelectiOS13AccountId = "select ZACCOUNT4 as id from ZICCLOUDSYNCINGOBJECT where Z_PK = @folderid";

            /// <summary>
            /// Z_ENT is fixed at 1, the ICCloudState entity in every seed set. The note's own key
            /// and entity number go into the two cloud-syncing-object columns, and in-cloud is 0,
            /// so the note is recorded as local only.
            /// </summary>
            public static string InsertTextNoteCloudStateTable = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT, Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) values(@notecloudid, 1, @noteopt, 1, 0, 0, @noteid, @notekey, @doubleTime)";
            /// <summary>
            /// Before 13 the note's account goes into ZACCOUNT2 and the snippet is written as an
            /// empty string; Z_OPT is fixed at 3 and the deletion and password flags at 0.
            /// </summary>
            public static string InsertTextNoteObjectTable = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZACCOUNT2, ZATTACHMENTVIEWTYPE, ZLEGACYNOTEWASPLAINTEXT, ZNOTEHASCHANGES, ZNOTEDATA, ZCREATIONDATE1, ZLASTVIEWEDMODIFICATIONDATE, ZMODIFICATIONDATE1, ZIDENTIFIER, ZSNIPPET, ZTHUMBNAILATTACHMENTIDENTIFIER, ZTITLE1) values(@noteid, @notekey, 3, 0, 0, 0, 0, 0, @cloudstateid, @accountid, 0, 0, 0,  @notedataid, @doublecreatetime, @lastviewtime, @doublemodifytime, @uid, '', @thumbuid, @notetext)";
            /// <summary>
            /// For 13 the account column is ZACCOUNT3; the rest matches the older statement,
            /// including the empty snippet.
            /// </summary>
            public static string InsertTextiOS13NoteObjectTable = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZACCOUNT3, ZATTACHMENTVIEWTYPE, ZLEGACYNOTEWASPLAINTEXT, ZNOTEHASCHANGES, ZNOTEDATA, ZCREATIONDATE1, ZLASTVIEWEDMODIFICATIONDATE, ZMODIFICATIONDATE1, ZIDENTIFIER, ZSNIPPET, ZTHUMBNAILATTACHMENTIDENTIFIER, ZTITLE1) values(@noteid, @notekey, 3, 0, 0, 0, 0, 0, @cloudstateid, @accountid, 0, 0, 0,  @notedataid, @doublecreatetime, @lastviewtime, @doublemodifytime, @uid, '', @thumbuid, @notetext)";
            public static string InsertTextiOS14NoteObjectTable = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZACCOUNT3, ZATTACHMENTVIEWTYPE, ZLEGACYNOTEWASPLAINTEXT, ZNOTEHASCHANGES, ZNOTEDATA, ZCREATIONDATE1, ZLASTVIEWEDMODIFICATIONDATE, ZMODIFICATIONDATE1, ZIDENTIFIER, ZSNIPPET, ZISPINNED,  ZTHUMBNAILATTACHMENTIDENTIFIER, ZTITLE1) values(@noteid, @notekey, 3, 0, 0, 0, 0, 0, @cloudstateid, @accountid, 0, 0, 0,  @notedataid, @doublecreatetime, @lastviewtime, @doublemodifytime, @uid, @snippet, 0,  @thumbuid, @notetext)";
            /// <summary>
            /// 15 is the same as 14 except that the account goes into ZACCOUNT4.
            /// </summary>
            public static string InsertTextiOS15NoteObjectTable = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZACCOUNT4, ZATTACHMENTVIEWTYPE, ZLEGACYNOTEWASPLAINTEXT, ZNOTEHASCHANGES, ZNOTEDATA, ZCREATIONDATE1, ZLASTVIEWEDMODIFICATIONDATE, ZMODIFICATIONDATE1, ZIDENTIFIER, ZSNIPPET, ZISPINNED,  ZTHUMBNAILATTACHMENTIDENTIFIER, ZTITLE1) values(@noteid, @notekey, 3, 0, 0, 0, 0, 0, @cloudstateid, @accountid, 0, 0, 0,  @notedataid, @doublecreatetime, @lastviewtime, @doublemodifytime, @uid, @snippet, 0,  @thumbuid, @notetext)";

            public static string InsertAttachmentFileCloudState = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) values(@attachmentfilecloudid, 1, @mediaopt, 2, 0, 0, @attachmentfileid, @mediatype, @doubleTime)";
            public static string InsertAttachmentFileObject = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZATTACHMENT1, ZIDENTIFIER, ZFILENAME) values(@attachmentfileid, @mediatype, 1, 0, 0, 0, 0, 0, @attachmentfilecloudid, @attachmentinfoid, @attachmentuid, @filename)";

            public static string InsertAttachmentThumbInfoCloustState = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT, Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) values(@thumbcloudstateid, 1, @attachmenttype, 5, 0, 0, @thumbid, @attachmenttype, @doubleTime)";
            public static string InsertAttachmentThumbInfoObject = "Insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZCHECKEDFORLOCATION, ZFILESIZE, ZHASMARKUPDATA,ZIMAGEFILTERTYPE,ZORIENTATION,ZSECTION,ZMEDIA,ZNOTE,ZCREATIONDATE, ZCROPPINGQUADBOTTOMLEFTX, ZCROPPINGQUADBOTTOMLEFTY, ZCROPPINGQUADBOTTOMRIGHTX, ZCROPPINGQUADBOTTOMRIGHTY, ZCROPPINGQUADTOPLEFTX, ZCROPPINGQUADTOPLEFTY, ZCROPPINGQUADTOPRIGHTX, ZCROPPINGQUADTOPRIGHTY, ZDURATION, ZMODIFICATIONDATE, ZORIGINX, ZORIGINY, ZPREVIEWUPDATEDATE,  ZSIZEHEIGHT,  ZSIZEWIDTH, ZIDENTIFIER, ZTYPEUTI) values(@thumbid, @mediatype, 1, 0, 0, 0, 0, 0, @cloudstateid, 1, @filesize, 0, 0, 0, 1, @attachmentfileid, @noteid,  @doublecreatetime, 0, 0, 1, 0, 0, 1, 1, 1, @duartion,  @doublemodifytime, 0, 0, @doubleviewtime, @jpgheight, @jpgwidth, @thumbuid, @type)";
            public static string InsertAttachmentThumbFileCloudState = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT,Z2_CLOUDSYNCINGOBJECT) values(@thumbcloudstateid, 1, 1, 0, 0, 0, @thumbid, @thumbent)";
            public static string InsertAttachmentThumbFileObject = "insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZSCALEWHENDRAWING, ZVERSION, ZATTACHMENT, ZHEIGHT, ZMODIFICATIONDATE, ZSCALE, ZWIDTH, ZIDENTIFIER) values(@thumbid, @thumbent, @thumbopt, 0, 0, 0, 0, 0, @thumbcloudstateid, 1, 0, @attachmentinfoid, @thumb_height, @doublemodifytime, 1, @thumb_width,  @thumb_uid)";
            
            /// <summary>
            /// Z_OPT is fixed at 2; ZNOTE points back at the note row, which is how DeleteItem
            /// later finds and removes the body.
            /// </summary>
            public static string InsertNoteDataTable = "insert into ZICNOTEDATA(Z_PK, Z_ENT, Z_OPT, ZNOTE, ZDATA) values(@notedataid, @notedatatype, 2, @noteid, @notedata)";
            /// <summary>
            /// Shared by account and folder inserts: the caller passes the entity number (account
            /// or folder) as Z2_CLOUDSYNCINGOBJECT and chooses the in-cloud flag.
            /// </summary>
            public static string InsNoteFolderCloudState = "insert into ZICCLOUDSTATE(Z_PK, Z_ENT, Z_OPT, ZCURRENTLOCALVERSION, ZINCLOUD, ZLATESTVERSIONSYNCEDTOCLOUD, ZCLOUDSYNCINGOBJECT,  Z2_CLOUDSYNCINGOBJECT, ZLOCALVERSIONDATE) values(@cloudstate, 1, 3, @localversion, @incloud, 0, @folderid, @foldertype, @doubleTime)";
            
            /// <summary>
            /// Folder insert before 13, with the account in ZACCOUNT3; the folder name is written
            /// to both the sorting title and ZTITLE2.
            /// </summary>
            public static string InsertNoteInLocalFolderObjectiOS = "insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZISHIDDENNOTECONTAINER, ZSORTORDER, ZOWNER, ZFOLDERTYPE, ZACCOUNT3, ZDATEFORLASTTITLEMODIFICATION, ZIDENTIFIER,  ZACCOUNTNAMEFORACCOUNTLISTSORTING, ZNESTEDTITLEFORSORTING, ZTITLE2)  values(@folderid, @foldertype, 1, 0, 0 , 0, 0, 0, @cloudstate, @hidden, @sort, @parentid, @type, @accountid, @doubletime, @uid, @accountname, @foldername, @foldername)";
            /// <summary>
            /// For 13 and 14 the account goes into ZACCOUNT4, and a custom sort type of 0 is added,
            /// a column the 13 and later schemas carry.
            /// </summary>
            public static string InsertNoteInLocalFolderObjectiOS13 = "insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZISHIDDENNOTECONTAINER, ZSORTORDER, ZOWNER, ZCUSTOMNOTESORTTYPEVALUE, ZFOLDERTYPE,  ZACCOUNT4, ZDATEFORLASTTITLEMODIFICATION, ZIDENTIFIER,  ZACCOUNTNAMEFORACCOUNTLISTSORTING, ZNESTEDTITLEFORSORTING, ZTITLE2)  values(@folderid, @foldertype, 1, 0, 0 , 0, 0, 0, @cloudstate, @hidden, @sort, @parentid, 0, @type, @accountid, @doubletime, @uid, @accountname, @foldername, @foldername)";
            /// <summary>
            /// From 15 the account goes into ZACCOUNT5; otherwise the statement matches the pre-13
            /// one.
            /// </summary>
            public static string InsertNoteInLocalFolderObjectiOS15 = "insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZISHIDDENNOTECONTAINER, ZSORTORDER, ZOWNER, ZFOLDERTYPE, ZACCOUNT5, ZDATEFORLASTTITLEMODIFICATION, ZIDENTIFIER,  ZACCOUNTNAMEFORACCOUNTLISTSORTING, ZNESTEDTITLEFORSORTING, ZTITLE2)  values(@folderid, @foldertype, 1, 0, 0 , 0, 0, 0, @cloudstate, @hidden, @sort, @parentid, @type, @accountid, @doubletime, @uid, @accountname, @foldername, @foldername)";
            /// <summary>
            /// Account row insert, used for every version. It is always hidden and has an empty
            /// nested sorting title. Migration flags and account type come from the caller.
            /// </summary>
            public static string InsertRootFolderObjectiOS = "insert into ZICCLOUDSYNCINGOBJECT(Z_PK, Z_ENT, Z_OPT, ZCRYPTOITERATIONCOUNT, ZISPASSWORDPROTECTED, ZMARKEDFORDELETION, ZMINIMUMSUPPORTEDNOTESVERSION, ZNEEDSINITIALFETCHFROMCLOUD, ZCLOUDSTATE, ZISHIDDENNOTECONTAINER, ZSORTORDER, ZOWNER, ZACCOUNTTYPE, ZDIDCHOOSETOMIGRATE, ZDIDFINISHMIGRATION, ZDIDMIGRATEONMAC,  ZDATEFORLASTTITLEMODIFICATION, ZIDENTIFIER,  ZACCOUNTNAMEFORACCOUNTLISTSORTING, ZNESTEDTITLEFORSORTING, ZNAME)  values(@folderid, @foldertype, 1, 0, 0 , 0, 0, 0, @cloudstate, 1, @sort, @parentid,  @accounttype, @choose, @finish, @mac, @doubletime, @uid, @accountname, '', @name)";
            public static string updateRootFolderNameObject = "update ZICCLOUDSYNCINGOBJECT set NAME = @name where Z_PK = @folderid";
            /// <summary>
            /// A folder's account id is copied from some existing row with the same owner; the
            /// column again depends on the schema version.
            /// </summary>
            public static string InsertFolderSelectiOS15AccountId = "select ZACCOUNT5 as id from ZICCLOUDSYNCINGOBJECT where ZOWNER = @parentid";
            public static string InsertFolderSelectiOS13AccountId = "select ZACCOUNT4 as id from ZICCLOUDSYNCINGOBJECT where ZOWNER = @parentid";
            public static string InsertFolderSelectAccountId = "select ZACCOUNT3 as id from ZICCLOUDSYNCINGOBJECT where ZOWNER = @parentid";
            public static string InsertNoteSelectAccountNameiOS = "select ZACCOUNTNAMEFORACCOUNTLISTSORTING as accountname from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'LocalAccount'";
            /// <summary>
            /// Join-table link used before 11; with ICFolder 11 and ICNote 8 this inserts into
            /// Z_11NOTES(Z_11FOLDERS, Z_8NOTES).
            /// </summary>
            public static string UpdateNoteInLocalFolderiOS9 = "insert into Z_{0}NOTES(Z_{0}FOLDERS, Z_{1}NOTES) values(@folderid, @noteid)";
            /// <summary>
            /// From 11 on a note is linked by setting its own ZFOLDER column instead.
            /// </summary>
            public static string UpdateNoteFolderiOS11 = "update ZICCLOUDSYNCINGOBJECT set ZFOLDER = @folderid where Z_PK = @noteid ";
            /// <summary>
            /// These keep Z_MAX in step with the keys just used, so rows added afterwards by other
            /// writers of the store do not reuse them.
            /// </summary>
            public static string UpdateNoteDataMax = "update  Z_PRIMARYKEY set Z_MAX = @notedataid where Z_NAME = 'ICNoteData'";
            public static string UpdateCloudStateMax = "update  Z_PRIMARYKEY set Z_MAX = @maxcloud where Z_NAME = 'ICCloudState'";
            public static string UpdateObjectMax = "update  Z_PRIMARYKEY set Z_MAX = @maxnote where Z_NAME = 'ICCloudSyncingObject' ";
        }
        /// <summary>
        /// Iterator: the SQL is built and run only when enumeration starts, and nothing is yielded
        /// if the store does not exist. The field list depends on the version, the folder filter
        /// depends on whether the major version is 11 or more, and each row is turned into a
        /// BaseNoteRecord before recovered notes without any text are dropped.
        /// </summary>
        public IEnumerable<BaseNoteRecord> GetItems(INoteFolder folder)
        {
            if (this.Exists)
            {
                string fields = NoteSql.GetNotesiOS9Fields;
                // whereExist stays empty, so rows marked for deletion are not filtered out here,
                // and GetNotesiOS9Where already admits them.
                string whereExist = string.Empty;


                // System.Version comparison, so 9.3 and any 9.3.x qualify; this flag is also what
                // Fill uses to decide whether to read the lock column.
                bool bios93 = this.version >= new Version(9, 3);
                // First match wins. Example: 12.1 takes the 10 field list unchanged, 9.3 takes the
                // 9 list plus the lock column, and 9.1 takes the plain 9 list.
                if (this.version >= new Version(15, 0))
                {
                    fields = NoteSql.GetNotesiOS15Fields;
                }
                else if (this.version >= new Version(10, 0))
                {
                    fields = NoteSql.GetNotesiOS10Fields;
                }
                else if (bios93)
                {
                    fields += NoteSql.GetNotesiOS93Fields;
                }

                string sql = null;

                // From 11, the local root folder (ParentId 0) also collects notes with no folder;
                // every other folder matches on ZFOLDER alone.
                if (this.version.Major >= 11)
                {
                    if (folder.Category == MediaFolderCategory.ContainerRootNotesLocal && folder.ParentId == 0)
                    {
                        sql = fields + NoteSql.GetNotesiOS9From + NoteSql.GetNotesiOS9Where + NoteSql.SelectLoclRootNoteRecordsWhereiOS11 + whereExist + NoteSql.GetNoteiOS9Order;
                    }
                    else
                    {
                        sql = fields + NoteSql.GetNotesiOS9From + NoteSql.GetNotesiOS9Where + NoteSql.SelectFolderNoteRecordsWhereiOS11 + whereExist + NoteSql.GetNoteiOS9Order;
                    }
                }
                else
                {
                    // Before 11 the note-to-folder link lives in a join table whose name and
                    // column names embed the ICFolder and ICNote entity numbers, so both parts are
                    // formatted with the keys loaded by InitFolderKeys.
                    string selectFrom = string.Format(NoteSql.SelectFolderNoteRecordsFrom, this.userFolderKey);
                    string selectWhere = string.Format(NoteSql.SelectFolderNoteRecordsWhereiOS9, this.noteKey, this.userFolderKey);
                    sql = fields + NoteSql.GetNotesiOS9From + selectFrom + NoteSql.GetNotesiOS9Where + selectWhere + whereExist + NoteSql.GetNoteiOS9Order;

                }

                // @folderid is bound on every path; all three SQL shapes above reference it.
                foreach (NoteDB9Item tmpitem in this.helper.ExecuteDataReader<NoteDB9Item>(sql, new SQLiteParameter("@folderid", folder.Id)))
                {
                    BaseNoteRecord item = new BaseNoteRecord();
                    tmpitem.Fill(item, bios93);
                    // SetNoteTip runs after Fill, so on 15 a note can carry both its own alternate
                    // text and that of its child rows in front of the body.
                    this.SetNoteTip(item);
                    // A note that is not recovered is always returned; a recovered one only when
                    // its summary, title or content has text. Example: a deleted note whose body
                    // failed to decode and that has no title is skipped.
                    if (!item.IsRecovered || item.IsRecovered && (!string.IsNullOrEmpty(item.summary) || !string.IsNullOrEmpty(item.title) || !string.IsNullOrEmpty(item.content)))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Only from 15: gathers ZALTTEXT from every row whose ZNOTE1 is this note, joins the
        /// values with no separator, and puts them in front of the content followed by a newline.
        /// An empty result list leaves the content as it was.
        /// </summary>
        private void SetNoteTip(BaseNoteRecord newItem)
        {
            if (this.version.Major >= 15)
            {
                string sql = "select ZALTTEXT as tiptext from ZICCLOUDSYNCINGOBJECT where ZNOTE1 = @id";
                List<string> list = this.helper.ExecuteStringList(sql, new SQLiteParameter[] { new SQLiteParameter("@id", newItem.id) });
                if (list != null && list.Count > 0)
                {
                    string tiptext = string.Empty;
                    foreach (string ittext in list)
                    {
                        tiptext += ittext;
                    }
                    newItem.content = tiptext + "\n" + newItem.content;
                }
            }
        }

        /// <summary>
        /// Keeps the first record stored for an id. GetFolders stores a root's user folders before
        /// the root itself, so when an account row is its own owner, the user-folder copy of it is
        /// the one kept.
        /// </summary>
        private void SetFolderDic(BaseIOSNoteFolderRecord folder)
        {
            BaseIOSNoteFolderRecord value = null;
            if (!this.foldersById.TryGetValue(folder.id, out value))
            {
                this.foldersById.Add(folder.id, folder);
            }
        }
        /// <summary>
        /// Iterator, so the cache is cleared only when enumeration starts, and it is complete only
        /// once the sequence has been read to the end. Roots come from the version's root query and
        /// their children from GetUserFolders. Only children are yielded; roots are cached but
        /// never returned.
        /// </summary>
        public IEnumerable<BaseIOSNoteFolderRecord> GetFolders()
        {
            this.foldersById.Clear();
            string sql = NoteSql.GetRootFolders;
            if (this.version.Major >= 15)
            {
                sql = NoteSql.GetRootFoldersIOS15;
            }

            foreach (FolderItem tmpitem in this.helper.ExecuteDataReader<FolderItem>(sql, new SQLiteParameter("@accountType", this.accountFolderKey)))
            {
                BaseIOSNoteFolderRecord rootfolder = new BaseIOSNoteFolderRecord();
                tmpitem.Fill(rootfolder);

                // The nested query runs once per root while the root reader is still being
                // enumerated.
                foreach (FolderItem tmpfolder in this.helper.ExecuteDataReader<FolderItem>(NoteSql.GetUserFolders, new SQLiteParameter("@parentid", tmpitem.id)))
                {
                    BaseIOSNoteFolderRecord folder = new BaseIOSNoteFolderRecord();
                    tmpfolder.Fill(folder);

                    if(string.IsNullOrEmpty(folder.title))
                    {
                        // A child with no title of its own takes its root's title.
                        folder.title = rootfolder.title;
                    }

                    // User folders always take their root's category, whatever Fill set. The
                    // account row that AddLocalRootFolder writes is its own owner, so it comes
                    // back here too, and is not yielded as a folder.
                    folder.category = rootfolder.category;
                    // Deleted folders and the root's own row are kept out of the results, but both
                    // still go into the cache below.
                    if (!folder.isdelete && folder.id != rootfolder.id)
                    {
                        yield return folder;
                    }

                    this.SetFolderDic(folder);
                }

                this.SetFolderDic(rootfolder);
            }
        }
        /// <summary>
        /// Fills the cache the same way GetFolders does, without yielding anything, and only while
        /// the cache is empty; it always runs the GetRootFolders query, the one GetFolders uses
        /// before 15.
        /// </summary>
        private void InitDicFolders()
        {
            if (this.foldersById.Count <= 0)
            {
                foreach (FolderItem tmpitem in this.helper.ExecuteDataReader<FolderItem>(NoteSql.GetRootFolders, new SQLiteParameter("@accountType", this.accountFolderKey)))
                {
                    BaseIOSNoteFolderRecord rootfolder = new BaseIOSNoteFolderRecord();
                    tmpitem.Fill(rootfolder);

                    foreach (FolderItem tmpfolder in this.helper.ExecuteDataReader<FolderItem>(NoteSql.GetUserFolders, new SQLiteParameter("@parentid", tmpitem.id)))
                    {
                        BaseIOSNoteFolderRecord folder = new BaseIOSNoteFolderRecord();
                        tmpfolder.Fill(folder);
                        if (string.IsNullOrEmpty(folder.title))
                        {
                            folder.title = rootfolder.title;
                        }
                        // Same category rule as in GetFolders: each child takes the category of
                        // the root it was found under.
                        folder.category = rootfolder.category;
                        this.SetFolderDic(folder);
                    }

                    this.SetFolderDic(rootfolder);
                }
            }
        }

        private int DeleteNoteItem(INoteItem noteItem)
        {
            return 0;
        }
        private int GetLastInsertRowId()
        {
            return (int)this.helper.GetLastInsertRowId();
        }
        /// <summary>
        /// Add writes the note into the folder the item names; Delete removes it with its
        /// attachments; any other state does nothing and returns 0.
        /// </summary>
        public int UpdateItem(INoteItem item)
        {
            int ret = 0;
            switch (item.ItemState)
            {
                case DataItemState.Add:
                    ret = this.AddItem(item, item.FolderId);
                    break;
                case DataItemState.Delete:
                    ret = this.DeleteItem(item);
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Returns true only when the folder id is already cached, reporting its deletion mark
        /// through isdelete. An unknown folder is cached from the caller's values and false is
        /// returned, so a second call for the same id returns true.
        /// </summary>
        private bool IsExistFolder(INoteFolder folder, out bool isdelete)
        {
            isdelete = false;
            this.InitDicFolders();
            BaseIOSNoteFolderRecord item = null;
            bool bret = this.foldersById.TryGetValue(folder.Id, out item);
            if (bret)
            {
                // isdelete reflects the cached record's ZMARKEDFORDELETION-based flag, which
                // AddFolder uses to decide whether to clear the mark.
                isdelete = item.isdelete;
                return bret;
            }

            if (folder != null)
            {
                item = new BaseIOSNoteFolderRecord();
                item.id = folder.Id;
                // The cached copy takes its deletion state from the caller's folder, not from the
                // store.
                item.isdelete = folder.IsRecovered();
                item.title = folder.Title;
                item.parentid = folder.ParentId;
                item.kind = folder.Kind;
                item.category = folder.Category;

                this.SetFolderDic(item);
            }

            return bret;
        }

        /// <summary>
        /// Deletes each attachment's object row and cloud-state row, then the note's object row,
        /// cloud-state row and body row found by ZNOTE. It returns 1 whether or not any row
        /// matched.
        /// </summary>
        private int DeleteItem(INoteItem note)
        {
            string deletesql = "delete from  ZICCLOUDSYNCINGOBJECT where Z_PK = @id";
            string deletestate = "delete from  ZICCLOUDSTATE where ZCLOUDSYNCINGOBJECT = @id";
            string deletenote = "delete from ZICNOTEDATA where ZNOTE = @id";
            foreach (INoteAttachment attach in note.Attachments)
            {
                this.helper.ExecuteNonQuery(deletesql, new SQLiteParameter("@id", attach.Id));
                this.helper.ExecuteNonQuery(deletestate, new SQLiteParameter("@id", attach.Id));
            }

            this.helper.ExecuteNonQuery(deletesql, new SQLiteParameter("@id", note.Id));
            this.helper.ExecuteNonQuery(deletestate, new SQLiteParameter("@id", note.Id));

            this.helper.ExecuteNonQuery(deletenote, new SQLiteParameter("@id", note.Id));
            this.helper.ExecuteNonQuery(deletesql, new SQLiteParameter("@id", note.Id));
            this.helper.ExecuteNonQuery(deletestate, new SQLiteParameter("@id", note.Id));

            return 1;
        }


        /// <summary>
        /// Removes each contained note with its attachments and body, then the folder's own object
        /// row and cloud-state row; notes are taken from folder.Items, not from the store. Always
        /// returns 1.
        /// </summary>
        private int DeleteFolder(INoteFolder folder)
        {
            string deletesql = "delete from  ZICCLOUDSYNCINGOBJECT where Z_PK = @id";
            string deletestate = "delete from  ZICCLOUDSTATE where ZCLOUDSYNCINGOBJECT = @id";
            string deletenote = "delete from ZICNOTEDATA where ZNOTE = @id";
            foreach (INoteItem item in folder.Items)
            {
                foreach (INoteAttachment attach in item.Attachments)
                {
                    this.helper.ExecuteNonQuery(deletesql, new SQLiteParameter("@id", attach.Id));
                    this.helper.ExecuteNonQuery(deletestate, new SQLiteParameter("@id", attach.Id));
                }
                this.helper.ExecuteNonQuery(deletesql, new SQLiteParameter("@id", item.Id));
                this.helper.ExecuteNonQuery(deletestate, new SQLiteParameter("@id", item.Id));
                this.helper.ExecuteNonQuery(deletenote, new SQLiteParameter("@id", item.Id));
            }
            this.helper.ExecuteNonQuery(deletesql, new SQLiteParameter("@id", folder.Id));
            this.helper.ExecuteNonQuery(deletestate, new SQLiteParameter("@id", folder.Id));

            // Only stores before 11 link notes through the join table; from 11 on the note's own
            // ZFOLDER column does, and those schemas have no such table.
            if (this.version.Major >= 9 && this.version.Major < 11)
            {
                // The entity number for the join-table name must be loaded before the format
                // below, so InitFolderKeys is called here again; it does nothing when the keys are
                // already set.
                this.InitFolderKeys();
                // Example with ICFolder 11: the statement deletes from Z_11NOTES every link whose
                // Z_11FOLDERS is this folder.
                string deleteNotesql = string.Format("delete from  Z_{0}NOTES  where Z_{0}FOLDERS = @id", this.userFolderKey);
                this.helper.ExecuteNonQuery(deleteNotesql, new SQLiteParameter("@id", folder.Id));
            }

            return 1;
        }
        /// <summary>
        /// Counts every row whose account-name text ends with the local device suffix or whose
        /// identifier ends in LocalAccount; zero is what makes the add paths create a local account
        /// first.
        /// </summary>
        private int GetLocalFolderCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) from ZICCLOUDSYNCINGOBJECT where ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iPhone' or ZIDENTIFIER like '%LocalAccount'");
        }
        /// <summary>
        /// Counts rows whose account-name text ends in iCloud; SQLite's LIKE ignores ASCII case.
        /// </summary>
        private int GetiCloudFolderCount()
        {
            return this.helper.ExecuteIntScalar("select count(*) from ZICCLOUDSYNCINGOBJECT where ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iCloud'");
        }
        /// <summary>
        /// Z_PK of the local account row, identified by its fixed identifier.
        /// </summary>
        private int GetLocalRootFolderId()
        {
            return this.helper.ExecuteIntScalar("select Z_PK from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'LocalAccount'");
        }
        /// <summary>
        /// Sorting name of the local account row, which GetFolderParentId passes on as the account
        /// name of new folders.
        /// </summary>
        private string GetLocalRootFolderAccountName()
        {
            return this.helper.ExecuteStringScalar("select ZACCOUNTNAMEFORACCOUNTLISTSORTING from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'LocalAccount'");
        }
        /// <summary>
        /// Z_PK of the default local folder; AddNoteItem falls back to it when the requested folder
        /// does not exist.
        /// </summary>
        private int GetLocalNotesFolderId()
        {
            return this.helper.ExecuteIntScalar("select Z_PK from ZICCLOUDSYNCINGOBJECT where ZIDENTIFIER = 'DefaultFolder-LocalAccount'");
        }
        /// <summary>
        /// An iCloud account row is recognised by its sorting name and by having a user record name
        /// set.
        /// </summary>
        private int GetiCloudRootFolderId()
        {
            return this.helper.ExecuteIntScalar("select Z_PK from ZICCLOUDSYNCINGOBJECT where ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iCloud' and ZUSERRECORDNAME is not null");
        }
        /// <summary>
        /// The iCloud default folder, found by its sorting name and a nested title of Notes; SQLite
        /// treats == as =.
        /// </summary>
        private int GetiCloudNotesFolderId()
        {
            return this.helper.ExecuteIntScalar("select Z_PK from ZICCLOUDSYNCINGOBJECT where ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iCloud' and ZNESTEDTITLEFORSORTING == 'Notes'");
        }

        /// <summary>
        /// Creates a local account with a trash folder and a default notes folder. Three
        /// consecutive key pairs are reserved: with maxCloud 10 and maxObject 20, the trash folder
        /// gets 21/11, the notes folder 22/12 and the account 23/13. Both folders are owned by the
        /// account, the account owns itself, and Z_MAX ends at 13 and 23.
        /// </summary>
        private int AddLocalRootFolder()
        {
            this.InitFolderKeys();
            // Maxima are reloaded here, so the three reserved keys follow whatever the tables
            // already hold.
            this.InitMaxId();

            ++this.maxCloud;
            ++this.maxObject;
            // One timestamp, converted by ToEpoch2001, is shared by all three rows.
            double dtTime = DateTimeUtils.ToEpoch2001(DateTime.Now);
            string accounatname = "3_On My iPhone";
            string deletefolder = "Recently Deleted";
            string notesfolder = "Notes";
            string accountdisplay = "On My iPhone";
            int cloudid = this.maxCloud;
            int rootfolderid = this.maxObject;

            ++this.maxCloud;
            ++this.maxObject;
            int notesid = this.maxObject;
            int notescloudid = this.maxCloud;

            ++this.maxCloud;
            ++this.maxObject;
            int rootid = this.maxObject;
            int rootcloudid = this.maxCloud;

            // Trash folder: sort 3, type 1 and hidden. Notes folder: sort 1, type 0 and visible.
            // The identifiers are fixed strings, and the 13 and later schemas index ZIDENTIFIER as
            // unique, so a store that already has them rejects these inserts.
            this.InsertUserFolder(cloudid, rootfolderid, 3, 1, 1, dtTime, rootid, rootid, "TrashFolder-LocalAccount", deletefolder, accounatname, 1, 0);
            this.InsertUserFolder(notescloudid, notesid, 1, 0, 0, dtTime, rootid, rootid, "DefaultFolder-LocalAccount", notesfolder, accounatname, 1, 0);
            // The account row is written after the folders that point at it; its parent is itself,
            // and account type 3 with the migration flags 1, 0, 0 comes from the caller's
            // arguments.
            this.InsertRootFolder(rootcloudid, rootid, 0, dtTime, rootid, "LocalAccount", accounatname, 0, accountdisplay, 3, 1, 0, 0);

            // Z_MAX now matches the highest of the three reserved keys in each table.
            this.helper.ExecuteNonQuery(NoteSql.UpdateCloudStateMax, new SQLiteParameter("@maxcloud", this.maxCloud));
            this.helper.ExecuteNonQuery(NoteSql.UpdateObjectMax, new SQLiteParameter("@maxnote", this.maxObject));

            return 0;
        }

        /// <summary>
        /// Writes the account's cloud-state row, with the ICAccount entity and in-cloud 0, and then
        /// the object row. The same object statement is used for every version, since it names no
        /// versioned account column.
        /// </summary>
        private void InsertRootFolder(int cloudid, int folderid, int sort, double dtTime, int parentid, string uid, string accountname, int localuser, string name, int accounttype, int choose, int finsh, int mac)
        {
            this.helper.ExecuteNonQuery(NoteSql.InsNoteFolderCloudState,
        new SQLiteParameter("@cloudstate", cloudid),
        new SQLiteParameter("@folderid", folderid),
        new SQLiteParameter("@foldertype", this.accountFolderKey),
        new SQLiteParameter("@incloud", (object)0),
        new SQLiteParameter("@doubleTime", dtTime),
        new SQLiteParameter("@localversion", localuser));

            this.helper.ExecuteNonQuery(NoteSql.InsertRootFolderObjectiOS,
        new SQLiteParameter("@folderid", folderid),
        new SQLiteParameter("@foldertype", this.accountFolderKey),
        new SQLiteParameter("@cloudstate", cloudid),
        new SQLiteParameter("@parentid", parentid),
        new SQLiteParameter("@accounttype", accounttype),
        new SQLiteParameter("@choose", choose),
        new SQLiteParameter("@finish", finsh),
        new SQLiteParameter("@mac", mac),
        new SQLiteParameter("@sort", sort),
        new SQLiteParameter("@doubletime", dtTime),
        new SQLiteParameter("@uid", uid),
        new SQLiteParameter("@accountname", accountname),
        new SQLiteParameter("@name", name));
        }

        /// <summary>
        /// Writes a folder's cloud-state row, then its object row, using the folder statement for
        /// the store's version. An account id of 0 is replaced by 3 before either insert.
        /// </summary>
        private void InsertUserFolder(int cloudid, int folderid, int sort, int type, int hidden, double dtTime, int parentid, int accountid, string uid, string foldername, string accountname, int localuser, int iscloud)
        {
            if (accountid == 0)
            {
                accountid = 3;
            }

            // The ICFolder entity number goes into the cloud-state row as well as into the object
            // row's Z_ENT, and the caller decides the in-cloud flag.
            this.helper.ExecuteNonQuery(NoteSql.InsNoteFolderCloudState,
            new SQLiteParameter("@cloudstate", cloudid),
            new SQLiteParameter("@folderid", folderid),
            new SQLiteParameter("@foldertype", this.userFolderKey),
            new SQLiteParameter("@incloud", iscloud),
            new SQLiteParameter("@doubleTime", dtTime),
            new SQLiteParameter("@localversion", localuser));
 

            string tmpsql = NoteSql.InsertNoteInLocalFolderObjectiOS;
            // 15 and up, then 13 and 14, then older; only these statements differ, in the account
            // column they write and in the custom sort value added from 13.
            if(this.version.Major >= 15 )
            {
                tmpsql = NoteSql.InsertNoteInLocalFolderObjectiOS15;
            }
            else if (this.version.Major >= 13)
            {
                tmpsql = NoteSql.InsertNoteInLocalFolderObjectiOS13;
            }

            this.helper.ExecuteNonQuery(tmpsql,
             new SQLiteParameter("@folderid", folderid),
             new SQLiteParameter("@foldertype", this.userFolderKey),
             new SQLiteParameter("@hidden", hidden),
             new SQLiteParameter("@cloudstate", cloudid),
             new SQLiteParameter("@parentid", parentid),
             new SQLiteParameter("@type", type),
             new SQLiteParameter("@accountid", accountid),
             new SQLiteParameter("@sort", sort),
             new SQLiteParameter("@doubletime", dtTime),
             new SQLiteParameter("@uid", uid),
             new SQLiteParameter("@accountname", accountname),
             new SQLiteParameter("@foldername", foldername)
        );

        }
        /// <summary>
        /// True when any row of any entity has this key, so a note or attachment key passed as a
        /// folder id also counts as existing.
        /// </summary>
        private bool IsFolderIdExist(int folderid)
        {
            string sql = "select count(*) from ZICCLOUDSYNCINGOBJECT where Z_PK = @folderid";
            int ccount = this.helper.ExecuteIntScalar(sql, new SQLiteParameter("@folderid", folderid));
            return ccount > 0;
        }
        /// <summary>
        /// Picks the account a new folder goes under and that account's name. The parentid argument
        /// is only a starting value and is always replaced. iCloud folders prefer the iCloud
        /// account and fall back to the local one; all others prefer the local account and fall
        /// back to iCloud. With neither account present the result is 0.
        /// </summary>
        private int GetFolderParentId(int parentid, MediaFolderCategory foldercategory, out string accountname)
        {
            int realparentid = parentid;
            if (foldercategory == MediaFolderCategory.ContainerRootNotesIcloud)
            {
                accountname = "1_iCloud";
                realparentid = this.GetiCloudRootFolderId();
                if (realparentid == 0)
                {
                    realparentid = this.GetLocalRootFolderId();
                    if (realparentid > 0)
                    {
                        // The stored sorting name of the local account is used, not the fixed
                        // default, whenever that account exists.
                        accountname = this.GetLocalRootFolderAccountName();
                    }
                    else
                    {
                        accountname = "3_On My iPhone";
                    }
                }
            }
            else
            {
                accountname = "3_On My iPhone";
                realparentid = this.GetLocalRootFolderId();
                if (realparentid == 0)
                {
                    accountname = "1_iCloud";
                    realparentid = this.GetiCloudRootFolderId();
                }
                else
                {
                    accountname = this.GetLocalRootFolderAccountName();
                }
            }
            return realparentid;
        }

        /// <summary>
        /// Reuses an existing folder with the same title under the matching account. The iCloud
        /// search is used only when the folder is an iCloud folder and an iCloud account exists;
        /// when nothing matches, the caller's folder.Id is returned. Example: adding a folder
        /// titled like the existing row 42 gives 42.
        /// </summary>
        private int GetFolderRealId(INoteFolder folder)
        {
            int folderdbid = 0;
            string sql = "select Z_PK from ZICCLOUDSYNCINGOBJECT where  ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iPhone' and (ZNESTEDTITLEFORSORTING = @foldername or ZTITLE2 = @foldername)";
            if (folder.Category == MediaFolderCategory.ContainerRootNotesIcloud && this.GetiCloudRootFolderId() > 0)
            {
                sql = "select Z_PK from ZICCLOUDSYNCINGOBJECT where  ZACCOUNTNAMEFORACCOUNTLISTSORTING like '%iCloud' and (ZNESTEDTITLEFORSORTING = @foldername or ZTITLE2 = @foldername)";
            }
            // A title can match either the nested sorting title or ZTITLE2; with several matches
            // the helper's scalar result decides which key comes back.
            folderdbid = this.helper.ExecuteIntScalar(sql, new SQLiteParameter("@foldername", folder.Title));

            if (folderdbid <= 0)
            {
                folderdbid = folder.Id;
            }
            return folderdbid;
        }

        /// <summary>
        /// Unhides every non-account row that carries an account name, the trash folder written by
        /// AddLocalRootFolder included, and does so at most once per instance.
        /// </summary>
        private void ShowHiddenFolder()
        {
            if(!this.bShowHidden)
            {
                this.bShowHidden = true;
                this.helper.ExecuteNonQuery("update ZICCLOUDSYNCINGOBJECT set ZISHIDDENNOTECONTAINER = 0 where ZACCOUNTNAMEFORACCOUNTLISTSORTING is not null and  Z_ENT != @rootfoldertype",
                    new SQLiteParameter("@rootfoldertype", this.accountFolderKey));
            }
        }
        /// <summary>
        /// Ensures a local account exists, picks the parent account, resolves the folder's key from
        /// an existing row or the caller's id, and writes that key back into folder.Id. It then
        /// inserts the folder only if the cache did not know that key, or clears the deletion mark
        /// on a cached deleted one. Always returns 1.
        /// </summary>
        private int AddFolder(INoteFolder folder)
        {
            this.InitFolderKeys();
            //如果没有notes账户，需要添加虚拟账户；
            this.InitMaxId();
            // The count query runs only until this instance has created the local account once.
            if (!this.bRootFolder && this.GetLocalFolderCount() <= 0)
            {
                this.AddLocalRootFolder();
                this.bRootFolder = true;
            }

            string accountname = "3_On My iPhone";
            int realparentid = this.GetFolderParentId(folder.ParentId, folder.Category, out accountname);

            // maxCloud is raised here and again before the insert, so the folder's cloud-state key
            // ends up two above the maximum read by InitMaxId.
            ++this.maxCloud;

            // The object key is not a fresh maximum but the resolved folder key, and the same
            // value is later written as Z_MAX of ICCloudSyncingObject.
            this.maxObject = this.GetFolderRealId(folder);
            folder.Id = this.maxObject;

            ++this.maxNoteData;

            double dtTime = DateTimeUtils.ToEpoch2001(DateTime.Now);
            string guidvalue = GuidHelper.ToUUIDString(Guid.NewGuid());

            int folderid = this.maxObject;

            bool isdelete = false;
            // IsExistFolder consults the cache with the resolved key and caches the folder when it
            // is new, so a second AddFolder call for the same key takes the other branch.
            if (!this.IsExistFolder(folder, out isdelete))
            {
                int iscloud = 0;
                // Case-insensitive test on the chosen account name; an iCloud account marks the
                // folder's cloud state as in cloud.
                if (accountname.ToLower().Contains("icloud"))
                {
                    iscloud = 1;
                }

                ++this.maxCloud;

                string sql = NoteSql.InsertFolderSelectAccountId;
                if (this.version.Major >= 15)
                {
                    sql = NoteSql.InsertFolderSelectiOS15AccountId;

                }
                else if (this.version.Major >= 13)
                {
                    sql = NoteSql.InsertFolderSelectiOS13AccountId;
                }

                // The account id is copied from a row already owned by the chosen parent account;
                // InsertUserFolder turns 0 into 3.
                int accountId = this.helper.ExecuteIntScalar(sql, new SQLiteParameter("@parentid", realparentid));

                folderid = this.maxObject;
                // Sort order 2, type 0, not hidden, localuser 1; the new GUID becomes the folder's
                // identifier.
                this.InsertUserFolder(this.maxCloud, folderid, 2, 0, 0, dtTime, realparentid, accountId, guidvalue, folder.Title, accountname, 1, iscloud);
                this.helper.ExecuteNonQuery(NoteSql.UpdateCloudStateMax, new SQLiteParameter("@maxcloud", this.maxCloud));
                this.helper.ExecuteNonQuery(NoteSql.UpdateNoteDataMax, new SQLiteParameter("@notedataid", this.maxNoteData));
                this.helper.ExecuteNonQuery(NoteSql.UpdateObjectMax, new SQLiteParameter("@maxnote", this.maxObject));
            }
            else if (isdelete)
            {
                // A folder that exists but is marked deleted is restored in place by clearing the
                // mark; nothing else about it changes.
                this.helper.ExecuteNonQuery("update ZICCLOUDSYNCINGOBJECT set ZMARKEDFORDELETION = 0 where Z_PK = @folderid ",
                    new SQLiteParameter("@folderid", folderid));
            }

            return 1;
        }

        /// <summary>
        /// The item's modification time, converted by ToEpoch2001, is used as both creation and
        /// modification time of the new note; the return value is always 1.
        /// </summary>
        private int AddItem(INoteItem item, int folderid)
        {
            double addTime = DateTimeUtils.ToEpoch2001(item.ModifiedTime);
            this.AddNoteItem(folderid, addTime, item);

            return 1;
        }
        /// <summary>
        /// Order of steps: ensure a local account, resolve the folder, unhide containers, reload
        /// maxima, write the note row, its cloud-state row and its compressed body, link the note
        /// to its folder, then update Z_MAX. The note's key is the caller's item.Id, not a new
        /// maximum.
        /// </summary>
        private void AddNoteItem(int folderid, double addTime, INoteItem item)
        {
            if (!this.bRootFolder && this.GetLocalFolderCount() <= 0)
            {
                this.AddLocalRootFolder();
                this.bRootFolder = true;
            }

            // A folder key that no row has is replaced by the local default folder, and failing
            // that by the iCloud default folder.
            if (!this.IsFolderIdExist(folderid))
            {
                folderid = this.GetLocalNotesFolderId();
                if (folderid == 0)
                {
                    folderid = this.GetiCloudNotesFolderId();
                }
            }

            this.ShowHiddenFolder();



            this.InitMaxId();
            ++this.maxCloud;
            // The caller's id becomes the note's Z_PK, and this value is what gets written as
            // Z_MAX of ICCloudSyncingObject at the end.
            this.maxObject = item.Id;

            ++this.maxNoteData;

            string guidvalue = GuidHelper.ToUUIDString(Guid.NewGuid());

            string jpgname = null;
            string guidvalue2 = GuidHelper.ToUUIDString(Guid.NewGuid());

            int noteid = this.maxObject;

            // A negative time, from a modification date earlier than the conversion's base, is
            // replaced by the current time.
            if (addTime < 0)
            {
                addTime = DateTimeUtils.ToEpoch2001(DateTime.Now);
            }

            // Both Content and Title must be non-null, since Replace is called on them directly.
            // U+FFFC object replacement characters are removed and trailing newlines trimmed
            // before anything is measured.
            item.Content = item.Content.Replace("\uFFFC", "").TrimEnd(new char[] {'\n'});
            item.Title = item.Title.Replace("\uFFFC", "").TrimEnd(new char[] { '\n' });

            // Lengths here are UTF-16 character counts, not UTF-8 byte counts. When the count
            // modulo 256, or the first byte NoteData gives for that count, is between 145 and 152,
            // eleven spaces are appended. Example: 401 characters leave 145 after removing 256, so
            // the padding is added.
            if (item.Content.Length >= 145)
            {
                byte[] tmplen = NoteData.GetNodeContentLength(item.Content.Length, false, false).ToArray();

                
                int tmplen01 = item.Content.Length - item.Content.Length / 256 * 256;
                if ((tmplen01 >= 145 && tmplen01 <= 152) || (tmplen[0] >= 145 && tmplen[0] <= 152))
                {               
                    item.Content = item.Content + "           ";
                }
            }

            // The bytes are taken after the padding, so any appended spaces are part of the stored
            // body.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(item.Content);

            // Account lookup and note insert are chosen separately. Example: 14 reads ZACCOUNT4
            // from the folder and writes the note with the 14 statement into ZACCOUNT3; 15 reads
            // ZACCOUNT5 and writes ZACCOUNT4.
            string sql = NoteSql.InsertTextSelectAccountId;
            string insertTextNote = NoteSql.InsertTextNoteObjectTable;
            if(this.version.Major >= 13)
            {
                insertTextNote = NoteSql.InsertTextiOS13NoteObjectTable;
                if(this.version.Major >= 15 )
                {
                    sql = NoteSql.InsertTextSelectiOS15AccountId;
                }
                else
                {
                    sql = NoteSql.InsertTextSelectiOS13AccountId;
                }
            }

            if(this.version.Major >= 15 )
            {
                insertTextNote = NoteSql.InsertTextiOS15NoteObjectTable;
            }
            else if(this.version.Major >= 14)
            {
                insertTextNote = NoteSql.InsertTextiOS14NoteObjectTable;
            }
            int accountId = this.helper.ExecuteIntScalar(sql, new SQLiteParameter("@folderid", folderid));
            // A folder row with no account value gives 0, which is replaced by 3 before the
            // insert.
            if (accountId == 0)
            {
                accountId = 3;
            }
            // Only the 14 and 15 statements contain @snippet, so only they receive the item's
            // snippet; older ones store an empty string.
            if (this.version.Major >= 14)
            {
                this.helper.ExecuteNonQuery(insertTextNote,
                    new SQLiteParameter("@noteid", noteid),
                    new SQLiteParameter("@notekey", this.noteKey),
                    new SQLiteParameter("@cloudstateid", this.maxCloud),
                    new SQLiteParameter("@accountid", accountId),
                    new SQLiteParameter("@notedataid", this.maxNoteData),
                    new SQLiteParameter("@doublecreatetime", addTime),
                    new SQLiteParameter("@lastviewtime", DateTime.MinValue),
                    new SQLiteParameter("@doublemodifytime", addTime),
                    new SQLiteParameter("@uid", guidvalue2),
                    new SQLiteParameter("@snippet", item.Snippet),
                    new SQLiteParameter("@thumbuid", jpgname),
                    new SQLiteParameter("@notetext", item.Title)
                );
            }
            else
            {
                this.helper.ExecuteNonQuery(insertTextNote,
                    new SQLiteParameter("@noteid", noteid),
                    new SQLiteParameter("@notekey", this.noteKey),
                    new SQLiteParameter("@cloudstateid", this.maxCloud),
                    new SQLiteParameter("@accountid", accountId),
                    new SQLiteParameter("@notedataid", this.maxNoteData),
                    new SQLiteParameter("@doublecreatetime", addTime),
                    new SQLiteParameter("@lastviewtime", DateTime.MinValue),
                    new SQLiteParameter("@doublemodifytime", addTime),
                    new SQLiteParameter("@uid", guidvalue2),
                    new SQLiteParameter("@thumbuid", jpgname),
                    new SQLiteParameter("@notetext", item.Title)
                );
            }
             
            // The cloud-state row uses the same new cloud key as the note row's ZCLOUDSTATE, which
            // is what pairs them for the left join in the read queries.
            this.helper.ExecuteNonQuery(NoteSql.InsertTextNoteCloudStateTable,
                  new SQLiteParameter("@notecloudid", this.maxCloud),
                  new SQLiteParameter("@noteopt", this.noteOpt),
                  new SQLiteParameter("@noteid", noteid),
                  new SQLiteParameter("@notekey", this.noteKey),
                  new SQLiteParameter("@doubleTime", addTime)
                  );

            List<BaseIOSNoteAttachmentRecord> attachrecords = new List<BaseIOSNoteAttachmentRecord>();
            bool hasContent = !string.IsNullOrEmpty(item.Content);
            NoteData noteData = new NoteData();
            // The attachment list passed in is empty, so only text is encoded; the length given is
            // the character count after padding.
            byte[] byData = noteData.CreateCompressedNoteData(hasContent, folderid, buffer, item.Content.Length, attachrecords);

            this.helper.ExecuteNonQuery(NoteSql.InsertNoteDataTable, 
                 new SQLiteParameter("@notedataid", this.maxNoteData), 
                 new SQLiteParameter("@notedatatype", this.noteDataKey), 
                 new SQLiteParameter("@noteid", noteid), 
                 new SQLiteParameter("@notedata", byData)
                 );

            // Before 11 the link goes into the join table, named from the ICFolder and ICNote
            // entity numbers; from 11 on the note row's ZFOLDER is updated.
            if (this.version.Major < 11)
            {
                string updateIOS9InNoteFolder = string.Format(NoteSql.UpdateNoteInLocalFolderiOS9, this.userFolderKey, this.noteKey);
                this.helper.ExecuteNonQuery(updateIOS9InNoteFolder, new SQLiteParameter("@folderid", folderid), new SQLiteParameter("@noteid", noteid));
            }
            else
            {
                this.helper.ExecuteNonQuery(NoteSql.UpdateNoteFolderiOS11, new SQLiteParameter("@folderid", folderid), new SQLiteParameter("@noteid", noteid));
            }

            // All three maxima are written back, including note data, whose key this insert has
            // just consumed.
            this.helper.ExecuteNonQuery(NoteSql.UpdateCloudStateMax, new SQLiteParameter("@maxcloud", this.maxCloud));
            this.helper.ExecuteNonQuery(NoteSql.UpdateNoteDataMax, new SQLiteParameter("@notedataid", this.maxNoteData));
            this.helper.ExecuteNonQuery(NoteSql.UpdateObjectMax, new SQLiteParameter("@maxnote", this.maxObject));
        }

        private void AddAttachment(int maxCloud, int noteid, int folderid, double addTime, BaseIOSNoteAttachmentRecord attachment)
        {

        }

        private byte[] Compress(byte[] input)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(memory, CompressionMode.Compress))
                {
                    gzip.Write(input, 0, input.Length);
                }
                return memory.ToArray(); // 一定要写在usiung之外，在dispose之后执行，因为dispose执行压缩，把数据写入stream
            }
        }

        /// <summary>
        /// Applies adds and deletes for each item in the folder; adds go into this folder's id
        /// rather than the item's own FolderId. The return value is that of the last item handled,
        /// and 0 when there are no items or none of them is an add or a delete.
        /// </summary>
        private int ModifyNoteFolder(INoteFolder folder)
        {
            int fRet = 0;
            if (folder.Items != null && folder.Items.Count > 0)
            {
                foreach (INoteItem item in folder.Items)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Add:
                            fRet = this.AddItem(item, folder.Id);
                            break;
                        case DataItemState.Delete:
                            fRet = this.DeleteItem(item);
                            break;
                    }
                }
            }
            return fRet;
        }
        /// <summary>
        /// Delete removes the folder with its items, Modify applies its items' own states, and Add
        /// creates or restores it; any other state returns 0.
        /// </summary>
        public int UpdateFolder(INoteFolder folder)
        {
            int ret = 0;
            switch (folder.ItemState)
            {
                case DataItemState.Delete:
                    ret = this.DeleteFolder(folder);
                    break;
                case DataItemState.Modify:
                    ret = this.ModifyNoteFolder(folder);
                    break;
                case DataItemState.Add:
                    ret = this.AddFolder(folder);
                    break;
            }
            return ret;
        }

        public int UpdateAttachment(BaseIOSNoteAttachment<BaseIOSNoteAttachmentRecord> attachment)
        {
            return -1;
        }

        /// <summary>
        /// Empties the data tables for the store's version and adds up the helper's results.
        /// Z_PRIMARYKEY is not cleared, so the entity numbers and Z_MAX values stay as they were.
        /// </summary>
        public int ClearAll()
        {
            int ret = 0;
            if (this.version.Major >= 13)
            {
                // The 13 list leaves out ZICSEARCHINDEXTRANSACTION and ZNEXTID, which the 13 and
                // later schemas do not create.
                ret += this.helper.ExecuteNonQuery(clearDBiOS13Sqls);
            }
            else
            {
                ret += this.helper.ExecuteNonQuery(clearDBSqls);
            }

            // Only stores of 10 and below have ZICNOTECHANGE, so only they get the extra delete.
            if (this.version.Major <= 10)
            {
                ret += this.helper.ExecuteNonQuery(clear10DBSqls);
            }
            return ret;
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Tables cleared for stores below 13; every one of them exists in both create11DBSqls and
        /// create10DBSqls.
        /// </summary>
        private static readonly string[] clearDBSqls = new string[]{
 "delete from ZICCLOUDSTATE",
 "delete from ZICCLOUDSYNCINGOBJECT",
 "delete from ZICLOCATION",
 "delete from ZICNOTEDATA",
 "delete from ZICSEARCHINDEXTRANSACTION",
 "delete from ZICSERVERCHANGETOKEN",
 "delete from ZNEXTID"
};

        /// <summary>
        /// Tables cleared from 13 on; the same data tables as the older list minus the two that the
        /// 13, 14 and 15 schemas lack.
        /// </summary>
        private static readonly string[] clearDBiOS13Sqls = new string[]{
"delete from ZICCLOUDSTATE",
 "delete from ZICCLOUDSYNCINGOBJECT",
 "delete from ZICLOCATION",
 "delete from ZICNOTEDATA",
 "delete from ZICSERVERCHANGETOKEN"
};

        /// <summary>
        /// ZICNOTECHANGE is created only by create10DBSqls, matching the major version test in
        /// ClearAll.
        /// </summary>
        private static readonly string[] clear10DBSqls = new string[]{
 "delete from ZICNOTECHANGE"
};

        /// <summary>
        /// Schema for 15 and later: all tables first, then indexes. It is the only schema with
        /// ZACCOUNT5 and ZALTTEXT, which the 15 folder insert, account lookup and note field list
        /// rely on. The unique index on ZIDENTIFIER rejects a second row with the same identifier.
        /// </summary>
        private static readonly string[] create15DBSqls = new string[]{
        "CREATE TABLE ACHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZENTITY INTEGER, ZENTITYPK INTEGER, ZTRANSACTIONID INTEGER, ZCOLUMNS BLOB );",
        "CREATE TABLE ATRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZAUTHORTS INTEGER, ZBUNDLEIDTS INTEGER, ZCONTEXTNAMETS INTEGER, ZPROCESSIDTS INTEGER, ZTIMESTAMP FLOAT, ZAUTHOR VARCHAR, ZBUNDLEID VARCHAR, ZCONTEXTNAME VARCHAR, ZPROCESSID VARCHAR, ZQUERYGEN BLOB );",
        "CREATE TABLE ATRANSACTIONSTRING ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNAME VARCHAR );",
        "CREATE TABLE ZICCLOUDSTATE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCURRENTLOCALVERSION INTEGER, ZINCLOUD INTEGER, ZLATESTVERSIONSYNCEDTOCLOUD INTEGER, ZCLOUDSYNCINGOBJECT INTEGER, Z2_CLOUDSYNCINGOBJECT INTEGER, ZLOCALVERSIONDATE TIMESTAMP );",
        "CREATE TABLE ZICCLOUDSYNCINGOBJECT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCRYPTOITERATIONCOUNT INTEGER, ZISPASSWORDPROTECTED INTEGER, ZMARKEDFORDELETION INTEGER, ZMINIMUMSUPPORTEDNOTESVERSION INTEGER, ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZNEEDSTOBEFETCHEDFROMCLOUD INTEGER, ZNEEDSTOSAVEUSERSPECIFICRECORD INTEGER, ZCLOUDSTATE INTEGER, ZACCOUNT INTEGER, ZCHECKEDFORLOCATION INTEGER, ZFILESIZE INTEGER, ZHANDWRITINGSUMMARYVERSION INTEGER, ZHASMARKUPDATA INTEGER, ZIMAGECLASSIFICATIONSUMMARYVERSION INTEGER, ZIMAGEFILTERTYPE INTEGER, ZNEEDSINITIALRELATIONSHIPSETUP INTEGER, ZOCRSUMMARYVERSION INTEGER, ZORIENTATION INTEGER, ZSECTION INTEGER, ZURLEXPIRED INTEGER, ZLOCATION INTEGER, ZMEDIA INTEGER, ZNOTE INTEGER, ZNOTEUSINGTITLEFORNOTETITLE INTEGER, ZPARENTATTACHMENT INTEGER, ZAPPEARANCETYPE INTEGER, ZSCALEWHENDRAWING INTEGER, ZVERSION INTEGER, ZVERSIONOUTOFDATE INTEGER, ZATTACHMENT INTEGER, ZSTATE INTEGER, ZACCOUNT1 INTEGER, ZACCOUNT2 INTEGER, ZMENTIONNOTIFICATIONATTEMPTCOUNT INTEGER, ZMENTIONNOTIFICATIONSTATE INTEGER, ZNOTE1 INTEGER, ZPARENTATTACHMENT1 INTEGER, ZTYPE INTEGER, ZACCOUNT3 INTEGER, ZATTACHMENT1 INTEGER, ZATTACHMENTVIEWTYPE INTEGER, ZISPINNED INTEGER, ZISSYSTEMPAPER INTEGER, ZLEGACYNOTEWASPLAINTEXT INTEGER, ZNOTEHASCHANGES INTEGER, ZPAPERSTYLETYPE INTEGER, ZPREFERREDBACKGROUNDTYPE INTEGER, ZACCOUNT4 INTEGER, ZFOLDER INTEGER, ZNOTEDATA INTEGER, ZTITLESOURCEATTACHMENT INTEGER, ZISHIDDENNOTECONTAINER INTEGER, ZSORTORDER INTEGER, ZOWNER INTEGER, ZACCOUNTTYPE INTEGER, ZDIDCHOOSETOMIGRATE INTEGER, ZDIDFINISHMIGRATION INTEGER, ZDIDMIGRATEONMAC INTEGER, ZSERVERSIDEUPDATETASKFAILURECOUNT INTEGER, ZSTOREDATASEPARATELY INTEGER, ZACCOUNTDATA INTEGER, ZCUSTOMNOTESORTTYPEVALUE INTEGER, ZFOLDERTYPE INTEGER, ZIMPORTEDFROMLEGACY INTEGER, ZACCOUNT5 INTEGER, ZPARENT INTEGER, ZCREATIONDATE TIMESTAMP, ZCROPPINGQUADBOTTOMLEFTX FLOAT, ZCROPPINGQUADBOTTOMLEFTY FLOAT, ZCROPPINGQUADBOTTOMRIGHTX FLOAT, ZCROPPINGQUADBOTTOMRIGHTY FLOAT, ZCROPPINGQUADTOPLEFTX FLOAT, ZCROPPINGQUADTOPLEFTY FLOAT, ZCROPPINGQUADTOPRIGHTX FLOAT, ZCROPPINGQUADTOPRIGHTY FLOAT, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZORIGINX FLOAT, ZORIGINY FLOAT, ZPREVIEWUPDATEDATE TIMESTAMP, ZSIZEHEIGHT FLOAT, ZSIZEWIDTH FLOAT, ZHEIGHT FLOAT, ZMODIFIEDDATE TIMESTAMP, ZSCALE FLOAT, ZWIDTH FLOAT, ZSTATEMODIFICATIONDATE TIMESTAMP, ZCREATIONDATE1 TIMESTAMP, ZCREATIONDATE2 TIMESTAMP, ZMODIFICATIONDATEATIMPORT TIMESTAMP, ZCREATIONDATE3 TIMESTAMP, ZFOLDERMODIFICATIONDATE TIMESTAMP, ZLASTACTIVITYRECENTUPDATESVIEWEDDATE TIMESTAMP, ZLASTACTIVITYSUMMARYVIEWEDDATE TIMESTAMP, ZLASTATTRIBUTIONSVIEWEDDATE TIMESTAMP, ZLASTNOTIFIEDDATE TIMESTAMP, ZLASTOPENEDDATE TIMESTAMP, ZLASTVIEWEDMODIFICATIONDATE TIMESTAMP, ZLEGACYMODIFICATIONDATEATIMPORT TIMESTAMP, ZMODIFICATIONDATE1 TIMESTAMP, ZCUSTOMNOTESORTTYPEMODIFICATIONDATE TIMESTAMP, ZDATEFORLASTTITLEMODIFICATION TIMESTAMP, ZPARENTMODIFICATIONDATE TIMESTAMP, ZIDENTIFIER VARCHAR, ZPASSWORDHINT VARCHAR, ZZONEOWNERNAME VARCHAR, ZADDITIONALINDEXABLETEXT VARCHAR, ZFALLBACKSUBTITLEIOS VARCHAR, ZFALLBACKSUBTITLEMAC VARCHAR, ZFALLBACKTITLE VARCHAR, ZHANDWRITINGSUMMARY VARCHAR, ZIMAGECLASSIFICATIONSUMMARY VARCHAR, ZOCRSUMMARY VARCHAR, ZREMOTEFILEURLSTRING VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR, ZTYPEUTI VARCHAR, ZURLSTRING VARCHAR, ZUSERTITLE VARCHAR, ZDEVICEIDENTIFIER VARCHAR, ZDISPLAYTEXT VARCHAR, ZSTANDARDIZEDCONTENT VARCHAR, ZALTTEXT VARCHAR, ZTOKENCONTENTIDENTIFIER VARCHAR, ZTYPEUTI1 VARCHAR, ZCONTENTHASHATIMPORT VARCHAR, ZFILENAME VARCHAR, ZLEGACYCONTENTHASHATIMPORT VARCHAR, ZLEGACYIMPORTDEVICEIDENTIFIER VARCHAR, ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION VARCHAR, ZSELECTEDINKCOLORSTRING VARCHAR, ZSELECTEDINKIDENTIFIER VARCHAR, ZSNIPPET VARCHAR, ZTHUMBNAILATTACHMENTIDENTIFIER VARCHAR, ZTITLE1 VARCHAR, ZACCOUNTNAMEFORACCOUNTLISTSORTING VARCHAR, ZNESTEDTITLEFORSORTING VARCHAR, ZNAME VARCHAR, ZSERVERSIDEUPDATETASKLASTATTEMPTEDBUILD VARCHAR, ZSERVERSIDEUPDATETASKLASTATTEMPTEDVERSION VARCHAR, ZSERVERSIDEUPDATETASKLASTCOMPLETEDBUILD VARCHAR, ZSERVERSIDEUPDATETASKLASTCOMPLETEDVERSION VARCHAR, ZUSERRECORDNAME VARCHAR, ZSMARTFOLDERQUERYJSON VARCHAR, ZTITLE2 VARCHAR, ZPAPERASSETSURL VARCHAR, ZPAPERDATABASEURL VARCHAR, ZREPLICAIDTOBUNDLEIDENTIFIER BLOB, ZACTIVITYEVENTSDATA BLOB, ZASSETCRYPTOINITIALIZATIONVECTOR BLOB, ZASSETCRYPTOTAG BLOB, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB, ZENCRYPTEDVALUESJSON BLOB, ZREPLICAIDTONOTESVERSIONDATA BLOB, ZSERVERRECORDDATA BLOB, ZSERVERSHAREDATA BLOB, ZUNAPPLIEDENCRYPTEDRECORD BLOB, ZUSERSPECIFICSERVERRECORDDATA BLOB, ZMERGEABLEDATA BLOB, ZFALLBACKIMAGECRYPTOINITIALIZATIONVECTOR BLOB, ZFALLBACKIMAGECRYPTOTAG BLOB, ZLINKPRESENTATIONARCHIVEDMETADATA BLOB, ZMARKUPMODELDATA BLOB, ZMERGEABLEDATA1 BLOB, ZMETADATADATA BLOB, ZSYNAPSEDATA BLOB, ZCRYPTOMETADATAINITIALIZATIONVECTOR BLOB, ZCRYPTOMETADATATAG BLOB, ZENCRYPTEDMETADATA BLOB, ZMETADATA BLOB, ZLASTNOTIFIEDTIMESTAMPDATA BLOB, ZLASTVIEWEDTIMESTAMPDATA BLOB, ZREPLICAIDTOUSERIDDICTDATA BLOB, ZCRYPTOVERIFIER BLOB, ZSERVERSIDEUPDATETASKCONTINUATIONTOKEN BLOB, ZMERGEABLEDATA2 BLOB );",
        "CREATE TABLE ZICLOCATION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZPLACEUPDATED INTEGER, ZATTACHMENT INTEGER, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZPLACEMARKDATA BLOB );",
        "CREATE TABLE ZICNOTEDATA ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOTAG BLOB, ZDATA BLOB );",
        "CREATE TABLE ZICSERVERCHANGETOKEN ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATABASESCOPE INTEGER, ZACCOUNT INTEGER, ZOWNERNAME VARCHAR, ZZONENAME VARCHAR, ZCKSERVERCHANGETOKENDATA BLOB );",
        "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
        "CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
        "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);",

        "CREATE INDEX ACHANGE_ZTRANSACTIONID_INDEX ON ACHANGE (ZTRANSACTIONID);",
        "CREATE INDEX ATRANSACTION_ZAUTHORTS_INDEX ON ATRANSACTION (ZAUTHORTS);",
        "CREATE INDEX ATRANSACTION_ZBUNDLEIDTS_INDEX ON ATRANSACTION (ZBUNDLEIDTS);",
        "CREATE INDEX ATRANSACTION_ZCONTEXTNAMETS_INDEX ON ATRANSACTION (ZCONTEXTNAMETS);",
        "CREATE INDEX ATRANSACTION_ZPROCESSIDTS_INDEX ON ATRANSACTION (ZPROCESSIDTS);",
        "CREATE INDEX ZICCLOUDSTATE_ZCLOUDSYNCINGOBJECT_INDEX ON ZICCLOUDSTATE (ZCLOUDSYNCINGOBJECT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT2_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT2);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT3_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT3);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT4_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT4);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT5_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT5);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNTDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNTDATA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZCLOUDSTATE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZCLOUDSTATE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZFOLDER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZFOLDER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZLOCATION_INDEX ON ZICCLOUDSYNCINGOBJECT (ZLOCATION);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZMEDIA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZMEDIA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTE1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTE1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEDATA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEUSINGTITLEFORNOTETITLE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEUSINGTITLEFORNOTETITLE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZOWNER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZOWNER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENTATTACHMENT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENTATTACHMENT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENTATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENTATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZTITLESOURCEATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZTITLESOURCEATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_Z_ENT_INDEX ON ZICCLOUDSYNCINGOBJECT (Z_ENT);",
        "CREATE INDEX ZICLOCATION_ZATTACHMENT_INDEX ON ZICLOCATION (ZATTACHMENT);",
        "CREATE INDEX ZICLOCATION_Z_ENT_INDEX ON ZICLOCATION (Z_ENT);",
        "CREATE INDEX ZICNOTEDATA_ZNOTE_INDEX ON ZICNOTEDATA (ZNOTE);",
        "CREATE INDEX ZICSERVERCHANGETOKEN_ZACCOUNT_INDEX ON ZICSERVERCHANGETOKEN (ZACCOUNT);",
        "CREATE UNIQUE INDEX Z_ICCloudSyncingObject_UNIQUE_identifier ON ZICCLOUDSYNCINGOBJECT (ZIDENTIFIER COLLATE BINARY ASC);",
        "CREATE UNIQUE INDEX Z_TRANSACTIONSTRING_UNIQUE_NAME ON ATRANSACTIONSTRING (ZNAME COLLATE BINARY ASC);",
        "CREATE INDEX Z_TRANSACTION_TransactionAuthorIndex ON ATRANSACTION (ZAUTHOR COLLATE BINARY ASC);",
        "CREATE INDEX Z_TRANSACTION_TransactionTimestampIndex ON ATRANSACTION (ZTIMESTAMP COLLATE BINARY ASC);"
    };
        /// <summary>
        /// Schema for 14, with indexes following each table. ZACCOUNT4 is its highest account
        /// column, and ZISPINNED, written by the 14 note insert, is present.
        /// </summary>
        private static readonly string[] create14DBSqls = new string[]{
        "CREATE TABLE ACHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZENTITY INTEGER, ZENTITYPK INTEGER, ZTRANSACTIONID INTEGER, ZCOLUMNS BLOB );",
        "CREATE INDEX ACHANGE_ZTRANSACTIONID_INDEX ON ACHANGE (ZTRANSACTIONID);",
        "CREATE TABLE ATRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZAUTHORTS INTEGER, ZBUNDLEIDTS INTEGER, ZCONTEXTNAMETS INTEGER, ZPROCESSIDTS INTEGER, ZTIMESTAMP FLOAT, ZAUTHOR VARCHAR, ZBUNDLEID VARCHAR, ZCONTEXTNAME VARCHAR, ZPROCESSID VARCHAR, ZQUERYGEN BLOB );",
        "CREATE INDEX ATRANSACTION_ZAUTHORTS_INDEX ON ATRANSACTION (ZAUTHORTS);",
        "CREATE INDEX ATRANSACTION_ZBUNDLEIDTS_INDEX ON ATRANSACTION (ZBUNDLEIDTS);",
        "CREATE INDEX ATRANSACTION_ZCONTEXTNAMETS_INDEX ON ATRANSACTION (ZCONTEXTNAMETS);",
        "CREATE INDEX ATRANSACTION_ZPROCESSIDTS_INDEX ON ATRANSACTION (ZPROCESSIDTS);",
        "CREATE INDEX Z_TRANSACTION_TransactionAuthorIndex ON ATRANSACTION (ZAUTHOR COLLATE BINARY ASC);",
        "CREATE INDEX Z_TRANSACTION_TransactionTimestampIndex ON ATRANSACTION (ZTIMESTAMP COLLATE BINARY ASC);",
        "CREATE TABLE ATRANSACTIONSTRING ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNAME VARCHAR );",
        "CREATE UNIQUE INDEX Z_TRANSACTIONSTRING_UNIQUE_NAME ON ATRANSACTIONSTRING (ZNAME COLLATE BINARY ASC);",
        "CREATE TABLE ZICCLOUDSTATE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCURRENTLOCALVERSION INTEGER, ZINCLOUD INTEGER, ZLATESTVERSIONSYNCEDTOCLOUD INTEGER, ZCLOUDSYNCINGOBJECT INTEGER, Z2_CLOUDSYNCINGOBJECT INTEGER, ZLOCALVERSIONDATE TIMESTAMP );",
        "CREATE INDEX ZICCLOUDSTATE_ZCLOUDSYNCINGOBJECT_INDEX ON ZICCLOUDSTATE (ZCLOUDSYNCINGOBJECT);",
        "CREATE TABLE ZICCLOUDSYNCINGOBJECT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCRYPTOITERATIONCOUNT INTEGER, ZISPASSWORDPROTECTED INTEGER, ZMARKEDFORDELETION INTEGER, ZMINIMUMSUPPORTEDNOTESVERSION INTEGER, ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZNEEDSTOBEFETCHEDFROMCLOUD INTEGER, ZNEEDSTOSAVEUSERSPECIFICRECORD INTEGER, ZCLOUDSTATE INTEGER, ZACCOUNT INTEGER, ZCHECKEDFORLOCATION INTEGER, ZFILESIZE INTEGER, ZHANDWRITINGSUMMARYVERSION INTEGER, ZHASMARKUPDATA INTEGER, ZIMAGECLASSIFICATIONSUMMARYVERSION INTEGER, ZIMAGEFILTERTYPE INTEGER, ZNEEDSINITIALRELATIONSHIPSETUP INTEGER, ZOCRSUMMARYVERSION INTEGER, ZORIENTATION INTEGER, ZSECTION INTEGER, ZLOCATION INTEGER, ZMEDIA INTEGER, ZNOTE INTEGER, ZNOTEUSINGTITLEFORNOTETITLE INTEGER, ZPARENTATTACHMENT INTEGER, ZAPPEARANCETYPE INTEGER, ZSCALEWHENDRAWING INTEGER, ZVERSION INTEGER, ZVERSIONOUTOFDATE INTEGER, ZATTACHMENT INTEGER, ZSTATE INTEGER, ZACCOUNT1 INTEGER, ZTYPE INTEGER, ZACCOUNT2 INTEGER, ZATTACHMENT1 INTEGER, ZATTACHMENTVIEWTYPE INTEGER, ZISPINNED INTEGER, ZLEGACYNOTEWASPLAINTEXT INTEGER, ZNOTEHASCHANGES INTEGER, ZPAPERSTYLETYPE INTEGER, ZPREFERREDBACKGROUNDTYPE INTEGER, ZACCOUNT3 INTEGER, ZFOLDER INTEGER, ZNOTEDATA INTEGER, ZTITLESOURCEATTACHMENT INTEGER, ZISHIDDENNOTECONTAINER INTEGER, ZSORTORDER INTEGER, ZOWNER INTEGER, ZACCOUNTTYPE INTEGER, ZDIDCHOOSETOMIGRATE INTEGER, ZDIDFINISHMIGRATION INTEGER, ZDIDMIGRATEONMAC INTEGER, ZSTOREDATASEPARATELY INTEGER, ZACCOUNTDATA INTEGER, ZCUSTOMNOTESORTTYPEVALUE INTEGER, ZFOLDERTYPE INTEGER, ZIMPORTEDFROMLEGACY INTEGER, ZACCOUNT4 INTEGER, ZPARENT INTEGER, ZCREATIONDATE TIMESTAMP, ZCROPPINGQUADBOTTOMLEFTX FLOAT, ZCROPPINGQUADBOTTOMLEFTY FLOAT, ZCROPPINGQUADBOTTOMRIGHTX FLOAT, ZCROPPINGQUADBOTTOMRIGHTY FLOAT, ZCROPPINGQUADTOPLEFTX FLOAT, ZCROPPINGQUADTOPLEFTY FLOAT, ZCROPPINGQUADTOPRIGHTX FLOAT, ZCROPPINGQUADTOPRIGHTY FLOAT, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZORIGINX FLOAT, ZORIGINY FLOAT, ZPREVIEWUPDATEDATE TIMESTAMP, ZSIZEHEIGHT FLOAT, ZSIZEWIDTH FLOAT, ZHEIGHT FLOAT, ZMODIFIEDDATE TIMESTAMP, ZSCALE FLOAT, ZWIDTH FLOAT, ZSTATEMODIFICATIONDATE TIMESTAMP, ZMODIFICATIONDATEATIMPORT TIMESTAMP, ZCREATIONDATE1 TIMESTAMP, ZFOLDERMODIFICATIONDATE TIMESTAMP, ZLASTNOTIFIEDDATE TIMESTAMP, ZLASTOPENEDDATE TIMESTAMP, ZLASTVIEWEDMODIFICATIONDATE TIMESTAMP, ZLEGACYMODIFICATIONDATEATIMPORT TIMESTAMP, ZMODIFICATIONDATE1 TIMESTAMP, ZCUSTOMNOTESORTTYPEMODIFICATIONDATE TIMESTAMP, ZDATEFORLASTTITLEMODIFICATION TIMESTAMP, ZPARENTMODIFICATIONDATE TIMESTAMP, ZIDENTIFIER VARCHAR, ZPASSWORDHINT VARCHAR, ZZONEOWNERNAME VARCHAR, ZADDITIONALINDEXABLETEXT VARCHAR, ZFALLBACKSUBTITLEIOS VARCHAR, ZFALLBACKSUBTITLEMAC VARCHAR, ZFALLBACKTITLE VARCHAR, ZHANDWRITINGSUMMARY VARCHAR, ZIMAGECLASSIFICATIONSUMMARY VARCHAR, ZOCRSUMMARY VARCHAR, ZREMOTEFILEURLSTRING VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR, ZTYPEUTI VARCHAR, ZURLSTRING VARCHAR, ZUSERTITLE VARCHAR, ZDEVICEIDENTIFIER VARCHAR, ZCONTENTHASHATIMPORT VARCHAR, ZFILENAME VARCHAR, ZLEGACYCONTENTHASHATIMPORT VARCHAR, ZLEGACYIMPORTDEVICEIDENTIFIER VARCHAR, ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION VARCHAR, ZSELECTEDINKCOLORSTRING VARCHAR, ZSELECTEDINKIDENTIFIER VARCHAR, ZSNIPPET VARCHAR, ZTHUMBNAILATTACHMENTIDENTIFIER VARCHAR, ZTITLE1 VARCHAR, ZACCOUNTNAMEFORACCOUNTLISTSORTING VARCHAR, ZNESTEDTITLEFORSORTING VARCHAR, ZNAME VARCHAR, ZUSERRECORDNAME VARCHAR, ZTITLE2 VARCHAR, ZASSETCRYPTOINITIALIZATIONVECTOR BLOB, ZASSETCRYPTOTAG BLOB, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB, ZENCRYPTEDVALUESJSON BLOB, ZSERVERRECORDDATA BLOB, ZSERVERSHAREDATA BLOB, ZUNAPPLIEDENCRYPTEDRECORD BLOB, ZUSERSPECIFICSERVERRECORDDATA BLOB, ZMERGEABLEDATA BLOB, ZFALLBACKIMAGECRYPTOINITIALIZATIONVECTOR BLOB, ZFALLBACKIMAGECRYPTOTAG BLOB, ZMARKUPMODELDATA BLOB, ZMERGEABLEDATA1 BLOB, ZMETADATADATA BLOB, ZCRYPTOMETADATAINITIALIZATIONVECTOR BLOB, ZCRYPTOMETADATATAG BLOB, ZENCRYPTEDMETADATA BLOB, ZMETADATA BLOB, ZLASTNOTIFIEDTIMESTAMPDATA BLOB, ZLASTVIEWEDTIMESTAMPDATA BLOB, ZREPLICAIDTOUSERIDDICTDATA BLOB, ZCRYPTOVERIFIER BLOB, ZMERGEABLEDATA2 BLOB );",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZCLOUDSTATE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZCLOUDSTATE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZLOCATION_INDEX ON ZICCLOUDSYNCINGOBJECT (ZLOCATION);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZMEDIA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZMEDIA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEUSINGTITLEFORNOTETITLE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEUSINGTITLEFORNOTETITLE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENTATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENTATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT2_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT2);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT3_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT3);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZFOLDER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZFOLDER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEDATA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZTITLESOURCEATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZTITLESOURCEATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZOWNER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZOWNER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNTDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNTDATA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT4_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT4);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_Z_ENT_INDEX ON ZICCLOUDSYNCINGOBJECT (Z_ENT);",
        "CREATE UNIQUE INDEX Z_ICCloudSyncingObject_UNIQUE_identifier ON ZICCLOUDSYNCINGOBJECT (ZIDENTIFIER COLLATE BINARY ASC);",
        "CREATE TABLE ZICLOCATION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZPLACEUPDATED INTEGER, ZATTACHMENT INTEGER, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZPLACEMARKDATA BLOB );",
        "CREATE INDEX ZICLOCATION_ZATTACHMENT_INDEX ON ZICLOCATION (ZATTACHMENT);",
        "CREATE INDEX ZICLOCATION_Z_ENT_INDEX ON ZICLOCATION (Z_ENT);",
        "CREATE TABLE ZICNOTEDATA ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOTAG BLOB, ZDATA BLOB );",
        "CREATE INDEX ZICNOTEDATA_ZNOTE_INDEX ON ZICNOTEDATA (ZNOTE);",
        "CREATE TABLE ZICSERVERCHANGETOKEN ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATABASESCOPE INTEGER, ZACCOUNT INTEGER, ZOWNERNAME VARCHAR, ZZONENAME VARCHAR, ZCKSERVERCHANGETOKENDATA BLOB );",
        "CREATE INDEX ZICSERVERCHANGETOKEN_ZACCOUNT_INDEX ON ZICSERVERCHANGETOKEN (ZACCOUNT);",
        "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
        "CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
        "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);"
        };
        /// <summary>
        /// Schema for 13; like the 14 schema it has ZACCOUNT4 and ZCUSTOMNOTESORTTYPEVALUE, which
        /// the 13 folder insert writes.
        /// </summary>
        private static readonly string[] create13DBSqls = new string[]{
        "CREATE TABLE ACHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZENTITY INTEGER, ZENTITYPK INTEGER, ZTRANSACTIONID INTEGER, ZCOLUMNS BLOB );",
        "CREATE INDEX ACHANGE_ZTRANSACTIONID_INDEX ON ACHANGE (ZTRANSACTIONID);",
        "CREATE TABLE ATRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZAUTHORTS INTEGER, ZBUNDLEIDTS INTEGER, ZCONTEXTNAMETS INTEGER, ZPROCESSIDTS INTEGER, ZTIMESTAMP FLOAT, ZAUTHOR VARCHAR, ZBUNDLEID VARCHAR, ZCONTEXTNAME VARCHAR, ZPROCESSID VARCHAR, ZQUERYGEN BLOB );",
        "CREATE INDEX ATRANSACTION_ZAUTHORTS_INDEX ON ATRANSACTION (ZAUTHORTS);",
        "CREATE INDEX ATRANSACTION_ZBUNDLEIDTS_INDEX ON ATRANSACTION (ZBUNDLEIDTS);",
        "CREATE INDEX ATRANSACTION_ZCONTEXTNAMETS_INDEX ON ATRANSACTION (ZCONTEXTNAMETS);",
        "CREATE INDEX ATRANSACTION_ZPROCESSIDTS_INDEX ON ATRANSACTION (ZPROCESSIDTS);",
        "CREATE INDEX Z_TRANSACTION_TransactionAuthorIndex ON ATRANSACTION (ZAUTHOR COLLATE BINARY ASC);",
        "CREATE INDEX Z_TRANSACTION_TransactionTimestampIndex ON ATRANSACTION (ZTIMESTAMP COLLATE BINARY ASC);",
        "CREATE TABLE ATRANSACTIONSTRING ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNAME VARCHAR );",
        "CREATE UNIQUE INDEX Z_TRANSACTIONSTRING_UNIQUE_NAME ON ATRANSACTIONSTRING (ZNAME COLLATE BINARY ASC);",
        "CREATE TABLE ZICCLOUDSTATE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCURRENTLOCALVERSION INTEGER, ZINCLOUD INTEGER, ZLATESTVERSIONSYNCEDTOCLOUD INTEGER, ZCLOUDSYNCINGOBJECT INTEGER, Z2_CLOUDSYNCINGOBJECT INTEGER, ZLOCALVERSIONDATE TIMESTAMP );",
        "CREATE INDEX ZICCLOUDSTATE_ZCLOUDSYNCINGOBJECT_INDEX ON ZICCLOUDSTATE (ZCLOUDSYNCINGOBJECT);",
        "CREATE TABLE ZICCLOUDSYNCINGOBJECT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCRYPTOITERATIONCOUNT INTEGER, ZISPASSWORDPROTECTED INTEGER, ZMARKEDFORDELETION INTEGER, ZMINIMUMSUPPORTEDNOTESVERSION INTEGER, ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZNEEDSTOBEFETCHEDFROMCLOUD INTEGER, ZNEEDSTOSAVEUSERSPECIFICRECORD INTEGER, ZCLOUDSTATE INTEGER, ZACCOUNT INTEGER, ZCHECKEDFORLOCATION INTEGER, ZFILESIZE INTEGER, ZHANDWRITINGSUMMARYVERSION INTEGER, ZHASMARKUPDATA INTEGER, ZIMAGECLASSIFICATIONSUMMARYVERSION INTEGER, ZIMAGEFILTERTYPE INTEGER, ZOCRSUMMARYVERSION INTEGER, ZORIENTATION INTEGER, ZSECTION INTEGER, ZLOCATION INTEGER, ZMEDIA INTEGER, ZNOTE INTEGER, ZNOTEUSINGTITLEFORNOTETITLE INTEGER, ZPARENTATTACHMENT INTEGER, ZAPPEARANCETYPE INTEGER, ZSCALEWHENDRAWING INTEGER, ZVERSION INTEGER, ZVERSIONOUTOFDATE INTEGER, ZATTACHMENT INTEGER, ZSTATE INTEGER, ZACCOUNT1 INTEGER, ZTYPE INTEGER, ZACCOUNT2 INTEGER, ZATTACHMENT1 INTEGER, ZATTACHMENTVIEWTYPE INTEGER, ZISPINNED INTEGER, ZLEGACYNOTEWASPLAINTEXT INTEGER, ZNOTEHASCHANGES INTEGER, ZPAPERSTYLETYPE INTEGER, ZPREFERREDBACKGROUNDTYPE INTEGER, ZACCOUNT3 INTEGER, ZFOLDER INTEGER, ZNOTEDATA INTEGER, ZTITLESOURCEATTACHMENT INTEGER, ZISHIDDENNOTECONTAINER INTEGER, ZSORTORDER INTEGER, ZOWNER INTEGER, ZACCOUNTTYPE INTEGER, ZDIDCHOOSETOMIGRATE INTEGER, ZDIDFINISHMIGRATION INTEGER, ZDIDMIGRATEONMAC INTEGER, ZSTOREDATASEPARATELY INTEGER, ZACCOUNTDATA INTEGER, ZCUSTOMNOTESORTTYPEVALUE INTEGER, ZFOLDERTYPE INTEGER, ZIMPORTEDFROMLEGACY INTEGER, ZACCOUNT4 INTEGER, ZPARENT INTEGER, ZCREATIONDATE TIMESTAMP, ZCROPPINGQUADBOTTOMLEFTX FLOAT, ZCROPPINGQUADBOTTOMLEFTY FLOAT, ZCROPPINGQUADBOTTOMRIGHTX FLOAT, ZCROPPINGQUADBOTTOMRIGHTY FLOAT, ZCROPPINGQUADTOPLEFTX FLOAT, ZCROPPINGQUADTOPLEFTY FLOAT, ZCROPPINGQUADTOPRIGHTX FLOAT, ZCROPPINGQUADTOPRIGHTY FLOAT, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZORIGINX FLOAT, ZORIGINY FLOAT, ZPREVIEWUPDATEDATE TIMESTAMP, ZSIZEHEIGHT FLOAT, ZSIZEWIDTH FLOAT, ZHEIGHT FLOAT, ZMODIFIEDDATE TIMESTAMP, ZSCALE FLOAT, ZWIDTH FLOAT, ZSTATEMODIFICATIONDATE TIMESTAMP, ZMODIFICATIONDATEATIMPORT TIMESTAMP, ZCREATIONDATE1 TIMESTAMP, ZFOLDERMODIFICATIONDATE TIMESTAMP, ZLASTNOTIFIEDDATE TIMESTAMP, ZLASTVIEWEDMODIFICATIONDATE TIMESTAMP, ZLEGACYMODIFICATIONDATEATIMPORT TIMESTAMP, ZMODIFICATIONDATE1 TIMESTAMP, ZCUSTOMNOTESORTTYPEMODIFICATIONDATE TIMESTAMP, ZDATEFORLASTTITLEMODIFICATION TIMESTAMP, ZPARENTMODIFICATIONDATE TIMESTAMP, ZIDENTIFIER VARCHAR, ZPASSWORDHINT VARCHAR, ZZONEOWNERNAME VARCHAR, ZADDITIONALINDEXABLETEXT VARCHAR, ZFALLBACKSUBTITLEIOS VARCHAR, ZFALLBACKSUBTITLEMAC VARCHAR, ZFALLBACKTITLE VARCHAR, ZHANDWRITINGSUMMARY VARCHAR, ZIMAGECLASSIFICATIONSUMMARY VARCHAR, ZOCRSUMMARY VARCHAR, ZREMOTEFILEURLSTRING VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR, ZTYPEUTI VARCHAR, ZURLSTRING VARCHAR, ZUSERTITLE VARCHAR, ZDEVICEIDENTIFIER VARCHAR, ZCONTENTHASHATIMPORT VARCHAR, ZFILENAME VARCHAR, ZLEGACYCONTENTHASHATIMPORT VARCHAR, ZLEGACYIMPORTDEVICEIDENTIFIER VARCHAR, ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION VARCHAR, ZSELECTEDINKCOLORSTRING VARCHAR, ZSELECTEDINKIDENTIFIER VARCHAR, ZSNIPPET VARCHAR, ZTHUMBNAILATTACHMENTIDENTIFIER VARCHAR, ZTITLE1 VARCHAR, ZACCOUNTNAMEFORACCOUNTLISTSORTING VARCHAR, ZNESTEDTITLEFORSORTING VARCHAR, ZNAME VARCHAR, ZUSERRECORDNAME VARCHAR, ZTITLE2 VARCHAR, ZASSETCRYPTOINITIALIZATIONVECTOR BLOB, ZASSETCRYPTOTAG BLOB, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB, ZENCRYPTEDVALUESJSON BLOB, ZSERVERRECORDDATA BLOB, ZSERVERSHAREDATA BLOB, ZUNAPPLIEDENCRYPTEDRECORD BLOB, ZUSERSPECIFICSERVERRECORDDATA BLOB, ZMERGEABLEDATA BLOB, ZFALLBACKIMAGECRYPTOINITIALIZATIONVECTOR BLOB, ZFALLBACKIMAGECRYPTOTAG BLOB, ZMARKUPMODELDATA BLOB, ZMERGEABLEDATA1 BLOB, ZMETADATADATA BLOB, ZCRYPTOMETADATAINITIALIZATIONVECTOR BLOB, ZCRYPTOMETADATATAG BLOB, ZENCRYPTEDMETADATA BLOB, ZMETADATA BLOB, ZLASTNOTIFIEDTIMESTAMPDATA BLOB, ZLASTVIEWEDTIMESTAMPDATA BLOB, ZREPLICAIDTOUSERIDDICTDATA BLOB, ZCRYPTOVERIFIER BLOB, ZMERGEABLEDATA2 BLOB );",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZCLOUDSTATE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZCLOUDSTATE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZLOCATION_INDEX ON ZICCLOUDSYNCINGOBJECT (ZLOCATION);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZMEDIA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZMEDIA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEUSINGTITLEFORNOTETITLE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEUSINGTITLEFORNOTETITLE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENTATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENTATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT2_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT2);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT3_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT3);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZFOLDER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZFOLDER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEDATA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZTITLESOURCEATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZTITLESOURCEATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZOWNER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZOWNER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNTDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNTDATA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT4_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT4);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_Z_ENT_INDEX ON ZICCLOUDSYNCINGOBJECT (Z_ENT);",
        "CREATE UNIQUE INDEX Z_ICCloudSyncingObject_UNIQUE_identifier ON ZICCLOUDSYNCINGOBJECT (ZIDENTIFIER COLLATE BINARY ASC);",
        "CREATE TABLE ZICLOCATION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZPLACEUPDATED INTEGER, ZATTACHMENT INTEGER, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZPLACEMARKDATA BLOB );",
        "CREATE INDEX ZICLOCATION_ZATTACHMENT_INDEX ON ZICLOCATION (ZATTACHMENT);",
        "CREATE INDEX ZICLOCATION_Z_ENT_INDEX ON ZICLOCATION (Z_ENT);",
        "CREATE TABLE ZICNOTEDATA ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOTAG BLOB, ZDATA BLOB );",
        "CREATE INDEX ZICNOTEDATA_ZNOTE_INDEX ON ZICNOTEDATA (ZNOTE);",
        "CREATE TABLE ZICSERVERCHANGETOKEN ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATABASESCOPE INTEGER, ZACCOUNT INTEGER, ZOWNERNAME VARCHAR, ZZONENAME VARCHAR, ZCKSERVERCHANGETOKENDATA BLOB );",
        "CREATE INDEX ZICSERVERCHANGETOKEN_ZACCOUNT_INDEX ON ZICSERVERCHANGETOKEN (ZACCOUNT);",
        "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
        "CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
        "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);"
        };
        /// <summary>
        /// Schema for 11 and 12. ZFOLDER is present, so notes link to folders directly. ZACCOUNT3
        /// is the highest account column. ZIDENTIFIER is declared UNIQUE on the column itself, and
        /// ZICSEARCHINDEXTRANSACTION and ZNEXTID are created for clearDBSqls to empty.
        /// </summary>
        private static readonly string[] create11DBSqls = new string[]{
        "CREATE TABLE ACHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZENTITY INTEGER, ZENTITYPK INTEGER, ZTRANSACTIONID INTEGER, ZCOLUMNS BLOB );",
        "CREATE INDEX ACHANGE_ZTRANSACTIONID_INDEX ON ACHANGE (ZTRANSACTIONID);",
        "CREATE TABLE ATRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZTIMESTAMP FLOAT, ZAUTHOR VARCHAR, ZBUNDLEID VARCHAR, ZCONTEXTNAME VARCHAR, ZPROCESSID VARCHAR, ZQUERYGEN BLOB );",
        "CREATE INDEX Z_TRANSACTION_TransactionAuthorIndex ON ATRANSACTION (ZAUTHOR COLLATE BINARY ASC);",
        "CREATE INDEX Z_TRANSACTION_TransactionTimestampIndex ON ATRANSACTION (ZTIMESTAMP COLLATE BINARY ASC);",
        "CREATE TABLE ZICCLOUDSTATE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCURRENTLOCALVERSION INTEGER, ZINCLOUD INTEGER, ZLATESTVERSIONSYNCEDTOCLOUD INTEGER, ZCLOUDSYNCINGOBJECT INTEGER, Z2_CLOUDSYNCINGOBJECT INTEGER, ZLOCALVERSIONDATE TIMESTAMP );",
        "CREATE INDEX ZICCLOUDSTATE_ZCLOUDSYNCINGOBJECT_INDEX ON ZICCLOUDSTATE (ZCLOUDSYNCINGOBJECT);",
        "CREATE TABLE ZICCLOUDSYNCINGOBJECT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCRYPTOITERATIONCOUNT INTEGER, ZISPASSWORDPROTECTED INTEGER, ZMARKEDFORDELETION INTEGER, ZMINIMUMSUPPORTEDNOTESVERSION INTEGER, ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZNEEDSTOBEFETCHEDFROMCLOUD INTEGER, ZNEEDSTOSAVEUSERSPECIFICRECORD INTEGER, ZCLOUDSTATE INTEGER, ZCHECKEDFORLOCATION INTEGER, ZFILESIZE INTEGER, ZHASMARKUPDATA INTEGER, ZIMAGEFILTERTYPE INTEGER, ZORIENTATION INTEGER, ZSECTION INTEGER, ZLOCATION INTEGER, ZMEDIA INTEGER, ZNOTE INTEGER, ZNOTEUSINGTITLEFORNOTETITLE INTEGER, ZPARENTATTACHMENT INTEGER, ZSCALEWHENDRAWING INTEGER, ZVERSION INTEGER, ZVERSIONOUTOFDATE INTEGER, ZATTACHMENT INTEGER, ZSTATE INTEGER, ZACCOUNT INTEGER, ZTYPE INTEGER, ZACCOUNT1 INTEGER, ZATTACHMENT1 INTEGER, ZATTACHMENTVIEWTYPE INTEGER, ZISPINNED INTEGER, ZLEGACYNOTEWASPLAINTEXT INTEGER, ZNOTEHASCHANGES INTEGER, ZPAPERSTYLETYPE INTEGER, ZACCOUNT2 INTEGER, ZFOLDER INTEGER, ZNOTEDATA INTEGER, ZTITLESOURCEATTACHMENT INTEGER, ZISHIDDENNOTECONTAINER INTEGER, ZSORTORDER INTEGER, ZOWNER INTEGER, ZACCOUNTTYPE INTEGER, ZDIDCHOOSETOMIGRATE INTEGER, ZDIDFINISHMIGRATION INTEGER, ZDIDMIGRATEONMAC INTEGER, ZFOLDERTYPE INTEGER, ZIMPORTEDFROMLEGACY INTEGER, ZACCOUNT3 INTEGER, ZPARENT INTEGER, ZCREATIONDATE TIMESTAMP, ZCROPPINGQUADBOTTOMLEFTX FLOAT, ZCROPPINGQUADBOTTOMLEFTY FLOAT, ZCROPPINGQUADBOTTOMRIGHTX FLOAT, ZCROPPINGQUADBOTTOMRIGHTY FLOAT, ZCROPPINGQUADTOPLEFTX FLOAT, ZCROPPINGQUADTOPLEFTY FLOAT, ZCROPPINGQUADTOPRIGHTX FLOAT, ZCROPPINGQUADTOPRIGHTY FLOAT, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZORIGINX FLOAT, ZORIGINY FLOAT, ZPREVIEWUPDATEDATE TIMESTAMP, ZSIZEHEIGHT FLOAT, ZSIZEWIDTH FLOAT, ZHEIGHT FLOAT, ZMODIFIEDDATE TIMESTAMP, ZSCALE FLOAT, ZWIDTH FLOAT, ZSTATEMODIFICATIONDATE TIMESTAMP, ZMODIFICATIONDATEATIMPORT TIMESTAMP, ZCREATIONDATE1 TIMESTAMP, ZFOLDERMODIFICATIONDATE TIMESTAMP, ZLASTNOTIFIEDDATE TIMESTAMP, ZLASTVIEWEDMODIFICATIONDATE TIMESTAMP, ZLEGACYMODIFICATIONDATEATIMPORT TIMESTAMP, ZMODIFICATIONDATE1 TIMESTAMP, ZDATEFORLASTTITLEMODIFICATION TIMESTAMP, ZPARENTMODIFICATIONDATE TIMESTAMP, ZIDENTIFIER VARCHAR UNIQUE, ZPASSWORDHINT VARCHAR, ZZONEOWNERNAME VARCHAR, ZADDITIONALINDEXABLETEXT VARCHAR, ZFALLBACKSUBTITLEIOS VARCHAR, ZFALLBACKSUBTITLEMAC VARCHAR, ZFALLBACKTITLE VARCHAR, ZREMOTEFILEURLSTRING VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR, ZTYPEUTI VARCHAR, ZURLSTRING VARCHAR, ZUSERTITLE VARCHAR, ZDEVICEIDENTIFIER VARCHAR, ZCONTENTHASHATIMPORT VARCHAR, ZFILENAME VARCHAR, ZLEGACYCONTENTHASHATIMPORT VARCHAR, ZLEGACYIMPORTDEVICEIDENTIFIER VARCHAR, ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION VARCHAR, ZSELECTEDINKCOLORSTRING VARCHAR, ZSELECTEDINKIDENTIFIER VARCHAR, ZSNIPPET VARCHAR, ZTHUMBNAILATTACHMENTIDENTIFIER VARCHAR, ZTITLE1 VARCHAR, ZACCOUNTNAMEFORACCOUNTLISTSORTING VARCHAR, ZNESTEDTITLEFORSORTING VARCHAR, ZNAME VARCHAR, ZUSERRECORDNAME VARCHAR, ZTITLE2 VARCHAR, ZASSETCRYPTOINITIALIZATIONVECTOR BLOB, ZASSETCRYPTOTAG BLOB, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB, ZENCRYPTEDVALUESJSON BLOB, ZSERVERRECORDDATA BLOB, ZSERVERSHAREDATA BLOB, ZUNAPPLIEDENCRYPTEDRECORD BLOB, ZUSERSPECIFICSERVERRECORDDATA BLOB, ZFALLBACKIMAGECRYPTOINITIALIZATIONVECTOR BLOB, ZFALLBACKIMAGECRYPTOTAG BLOB, ZMARKUPMODELDATA BLOB, ZMERGEABLEDATA BLOB, ZMETADATADATA BLOB, ZCRYPTOMETADATAINITIALIZATIONVECTOR BLOB, ZCRYPTOMETADATATAG BLOB, ZENCRYPTEDMETADATA BLOB, ZMETADATA BLOB, ZLASTNOTIFIEDTIMESTAMPDATA BLOB, ZLASTVIEWEDTIMESTAMPDATA BLOB, ZREPLICAIDTOUSERIDDICTDATA BLOB, ZCRYPTOVERIFIER BLOB );",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZCLOUDSTATE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZCLOUDSTATE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZLOCATION_INDEX ON ZICCLOUDSYNCINGOBJECT (ZLOCATION);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZMEDIA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZMEDIA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEUSINGTITLEFORNOTETITLE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEUSINGTITLEFORNOTETITLE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENTATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENTATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT2_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT2);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZFOLDER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZFOLDER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEDATA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZTITLESOURCEATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZTITLESOURCEATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZOWNER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZOWNER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT3_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT3);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_Z_ENT_INDEX ON ZICCLOUDSYNCINGOBJECT (Z_ENT);",
        "CREATE TABLE ZICLOCATION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZPLACEUPDATED INTEGER, ZATTACHMENT INTEGER, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZPLACEMARKDATA BLOB );",
        "CREATE INDEX ZICLOCATION_ZATTACHMENT_INDEX ON ZICLOCATION (ZATTACHMENT);",
        "CREATE INDEX ZICLOCATION_Z_ENT_INDEX ON ZICLOCATION (Z_ENT);",
        "CREATE TABLE ZICNOTEDATA ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOTAG BLOB, ZDATA BLOB );",
        "CREATE INDEX ZICNOTEDATA_ZNOTE_INDEX ON ZICNOTEDATA (ZNOTE);",
        "CREATE TABLE ZICSEARCHINDEXTRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZLASTTRANSACTIONID INTEGER, ZIDENTIFIER VARCHAR );",
        "CREATE TABLE ZICSERVERCHANGETOKEN ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATABASESCOPE INTEGER, ZACCOUNT INTEGER, ZOWNERNAME VARCHAR, ZZONENAME VARCHAR, ZCKSERVERCHANGETOKENDATA BLOB );",
        "CREATE INDEX ZICSERVERCHANGETOKEN_ZACCOUNT_INDEX ON ZICSERVERCHANGETOKEN (ZACCOUNT);",
        "CREATE TABLE ZNEXTID ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCOUNTER INTEGER );",
        "CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
        "CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
        "CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);"
        };
        /// <summary>
        /// Schema for stores below 11. It has no ZFOLDER column, so notes reach folders through
        /// Z_11NOTES, whose numbers equal the ICFolder (11) and ICNote (8) entities in
        /// createDBBaseDataSqls. It also has ZICNOTECHANGE, and ZCREATIONDATE for the 9 field list.
        /// </summary>
        private static readonly string[] create10DBSqls = new string[]{
        "CREATE TABLE ZICCLOUDSTATE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCURRENTLOCALVERSION INTEGER, ZINCLOUD INTEGER, ZLATESTVERSIONSYNCEDTOCLOUD INTEGER, ZCLOUDSYNCINGOBJECT INTEGER, Z2_CLOUDSYNCINGOBJECT INTEGER, ZLOCALVERSIONDATE TIMESTAMP );",
        "CREATE INDEX ZICCLOUDSTATE_ZCLOUDSYNCINGOBJECT_INDEX ON ZICCLOUDSTATE (ZCLOUDSYNCINGOBJECT);",
        "CREATE TABLE ZICCLOUDSYNCINGOBJECT ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCRYPTOITERATIONCOUNT INTEGER, ZISPASSWORDPROTECTED INTEGER, ZMARKEDFORDELETION INTEGER, ZMINIMUMSUPPORTEDNOTESVERSION INTEGER, ZNEEDSINITIALFETCHFROMCLOUD INTEGER, ZNEEDSTOBEFETCHEDFROMCLOUD INTEGER, ZNEEDSTOSAVEUSERSPECIFICRECORD INTEGER, ZCLOUDSTATE INTEGER, ZCHECKEDFORLOCATION INTEGER, ZFILESIZE INTEGER, ZHASMARKUPDATA INTEGER, ZIMAGEFILTERTYPE INTEGER, ZORIENTATION INTEGER, ZSECTION INTEGER, ZLOCATION INTEGER, ZMEDIA INTEGER, ZNOTE INTEGER, ZPARENTATTACHMENT INTEGER, ZSCALEWHENDRAWING INTEGER, ZVERSION INTEGER, ZVERSIONOUTOFDATE INTEGER, ZATTACHMENT INTEGER, ZSTATE INTEGER, ZACCOUNT INTEGER, ZTYPE INTEGER, ZACCOUNT1 INTEGER, ZATTACHMENT1 INTEGER, ZATTACHMENTVIEWTYPE INTEGER, ZINTEGERID INTEGER, ZLEGACYNOTEINTEGERID INTEGER, ZLEGACYNOTEWASPLAINTEXT INTEGER, ZNOTEHASCHANGES INTEGER, ZACCOUNT2 INTEGER, ZNOTEDATA INTEGER, ZISHIDDENNOTECONTAINER INTEGER, ZSORTORDER INTEGER, ZOWNER INTEGER, ZACCOUNTTYPE INTEGER, ZDIDCHOOSETOMIGRATE INTEGER, ZDIDFINISHMIGRATION INTEGER, ZDIDMIGRATEONMAC INTEGER, ZFOLDERTYPE INTEGER, ZIMPORTEDFROMLEGACY INTEGER, ZACCOUNT3 INTEGER, ZPARENT INTEGER, ZCREATIONDATE TIMESTAMP, ZCROPPINGQUADBOTTOMLEFTX FLOAT, ZCROPPINGQUADBOTTOMLEFTY FLOAT, ZCROPPINGQUADBOTTOMRIGHTX FLOAT, ZCROPPINGQUADBOTTOMRIGHTY FLOAT, ZCROPPINGQUADTOPLEFTX FLOAT, ZCROPPINGQUADTOPLEFTY FLOAT, ZCROPPINGQUADTOPRIGHTX FLOAT, ZCROPPINGQUADTOPRIGHTY FLOAT, ZDURATION FLOAT, ZMODIFICATIONDATE TIMESTAMP, ZORIGINX FLOAT, ZORIGINY FLOAT, ZPREVIEWUPDATEDATE TIMESTAMP, ZSIZEHEIGHT FLOAT, ZSIZEWIDTH FLOAT, ZHEIGHT FLOAT, ZMODIFIEDDATE TIMESTAMP, ZSCALE FLOAT, ZWIDTH FLOAT, ZSTATEMODIFICATIONDATE TIMESTAMP, ZMODIFICATIONDATEATIMPORT TIMESTAMP, ZCREATIONDATE1 TIMESTAMP, ZFOLDERSMODIFICATIONDATE TIMESTAMP, ZLASTVIEWEDMODIFICATIONDATE TIMESTAMP, ZLEGACYMODIFICATIONDATEATIMPORT TIMESTAMP, ZMODIFICATIONDATE1 TIMESTAMP, ZDATEFORLASTTITLEMODIFICATION TIMESTAMP, ZPARENTMODIFICATIONDATE TIMESTAMP, ZIDENTIFIER VARCHAR UNIQUE, ZPASSWORDHINT VARCHAR, ZZONEOWNERNAME VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR, ZTYPEUTI VARCHAR, ZURLSTRING VARCHAR, ZDEVICEIDENTIFIER VARCHAR, ZCONTENTHASHATIMPORT VARCHAR, ZFILENAME VARCHAR, ZLEGACYCONTENTHASHATIMPORT VARCHAR, ZLEGACYIMPORTDEVICEIDENTIFIER VARCHAR, ZLEGACYMANAGEDOBJECTIDURIREPRESENTATION VARCHAR, ZSNIPPET VARCHAR, ZTHUMBNAILATTACHMENTIDENTIFIER VARCHAR, ZTITLE1 VARCHAR, ZACCOUNTNAMEFORACCOUNTLISTSORTING VARCHAR, ZNESTEDTITLEFORSORTING VARCHAR, ZNAME VARCHAR, ZUSERRECORDNAME VARCHAR, ZTITLE2 VARCHAR, ZSERVERRECORD BLOB, ZSERVERSHARE BLOB, ZUSERSPECIFICSERVERRECORD BLOB, ZREMOTEFILEURL BLOB, ZASSETCRYPTOINITIALIZATIONVECTOR BLOB, ZASSETCRYPTOTAG BLOB, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOSALT BLOB, ZCRYPTOTAG BLOB, ZCRYPTOWRAPPEDKEY BLOB, ZENCRYPTEDVALUESJSON BLOB, ZUNAPPLIEDENCRYPTEDRECORD BLOB, ZFALLBACKIMAGECRYPTOINITIALIZATIONVECTOR BLOB, ZFALLBACKIMAGECRYPTOTAG BLOB, ZMARKUPMODELDATA BLOB, ZMERGEABLEDATA BLOB, ZCRYPTOMETADATAINITIALIZATIONVECTOR BLOB, ZCRYPTOMETADATATAG BLOB, ZENCRYPTEDMETADATA BLOB, ZMETADATA BLOB, ZCRYPTOVERIFIER BLOB );",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZCLOUDSTATE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZCLOUDSTATE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZLOCATION_INDEX ON ZICCLOUDSYNCINGOBJECT (ZLOCATION);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZMEDIA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZMEDIA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTE_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTE);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENTATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENTATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZATTACHMENT1_INDEX ON ZICCLOUDSYNCINGOBJECT (ZATTACHMENT1);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT2_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT2);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZNOTEDATA_INDEX ON ZICCLOUDSYNCINGOBJECT (ZNOTEDATA);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZOWNER_INDEX ON ZICCLOUDSYNCINGOBJECT (ZOWNER);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZACCOUNT3_INDEX ON ZICCLOUDSYNCINGOBJECT (ZACCOUNT3);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_ZPARENT_INDEX ON ZICCLOUDSYNCINGOBJECT (ZPARENT);",
        "CREATE INDEX ZICCLOUDSYNCINGOBJECT_Z_ENT_INDEX ON ZICCLOUDSYNCINGOBJECT (Z_ENT);",
        "CREATE TABLE ZICLOCATION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZPLACEUPDATED INTEGER, ZATTACHMENT INTEGER, ZLATITUDE FLOAT, ZLONGITUDE FLOAT, ZPLACEMARK BLOB );",
        "CREATE INDEX ZICLOCATION_ZATTACHMENT_INDEX ON ZICLOCATION (ZATTACHMENT);",
        "CREATE INDEX ZICLOCATION_Z_ENT_INDEX ON ZICLOCATION (Z_ENT);",
        "CREATE TABLE ZICNOTECHANGE ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCHANGETYPE INTEGER, ZFOLDER INTEGER, ZLEGACYNOTEINTEGERIDS BLOB, ZNOTEIDENTIFIERS BLOB );",
        "CREATE INDEX ZICNOTECHANGE_ZFOLDER_INDEX ON ZICNOTECHANGE (ZFOLDER);",
        "CREATE TABLE ZICNOTEDATA ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZCRYPTOINITIALIZATIONVECTOR BLOB, ZCRYPTOTAG BLOB, ZDATA BLOB );",
        "CREATE INDEX ZICNOTEDATA_ZNOTE_INDEX ON ZICNOTEDATA (ZNOTE);",
        "CREATE TABLE ZICSEARCHINDEXTRANSACTION ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZLASTTRANSACTIONID INTEGER, ZIDENTIFIER VARCHAR );",
        "CREATE TABLE ZICSERVERCHANGETOKEN ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZDATABASESCOPE INTEGER, ZACCOUNT INTEGER, ZOWNERNAME VARCHAR, ZZONENAME VARCHAR, ZCKSERVERCHANGETOKEN BLOB );",
        "CREATE INDEX ZICSERVERCHANGETOKEN_ZACCOUNT_INDEX ON ZICSERVERCHANGETOKEN (ZACCOUNT);",
        "CREATE TABLE ZNEXTID ( Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCOUNTER INTEGER );",
"CREATE TABLE Z_11NOTES ( Z_11FOLDERS INTEGER, Z_8NOTES INTEGER, PRIMARY KEY (Z_11FOLDERS, Z_8NOTES) );",
"CREATE INDEX Z_11NOTES_Z_8NOTES_INDEX ON Z_11NOTES (Z_8NOTES, Z_11FOLDERS);",
"CREATE TABLE Z_METADATA (Z_VERSION INTEGER PRIMARY KEY, Z_UUID VARCHAR(255), Z_PLIST BLOB);",
"CREATE TABLE Z_MODELCACHE (Z_CONTENT BLOB);",
"CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);"
        };

        /// <summary>
        /// Entity numbers for 15 and later: ICAccount 13, ICFolder 14, ICNote 11 with super 2,
        /// ICNoteData 17, with small starting Z_MAX values for the cloud-state, object and
        /// note-data counters.
        /// </summary>
        private static readonly string[] createDB15BaseDataSqls = new string[]
        {
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(1, 'ICCloudState', 0, 3)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(2, 'ICCloudSyncingObject', 0, 3)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(3, 'ICAccountData', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(4, 'ICAttachment', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(5, 'ICAttachmentPreviewImage', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(6, 'ICDeviceMigrationState', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(7, 'ICHashtag', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(8, 'ICInlineAttachment', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(9, 'ICLegacyTombstone', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(10, 'ICMedia', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(11, 'ICNote', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(12, 'ICNoteContainer', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(13, 'ICAccount', 12, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(14, 'ICFolder', 12, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(15, 'ICLocation', 0, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16, 'ICAttachmentLocation', 15, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(17, 'ICNoteData', 0, 1)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(18, 'ICServerChangeToken', 0, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16001, 'CHANGE', 0, 6)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16002, 'TRANSACTION', 0, 1)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16003, 'TRANSACTIONSTRING', 0, 4)"
        };

        /// <summary>
        /// Entity numbers for 13 and 14: ICAccount 11, ICFolder 12, ICNote 9, ICNoteData 15;
        /// ICCloudState stays 1, as the cloud-state inserts assume.
        /// </summary>
        private static readonly string[] createDB13BaseDataSqls = new string[]
        {
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(1, 'ICCloudState', 0, 4)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(2, 'ICCloudSyncingObject', 0, 4)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(3, 'ICAccountData', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(4, 'ICAttachment', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(5, 'ICAttachmentPreviewImage', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(6, 'ICDeviceMigrationState', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(7, 'ICLegacyTombstone', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(8, 'ICMedia', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(9, 'ICNote', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(10, 'ICNoteContainer', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(11, 'ICAccount', 10, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(12, 'ICFolder', 10, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(13, 'ICLocation', 0, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(14, 'ICAttachmentLocation', 13, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(15, 'ICNoteData', 0, 1)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16, 'ICServerChangeToken', 0, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16001, 'CHANGE', 0, 14)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16002, 'TRANSACTION', 0, 3)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16003, 'TRANSACTIONSTRING', 0, 8)"
        };

        /// <summary>
        /// Entity numbers for stores below 13: ICAccount 10, ICFolder 11, ICNote 8, ICNoteData 15.
        /// Entity 14 is absent here and is supplied by the 10 set when the store is older than 11.
        /// </summary>
        private static readonly string[] createDBBaseDataSqls = new string[]{
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(1, 'ICCloudState', 0, 118)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(2, 'ICCloudSyncingObject', 0, 117)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(3, 'ICAttachment', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(4, 'ICAttachmentPreviewImage', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(5, 'ICDeviceMigrationState', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(6, 'ICLegacyTombstone', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(7, 'ICMedia', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(8, 'ICNote', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(9, 'ICNoteContainer', 2, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(10, 'ICAccount', 9, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(11, 'ICFolder', 9, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(12, 'ICLocation', 0, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(13, 'ICAttachmentLocation', 12, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(15, 'ICNoteData', 0, 67)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(16, 'ICSearchIndexTransaction', 0, 0)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(17, 'ICServerChangeToken', 0, 4)",
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(18, 'NextId', 0, 1)"
        };

        /// <summary>
        /// Extra seed row written only for stores below 11, giving ICNoteChange the entity number
        /// 14 that the general set leaves out.
        /// </summary>
        private static readonly string[] createDB10BaseDataSqls = new string[]{
         "INSERT INTO Z_PRIMARYKEY(Z_ENT, Z_NAME, Z_SUPER, Z_MAX) VALUES(14, 'ICNoteChange', 0, 18)"
        };
    }
}
