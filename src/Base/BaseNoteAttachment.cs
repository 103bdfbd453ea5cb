using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>备忘录附件项的基类。</summary>
	public abstract class BaseNoteAttachment<T> : BaseFileMedia<T>, INoteAttachment, IFileMedia, IBaseMedia, IRenamableTitledObject, ITitledObject, ITimeObject, IDataItem, IRecoveryDataItem, 
		IMobileItemSync, IThumbnailMedia, IIntIdKeyDataItem where T : BaseNoteAttachmentRecord, new()
	{
		/// <summary>
		/// Id and ParentId are stored in the record, so they are saved together with it.
		/// </summary>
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

		/// <summary>构造 <see cref="BaseNoteAttachment{T}"/> 类的新实例。</summary>
		public BaseNoteAttachment()
		{
		}

		/// <summary>使用给定的文件名，构造 <see cref="BaseNoteAttachment{T}"/> 类的新实例。</summary>
		/// <param name="fileName">要附加的文件。</param>
		public BaseNoteAttachment(string fileName)
			: base(fileName) { }

		/// <summary>使用给定的记录，构造 <see cref="BaseNoteAttachment{T}"/> 子类的新实例。</summary>
		/// <param name="record">依赖的数据记录。</param>
		public BaseNoteAttachment(T record)
			: base(record) { }
	}
}
