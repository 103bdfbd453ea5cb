namespace ZALRELIN.Device.Base
{
	/// <summary>备忘录文件夹项基类。</summary>
	public abstract class BaseNoteFolder<T> : DataItem<T>, INoteFolder, IBaseFolder, IRenamableTitledObject, ITitledObject, IRWIntIdKeyDataItem, IDataItem, IRecoveryDataItem, IMobileItemSync, IMobileAssignable
		where T : BaseNoteFolderRecord, new()
	{
		protected INoteItemList items;
		protected MediaAttributes attrs;

		public void Assign(object source)
		{
			INoteFolder noteFolder = source as INoteFolder;
			if (noteFolder != null)
			{
				this.Title = noteFolder.Title;
				this.Category = noteFolder.Category;
				this.Kind = noteFolder.Kind;
			}
		}

		public int Id
		{
			get { return Record.id; }
			set { Record.id = value; }
		}

		public int ParentId
		{
			get { return Record.parentid; }
			set { Record.parentid = value; }
		}

		public string Title
		{
			get { return Record.title; }
			set { Record.title = value; }
		}

		public MediaFolderCategory Category
		{
			get { return Record.category; }
			set { Record.category = value; }
		}

		public MediaFolderKind Kind
		{
			get { return Record.kind; }
			set { Record.kind = value; }
		}

		public MediaAttributes Attributes
		{
			get { return this.attrs; }
			set { this.attrs = value; }
		}

		/// <summary>构造 <see cref="BaseNoteFolder{T}"/> 类的新实例。</summary>
		public BaseNoteFolder()
		{
		}

		/// <summary>使用给定的记录，构造 <see cref="BaseNoteFolder{T}"/> 子类的新实例。</summary>
		/// <param name="record">依赖的数据记录。</param>
		public BaseNoteFolder(T record)
			: base(record)
		{
		}

		INoteItemList INoteFolder.Items
		{
			// Nothing in this class assigns items, so this returns null unless a subclass sets it.
			get { return this.items; }
		}

		/// <summary>
		/// A folder is saved through its store (INotesDB.UpdateFolder), not by itself.
		/// </summary>
		IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
		{
			throw new System.NotSupportedException();
		}
	}
}
