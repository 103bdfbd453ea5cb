/*
 * Console commands that read and change the photo library inside an iOS backup folder.
 * RegisterPhotos puts the listing and single-photo commands into Commands, and the delete and
 * clear handlers into Deleters and Clearers. Every handler builds an IOSBackupStorage from the
 * backup path and opens PhotoDB5 through OpenPhotos. It returns 1 when the database is missing or
 * an operation fails, and 0 otherwise. Photo also copies the file out: BackupFileManager maps a
 * photo's device path onto the camera roll files of the backup, so IOSPhotoFileProvider can read
 * it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Authentication;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.Photos;

namespace ZALRELIN
{
	public static partial class Program
	{
		/// <summary>
		/// The one key photos names the listing command, the deleter and the clearer, so one word
		/// selects the handler for each kind of operation.
		/// </summary>
		static partial void RegisterPhotos()
		{
			Commands["photos"] = Photos;
			Commands["photo"] = Photo;
			Deleters["photos"] = DeletePhoto;
			Clearers["photos"] = ClearPhotos;
		}

		/// <summary>
		/// photos &lt;backup&gt;: the photo count and size, the albums and favourite albums with their
		/// photos, and the camera roll.
		/// </summary>
		static int Photos(string[] args)
		{
			// args[0] is the command word itself, so the backup path is args[1]; without it
			// nothing is opened.
			if (args.Length < 2)
				return Usage("photos <backup>");
			var storage = new IOSBackupStorage(args[1]);
			// OpenPhotos has already disposed a database it rejects, and a using block never
			// disposes a null, so the early return below needs no cleanup.
			using (var db = OpenPhotos(storage))
			{
				if (db == null)
					return 1;
				Console.WriteLine("photos: {0}, size: {1} bytes", db.GetPhotoCount(), db.GetAllPhotoSize());
				foreach (var record in db.GetAlbums())
				{
					var folder = new IOSPhotoFolder(record);
					// Copied into a list so the count can be printed on the album line before its
					// photos are listed.
					var photos = new List<IOSPhotoRecord>(db.GetPhotos(folder));
					Console.WriteLine("album {0}: {1} [{2} {3}] photos: {4}", folder.IntId, folder.Title, record.kind, folder.Category, photos.Count);
					foreach (var photo in photos)
						Console.WriteLine("  photo {0}: {1}", photo.uid, photo.path);
				}
				// Favourite albums use their own folder type, and their item records carry only a
				// media id.
				foreach (var record in db.GetFavoriteAlbums())
				{
					var folder = new IOSFavoriteFolder(record);
					var items = new List<IOSFavoriteItemRecord>(db.GetPhotos(folder));
					Console.WriteLine("favourite {0}: {1} [{2}] photos: {3}", folder.IntId, folder.Title, folder.SubClass, items.Count);
					foreach (var item in items)
						Console.WriteLine("  photo {0}", item.mediaId);
				}
				foreach (var photo in db.GetCameraPhotos())
				{
					// Both dates are seconds since 2001 turned into text by PhotoDate; the
					// thumbnail column is the path the storage derives from photo.path.
					Console.WriteLine("camera {0} {1}: {2} {3} {4} bytes {5}x{6} created {7} modified {8} {9} thumbnail {10}",
						photo.id, photo.uid, photo.filename, photo.path, photo.filesize, photo.resolution.Width, photo.resolution.Height,
						PhotoDate(photo.datecreated), PhotoDate(photo.datemodified), photo.orientation, storage.GetThumbnailsPhotoPath(photo.path));
				}
			}
			return 0;
		}

		/// <summary>
		/// photo &lt;backup&gt; &lt;id&gt;: writes the photo of that uid, read from the backup through
		/// IOSPhotoFileProvider, to the current folder.
		/// </summary>
		static int Photo(string[] args)
		{
			// Needs the backup at args[1] and the photo uid at args[2].
			if (args.Length < 3)
				return Usage("photo <backup> <id>");
			var storage = new IOSBackupStorage(args[1]);
			using (var db = OpenPhotos(storage))
			{
				if (db == null)
					return 1;
				var record = db.GetPhoto(args[2]);
				if (record == null)
				{
					Console.WriteLine("photo: no photo " + args[2]);
					return 1;
				}
				// The record is wrapped in IOSPhoto and held in a DataItemList with its changes
				// accepted; the provider below receives the list's element photos[0], not a loose
				// object.
				var photos = new DataItemList<IOSPhoto, IPhoto>();
				photos.ListAdd(new IOSPhoto(record));
				photos.AcceptChanges();
				var fileManager = new BackupFileManager(storage);
				// The provider is built from the photo, the file manager and the backup file for
				// record.path, and is disposed on every path out, including the not-found return.
				using (var provider = new IOSPhotoFileProvider(photos[0], fileManager, fileManager.GetFile(record.path)))
				{
					if (!provider.Exists)
					{
						Console.WriteLine("photo: no file for " + record.path + " in the backup");
						return 1;
					}
					// The copy is named after provider.Name and written into the current working
					// folder, so a file of that name already there is the target.
					string target = Path.Combine(Directory.GetCurrentDirectory(), provider.Name);
					provider.CopyTo(new FileConsumer(target), true);
					Console.WriteLine("{0}: {1} bytes", provider.Name, provider.Length);
				}
			}
			return 0;
		}

		/// <summary>
		/// delete photos &lt;backup&gt; &lt;id&gt;: deletes the photo of that uid and updates the albums
		/// that held it.
		/// </summary>
		static int DeletePhoto(string backup, string id)
		{
			using (var db = OpenPhotos(new IOSBackupStorage(backup)))
			{
				if (db == null)
					return 1;
				// A false result from DeletePhoto gives exit code 1, with no further detail
				// printed.
				if (!db.DeletePhoto(id))
				{
					Console.WriteLine("photos: deleting " + id + " failed");
					return 1;
				}
				Console.WriteLine("deleted photo " + id);
			}
			return 0;
		}

		/// <summary>
		/// clear photos &lt;backup&gt;: deletes every photo.
		/// </summary>
		static int ClearPhotos(string backup)
		{
			using (var db = OpenPhotos(new IOSBackupStorage(backup)))
			{
				if (db == null)
					return 1;
				if (!db.ClearPhotos())
				{
					Console.WriteLine("photos: clearing failed");
					return 1;
				}
				Console.WriteLine("cleared photos");
			}
			return 0;
		}

		/// <summary>
		/// Returns an open PhotoDB5 only when its database exists; otherwise it disposes the
		/// object, prints where it looked and returns null, which every caller turns into exit code
		/// 1. The caller owns and disposes a non-null result.
		/// </summary>
		static PhotoDB5 OpenPhotos(IIOSBackupStorage storage)
		{
			var db = new PhotoDB5(storage);
			if (!db.Exists)
			{
				db.Dispose();
				Console.WriteLine("photos: no photo database in " + storage.FullName);
				return null;
			}
			return db;
		}

		static string PhotoDate(double seconds)
		{
			// The invariant culture keeps the text the same on every machine; whether the value is
			// local or UTC is decided by DateTimeUtils.DateTimeFrom2001.
			return DateTimeUtils.DateTimeFrom2001(seconds).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The backup's camera roll in the device's part: a photo's path (DCIM/...) names the file
		/// Media/path of CameraRollDomain.
		/// </summary>
		sealed class BackupFileManager : IFileManager
		{
			/// <summary>
			/// All camera roll files live in this domain under the Media folder, so a photo path
			/// DCIM/x/IMG_1.JPG is looked up as Media/DCIM/x/IMG_1.JPG.
			/// </summary>
			const string Domain = "CameraRollDomain";
			readonly IIOSBackupStorage storage;

			public BackupFileManager(IIOSBackupStorage storage)
			{
				this.storage = storage;
			}

			public IMutableFileInfo GetFile(string path)
			{
				return storage.GetBackupFile(Domain, UnixPath.Combine("Media", path));
			}

			/// <summary>
			/// Open, Exists and Delete all use the same Media-prefixed mapping as GetFile, so for
			/// one path they act on one backup file.
			/// </summary>
			public Stream Open(string path, FileStreamAccess access, FileOptions options)
			{
				return GetFile(path).Open(access, options);
			}

			public bool Exists(string path)
			{
				// Exists and Delete work on the storage's file path on disk with plain System.IO,
				// so they touch the backup folder directly.
				return File.Exists(storage.GetBackupFilePath(Domain, UnixPath.Combine("Media", path)));
			}

			public void Delete(string path)
			{
				File.Delete(storage.GetBackupFilePath(Domain, UnixPath.Combine("Media", path)));
			}

			/// <summary>
			/// The transfer, thumbnail and hash operations all throw NotSupportedException; only
			/// the synchronous file access above works against a backup.
			/// </summary>
			public IAsyncTask PutFile(string destPath, IFileProvider source, SyncCompletedHandler completed, object userState)
			{
				throw new NotSupportedException();
			}

			public IAsyncTask GetFile(string deviceFile, IFileConsumer dest, SyncCompletedHandler completed, object userState)
			{
				throw new NotSupportedException();
			}

			public IAsyncTask GetThumbnail(IFileConsumer dest, string deviceFile, Size resolution, SyncCompletedHandler completed, object userState)
			{
				throw new NotSupportedException();
			}

			public string GetFileHash(string path, HashAlgorithmType algorithm)
			{
				throw new NotSupportedException();
			}
		}
	}
}
