using System;

namespace ZALRELIN.Device.Base
{
    public abstract class BaseRecordingFolder<T> : DataItem<T>, IRecordingFolder, IMobileAssignable
        where T : BaseRecordingFolderRecord, new()
    {
        protected IRecordingList items;
        protected MediaAttributes attrs;

        public BaseRecordingFolder()
        {
        }

        public BaseRecordingFolder(T record) : base(record) { }

        /// <summary>
        /// Copies title, UUID, rank and id; type is not copied. A source that is not an
        /// IRecordingFolder leaves everything unchanged.
        /// </summary>
        public void Assign(object source)
        {
            var src = source as IRecordingFolder;

            if (src != null)
            {
                this.Title = src.Title;
                this.UUID = src.UUID;
                this.rank = src.rank;
                this.Id = src.Id;
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Null unless a subclass assigns items.
        /// </summary>
        public IRecordingList Items
        {
            get { return items; }
        }

        public MediaFolderCategory Category
        {
            get { throw new NotImplementedException(); }
        }

        public MediaAttributes Attributes
        {
            get { throw new NotImplementedException(); }
        }

        public MediaFolderKind Kind
        {
            get { throw new NotImplementedException(); }
        }

        public string Title
        {
            get
            {
                return Record.folderName;
            }
            set
            {
                Record.folderName = value;
            }
        }

        public int Id
        {
            get { return Record.folderId; }
            set { Record.folderId = value; }
        }

        public string UUID
        {
            get { return Record.uid; }
            set { Record.uid = value; }
        }

        public int rank
        {
            get { return Record.rank; }
            set { Record.rank = value; }
        }

        public int type
        {
            get
            {
                return Record.type;
            }
            set
            {
                Record.type = value;
            }
        }
    }
}
