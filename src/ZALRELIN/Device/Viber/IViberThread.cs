using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// A Viber chat and its messages (see ViberThread).
	/// </summary>
	public interface IViberThread : IMsgThread2, IIntIdKeyDataItem
	{
		new IList<IViberMsgItem> Items { get; }
	}

	/// <summary>
	/// A Viber message; AttachmentId is the Z_PK of its ZATTACHMENT row (see ViberMsgItem).
	/// </summary>
	public interface IViberMsgItem : IMsgItem2, IIntIdKeyDataItem
	{
		int AttachmentId { get; }
	}
}
