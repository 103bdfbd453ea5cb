using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// The wallpaper of one screen. The wallpaper store matches items by path or screen and
	/// writes them through UpdateItem.
	/// </summary>
	public interface IWallpaper : IDataItem
	{
		WallpaperType Type { get; }
		WallpaperKind Kind { get; }
		string Title { get; }
		string Path { get; }
		string FileName { get; }
		string Extension { get; }
		string MimeType { get; }
		MediaType MediaType { get; }
		StoreMedium StoreMedium { get; }
		DateTime AddedTime { get; }
		DateTime ModifiedTime { get; }
		long Size { get; }
	}

	/// <summary>
	/// The screen a wallpaper is shown on.
	/// </summary>
	public enum WallpaperType
	{
		Home,
		Lockscreen,
	}

	/// <summary>
	/// Preset: one of the phone's own wallpapers; Image: a picture the user set.
	/// </summary>
	public enum WallpaperKind
	{
		Image,
		Preset,
	}
}
