using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>备忘录项的基类。</summary>
	public abstract class BaseNoteItem<T> : DataItem<T>, INoteItem, IRenamableTitledObject, ITitledObject, ITimeObject, IDataItem, IRecoveryDataItem, IIntIdKeyDataItem, IMobileItemSync where T : BaseNoteRecord, new()
	{
		/// <summary>
		/// Each property reads and writes Record directly, so changes go into the stored record.
		/// </summary>
		public int Id
		{
			get { return Record.id; }
			set { Record.id = value; }
		}

		public DateTime AddedTime
		{
			get { return Record.addedTime; }
			set { Record.addedTime = value; }
		}

		public DateTime ModifiedTime
		{
			get { return Record.modifiedTime; }
			set { Record.modifiedTime = value; }
		}

		public string Author
		{
			get { return Record.author; }
			set { Record.author = value; }
		}

		public string Summary
		{
			get { return Record.summary; }
			set { Record.summary = value; }
		}

		public string Snippet
		{
			get { return Record.snippet; }
			set { Record.snippet = value; }
		}

		public string Title
		{
			get { return Record.title; }
			set { Record.title = value; }
		}

		public string Content
		{
			get { return Record.content; }
			set { Record.content = value; }
		}

		public string MimeType
		{
			get { return Record.mimetype; }
			set { Record.mimetype = value; }
		}

		public bool Encryption
		{
			get { return Record.encryption; }
			set { Record.encryption = value; }
		}

		/// <summary>
		/// The folder and the attachments are not in the record: the store's item class keeps them.
		/// </summary>
		public abstract int FolderId { get; set; }

		public abstract System.Collections.Generic.IEnumerable<INoteAttachment> Attachments { get; }

		/// <summary>
		/// A note is saved through its store (INotesDB.UpdateItem), not by itself.
		/// </summary>
		IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		/// <summary>构造 <see cref="BaseNoteItem{T}"/> 类的新实例。</summary>
		public BaseNoteItem()
		{
		}

		/// <summary>使用给定的记录，构造 <see cref="BaseNoteItem{T}"/> 子类的新实例。</summary>
		/// <param name="record">依赖的数据记录。</param>
		public BaseNoteItem(T record)
			: base(record)
		{
		}
	}
}
