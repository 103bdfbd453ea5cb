namespace ZALRELIN.Device.Base.SMS
{
	/// <summary>
	/// msg_pieces.version of the iOS 4 message store (SMSDB5 writes 1 for the same pieces).
	/// </summary>
	internal enum VersionTypeValue
	{
		pict = 1,
	}

	/// <summary>
	/// msg_pieces.flags: a text piece carries its text in data (SMSDB5 writes 4).
	/// </summary>
	internal enum MSGFlags
	{
		MMS = 4,
	}

	/// <summary>
	/// message.version of the iOS 4 message store.
	/// </summary>
	internal enum MessageVersionValue
	{
		Version_0 = 0,
	}

	/// <summary>
	/// message.UIFlags of the iOS 4 message store.
	/// </summary>
	internal enum UIFlags
	{
		None = 0,
	}
}
