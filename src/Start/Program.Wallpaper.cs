using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterWallpaper()
		{
			Commands["wallpaper"] = Wallpaper;
			Restorers["wallpaper"] = RestoreWallpaper;
		}

		/// <summary>
		/// wallpaper &lt;folder&gt; &lt;iOS version&gt;: the lock and home screen wallpapers of the
		/// phone's Library folder: preset or image, the PNG the load writes beside the .cpbitmap,
		/// its size in bytes and pixels.
		/// </summary>
		static int Wallpaper(string[] args)
		{
			if (args.Length < 3)
				return Usage("wallpaper <folder> <iOS version>");
			var db = new WallpaperDB(args[1], Version.Parse(args[2]));
			if (!db.Exists)
				throw new DirectoryNotFoundException("no SpringBoard folder in " + args[1]);
			foreach (BaseWallpaperRecord record in db.GetItems())
			{
				var item = new BaseWallpaper<BaseWallpaperRecord>(record);
				Console.WriteLine(item.Title + ": " + (item.Kind == WallpaperKind.Preset ? "preset" : "image")
					+ " | " + (string.IsNullOrEmpty(item.Path) ? "none" : item.Path)
					+ " | " + item.Size + " bytes"
					+ " | " + PictureSize(item.Path));
			}
			return 0;
		}

		/// <summary>
		/// The picture's width x height, or "-" where the path holds no picture .NET reads.
		/// </summary>
		static string PictureSize(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return "-";
			try
			{
				using (Image image = Image.FromFile(path))
					return image.Width + "x" + image.Height;
			}
			catch (OutOfMemoryException)
			{
				// What GDI+ throws for a file that is no picture.
				return "-";
			}
		}

		/// <summary>
		/// restore wallpaper &lt;from&gt; &lt;to&gt;: writes the wallpapers of Library folder &lt;from&gt;
		/// into &lt;to&gt; (UpdateItem, Commit): the screens' .cpbitmap files, originals and
		/// thumbnails, creating &lt;to&gt;'s SpringBoard folder. The springboard list of each folder
		/// tells its layout (iOS 9 on, else 8).
		/// </summary>
		static int RestoreWallpaper(string from, string to)
		{
			Version fromVersion = WallpaperFolderVersion(from);
			var source = new WallpaperDB(from, fromVersion);
			if (!source.Exists)
				throw new DirectoryNotFoundException("no SpringBoard folder in " + from);
			List<BaseWallpaperRecord> records = source.GetItems().ToList();
			Directory.CreateDirectory(Path.Combine(to, "SpringBoard"));
			var target = new WallpaperDB(to, WallpaperFolderVersion(to), Size.Empty, true);
			target.ClearAll();
			var items = new DataItemList<BaseWallpaper<BaseWallpaperRecord>, IWallpaper>();
			int restored = 0;
			foreach (BaseWallpaperRecord record in records)
			{
				var item = new BaseWallpaper<BaseWallpaperRecord>((BaseWallpaperRecord)record.Clone());
				items.Add(item);
				restored += target.UpdateItem(item);
			}
			target.Commit();
			Console.WriteLine("wallpaper: " + restored + " wallpapers restored");
			return 0;
		}

		static Version WallpaperFolderVersion(string folder)
		{
			return File.Exists(Path.Combine(folder, "Preferences", "com.apple.springboard.plist")) ? new Version(9, 0) : new Version(8, 0);
		}
	}
}
