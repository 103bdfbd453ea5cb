namespace ZALRELIN.Device.Base {
    using BookmarkSpecialType = BookmarkDB.specialtype;

    /// <summary>
    /// Plain field storage behind BaseBookmark; parentid links an entry to its parent folder.
    /// </summary>
    public class BaseBookmarkRecord : DataRecord {
        public int id;
        public int parentid;
        public string title;
        public string url;
        public int childrencount;
        public BookmarkType type;
        public BookmarkSpecialType specialtype;
        public BookmarkKind kind;
        public int position;
        public bool read;
    }
}
