using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
	public class MediaTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own temp folder, so tests never share files.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "mediatest-" + Guid.NewGuid().ToString("N"));

		public MediaTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		string Picture(string name, int width, int height)
		{
			string path = Path.Combine(dir, name);
			// The picture is a solid fill. Only its pixel size matters to the tests.
			using (var bmp = new Bitmap(width, height))
			{
				using (var g = Graphics.FromImage(bmp))
					g.Clear(Color.Red);
				bmp.Save(path, ImageFormat.Png);
			}
			return path;
		}

		static Size SizeOf(byte[] data)
		{
			using (var image = Image.FromStream(new MemoryStream(data)))
				return image.Size;
		}

		[Fact]
		public void LocalFileIsOpenedAndCopiedAsMedia()
		{
			string src = Path.Combine(dir, "song.mp3");
			File.WriteAllText(src, "music");
			var media = new FileMediaHelper(src);
			using (var reader = new StreamReader(media.Open(FileStreamAccess.Read, FileOptions.None)))
				Assert.Equal("music", reader.ReadToEnd());

			string copy = Path.Combine(dir, "copy.mp3");
			Assert.True(media.Get(new FileConsumer(copy), null, null).WaitDone());
			Assert.Equal("music", File.ReadAllText(copy));

			string put = Path.Combine(dir, "put.mp3");
			Assert.True(new FileMediaHelper(put, "audio/mpeg").Put(new StreamProvider(new MemoryStream(Encoding.UTF8.GetBytes("new"))), null, null).WaitDone());
			Assert.Equal("new", File.ReadAllText(put));
		}

		[Fact]
		public void PictureThumbnailFitsTheSizeAndSmallPictureKeepsItsSize()
		{
			// Thumbnails keep the aspect ratio inside the box: 400x200 into 100x100 gives 100x50.
			// A picture already smaller than the box isn't enlarged.
			using (var image = new FileMediaHelper(Picture("big.png", 400, 200)).GetThumbnailImage(new Size(100, 100)))
				Assert.Equal(new Size(100, 50), image.Size);
			using (var image = new FileMediaHelper(Picture("small.png", 40, 20)).GetThumbnailImage(new Size(100, 100)))
				Assert.Equal(new Size(40, 20), image.Size);

			var dest = new MemoryStreamConsumer();
			// 400x200 fitted to 50x50 gives 50x25.
			Assert.True(new FileMediaHelper(Path.Combine(dir, "big.png")).GetThumbnail(dest, new Size(50, 50), null, null).WaitDone());
			using (var s = new MemoryStream())
			{
				dest.OpenRead().CopyTo(s);
				Assert.Equal(new Size(50, 25), SizeOf(s.ToArray()));
			}
		}

		[Fact]
		public void ThumbnailFromBytes()
		{
			byte[] data = File.ReadAllBytes(Picture("icon.png", 30, 30));
			var thumb = new BaseThumbnailImage(data);
			// A thumbnail built from bytes comes back unscaled: 30x30 stays 30x30 in a 10x10 box.
			// The copy writes exactly the original bytes.
			using (var image = thumb.GetThumbnailImage(new Size(10, 10)))
				Assert.Equal(new Size(30, 30), image.Size);
			var copy = new BaseThumbnailImage(thumb);
			var dest = new MemoryStreamConsumer();
			Assert.True(copy.GetThumbnail(dest, new Size(10, 10), null, null).WaitDone());
			Assert.Equal(data.Length, dest.Length);
		}

		[Fact]
		public void ThumbnailFromFileScalesTheOriginal()
		{
			// 300x600 fitted to 100x100 gives 50x100.
			var thumb = new BaseThumbnailImage(null, Picture("photo.png", 300, 600));
			using (var image = thumb.GetThumbnailImage(new Size(100, 100)))
				Assert.Equal(new Size(50, 100), image.Size);
			Assert.False(new BaseThumbnailImage(Path.Combine(dir, "none.png")).Exists);
		}

		[Fact]
		public void ThumbnailFromUrlIsDownloadedToTheCache()
		{
			var url = new Uri("file://" + Picture("remote.png", 64, 32));
			// The cache file name comes from the URL string and lives outside the temp folder, so
			// it is deleted in finally.
			string cached = ZALRELIN.Configuration.BaseConfig.Instance.Working.GetCachedFileName(ZALRELIN.Configuration.BaseConfig.Instance.Working.ThumbnailCachePath, url.OriginalString);
			try
			{
				var dest = new MemoryStreamConsumer();
				Assert.True(new BaseThumbnailImage(url).GetThumbnail(dest, new Size(32, 32), null, null).WaitDone());
				Assert.True(File.Exists(cached));
				using (var s = new MemoryStream())
				{
					dest.OpenRead().CopyTo(s);
					// The downloaded 64x32 picture fitted to 32x32 gives 32x16.
					Assert.Equal(new Size(32, 16), SizeOf(s.ToArray()));
				}
				// A missing source makes the download return false rather than throw.
				Assert.False(new ZALRELIN.Tasks.Download.DownloadFileTask(Path.Combine(dir, "x"), "file://" + Path.Combine(dir, "missing.png")).Run());
			}
			finally
			{
				File.Delete(cached);
			}
		}

		[Fact]
		public void TextAndByteAttachmentsReadBack()
		{
			var text = BaseAttachmentData.From("héllo");
			var dest = new MemoryStreamConsumer();
			Assert.True(text.Get(dest, null, null).WaitDone());
			using (var reader = new StreamReader(dest.OpenRead(), Encoding.UTF8))
				Assert.Equal("héllo", reader.ReadToEnd());

			var bytes = BaseAttachmentData.From(new byte[] { 1, 2, 3 });
			var ms = new MemoryStream();
			bytes.Open(FileStreamAccess.Read, FileOptions.None).CopyTo(ms);
			Assert.Equal(new byte[] { 1, 2, 3 }, ms.ToArray());
			// The é survives on the clone even when ASCII is asked for.
			Assert.Equal("héllo", BaseAttachmentData.Clone(text).GetText(Encoding.ASCII));
			// A null string gives no attachment at all.
			Assert.Null(BaseAttachmentData.From((string)null));
		}
		[Fact]
		public void LocalAttachmentGivesItsFileAndThumbnail()
		{
			// MediaType.None becomes Picture once LocalPath points at a png.
			var attach = new BaseLocalAttachment<BaseLocalAttachmentRecord>("Pic", "pic.png", null, MediaType.None);
			attach.LocalPath = Picture("pic.png", 200, 100);
			Assert.Equal(MediaType.Picture, attach.MediaType);
			Assert.Equal(new FileInfo(attach.LocalPath).Length, attach.Size);
			var copy = new MemoryStreamConsumer();
			Assert.True(attach.Get(copy, null, null).WaitDone());
			Assert.Equal(attach.Size, copy.Length);
			using (var image = attach.GetThumbnailImage(new Size(50, 50)))
				Assert.Equal(new Size(50, 25), image.Size);
			var dest = new MemoryStreamConsumer();
			Assert.True(attach.GetThumbnail(dest, new Size(20, 20), null, null).WaitDone());
			using (var s = new MemoryStream())
			{
				dest.OpenRead().CopyTo(s);
				Assert.Equal(new Size(20, 10), SizeOf(s.ToArray()));
			}

			var noFile = new BaseLocalAttachment<BaseLocalAttachmentRecord>("Note", "note.txt", null, MediaType.None) { Data = BaseAttachmentData.From("kept") };
			using (var reader = new StreamReader(noFile.Open(FileStreamAccess.Read, FileOptions.None)))
				Assert.Equal("kept", reader.ReadToEnd());
			// With no local file there is no thumbnail task, and null comes back.
			Assert.Null(noFile.GetThumbnail(dest, new Size(20, 20), null, null));
		}

		[Fact]
		public void DeviceFileProviderReadsMediaThroughOneBuffer()
		{
			var attach = new BaseLocalAttachment<BaseLocalAttachmentRecord>("Pic", "pic.png", null, MediaType.None);
			attach.LocalPath = Picture("pic.png", 20, 10);
			using (var file = new DeviceFileProvider(attach, true))
			{
				// The name joins the title "Pic" with the extension of "pic.png".
				Assert.Equal("Pic.png", file.Name);
				byte[] first, second;
				using (var s = file.OpenRead(FileOptions.None))
					first = new BinaryReader(s).ReadBytes((int)s.Length);
				// The source is deleted between the two reads, and the second read still returns
				// the same bytes.
				File.Delete(attach.LocalPath);
				using (var s = file.OpenRead(FileOptions.None))
					second = new BinaryReader(s).ReadBytes((int)s.Length);
				Assert.Equal(first, second);
				Assert.Equal(attach.Size, first.Length);
			}
		}
	}
}
