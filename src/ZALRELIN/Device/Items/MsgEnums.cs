namespace ZALRELIN.Device
{
	/// <summary>
	/// The transport of a message. The readers name each kind in their own way; names of one
	/// kind share its value.
	/// </summary>
	public enum SmsType
	{
		/// <summary>Not known, or a thread that mixes kinds.</summary>
		Unknown = 0,
		None = Unknown,

		SMS = 1,
		Normal = SMS,
		Msg = SMS,
		IOSSmsTypeSMS = SMS,

		MMS = 2,
		IOSSmsTypeMMS = MMS,

		iMessage = 3,
	}

	/// <summary>
	/// One-to-one, group or broadcast chat.
	/// </summary>
	public enum SmsChatType
	{
		Normal = 0,
		P2P = Normal,
		Single = Normal,
		SingleChat = Normal,
		chatMessage = Normal,

		Group = 1,
		GroupChat = Group,
		groupMessage = Group,

		/// <summary>A broadcast list (jid ending in @broadcast).</summary>
		BroadCast = 2,
		BroadcastList = BroadCast,

		/// <summary>The status broadcast (status@broadcast).</summary>
		HiddenGroup = 3,
		BroadcastMsg = HiddenGroup,
	}

	/// <summary>
	/// Whether a message was received, or how its sending went. The values of Received, Sent,
	/// Unsend, Sending and Failed are those of the Android message types (1 inbox, 2 sent, 3 draft,
	/// 4 outbox, 5 failed), which the Android reader casts directly.
	/// </summary>
	public enum SmsSendState
	{
		Unknown = 0,
		IOSSendStateUnknown = Unknown,

		Received = 1,
		received = Received,
		Receive = Received,
		Recevied = Received,
		Recieved = Received,
		ReceiveSucceed = Received,
		IOSSendStateRecieved = Received,

		Sent = 2,
		sent = Sent,
		Success = Sent,
		Successed = Sent,
		SentSucceed = Sent,
		SendSuccess = Sent,
		IOSSendStateSended = Sent,

		Unsend = 3,

		/// <summary>Outgoing and not yet confirmed.</summary>
		Sending = 4,
		SENDING = Sending,
		Send = Sending,

		Failed = 5,
		SendFaild = Failed,
		SendFailed = Failed,
		SentError = Failed,
		NoSuccessed = Failed,
		IOSSendStateSendFailed = Failed,

		/// <summary>The iOS 4 failure states other than a failed send.</summary>
		IOSSendStateFailed = 6,
		IOSSendStateWaitRedirect = 7,
	}

	/// <summary>
	/// What a notice message tells of.
	/// </summary>
	public enum MsgNoticeType
	{
		None = 0,

		/// <summary>A member was added or joined.</summary>
		Add = 1,
		TYPE_ADDED = Add,

		/// <summary>A member was removed or left.</summary>
		KickOut = 2,
		RemoveGroupMember = KickOut,
		TYPE_REMOVED = KickOut,

		/// <summary>A message was removed.</summary>
		Delete = 3,
		MsgRemoved = Delete,
		TYPE_DELETED = Delete,

		NameChanged = 4,
		ChangeGroupName = NameChanged,
		TYPE_NAME_CHANGED = NameChanged,

		IconChanged = 5,
		ChangeGroupHeadImage = IconChanged,
		TYPE_ICON_CHANGED = IconChanged,

		CreateGroup = 6,

		CreateBroadcast = 7,
		TYPE_CREATED = CreateBroadcast,

		SetGroupAdmin = 8,
		TYPE_NEW_ADMIN = SetGroupAdmin,

		CancelGroupAdmin = 9,
		ChangeGroupDesc = 10,
		EncryptTips = 11,
		ExitGroup = 12,
		TYPE_NAME_CREATED = 13,
		TYPE_BACKGROUND_CHANGED = 14,
	}

	/// <summary>
	/// The content kind of a message.
	/// </summary>
	public enum MsgType
	{
		Text = 0,
		TEXT = Text,

		Image = 1,
		Picture = Image,
		PHOTO = Image,

		Audio = 2,
		Voice = Audio,
		VOICE = Audio,

		Video = 3,
		VIDEO = Video,

		Card = 4,
		vCard = Card,
		Vcard = Card,
		CONTACTDETAIL = Card,

		Location = 5,
		LOCATIONSHARE = Location,

		Link = 6,
		URL = Link,

		LinkFile = 7,
		RealtimeLocation = 8,
		PublicNews = 9,
		ForwardVideo = 10,
		RedPack = 11,
		TransferMoney = 12,

		Notice = 13,
		NOTICE = Notice,
		systemMsg = Notice,

		UserNotice = 14,
		VideoCall = 15,

		AudioCall = 16,
		CALL = AudioCall,

		ShortVideo = 17,

		Emotion = 18,
		Emoji = Emotion,
		STICKER = Emotion,

		Document = 19,
		GroupEvent = 20,
		Alert = 21,
		DELETED = 22,
	}

	/// <summary>
	/// The direction and outcome of a call.
	/// </summary>
	public enum CallType
	{
		None = 0,
		UnDefine = None,

		/// <summary>Incoming and answered.</summary>
		CallIn = 1,
		Incoming = CallIn,
		Inbound = CallIn,
		Incom = CallIn,

		/// <summary>Outgoing and answered.</summary>
		CallOut = 2,
		Outgoing = CallOut,
		Outbound = CallOut,
		Outgo = CallOut,

		/// <summary>Incoming and not answered.</summary>
		MissCall = 3,
		Missed = MissCall,
		Unkown = MissCall,

		/// <summary>Outgoing and not answered.</summary>
		CancelCallOut = 4,
		DontAnswer = CancelCallOut,
		Refused = CancelCallOut,
		Rejected = CancelCallOut,

		Blocked = 5,
	}

	/// <summary>
	/// The service of a call. The values of the phone and FaceTime kinds are those of the iOS call
	/// store's ZCALLTYPE column, which the call log reader casts directly.
	/// </summary>
	public enum ExtCallType
	{
		Phone = 1,
		PhoneCall = Phone,
		IncomingCall = Phone,

		IncomingFaceTime = 8,

		Viber = 64,
	}
}
