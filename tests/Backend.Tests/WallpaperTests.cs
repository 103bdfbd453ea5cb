using System;
using System.Drawing;
using System.IO;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class WallpaperTests
	{
		/// <summary>
		/// A fresh folder per run; it is static, so every test shares the one preset file.
		/// </summary>
		static readonly string Work = Path.Combine(Path.GetTempPath(), "wallpaper-" + Guid.NewGuid().ToString("N"));
		static readonly string PresetFile = Path.Combine(Work, "preset.cpbitmap");

		/// <summary>
		/// The preset list names the digest of one picture; it is fetched (the cached copy deleted)
		/// from a file on this machine, set before the list is first used.
		/// </summary>
		static WallpaperTests()
		{
			Directory.CreateDirectory(Work);
			using (Bitmap preset = Picture(4, 6, Color.Red))
				CPBitmap.SaveToFile(preset, PresetFile, new Version(10, 3));
			var list = new NSDictionary();
			// The key is the digest of the saved file's bytes, so a picture counts as the preset
			// only while its file is byte for byte this one.
			list.AddDict("PresetMD5List")[HashHelper.ComputeFileMD5(PresetFile, false)] = "Red";
			string listPath = Path.Combine(Work, "list.plist");
			list.Save(listPath, NSPropertyListFormat.Xml);
			// With the cached list deleted, the next use fetches the list from the URL set below,
			// which is a file URI to the list written above.
			File.Delete(BaseConfig.Instance.Drivers.AppleWallpaperListPath);
			BaseConfig.Instance.Drivers.AppleWallpaperListUrl = new Uri(listPath).AbsoluteUri;
		}

		static Bitmap Picture(int width, int height, Color color)
		{
			var bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(color);
			// A corner pixel unlike the fill lets a test tell that the picture is neither flipped
			// nor has its channels swapped.
			bitmap.SetPixel(0, 0, Color.FromArgb(255, 10, 20, 30));
			return bitmap;
		}

		// A Library folder: the preset picture on the lock screen, a 3x5 blue one on the home
		// screen (rows padded to 8 pixels), and the springboard list (iOS 9 on).
		static void WriteLibrary(TestBackup library)
		{
			// Copied rather than saved again, so its digest matches the list and the lock screen
			// prints as a preset.
			File.Copy(PresetFile, library.Local("SpringBoard/LockBackground.cpbitmap"));
			using (Bitmap home = Picture(3, 5, Color.Blue))
				CPBitmap.SaveToFile(home, library.Local("SpringBoard/HomeBackground.cpbitmap"), new Version(10, 3));
			var springboard = new NSDictionary();
			springboard["SBWallpaperNameHomeScreenKey"] = "";
			springboard.Save(library.Local("Preferences/com.apple.springboard.plist"), NSPropertyListFormat.Binary);
		}

		[Fact]
		public void WallpaperPrintsBothScreensAsPNG()
		{
			using (var library = new TestBackup())
			{
				WriteLibrary(library);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "wallpaper", library.Dir, "10.3"));
				string lockPng = Path.Combine(library.Dir, "SpringBoard", "LockBackground.png");
				string homePng = Path.Combine(library.Dir, "SpringBoard", "HomeBackground.png");
				// Byte counts are taken from the written PNGs, so only the line layout and the
				// sizes 4x6 and 3x5 are fixed here.
				Assert.Equal(new[]
				{
					"Lock Screen: preset | " + lockPng + " | " + new FileInfo(lockPng).Length + " bytes | 4x6",
					"Home Screen: image | " + homePng + " | " + new FileInfo(homePng).Length + " bytes | 3x5",
				}, output.Trim().Replace("\r", "").Split('\n'));
				using (var home = new Bitmap(homePng))
				{
					// ToArgb compares only the colour values, while Color equality also compares
					// names, so Color.Blue would not equal a pixel read back.
					Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), home.GetPixel(0, 0).ToArgb());
					Assert.Equal(Color.Blue.ToArgb(), home.GetPixel(2, 4).ToArgb());
				}
			}
		}

		[Fact]
		public void WallpaperOfANamedPresetIsPresetWhateverItsDigest()
		{
			using (var library = new TestBackup())
			{
				WriteLibrary(library);
				var springboard = new NSDictionary();
				springboard["SBWallpaperNameHomeScreenKey"] = "Aurora";
				springboard.Save(Path.Combine(library.Dir, "Preferences", "com.apple.springboard.plist"), NSPropertyListFormat.Binary);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "wallpaper", library.Dir, "10.3"));
				Assert.Contains("Home Screen: preset |", output);
			}
		}

		[Fact]
		public void RestoreWallpaperWritesTheScreensAsUserImages()
		{
			using (var from = new TestBackup())
			using (var to = new TestBackup())
			{
				WriteLibrary(from);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "wallpaper", from.Dir, to.Dir));
				Assert.True(File.Exists(Path.Combine(to.Dir, "SpringBoard", "OriginalHomeBackground.cpbitmap")));
				Assert.True(File.Exists(Path.Combine(to.Dir, "SpringBoard", "LockBackgroundThumbnail.jpg")));
				Assert.Equal(0, TestBackup.Run(out output, "wallpaper", to.Dir, "8.4"));
				string[] lines = output.Trim().Replace("\r", "").Split('\n');
				// Without the target's screen size the screens are written 1152x1792.
				Assert.StartsWith("Lock Screen: image | " + Path.Combine(to.Dir, "SpringBoard", "LockBackground.png"), lines[0]);
				Assert.EndsWith("| 1152x1792", lines[0]);
				Assert.StartsWith("Home Screen: image | " + Path.Combine(to.Dir, "SpringBoard", "HomeBackground.png"), lines[1]);
			}
		}
	}
}
