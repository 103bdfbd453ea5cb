using System;
using System.Drawing;

namespace ZALRELIN.Device.Base {
    using BookmarkSpecialType = BookmarkDB.specialtype;
    using Tasks;

    /// <summary>
    /// Bookmark item whose properties read and write fields of its backing record directly.
    /// </summary>
    public abstract class BaseBookmark<T> : DataItem<T>, IBookmark where T : BaseBookmarkRecord, new() {
        public BaseBookmark() {
        }

        public BaseBookmark(T record)
            : base(record) {
        }

        public virtual int Id {
            get {
                return this.Record.id;
            }

            set {
                this.Record.id = value;
            }
        }

        public int ParentId {
            get {
                return this.Record.parentid;
            }

            set {
                this.Record.parentid = value;
            }
        }

        public string Title {
            get {
                return this.Record.title;
            }

            set {
                this.Record.title = value;
            }
        }

        public string Url {
            get {
                return this.Record.url;
            }

            set {
                this.Record.url = value;
            }
        }

        public int ChildrenCount {
            get {
                return this.Record.childrencount;
            }

            set {
                this.Record.childrencount = value;
            }
        }

        public BookmarkType Type {
            get {
                return this.Record.type;
            }

            set {
                this.Record.type = value;
            }
        }

        public BookmarkKind Kind {
            get {
                return this.Record.kind;
            }

            set {
                this.Record.kind = value;
            }
        }

        public BookmarkSpecialType SpecialType {
            get {
                return this.Record.specialtype;
            }

            set {
                this.Record.specialtype = value;
            }
        }

        public int Position {
            get {
                return this.Record.position;
            }

            set {
                this.Record.position = value;
            }
        }

        public bool Read {
            get {
                return this.Record.read;
            }

            set {
                this.Record.read = value;
            }
        }

        /// <summary>
        /// Copies content fields from another bookmark. Id and ParentId are left alone so the
        /// target keeps its own identity and place in the tree. Non-bookmark sources are ignored.
        /// </summary>
        public virtual void Assign(object src) {
            IBookmark bookmark = src as IBookmark;

            if (bookmark != null) {
                // Title is read through IRenamableTitledObject, which IBookmark must expose for
                // this cast to succeed.
                this.Title = ((IRenamableTitledObject) bookmark).Title;
                this.Url = bookmark.Url;
                this.Type = bookmark.Type;
                this.ChildrenCount = bookmark.ChildrenCount;
                this.SpecialType = bookmark.SpecialType;
                this.Kind = bookmark.Kind;
                this.Position = bookmark.Position;
                this.Read = bookmark.Read;
            }
        }

        /// <summary>
        /// Bookmarks here cannot be saved individually or carry thumbnails; these members throw
        /// NotSupportedException.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState) {
            throw new NotSupportedException();
        }

        IAsyncTask IThumbnailMedia.GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState) {
            throw new NotSupportedException();
        }

        IAsyncTask IThumbnailMedia.SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState) {
            throw new NotSupportedException();
        }
    }
}
