using System.Collections.Generic;


namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// iOS thread record; Ids holds the ids gathered for this thread.
	/// </summary>
	public class IOSThreadRecord: BaseSmsThreadRecord
	{
		public bool ismadrid;
		public string roomName;
		public string chatId;
		public string group_id;
		public string accountId;
		public string accountLogin;
		public SmsSendState laststate;
		public string servicename;
		
		public List<int> Ids = new List<int>();

	}
}
