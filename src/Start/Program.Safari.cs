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
		static partial void RegisterSafari()
		{
			Commands["bookmarks"] = Bookmarks;
			Commands["history"] = History;
			Restorers["bookmarks"] = RestoreBookmarks;
			// Bookmarks and history have restore paths only.
			Restorers["history"] = RestoreHistory;
		}

		/// <summary>
		/// bookmarks &lt;backup&gt;: the bookmark tree, each entry under its folder.
		/// </summary>
		static int Bookmarks(string[] args)
		{
			if (args.Length < 2)
				return Usage("bookmarks <backup>");
			var storage = new IOSBackupStorage(args[1]);
			using (var db = new BookmarkDB(storage, false))
			{
				if (!db.Exists)
					throw new FileNotFoundException("no Safari bookmarks in the backup " + storage.FullName);
				// Sorting by position puts siblings in position order, because the child lookup
				// keeps list order.
				List<BaseIOSBookmarkRecord> records = db.GetItems().OrderBy(r => r.position).ToList();
				var ids = new HashSet<int>(records.Select(r => r.id));
				var printed = new HashSet<int>();
				// Entries whose parent is not listed (the root's children) start the tree.
				foreach (BaseIOSBookmarkRecord record in records.Where(r => !ids.Contains(r.parentid)))
					PrintBookmark(record, records, printed, 0);
				// This pass picks up records no root led to, such as a group of records whose
				// parents point at each other. They start again at depth 0.
				foreach (BaseIOSBookmarkRecord record in records.Where(r => !printed.Contains(r.id)))
					PrintBookmark(record, records, printed, 0);
			}
			return 0;
		}

		static void PrintBookmark(BaseIOSBookmarkRecord record, List<BaseIOSBookmarkRecord> records, HashSet<int> printed, int depth)
		{
			// A record already printed stops here, which ends any loop in the parent links.
			if (!printed.Add(record.id))
				return;
			Console.WriteLine(new string(' ', depth * 2) + (record.type == BookmarkType.Folder ? "folder " : "bookmark ") + record.id
				+ ": " + record.title + " | parent " + record.parentid + " | " + record.url + " | children " + record.childrencount);
			// Each level scans the whole list, so the time grows with the square of the bookmark
			// count.
			foreach (BaseIOSBookmarkRecord child in records.Where(r => r.parentid == record.id))
				PrintBookmark(child, records, printed, depth + 1);
		}

		/// <summary>
		/// history &lt;backup&gt;: each Safari history entry.
		/// </summary>
		static int History(string[] args)
		{
			if (args.Length < 2)
				return Usage("history <backup>");
			var storage = new IOSBackupStorage(args[1]);
			using (var db = new BrowserHistoryPList(storage, false))
			{
				if (!db.Exists)
					throw new FileNotFoundException("no Safari history in the backup " + storage.FullName);
				foreach (BaseBrowserHistoryRecord record in db.GetItems())
					Console.WriteLine(record.url + " | " + record.title + " | last visit " + record.visittime.ToString("yyyy-MM-dd HH:mm:ss")
						+ " | visits " + record.visitcount);
			}
			return 0;
		}

		/// <summary>
		/// restore bookmarks &lt;from&gt; &lt;to&gt;: clears the target's bookmarks (creating the store
		/// where missing) and adds the source's, numbered after the target's kept special folders;
		/// the source's special folders map onto the target's.
		/// </summary>
		static int RestoreBookmarks(string from, string to)
		{
			var source = new IOSBackupStorage(from);
			var target = new IOSBackupStorage(to);
			int restored = 0;
			List<BaseIOSBookmarkRecord> records;
			using (var src = new BookmarkDB(source, false))
			{
				if (!src.Exists)
					throw new FileNotFoundException("no Safari bookmarks in the backup " + source.FullName);
				records = src.GetItems().ToList();
			}
			using (var dst = new BookmarkDB(target, true))
			{
				dst.BeginUpdate();
				dst.ClearAll();
				// This is read after ClearAll, so it holds only what clearing leaves behind. New
				// ids start one past its highest id; for kept ids 1 and 2, new entries are
				// numbered from 3.
				List<BaseIOSBookmarkRecord> kept = dst.GetItems().ToList();
				int next = kept.Count > 0 ? kept.Max(r => r.id) + 1 : 1;
				var ids = new Dictionary<int, int>();
				// Parent 0 stays 0, so top-level entries remain top level.
				ids[0] = 0;
				var added = new List<BaseIOSBookmarkRecord>();
				foreach (BaseIOSBookmarkRecord record in records)
				{
					// A source special folder is not copied. Its id maps onto the target's folder
					// of the same special type, so its children land there. Normal records are
					// always added.
					BaseIOSBookmarkRecord same = record.specialtype == BookmarkDB.specialtype.Normal ? null : kept.FirstOrDefault(r => r.specialtype == record.specialtype);
					if (same != null)
					{
						ids[record.id] = same.id;
						continue;
					}
					// All new ids are assigned before any write, so a child can find its parent's
					// new id even when the parent comes later in the source.
					ids[record.id] = next++;
					added.Add(record);
				}
				var items = new DataItemList<BaseIOSBookmark<BaseIOSBookmarkRecord>, IBookmark>();
				foreach (BaseIOSBookmarkRecord record in added)
				{
					// The copy takes the new id and parent, leaving the source record as read.
					var copy = (BaseIOSBookmarkRecord)record.Clone();
					int parent;
					copy.id = ids[record.id];
					// A parent outside the copied set falls back to 0, the top level.
					copy.parentid = ids.TryGetValue(record.parentid, out parent) ? parent : 0;
					var item = new BaseIOSBookmark<BaseIOSBookmarkRecord>(copy);
					items.Add(item);
					if (dst.UpdateItem(item) > 0)
						restored++;
				}
				dst.EndUpdate();
			}
			Console.WriteLine("restored " + restored + " bookmarks");
			return 0;
		}

		/// <summary>
		/// restore history &lt;from&gt; &lt;to&gt;: replaces the target's history list with the
		/// source's entries.
		/// </summary>
		static int RestoreHistory(string from, string to)
		{
			var source = new IOSBackupStorage(from);
			var target = new IOSBackupStorage(to);
			using (var src = new BrowserHistoryPList(source, false))
			using (var dst = new BrowserHistoryPList(target, true))
			{
				// A missing source throws here, before the target is cleared.
				if (!src.Exists)
					throw new FileNotFoundException("no Safari history in the backup " + source.FullName);
				// The list is written where the reader looks for it by version; its folder must be there.
				string path = target.GetBackupFilePath(target.ProductVersion.Major >= 7 ? IOSBackupFileIds.BrowserHistory7DB : IOSBackupFileIds.BrowserHistory6DB);
				// This does nothing when the folder already exists.
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				var items = new DataItemList<BaseBrowserHistory<BaseBrowserHistoryRecord>, IBrowserHistory>();
				dst.BeginUpdate();
				dst.ClearAll();
				foreach (BaseBrowserHistoryRecord record in src.GetItems())
				{
					var item = new BaseBrowserHistory<BaseBrowserHistoryRecord>((BaseBrowserHistoryRecord)record.Clone());
					items.Add(item);
					// The write result is ignored, so the count below is entries read, not entries
					// written.
					dst.UpdateItem(item);
				}
				dst.EndUpdate();
				Console.WriteLine("restored " + items.Count + " history entries");
			}
			return 0;
		}
	}
}
