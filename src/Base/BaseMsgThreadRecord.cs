using System;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Thread fields shared by message threads; numbers are derived from numberInfos.
	/// </summary>
	public class BaseMsgThreadRecord: DataRecord
	{
		public int msgcount;
		public int unreadcount;
		public DateTime time;
		public string chatName;
		public SmsChatType chatType;
		public string snippet;
		public IThumbnailImage chatIcon;
		public bool hidden;
		public bool isfiltered;
		

		public string[] numbers { get => IMsgNumberListHelper.ToNumbers(numberInfos); }
		
		public MsgNumberList numberInfos = new MsgNumberList();
		
		/// <summary>
		/// Gives the clone its own number list, so changes to one copy's numbers do not reach the
		/// other.
		/// </summary>
		public override object Clone ()
		{
			var result = (BaseMsgThreadRecord)base.Clone();
			result.numberInfos = new MsgNumberList();
			result.numberInfos.Assign(numberInfos);
			return result;
		}
	}
}
