namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A Line chat, keyed by its ZCHAT row id; UID is its ZMID (see LineDB).
	/// </summary>
	public interface ILineThread : IMsgThread2, IIntIdKeyDataItem
	{
		string UID { get; }
	}

	/// <summary>
	/// A Line message, keyed by its ZMESSAGE row id; ThreadUID is the ZMID of its chat.
	/// </summary>
	public interface ILineMsgItem : IMsgItem2, IIntIdKeyDataItem
	{
		string ThreadUID { get; }
	}

	/// <summary>
	/// The Line chats of a store.
	/// </summary>
	class LineThreadList : BaseMsgThreadList<LineThread, ILineThread>
	{
	}

	/// <summary>
	/// A Line chat over its record, holding its messages.
	/// </summary>
	class LineThread : BaseMsgThread<BaseLineChatRecord>, ILineThread
	{
		readonly LineMsgItemList items = new LineMsgItemList();

		public LineThread(BaseLineChatRecord record)
			: base(record)
		{
		}

		public int Id
		{
			get { return Record.id; }
		}

		public string UID
		{
			get { return Record.mid; }
		}

		public LineMsgItemList Items
		{
			get { return items; }
		}

		IMsgItemList IMsgThread.Items
		{
			get { return items; }
		}
	}

	/// <summary>
	/// The messages of a Line chat.
	/// </summary>
	class LineMsgItemList : BaseMsgItemList<LineMsgItem, ILineMsgItem>, IMsgItemList
	{
	}

	/// <summary>
	/// A Line message over its record.
	/// </summary>
	class LineMsgItem : BaseMsgItem<BaseLineMessageRecord>, ILineMsgItem
	{
		readonly ILineThread thread;

		public LineMsgItem(ILineThread thread, BaseLineMessageRecord record)
			: base(record)
		{
			this.thread = thread;
		}

		public int Id
		{
			get { return Record.id; }
		}

		public string ThreadUID
		{
			get { return thread.UID; }
		}
	}
}
