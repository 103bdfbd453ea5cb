using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// iOS attachment record; each new instance gets a fresh upper-case GUID.
	/// </summary>
	public class IOSAttachmentRecord: BaseLocalAttachmentRecord
	{
		public int id;
		public string guid;
		public bool needFlipPreview;
		public string uti;
		
		public IOSAttachmentRecord() 
		{ 
			guid = System.Guid.NewGuid().ToString().ToUpper();		
		}
	}
}
