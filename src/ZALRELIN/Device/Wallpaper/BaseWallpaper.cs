using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The wallpaper of one screen, as the wallpaper store reads and writes it.
	/// </summary>
	public class BaseWallpaper<T> : DataItem<T>, IWallpaper
		where T : BaseWallpaperRecord, new()
	{
		public BaseWallpaper()
		{
		}

		public BaseWallpaper(T record)
			: base(record)
		{
		}

		public WallpaperType Type { get { return this.Record.Type; } }
		public WallpaperKind Kind { get { return this.Record.Kind; } }
		public string Title { get { return this.Record.Title; } }
		public string Path { get { return this.Record.Path; } }
		public string FileName { get { return this.Record.FileName; } }
		public string Extension { get { return this.Record.Extension; } }
		public string MimeType { get { return this.Record.MimeType; } }
		public MediaType MediaType { get { return this.Record.MediaType; } }
		public StoreMedium StoreMedium { get { return this.Record.StoreMedium; } }
		public DateTime AddedTime { get { return this.Record.AddedTime; } }
		public DateTime ModifiedTime { get { return this.Record.ModifiedTime; } }
		public long Size { get { return this.Record.Size; } }
	}
}
