using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A WhatsApp chat, keyed by its chat row id (see WhatsappMsgDB, AndroidWhatsappMsgDB).
	/// </summary>
	public interface IWhatsappThread : IMsgThread2, IIntIdKeyDataItem
	{
		string ContactId { get; }
		string ContactJID { get; }
		string ContactName { get; }
		int LastMsgId { get; }
	}

	/// <summary>
	/// A WhatsApp message; ThreadId is the id of its chat.
	/// </summary>
	public interface IWhatsappMsgItem : IMsgItem2, IIntIdKeyDataItem
	{
		int ThreadId { get; }
	}

	/// <summary>
	/// A WhatsApp media item; MsgId is the id of its message.
	/// </summary>
	public interface IWhatsappAttachment : IAttachment
	{
		int MsgId { get; }
	}

	/// <summary>
	/// The WhatsApp chats of a store.
	/// </summary>
	class WhatsappThreadList : BaseMsgThreadList<WhatsappThread, IWhatsappThread>
	{
	}

	/// <summary>
	/// A WhatsApp chat over its record, holding its messages.
	/// </summary>
	class WhatsappThread : BaseMsgThread<BaseWhatsappMsgThreadRecord>, IWhatsappThread
	{
		readonly WhatsappMsgItemList items = new WhatsappMsgItemList();

		public WhatsappThread(BaseWhatsappMsgThreadRecord record)
			: base(record)
		{
		}

		public int Id
		{
			get { return Record.id; }
		}

		public string ContactId
		{
			get { return Record.contactuid; }
		}

		public string ContactJID
		{
			get { return Record.contactwhatsappid; }
		}

		public string ContactName
		{
			get { return Record.chatName; }
		}

		public int LastMsgId
		{
			get { return Record.lastmsgid; }
		}

		public WhatsappMsgItemList Items
		{
			get { return items; }
		}

		IMsgItemList IMsgThread.Items
		{
			get { return items; }
		}
	}

	/// <summary>
	/// The messages of a WhatsApp chat.
	/// </summary>
	class WhatsappMsgItemList : BaseMsgItemList<WhatsappMsgItem, IWhatsappMsgItem>, IMsgItemList
	{
	}

	/// <summary>
	/// A WhatsApp message over its record; its media are in Attachments.
	/// </summary>
	class WhatsappMsgItem : BaseMsgItem<BaseWhatsappMessageRecord>, IWhatsappMsgItem
	{
		readonly IWhatsappThread thread;
		readonly WhatsappAttachmentList attachments = new WhatsappAttachmentList();

		public WhatsappMsgItem(IWhatsappThread thread, BaseWhatsappMessageRecord record)
			: base(record)
		{
			this.thread = thread;
		}

		public int Id
		{
			get { return Record.id; }
		}

		public int ThreadId
		{
			get { return thread.Id; }
		}

		public WhatsappAttachmentList Attachments
		{
			get { return attachments; }
		}

		IAttachmentList IMsgItem.Attachments
		{
			get { return attachments; }
		}
	}

	/// <summary>
	/// The media of a WhatsApp message, as the IAttachmentList its readers take.
	/// </summary>
	class WhatsappAttachmentList : BaseAttachmentList<WhatsappAttachment, IWhatsappAttachment>, IAttachmentList
	{
		IEnumerator<IAttachment> IEnumerable<IAttachment>.GetEnumerator()
		{
			foreach (IWhatsappAttachment item in this)
			{
				yield return item;
			}
		}
	}

	/// <summary>
	/// A WhatsApp media item over its record.
	/// </summary>
	class WhatsappAttachment : BaseLocalAttachment<BaseWhatsappMsgAttachmentRecord>, IWhatsappAttachment, IIntIdKeyDataItem
	{
		public WhatsappAttachment(BaseWhatsappMsgAttachmentRecord record)
			: base(record)
		{
		}

		public int Id
		{
			get { return Record.id; }
		}

		public int MsgId
		{
			get { return Record.msgid; }
		}
	}
}
