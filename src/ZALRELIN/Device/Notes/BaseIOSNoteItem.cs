using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A note of an iOS Notes store. The folder id and the attachments are held on the item, not in
	/// the record: the store reads them through INoteItem when it adds or deletes the note.
	/// </summary>
	public class BaseIOSNoteItem<T> : BaseNoteItem<T> where T : BaseNoteRecord, new()
	{
		private int folderid;
		private List<INoteAttachment> attachments = new List<INoteAttachment>();

		public BaseIOSNoteItem()
		{
		}

		public BaseIOSNoteItem(T record)
			: base(record)
		{
		}

		public override int FolderId
		{
			get { return this.folderid; }
			set { this.folderid = value; }
		}

		public override IEnumerable<INoteAttachment> Attachments
		{
			get { return this.attachments; }
		}
	}
}
