using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>备忘录文件夹的记录。</summary>
	public class BaseNoteFolderRecord : DataRecord
	{
		public int id;
		public string title;
		public MediaFolderCategory category;
		public MediaFolderKind kind;
		/// <summary>
		/// Id of the parent folder.
		/// </summary>
		public int parentid;

		public BaseNoteFolderRecord() { }
	}
}
