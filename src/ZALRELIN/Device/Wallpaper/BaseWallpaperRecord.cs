using System;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Data record of a screen's wallpaper: the picture file and which screen and kind it is.
	/// </summary>
	public class BaseWallpaperRecord : BaseFileMediaRecord
	{
		public WallpaperType Type;
		public WallpaperKind Kind;

		public BaseWallpaperRecord()
		{
		}

		/// <summary>
		/// Takes the names, type, size and times from the file at path; an empty path or a missing
		/// file leaves what it can't know unset.
		/// </summary>
		public BaseWallpaperRecord(string path)
		{
			this.StoreMedium = StoreMedium.Device;
			if (!string.IsNullOrEmpty(path))
			{
				this.Path = path;
				this.FileName = UnixPath.GetFileName(path);
				this.Extension = UnixPath.GetExtensionWithoutDot(this.FileName);
				this.MimeType = MimeTypes.MimeTypeByExtension(this.Extension);
				this.MediaType = MediaTypeHelper.MediaTypeByMimeType(this.MimeType);
				FileInfo info = new FileInfo(path);
				if (info.Exists)
				{
					this.Size = info.Length;
					this.AddedTime = info.CreationTime;
					this.ModifiedTime = info.LastWriteTime;
				}
			}
		}
	}
}
