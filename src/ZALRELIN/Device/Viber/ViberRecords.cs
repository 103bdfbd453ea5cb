using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Chat row as read by ViberDB: id is Z_PK of ZCONVERSATION, groupid is ZGROUPID.
	/// </summary>
	public class BaseViberChatRecord : BaseMsgThreadRecord
	{
		public int id;
		public string groupid;
	}

	/// <summary>
	/// Message row of ZVIBERMESSAGE; a call-log message also carries its call type and duration.
	/// </summary>
	public class BaseViberMessageRecord : BaseMsgItemRecord
	{
		public int id;
		public DateTime modifyTime;
		public int attachmentid;
		public TimeSpan duration;
		public CallType calltype;
		public ExtCallType extcalltype;
	}

	/// <summary>
	/// Attachment row of ZATTACHMENT; path is relative to domain in the backup, cameraPath is the
	/// camera-roll directory/filename of a photo-library item and photolibraryid its asset id.
	/// </summary>
	public class BaseViberAttachmentRecord : BaseLocalAttachmentRecord
	{
		public int id;
		public string domain;
		public string cameraPath;
		public string photolibraryid;
	}

	/// <summary>
	/// Call row of ZRECENT.
	/// </summary>
	public class BaseViberCallLog : BaseCalllogRecord
	{
	}

	/// <summary>
	/// Row of ZABCONTACT; headimageuid names the contact's icon file.
	/// </summary>
	public class ViberContactItem
	{
		public int id;
		public string uid;
		public string datahash;
		public bool isicon;
		public string headimageuid;
	}

	/// <summary>
	/// Row of ZABCONTACTNUMBER: one number of a contact.
	/// </summary>
	public class ViberContactPropertyItem
	{
		public int id;
		public string lable;
		public string number;
		public string canonizedphonenum;
	}
}
