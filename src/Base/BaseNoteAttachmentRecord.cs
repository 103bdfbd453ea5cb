using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>备忘录附件的记录。</summary>
	public class BaseNoteAttachmentRecord : BaseFileMediaRecord
	{
		public int id;
		/// <summary>
		/// Id of the owning note.
		/// </summary>
		public int parentid;

		public BaseNoteAttachmentRecord() { }
	}
}
