using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A Viber chat over its record; Items holds the messages read for it.
	/// </summary>
	internal class ViberThread : BaseMsgThread<BaseViberChatRecord>, IViberThread
	{
		readonly DataItemList<ViberMsgItem, IViberMsgItem> items = new DataItemList<ViberMsgItem, IViberMsgItem>();

		public ViberThread(BaseViberChatRecord record)
			: base(record)
		{
		}

		public int Id
		{
			get { return Record.id; }
		}

		public IList<IViberMsgItem> Items
		{
			get { return items; }
		}
	}

	/// <summary>
	/// A Viber message over its record; Attachments holds the attachments read for it.
	/// </summary>
	internal class ViberMsgItem : BaseMsgItem<BaseViberMessageRecord>, IViberMsgItem
	{
		readonly ViberAttachmentList attachments = new ViberAttachmentList();

		public ViberMsgItem(BaseViberMessageRecord record)
			: base(record)
		{
		}

		public int Id
		{
			get { return Record.id; }
		}

		public int AttachmentId
		{
			get { return Record.attachmentid; }
		}

		public IAttachmentList Attachments
		{
			get { return attachments; }
		}

		public void AddAttachment(BaseViberAttachmentRecord record)
		{
			attachments.ListAdd(new ViberAttachment(record));
		}
	}

	/// <summary>
	/// A Viber attachment over its record; its file is the record's localpath in the backup.
	/// </summary>
	internal class ViberAttachment : BaseLocalAttachment<BaseViberAttachmentRecord>, IIntIdKeyDataItem
	{
		public ViberAttachment(BaseViberAttachmentRecord record)
			: base(record)
		{
		}

		public int Id
		{
			get { return Record.id; }
		}
	}

	internal class ViberAttachmentList : BaseAttachmentList<ViberAttachment, IAttachment>, IAttachmentList
	{
	}
}
