using System.Collections;

namespace ZALRELIN.Device
{
	/// <summary>
	/// One message of a chat (see Base.BaseMsgItem&lt;T&gt;).
	/// </summary>
	public interface IMsgItem : IDataItem, IMobileItemSync
	{
		string Number { get; set; }
		string Body { get; }
		System.DateTime Time { get; }
		bool Read { get; }
		SmsSendState SendState { get; }
		string ContactName { get; }
		IAttachmentList Attachments { get; }
	}

	/// <summary>
	/// A message with a content kind and a recipient.
	/// </summary>
	public interface IMsgItem2 : IMsgItem
	{
		MsgType MsgType { get; }
		MsgNoticeType NoticeType { get; }
		string ToNumber { get; }
		string ToName { get; }
	}

	/// <summary>
	/// The messages of a chat (see Base.BaseMsgItemList&lt;T, TI&gt;).
	/// </summary>
	public interface IMsgItemList : IEnumerable
	{
		int Count { get; }
		IMsgItem this[int index] { get; }
	}

	/// <summary>
	/// A chat: its numbers and its messages (see Base.BaseMsgThread&lt;T&gt;).
	/// </summary>
	public interface IMsgThread : IDataItem, IMobileItemSync
	{
		System.DateTime Time { get; }
		string ChatName { get; }
		SmsChatType ChatType { get; }
		string Snippet { get; }
		IMsgNumberList NumberInfos { get; }
		IMsgItemList Items { get; }
	}

	/// <summary>
	/// A chat with an icon, a hidden flag and a name to show.
	/// </summary>
	public interface IMsgThread2 : IMsgThread
	{
		IThumbnailImage ChatIcon { get; }
		bool Hidden { get; }
		string DisplayName { get; }
	}

	/// <summary>
	/// A text message (SMS, MMS or iMessage).
	/// </summary>
	public interface ISmsItem : IMsgItem, IRWIntIdKeyDataItem
	{
		SmsType SmsType { get; set; }
	}

	/// <summary>
	/// The messages of a text message thread (see Base.BaseSmsItemList&lt;T, TI&gt;).
	/// </summary>
	public interface ISmsItemList : IMsgItemList
	{
		new ISmsItem this[int index] { get; }
		ISmsItem Add(SmsType smsType, string number, string body);
	}

	/// <summary>
	/// A text message thread (see Base.BaseSmsThread&lt;T&gt;).
	/// </summary>
	public interface ISmsThread : IMsgThread, IRWIntIdKeyDataItem
	{
		string[] Numbers { get; }
		SmsContactName[] Names { get; }
		int UnReadCount { get; }
		bool AllRead { get; }
		bool isFiltered { get; }
		new ISmsItemList Items { get; }
		IAsyncTask Load(SyncCompletedHandler completed, object userState);
		ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task);
	}

	/// <summary>
	/// A text message thread with the chat extras of IMsgThread2.
	/// </summary>
	public interface ISmsThread2 : ISmsThread, IMsgThread2
	{
	}

	/// <summary>
	/// A message of an iOS message store.
	/// </summary>
	public interface IIOSSmsItem : ISmsItem
	{
		string MimeType { get; }
		byte[] Payload { get; }
	}

	/// <summary>
	/// An attachment of an iOS message.
	/// </summary>
	public interface IIOSAttachment : IAttachment, IRWIntIdKeyDataItem
	{
		new int Id { get; set; }
	}
}
