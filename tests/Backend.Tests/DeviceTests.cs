using System;
using System.IO;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Device.StandIn;

namespace ZALRELIN.Tests
{
	public class DeviceTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own temp tree, so tests never share phone files.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "devtest-" + Guid.NewGuid().ToString("N"));
		readonly StandInFileManager phone;

		public DeviceTests()
		{
			Directory.CreateDirectory(Path.Combine(dir, "phone"));
			phone = new StandInFileManager(Path.Combine(dir, "phone"));
		}

		public void Dispose()
		{
			// A recursive delete removes the phone tree together with the local files the test
			// wrote.
			Directory.Delete(dir, true);
		}

		string LocalFile(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void DeviceInfoTakesNamesFromBaseInfoAndItsChanges()
		{
			var baseInfo = new StandInDeviceBaseInfo { Id = "dev1", Brand = "Acme", Model = "acme X1", DisplayName = "Acme X1", OSPlatform = MobilePlatformID.iOS };
			var info = new DeviceInfo(baseInfo);
			// Model drops the brand word regardless of case, so "acme X1" with brand "Acme" gives
			// "X1".
			Assert.Equal("X1", info.Model);
			Assert.Equal("Acme X1", info.DisplayName);

			baseInfo.Model = "Acme X2";
			baseInfo.FriendlyName = "Bob's phone";
			// Raising the change event is what makes DeviceInfo read Model and FriendlyName again.
			// After that, FriendlyName takes over the display name.
			baseInfo.RaiseChanged();
			Assert.Equal("X2", info.Model);
			Assert.Equal("Bob's phone", info.DisplayName);
		}

		[Fact]
		public void DeviceInfoBuildsDisplayNameFromPartsWithoutBaseInfo()
		{
			// With no base info the name is Manufacturer, a space and Model, then Alias in
			// parentheses with no space before it.
			var info = new DeviceInfo(null) { Manufacturer = "Acme", Model = "X1", Alias = "work" };
			Assert.Equal("Acme X1(work)", info.DisplayName);
		}

		[Fact]
		public void ConnectionServicesCapabilitiesAndMessengers()
		{
			// Two flags are set, so this value names no single manager.
			var capa = DeviceCapacitabilities.SmsManager | DeviceCapacitabilities.WhatsappManager;
			var android = new StandInMobileDevice(new StandInDeviceBaseInfo { Id = "a", OSPlatform = MobilePlatformID.Android }, capa);
			var ios = new StandInMobileDevice(new StandInDeviceBaseInfo { Id = "i", OSPlatform = MobilePlatformID.iOS }, capa);
			var virt = new StandInMobileDevice(new StandInDeviceBaseInfo { Id = "v", OSPlatform = MobilePlatformID.Virtual }, DeviceCapacitabilities.SmsManager);

			var whatsapp = new StandInMsgResManager();
			var kik = new StandInMsgResManager();
			android.AddService<IWhatsappManager>(whatsapp);
			android.AddService<IKikManager>(kik);
			android.SmsManager = new StandInMsgResManager();
			Assert.Same(whatsapp, android.GetWhatsappManager());
			Assert.Same(whatsapp, android.GetMsgResManager(DeviceCapacitabilities.WhatsappManager));
			Assert.Same(kik, android.GetMsgResManager(DeviceCapacitabilities.KikManager));
			Assert.Same(android.SmsManager, android.GetMsgResManager(DeviceCapacitabilities.SmsManager));
			// A flag with no registered manager gives null rather than an exception.
			Assert.Null(android.GetMsgResManager(DeviceCapacitabilities.WeChatManager));
			Assert.Null(android.GetMsgResManager(DeviceCapacitabilities.ViberManager));
			Assert.Null(android.GetMsgResManager(DeviceCapacitabilities.LineManager));
			// Passing more than one flag at once is rejected.
			Assert.Throws<ArgumentException>(() => android.GetMsgResManager(capa));
			android.RemoveService<IWhatsappManager>();
			Assert.Null(android.GetWhatsappManager());

			Assert.True(android.IsCompatible(DeviceCapacitabilities.WhatsappManager));
			// Every requested flag must be present. Kik is missing, so the pair fails even though
			// SMS is there. None also fails.
			Assert.False(android.IsCompatible(DeviceCapacitabilities.KikManager | DeviceCapacitabilities.SmsManager));
			Assert.False(android.IsCompatible(DeviceCapacitabilities.None));
			// Android and iOS apps don't match, but a Virtual device is accepted. With a
			// capability filter, virt only has SmsManager, so capa fails.
			Assert.False(android.IsAppCompatible(ios));
			Assert.True(android.IsAppCompatible(virt));
			Assert.True(android.IsAppCompatible(virt, DeviceCapacitabilities.SmsManager));
			Assert.False(android.IsAppCompatible(virt, capa));
		}

		[Fact]
		public void PhotoFoldersFoundByCategoryAndId()
		{
			var camera = new IOSPhotoFolder(new IOSPhotoFolderRecord(1, "c1", "Camera Roll", MediaFolderCategory.Camera, AlbumType.Real));
			var album = new IOSPhotoFolder(new IOSPhotoFolderRecord(2, "a2", "Trips", MediaFolderCategory.RegularAlbum, AlbumType.Real));
			// The camera folder is added second, so GetCameraFolder can't just be returning the
			// first entry.
			var folders = new StandInPhotoFolderList { album, camera };
			Assert.Same(camera, folders.GetCameraFolder());
			Assert.Null(folders.GetLibraryFolder());
			Assert.Same(album, folders.Find("a2"));
			Assert.Null(folders.Find("a3"));
		}

		[Fact]
		public void FilePutToAndGotFromPhone()
		{
			Assert.True(phone.PutFile("/DCIM/a.txt", LocalFile("a.txt", "hello"), null, null).WaitDone());
			Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "phone", "DCIM", "a.txt")));

			string back = Path.Combine(dir, "back.txt");
			Assert.True(phone.GetFile("/DCIM/a.txt", back, null, null).WaitDone());
			Assert.Equal("hello", File.ReadAllText(back));
			// The digest comes back as 32 lowercase hex digits with no separators.
			Assert.Equal("5d41402abc4b2a76b9719d911017c592", phone.GetFileMD5("/DCIM/a.txt"));
		}

		[Fact]
		public void FileReadAndWrittenThroughProviderAndConsumer()
		{
			phone.PutFile("/Music/s.mp3", LocalFile("s.mp3", "old"), null, null).WaitDone();
			var file = phone.GetFileInfo("/Music/s.mp3");

			using (var consumer = new DeviceFileInfoConsumer(phone, file, true))
			{
				using (var s = consumer.Create(FileOptions.None))
				using (var w = new StreamWriter(s))
					w.Write("new song");
			}
			using (var provider = new DeviceFileInfoProvider(phone, phone.GetFileInfo("/Music/s.mp3"), true))
			{
				Assert.Equal("audio/mpeg", provider.MimeType);
				// The provider is opened twice to show it can be read more than once.
				for (int i = 0; i < 2; i++)
					using (var r = new StreamReader(provider.OpenRead(FileOptions.None)))
						Assert.Equal("new song", r.ReadToEnd());
			}
		}

		[Fact]
		public void ListingSearchedAndRemovedByName()
		{
			phone.PutFile("/DCIM/a.jpg", LocalFile("a.jpg", "a"), null, null).WaitDone();
			phone.PutFile("/DCIM/b.jpg", LocalFile("b.jpg", "b"), null, null).WaitDone();
			var list = phone.List("/DCIM");

			Assert.Equal("b.jpg", list.Find("/DCIM/b.jpg").Name);
			// Find by path is case-sensitive, while the name lookups below take a bare file name.
			Assert.Null(list.Find("/DCIM/B.jpg"));
			Assert.True(list.ContainsByName("a.jpg"));
			Assert.True(list.RemoveByName("a.jpg"));
			Assert.False(list.Contains("/DCIM/a.jpg"));
			Assert.Single(list);
		}

		[Fact]
		public void StorageWithMostSpace()
		{
			// Memory has the largest number here but is never picked. On a tie of 8 between the
			// card and the external card, the card wins. An external card of 9 then beats it, and
			// an empty set gives "".
			var card = new StandInStorageSpaceInfo(8, "/card", StoreMedium.PhoneStorage);
			var sd = new StandInStorageSpaceInfo(8, "/sd", StoreMedium.Mobile);
			var memory = new StandInStorageSpaceInfo(100, "/mem", StoreMedium.Memory);
			var storages = new StandInStorageSpaceInfos { Card = card, ExternalCard = sd, Memory = memory };

			Assert.Same(card, storages.GetMaxAvailableStorage());
			Assert.Equal("/card", storages.GetMaxAvailableStorageRootPath());
			storages.Memory = null;
			storages.ExternalCard = new StandInStorageSpaceInfo(9, "/sd", StoreMedium.Mobile);
			Assert.Equal("/sd", storages.GetMaxAvailableStorageRootPath());
			Assert.Equal("", new StandInStorageSpaceInfos().GetMaxAvailableStorageRootPath());
		}

		[Fact]
		public void SupportedFilesOfMediaKind()
		{
			var music = new StandInMediaCapacitability(MediaCapacitabilities.DenyNotSupported, "mp3", "WAV");
			// The filter keeps extensions in the case given. File matching ignores case and keeps
			// the input order.
			Assert.Equal("Music (*.mp3;*.WAV)|*.mp3;*.WAV", music.GetSupportFileFilter("Music"));
			Assert.Equal(new[] { "a.MP3", "c.wav" }, music.GetSupportFiles(new[] { "a.MP3", "b.ogg", "c.wav" }));
			Assert.True(music.IsDenyNotSupported());
			// "*" accepts any extension.
			Assert.True(new StandInMediaCapacitability(MediaCapacitabilities.None, "*").IsSupportFile("x.ogg"));
		}

		[Fact]
		public void AppInstalledThroughAppList()
		{
			IAsyncTask task;
			var apps = new StandInAppItemList(phone);
			var item = apps.Install(LocalFile("game.apk", "pkg"), "game.apk", AppInstallMedia.Auto, true, null, null, out task);
			Assert.True(task.WaitDone());
			// The package lands under /Applications and keeps its file name.
			Assert.Equal("/Applications/game.apk", ((StandInAppItem)item).Path);
			Assert.Equal("pkg", File.ReadAllText(Path.Combine(dir, "phone", "Applications", "game.apk")));
		}
	}
}
