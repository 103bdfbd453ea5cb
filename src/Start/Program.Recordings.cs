using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterRecordings()
		{
			Commands["recordings"] = Recordings;
			Restorers["recordings"] = RestoreRecordings;
		}

		/// <summary>
		/// recordings &lt;backup&gt;: the voice memo folders (iOS 15 on), then each recording with its
		/// file in the backup (MediaDomain, Media/Recordings, or Library/Recordings from iOS 15) and
		/// that file's size.
		/// </summary>
		static int Recordings(string[] args)
		{
			if (args.Length < 2)
				return Usage("recordings <backup>");
			var storage = new IOSBackupStorage(args[1]);
			if (!HasRecordings(storage))
			{
				Console.WriteLine("recordings: no voice memos in " + args[1]);
				return 1;
			}
			using (var db = new IOSRecordingDB(storage))
			{
				var folders = db.GetAllRecordingFolders();
				if (folders != null)
				{
					foreach (var folder in folders)
						Console.WriteLine("folder {0}: {1}, rank {2}, type {3}, {4} recordings, uuid {5}",
							folder.folderId, folder.folderName, folder.rank, folder.type, folder.itemsCount, folder.uid);
				}
				foreach (var recording in db.GetAllRecordings())
				{
					var item = new IOSRecordingItem(recording);
					string file = RecordingFile(storage, item.FileName);
					Console.WriteLine("recording {0}: {1}, {2:yyyy-MM-dd HH:mm:ss}, {3}s, {4}, file {5}, {6} bytes",
						item.Id, item.Title, item.AddedTime, item.Duration, item.Path, file,
						File.Exists(file) ? new FileInfo(file).Length : 0);
				}
			}
			return 0;
		}

		/// <summary>
		/// restore recordings &lt;from&gt; &lt;to&gt;: replaces the voice memos of the backup &lt;to&gt; (iOS 15
		/// on; its database is created where missing) with the folders and recordings of &lt;from&gt;;
		/// the recordings' audio files go along.
		/// </summary>
		static int RestoreRecordings(string from, string to)
		{
			var source = new IOSBackupStorage(from);
			var target = new IOSBackupStorage(to);
			if (target.ProductVersion.Major < 15)
			{
				Console.WriteLine("restore: voice memos are written back from iOS 15 on, " + to + " is iOS " + target.ProductVersion);
				return 1;
			}
			if (!HasRecordings(source))
			{
				Console.WriteLine("restore: no voice memos in " + from);
				return 1;
			}
			var folders = new DataItemList<IOSRecordingFolder, IRecordingFolder>();
			var recordings = new DataItemList<IOSRecordingItem, IRecordingMedia>();
			using (var src = new IOSRecordingDB(source))
			{
				foreach (var record in src.GetAllRecordingFolders() ?? Enumerable.Empty<BaseRecordingFolderRecord>())
					folders.Add(new IOSRecordingFolder(record));
				foreach (var record in src.GetAllRecordings().ToList())
					recordings.Add(new IOSRecordingItem(record));
			}
			using (var dst = new IOSRecordingDB(target))
			{
				dst.ClearAll();
				var folderIds = new Dictionary<int, int>();
				foreach (var folder in folders)
					folderIds[folder.Id] = dst.UpdateFolder(folder);
				int count = 0;
				foreach (var recording in recordings)
				{
					int folderId;
					recording.FolderId = folderIds.TryGetValue(recording.FolderId, out folderId) ? folderId : 0;
					if (dst.UpdateItem(recording, SyncItemAction.Add) > 0)
						count++;
					string file = RecordingFile(source, recording.FileName);
					if (File.Exists(file))
					{
						string copy = RecordingFile(target, recording.FileName);
						Directory.CreateDirectory(Path.GetDirectoryName(copy));
						File.Copy(file, copy, true);
					}
				}
				dst.Commit();
				Console.WriteLine("restored {0} folders, {1} of {2} recordings", folderIds.Values.Count(id => id > 0), count, recordings.Count);
			}
			return 0;
		}

		/// <summary>
		/// Whether the backup holds a voice memo store under any of the names IOSRecordingDB tries;
		/// IOSRecordingDB creates one where none is.
		/// </summary>
		static bool HasRecordings(IIOSBackupStorage storage)
		{
			return new[] { IOSBackupFileIds.Recording15DB, IOSBackupFileIds.Recording12DB, IOSBackupFileIds.RecordingDB }
				.Any(id => File.Exists(storage.GetBackupFilePath(id)));
		}

		/// <summary>
		/// Where the backup keeps the audio file of a recording: MediaDomain, under Media/Recordings
		/// before iOS 15 and Library/Recordings from 15.
		/// </summary>
		static string RecordingFile(IIOSBackupStorage storage, string fileName)
		{
			return storage.GetBackupFilePath(storage.GetBackupFileId("MediaDomain", (storage.ProductVersion.Major >= 15 ? "Library/Recordings/" : "Media/Recordings/") + fileName));
		}
	}
}
