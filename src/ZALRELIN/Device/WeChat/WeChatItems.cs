namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The kind of a WeChat contact, told by its user name (see WeChatContactDB).
	/// </summary>
	public enum WechatContactType
	{
		WeChatUser = 0,
		Chatroom = 1,
		Account = 2,
	}

	/// <summary>
	/// A WeChat chat, keyed by the chat's user name (see WeChatMsgDB).
	/// </summary>
	public interface IWeChatThread : IMsgThread2, IStringIdKeyDataItem
	{
	}

	/// <summary>
	/// A WeChat message: its local id in the chat's table and the chat it belongs to.
	/// </summary>
	public interface IWeChatMsgItem : IMsgItem2, IIntIdKeyDataItem
	{
		string ThreadId { get; }
	}

	/// <summary>
	/// A WeChat contact row to write back (see WeChatContactDB.UpdateItem).
	/// </summary>
	public interface IWeChatContactItem : IDataItem
	{
		string UserName { get; }
	}

	/// <summary>
	/// A WeChat chat over its record, holding its messages.
	/// </summary>
	class WeChatThread : BaseMsgThread<BaseWeChatChatRecord>, IWeChatThread
	{
		readonly WeChatMsgItemList items = new WeChatMsgItemList();

		public WeChatThread()
		{
		}

		public WeChatThread(BaseWeChatChatRecord record)
			: base(record)
		{
		}

		public string Id
		{
			get { return Record.id; }
		}

		public WeChatMsgItemList Items
		{
			get { return items; }
		}

		IMsgItemList IMsgThread.Items
		{
			get { return items; }
		}
	}

	/// <summary>
	/// The messages of a WeChat chat.
	/// </summary>
	class WeChatMsgItemList : BaseMsgItemList<WeChatMsgItem, IWeChatMsgItem>, IMsgItemList
	{
	}

	/// <summary>
	/// A WeChat message over its record; the chat's id names the table it is stored in.
	/// </summary>
	class WeChatMsgItem : BaseMsgItem<BaseWeChatMsgRecord>, IWeChatMsgItem
	{
		readonly string threadId;

		public WeChatMsgItem(BaseWeChatMsgRecord record, string threadId)
			: base(record)
		{
			this.threadId = threadId;
		}

		public int Id
		{
			get { return Record.localid; }
		}

		public string ThreadId
		{
			get { return threadId; }
		}
	}

	/// <summary>
	/// A WeChat contact over its record.
	/// </summary>
	class WeChatContactItem : DataItem<BaseWeChatContactRecord>, IWeChatContactItem
	{
		public WeChatContactItem(BaseWeChatContactRecord record)
			: base(record)
		{
		}

		public string UserName
		{
			get { return Record.username; }
		}
	}
}
