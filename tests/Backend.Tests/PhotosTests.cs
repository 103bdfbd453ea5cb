using System;
using System.IO;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Photos;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class PhotosTests
	{
		/// <summary>
		/// A fixed UUID lets the output checks and the photo and delete commands address asset 1.
		/// </summary>
		const string Photo1 = "6F1C2A3B-0000-4000-8000-000000000001";

		static long Count(string path, string sql)
		{
			using (var db = new SqliteHelper(path))
				return db.ExecuteInt64Scalar(sql);
		}

		/// <summary>
		/// Photos.sqlite with the tables and columns PhotoDB5 selects; the asset table is
		/// ZGENERICASSET before iOS 14 and ZASSET from 14, and the album-asset relation Z_26ASSETS
		/// names its asset side after the Asset entity's super (32) before 14 and its own number (33)
		/// from 14. Assets: 1 (a favourite camera photo, the cover of user album Trip), 2 (a camera
		/// video, also in Trip) and 3 (trashed). Album 1 is the camera roll.
		/// </summary>
		static string MakePhotos(TestBackup backup, string version)
		{
			int major = new Version(version).Major;
			string asset = major >= 14 ? "ZASSET" : "ZGENERICASSET";
			int a = major >= 14 ? 33 : 32;
			string path = backup.FilePath("CameraRollDomain", "Media/PhotoData/Photos.sqlite");
			// The file must sit where the tool looks for the Photos database, or every command
			// would miss it.
			Assert.Equal(backup.Storage.GetBackupFilePath(IOSBackupFileIds.PhotosDB), path);
			using (var db = new SqliteHelper(path))
				db.ExecuteNonQuery(string.Format(@"
create table Z_PRIMARYKEY (Z_ENT integer, Z_NAME text, Z_SUPER integer, Z_MAX integer);
insert into Z_PRIMARYKEY values (26, 'Album', 0, 2), (27, 'FaceAlbum', 26, 0), (32, 'GenericAsset', 0, 3), (33, 'Asset', 32, 3);
create table {0} (Z_PK integer primary key, ZUUID text, ZKIND integer, ZKINDSUBTYPE integer, ZDIRECTORY text, ZFILENAME text, ZUNIFORMTYPEIDENTIFIER text,
 ZTHUMBNAILINDEX integer, ZDATECREATED real, ZMODIFICATIONDATE real, ZADDEDDATE real, ZSAVEDASSETTYPE integer, ZCOMPLETE integer, ZLOCATIONDATA blob,
 ZDURATION real, ZHASADJUSTMENTS integer, ZFAVORITE integer, ZAVALANCHEUUID text, ZAVALANCHEPICKTYPE integer, ZMOMENT integer, ZTRASHEDSTATE integer,
 ZTRASHEDDATE real, ZHIDDEN integer, ZSORTTOKEN real, ZADDITIONALATTRIBUTES integer, ZIMPORTSESSION integer, ZCUSTOMRENDEREDVALUE integer, ZDEPTHTYPE integer);
insert into {0} (Z_PK, ZUUID, ZKIND, ZKINDSUBTYPE, ZDIRECTORY, ZFILENAME, ZUNIFORMTYPEIDENTIFIER, ZDATECREATED, ZMODIFICATIONDATE, ZADDEDDATE,
 ZSAVEDASSETTYPE, ZFAVORITE, ZTRASHEDSTATE, ZHIDDEN, ZSORTTOKEN, ZADDITIONALATTRIBUTES) values
 (1, '{2}', 0, 0, 'DCIM/100APPLE', 'IMG_0001.JPG', 'public.jpeg', 600000000, 600000100, 600000000, 3, 1, 0, 0, 1, 1),
 (2, '6F1C2A3B-0000-4000-8000-000000000002', 1, 0, 'DCIM/100APPLE', 'IMG_0002.MOV', 'com.apple.quicktime-movie', 600000200, 600000200, 600000200, 3, 0, 0, 0, 2, 2),
 (3, '6F1C2A3B-0000-4000-8000-000000000003', 0, 0, 'DCIM/100APPLE', 'IMG_0003.JPG', 'public.jpeg', 600000300, 600000300, 600000300, 3, 0, 1, 0, 3, 3);
create table ZADDITIONALASSETATTRIBUTES (Z_PK integer primary key, ZASSET integer, ZORIGINALFILESIZE integer, ZORIGINALWIDTH integer, ZORIGINALHEIGHT integer,
 ZORIGINALFILENAME text, ZEDITORBUNDLEID text, ZTITLE text, ZIMPORTSESSIONID text, ZLOCATIONHASH integer, ZCAMERACAPTUREDEVICE integer);
insert into ZADDITIONALASSETATTRIBUTES (Z_PK, ZASSET, ZORIGINALFILESIZE, ZORIGINALWIDTH, ZORIGINALHEIGHT, ZORIGINALFILENAME) values
 (1, 1, 5000, 4032, 3024, 'IMG_0001.JPG'), (2, 2, 3000, 1920, 1080, 'IMG_0002.MOV'), (3, 3, 1000, 640, 480, 'IMG_0003.JPG');
create table ZGENERICALBUM (Z_PK integer primary key, ZUUID text, ZKIND integer, ZCACHEDCOUNT integer, ZCACHEDPHOTOSCOUNT integer, ZCACHEDVIDEOSCOUNT integer,
 ZTITLE text, ZKEYASSET integer, ZCLOUDLOCALSTATE integer, ZTRASHEDSTATE integer);
insert into ZGENERICALBUM values (1, 'ALBUM-CAMERA', 1000, 2, 1, 1, null, 1, 0, 0), (2, 'ALBUM-TRIP', 2, 2, 1, 1, 'Trip', 1, 0, 0);
create table Z_26ASSETS (Z_26ALBUMS integer, Z_{1}ASSETS integer, Z_FOK_{1}ASSETS integer);
insert into Z_26ASSETS values (2, 1, 1), (2, 2, 2);
create table ZMEMORY (Z_PK integer primary key, ZCATEGORY integer, ZCLOUDLOCALSTATE integer, ZKEYASSET integer, ZCREATIONDATE real, ZLASTMOVIEPLAYEDDATE real,
 ZLASTVIEWEDDATE real, ZSCORE real, ZSUBTITLE text, ZTITLE text, ZUUID text, ZMOVIEASSETSTATE blob, ZMOVIEDATA blob, ZPHOTOSGRAPHDATA blob);
create table ZPERSON (Z_PK integer primary key, ZPERSONUUID text, ZFACECOUNT integer, ZFULLNAME text, ZASSOCIATEDFACEGROUP integer, ZKEYFACE integer);
create table ZDETECTEDFACE (Z_PK integer primary key, ZPERSON integer, ZASSET integer, ZFACEGROUPBEINGKEYFACE integer);
create table ZFACECROP (Z_PK integer primary key, ZPERSON integer);", asset, a, Photo1));
			return path;
		}

		[Theory]
		[InlineData("12.4")]
		[InlineData("14.2")]
		public void PhotosPrintsAlbumsFavouritesAndTheCameraRoll(string version)
		{
			using (var backup = new TestBackup(version))
			{
				MakePhotos(backup, version);
				var config = new NSDictionary();
				// This value reappears as the thumbnail file name "5005.JPG" checked below.
				config["PLThumbnailManagerThumbnailFormatKey"] = 5005;
				config.Save(backup.FilePath("CameraRollDomain", "Media/PhotoData/Thumbnails/thumbnailConfiguration"), NSPropertyListFormat.Binary);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "photos", backup.Dir));
				// All three assets are counted, the trashed one included: 5000 + 3000 + 1000 =
				// 9000 bytes.
				Assert.Contains("photos: 3, size: 9000 bytes", output);
				Assert.Contains("album 1: Camera Roll [Camera Camera] photos: 2", output);
				// The camera roll counts 2 because trashed asset 3 is listed only under Recently
				// Deleted. Lists not backed by an album row get negative ids.
				Assert.Contains("album -6: Recently Deleted [Camera RecentlyDeleted] photos: 1", output);
				Assert.Contains("favourite -10: Favorites [Favorites] photos: 1", output);
				// A user album is listed among the favourites, its photos through the relation table.
				Assert.Contains("favourite 2: Trip [Generic] photos: 2", output);
				string thumbnail = backup.Storage.GetBackupFilePath("CameraRollDomain", "Media/PhotoData/Thumbnails/V1/DCIM/100APPLE/IMG_0001.JPG/5005.JPG");
				Assert.Contains("camera 1 " + Photo1 + ": IMG_0001.JPG DCIM/100APPLE/IMG_0001.JPG 5000 bytes 4032x3024 created ", output);
				Assert.Contains(" thumbnail " + thumbnail, output);
			}
		}

		[Fact]
		public void PhotoWritesThePhotosFileFromTheBackup()
		{
			using (var backup = new TestBackup("14.2"))
			using (var folder = new TestBackup())
			{
				MakePhotos(backup, "14.2");
				// The asset's directory and file name resolve under Media/ in the camera roll
				// domain.
				File.WriteAllBytes(backup.FilePath("CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
				string saved = Environment.CurrentDirectory;
				// The photo command writes into the current directory. That setting is
				// process-wide, so it is restored in finally.
				Environment.CurrentDirectory = folder.Dir;
				try
				{
					string output;
					Assert.Equal(0, TestBackup.Run(out output, "photo", backup.Dir, Photo1));
					Assert.Contains("IMG_0001.JPG: 4 bytes", output);
				}
				finally
				{
					Environment.CurrentDirectory = saved;
				}
				Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, File.ReadAllBytes(Path.Combine(folder.Dir, "IMG_0001.JPG")));
			}
		}

		[Fact]
		public void DeletePhotoMendsTheAlbumsCountAndCover()
		{
			using (var backup = new TestBackup("14.2"))
			{
				string db = MakePhotos(backup, "14.2");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "delete", "photos", backup.Dir, Photo1));
				Assert.Equal(0, Count(db, "select count(*) from ZASSET where Z_PK = 1"));
				Assert.Equal(0, Count(db, "select count(*) from ZADDITIONALASSETATTRIBUTES where ZASSET = 1"));
				Assert.Equal(1, Count(db, "select count(*) from Z_26ASSETS"));
				// The album's cached count drops from 2 to 1 with the relation row.
				Assert.Equal(1, Count(db, "select ZCACHEDCOUNT from ZGENERICALBUM where Z_PK = 2"));
				// The deleted photo was the album's cover: the album's remaining photo takes its place.
				Assert.Equal(2, Count(db, "select ZKEYASSET from ZGENERICALBUM where Z_PK = 2"));
			}
		}

		[Fact]
		public void ClearPhotosEmptiesThePhotosAndKeepsTheAlbums()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string db = MakePhotos(backup, "12.4");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "clear", "photos", backup.Dir));
				Assert.Equal(0, Count(db, "select count(*) from ZGENERICASSET"));
				Assert.Equal(0, Count(db, "select count(*) from ZADDITIONALASSETATTRIBUTES"));
				Assert.Equal(0, Count(db, "select count(*) from Z_26ASSETS"));
				Assert.Equal(2, Count(db, "select count(*) from ZGENERICALBUM"));
			}
		}

		[Fact]
		public void CreateKeepsThePhotosPath()
		{
			var record = new IOSPhotoRecord();
			// The title drops the directory and the extension.
			record.Create(1, "uid", "DCIM/100APPLE/IMG_0001.JPG", MediaType.Photo, DateTime.Now, DateTime.Now);
			Assert.Equal("DCIM/100APPLE/IMG_0001.JPG", record.path);
			Assert.Equal("IMG_0001", record.title);
		}
	}
}
