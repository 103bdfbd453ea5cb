namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A Kik chat, keyed by its ZKIKCHAT row id (see KikDB).
	/// </summary>
	public interface IKikThread : IMsgThread2, IIntIdKeyDataItem
	{
	}

	/// <summary>
	/// A Kik message, keyed by its ZKIKMESSAGE row id.
	/// </summary>
	public interface IKikMsgItem : IMsgItem2, IIntIdKeyDataItem
	{
	}

	/// <summary>
	/// A Kik chat over its record, holding its messages.
	/// </summary>
	class KikThread : BaseMsgThread<BaseKikChatRecord>, IKikThread
	{
		readonly KikMsgItemList items = new KikMsgItemList();

		public KikThread()
		{
		}

		public KikThread(BaseKikChatRecord record)
			: base(record)
		{
		}

		public int Id
		{
			get { return Record.id; }
		}

		public KikMsgItemList Items
		{
			get { return items; }
		}

		IMsgItemList IMsgThread.Items
		{
			get { return items; }
		}
	}

	/// <summary>
	/// The messages of a Kik chat.
	/// </summary>
	class KikMsgItemList : BaseMsgItemList<KikMsgItem, IKikMsgItem>, IMsgItemList
	{
	}

	/// <summary>
	/// A Kik message over its record.
	/// </summary>
	class KikMsgItem : BaseMsgItem<BaseKikMessageRecord>, IKikMsgItem
	{
		public KikMsgItem()
		{
		}

		public KikMsgItem(BaseKikMessageRecord record)
			: base(record)
		{
		}

		public int Id
		{
			get { return Record.id; }
		}
	}
}
