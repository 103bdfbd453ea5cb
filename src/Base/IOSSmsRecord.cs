using System;
using System.Data.SQLite;
using System.Data.Sql;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// iOS message record keeping the raw body, attachment and payload bytes.
	/// </summary>
	public class IOSSmsRecord: BaseSmsRecord
	{	
		
		public int handle_id;
		public int chat_id;
		public int error;
		public string guid;
		public DateTime readTime;
		public DateTime deliveredTime;
		public byte[] attributedBody;
		public byte[] attachmentInfo;
		public string mimeType;
		public byte[] payload;
	}
}
