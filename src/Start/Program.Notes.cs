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
		static partial void RegisterNotes()
		{
			Commands["notes"] = Notes;
			Restorers["notes"] = RestoreNotes;
		}

		/// <summary>
		/// The backup's Notes store: NotesDB8 before iOS 9, NotesDB9 from 9. Without needCreate a
		/// missing store is an error (opening it would create an empty file).
		/// </summary>
		static INotesDB OpenNotes(IOSBackupStorage storage, bool needCreate)
		{
			bool ios9 = storage.ProductVersion.Major >= 9;
			string path = storage.GetBackupFilePath(ios9 ? IOSBackupFileIds.Notes9DB : IOSBackupFileIds.NotesDB);
			if (!needCreate && !File.Exists(path))
				throw new FileNotFoundException("no Notes store in the backup " + storage.FullName);
			if (ios9)
				return new NotesDB9(storage, needCreate);
			return new NotesDB8(storage, needCreate);
		}

		static BaseIOSNoteFolder<BaseIOSNoteFolderRecord> NoteFolder(BaseIOSNoteFolderRecord record)
		{
			var folder = new BaseIOSNoteFolder<BaseIOSNoteFolderRecord>();
			folder.Record = record;
			return folder;
		}

		static string OneLine(string text)
		{
			return text == null ? string.Empty : text.Replace("\r", string.Empty).Replace("\n", "\\n");
		}

		/// <summary>
		/// notes &lt;backup&gt;: each folder, its notes (text with the HTML tags cut) and their
		/// attachments.
		/// </summary>
		static int Notes(string[] args)
		{
			if (args.Length < 2)
				return Usage("notes <backup>");
			var storage = new IOSBackupStorage(args[1]);
			using (INotesDB db = OpenNotes(storage, false))
			{
				foreach (BaseIOSNoteFolderRecord record in db.GetFolders())
				{
					var folder = NoteFolder(record);
					Console.WriteLine("folder " + folder.Id + ": " + folder.Title + " (" + folder.Category + ")");
					foreach (BaseNoteRecord noteRecord in db.GetItems(folder))
					{
						var note = new BaseIOSNoteItem<BaseNoteRecord>(noteRecord);
						note.FolderId = folder.Id;
						string text = note.Content;
						NotesDB.NoteHelper.CutHTMLLables(ref text);
						Console.WriteLine("  note " + note.Id + ": " + note.Title
							+ " | created " + note.AddedTime.ToString("yyyy-MM-dd HH:mm:ss")
							+ " | modified " + note.ModifiedTime.ToString("yyyy-MM-dd HH:mm:ss")
							+ " | " + OneLine(text));
						IEnumerable<BaseIOSNoteAttachmentRecord> attachments = db.GetAttachments(note);
						if (attachments == null)
							continue;
						foreach (BaseIOSNoteAttachmentRecord attachment in attachments)
							Console.WriteLine("    attachment " + attachment.id + ": " + attachment.FileName + " (" + attachment.MimeType + ", " + attachment.Size + " bytes)");
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// restore notes &lt;from&gt; &lt;to&gt;: clears the target's store (creating it where missing)
		/// and adds each folder and note of the source as new items, numbered after the target's
		/// highest key. A target below iOS 9 is refused untouched: its store (NotesDB8) cannot be
		/// written.
		/// </summary>
		static int RestoreNotes(string from, string to)
		{
			var source = new IOSBackupStorage(from);
			var target = new IOSBackupStorage(to);
			if (target.ProductVersion.Major < 9)
			{
				Console.WriteLine("notes: cannot write the Notes store of a backup below iOS 9: " + to);
				return 1;
			}
			int restored = 0;
			using (INotesDB src = OpenNotes(source, false))
			using (INotesDB dst = OpenNotes(target, true))
			{
				dst.ClearAll();
				var folders = new DataItemList<BaseIOSNoteFolder<BaseIOSNoteFolderRecord>, INoteFolder>();
				var notes = new DataItemList<BaseIOSNoteItem<BaseNoteRecord>, INoteItem>();
				foreach (BaseIOSNoteFolderRecord record in src.GetFolders().ToList())
				{
					var srcFolder = NoteFolder(record);
					List<BaseNoteRecord> noteRecords = src.GetItems(srcFolder).ToList();
					var folder = new BaseIOSNoteFolder<BaseIOSNoteFolderRecord>();
					folder.Assign(srcFolder);
					folder.Id = dst.GetMaxPK() + 1;
					folders.Add(folder);
					dst.UpdateFolder(folder);
					foreach (BaseNoteRecord noteRecord in noteRecords)
					{
						var note = new BaseIOSNoteItem<BaseNoteRecord>((BaseNoteRecord)noteRecord.Clone());
						note.Id = dst.GetMaxPK() + 1;
						note.FolderId = folder.Id;
						note.Title = note.Title ?? string.Empty;
						note.Content = note.Content ?? string.Empty;
						notes.Add(note);
						restored += dst.UpdateItem(note);
					}
				}
				dst.Commit();
			}
			Console.WriteLine("restored " + restored + " notes");
			return 0;
		}
	}
}
