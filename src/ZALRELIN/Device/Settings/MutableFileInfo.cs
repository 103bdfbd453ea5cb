using System.IO;

namespace ZALRELIN.Device
{
	/// <summary>
	/// A local file to read and write whose folder can be checked and created before writing.
	/// </summary>
	public class MutableFileInfo : FileConsumer
	{
		public MutableFileInfo(string fileName)
			: base(fileName)
		{
		}

		/// <summary>
		/// The folder that holds the file.
		/// </summary>
		public new DirectoryInfo Directory
		{
			get { return this.fileInfo.Directory; }
		}
	}
}
