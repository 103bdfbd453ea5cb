using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using Xunit;

namespace ZALRELIN.Tests
{
	public class NotesTests
	{
		const string Notes8Domain = "HomeDomain", Notes8Path = "Library/Notes/notes.sqlite";
		const string Notes9Domain = "AppDomainGroup-group.com.apple.notes", Notes9Path = "NoteStore.sqlite";

		static void Exec(string path, string sql, params SQLiteParameter[] parameters)
		{
			using (var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False"))
			{
				connection.Open();
				using (var command = new SQLiteCommand(sql, connection))
				{
					command.Parameters.AddRange(parameters);
					command.ExecuteNonQuery();
				}
			}
		}

		static string Local(double seconds2001)
		{
			return new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds2001).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		static byte[] Body(string text)
		{
			return new NoteData().CreateCompressedNoteData(true, 2, Encoding.UTF8.GetBytes(text), text.Length, new List<BaseIOSNoteAttachmentRecord>());
		}

		// An iOS 12 store made by NotesDB9: the local account, folder "Work", a note whose body NoteData
		// packed, and a JPEG attachment with its media row.
		static void MakeNotes9(TestBackup backup)
		{
			string path = backup.FilePath(Notes9Domain, Notes9Path);
			new NotesDB9(path, new Version(12, 4), true).Dispose();
			Exec(path, @"
INSERT INTO ZICCLOUDSTATE (Z_PK, ZCLOUDSYNCINGOBJECT, ZINCLOUD) VALUES (1, 1, 0);
INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZNAME, ZIDENTIFIER, ZCLOUDSTATE) VALUES (1, 10, 'On My iPhone', 'LocalAccount', 1);
INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZOWNER, ZTITLE2, ZMARKEDFORDELETION) VALUES (2, 11, 1, 'Work', 0);
INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, Z_ENT, ZFOLDER, ZTITLE1, ZNOTEDATA, ZCREATIONDATE1, ZMODIFICATIONDATE1, ZMARKEDFORDELETION) VALUES (3, 8, 2, 'Shopping', 1, 600000000, 600003600, 0);
INSERT INTO ZICNOTEDATA (Z_PK, ZNOTE, ZDATA) VALUES (1, 3, @data);
INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, ZNOTE, ZTYPEUTI, ZIDENTIFIER, ZMEDIA, ZTITLE) VALUES (4, 3, 'public.jpeg', 'ABC', 5, 'photo');
INSERT INTO ZICCLOUDSYNCINGOBJECT (Z_PK, ZIDENTIFIER, ZFILENAME) VALUES (5, 'MEDIA1', 'photo.jpg');",
				new SQLiteParameter("@data", Body("Milk & eggs")));
		}

		[Fact]
		public void NotesFromIOS9Store()
		{
			using (var backup = new TestBackup("12.4"))
			{
				MakeNotes9(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "notes", backup.Dir));
				Assert.Contains("folder 2: Work", output);
				Assert.Contains("  note 3: Shopping | created " + Local(600000000) + " | modified " + Local(600003600) + " | Milk & eggs", output);
				Assert.Contains("    attachment 4: photo.jpg (image/jpeg", output);
			}
		}

		[Fact]
		public void NotesFromIOS8StoreCutHtml()
		{
			using (var backup = new TestBackup("8.4"))
			{
				string path = backup.FilePath(Notes8Domain, Notes8Path);
				new NotesDB8(path, new Version(8, 4), true).Dispose();
				Exec(path, @"
INSERT INTO ZNOTE (Z_PK, ZTITLE, ZCREATIONDATE, ZMODIFICATIONDATE) VALUES (1, 'Hello', 600000000, 600003600);
INSERT INTO ZNOTEBODY (Z_PK, ZOWNER, ZCONTENT) VALUES (1, 1, '<div>Hello</div><div>World &amp; more</div>');");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "notes", backup.Dir));
				Assert.Contains("folder 1: Notes", output);
				Assert.Contains("  note 1: Hello | created " + Local(600000000) + " | modified " + Local(600003600) + " | Hello\\nWorld & more", output);
			}
		}

		// A folder with its (here empty) list of notes, as the front end hands it in to be deleted.
		class FolderWithNotes : BaseIOSNoteFolder<BaseIOSNoteFolderRecord>
		{
			class NoteList : List<INoteItem>, INoteItemList { }

			public FolderWithNotes() { items = new NoteList(); }
		}

		[Fact]
		public void RestoreNotesIntoNewStore()
		{
			using (var from = new TestBackup("12.4"))
			using (var to = new TestBackup("14.2"))
			{
				MakeNotes9(from);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "notes", from.Dir, to.Dir));
				Assert.Contains("restored 1 notes", output);
				Assert.Equal(0, TestBackup.Run(out output, "notes", to.Dir));
				Assert.Contains("folder", output);
				Assert.Matches(@"folder (\d+): Work[^\n]*\n  note \d+: Shopping \| [^\n]*\| Milk & eggs", output.Replace("\r", ""));
				// The local account the restore wrote is no folder.
				Assert.DoesNotContain("On My iPhone", output);

				// From iOS 11 a folder is deleted without the join table those stores lack.
				using (var db = new NotesDB9(to.Storage, false))
				{
					var folders = new DataItemList<FolderWithNotes, INoteFolder>();
					foreach (BaseIOSNoteFolderRecord record in db.GetFolders().ToList())
						folders.ListAdd(new FolderWithNotes { Record = record });
					folders.AcceptChanges();
					var work = folders.First(folder => folder.Title == "Work");
					work.Delete();
					Assert.Equal(1, db.UpdateFolder(work));
					db.Commit();
					Assert.DoesNotContain(db.GetFolders(), folder => folder.title == "Work");
				}
			}
		}

		// NotesDB8 cannot write notes, so an iOS 8 target is refused before its store is cleared.
		[Fact]
		public void RestoreNotesRefusesIOS8Target()
		{
			using (var from = new TestBackup("12.4"))
			using (var to = new TestBackup("8.4"))
			{
				MakeNotes9(from);
				string path = to.FilePath(Notes8Domain, Notes8Path);
				new NotesDB8(path, new Version(8, 4), true).Dispose();
				Exec(path, "INSERT INTO ZNOTE (Z_PK, ZTITLE) VALUES (1, 'Keep');");
				byte[] before = File.ReadAllBytes(path);
				string output;
				Assert.Equal(1, TestBackup.Run(out output, "restore", "notes", from.Dir, to.Dir));
				Assert.Contains("below iOS 9", output);
				Assert.Equal(before, File.ReadAllBytes(path));
			}
		}

		[Fact]
		public void MissingStoreIsAnError()
		{
			using (var backup = new TestBackup("12.4"))
			{
				string output;
				Assert.Equal(1, TestBackup.Run(out output, "notes", backup.Dir));
				Assert.False(File.Exists(backup.Storage.GetBackupFilePath(IOSBackupFileIds.Notes9DB)));
			}
		}

		// NotesDB8.ClearAll resets the key counters to 0 (it bound @max with no value, leaving NULL).
		[Fact]
		public void ClearAllResetsNotes8Counters()
		{
			using (var backup = new TestBackup())
			{
				string path = backup.Local("notes.sqlite");
				using (var db = new NotesDB8(path, new Version(8, 4), true))
				{
					Exec(path, "INSERT INTO Z_PRIMARYKEY VALUES (1, 'Note', 0, 7); INSERT INTO ZNOTE (Z_PK) VALUES (7);");
					Assert.Equal(1, db.ClearAll());
					Assert.Equal(0, db.GetNotesCount());
				}
				using (var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False"))
				{
					connection.Open();
					Assert.Equal(0L, new SQLiteCommand("SELECT Z_MAX FROM Z_PRIMARYKEY WHERE Z_NAME = 'Note'", connection).ExecuteScalar());
				}
			}
		}

		static byte[] Unzip(byte[] packed)
		{
			var body = new MemoryStream();
			using (var gzip = new GZipStream(new MemoryStream(packed), CompressionMode.Decompress))
				gzip.CopyTo(body);
			return body.ToArray();
		}

		// Reads the length at pos (seven bits a byte, low first) and checks that it is the count of
		// the bytes that follow it.
		static void AssertLengthOfRest(byte[] data, ref int pos)
		{
			int length = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = data[pos++];
				length += (b & 0x7f) << shift;
				if (b < 0x80)
					break;
			}
			Assert.Equal(data.Length - pos, length);
		}

		// Both length fields of a body, outer and inner, must read back as the length of what follows
		// them, for text and for attachment bodies; subtracting from the first byte alone broke the
		// inner field whenever its low seven bits were under the amount taken.
		[Fact]
		public void BodyLengthFieldsMatchBody()
		{
			var attachment = new BaseIOSNoteAttachmentRecord { uid = "U", utitype = "public.jpeg" };
			for (int n = 60; n < 330; n++)
			{
				byte[] data = Unzip(new NoteData().CreateCompressedNoteData(true, 2, new byte[n], n, new List<BaseIOSNoteAttachmentRecord> { attachment }));
				if (data.Length - 5 < 256)
					continue;
				int pos = 3;
				AssertLengthOfRest(data, ref pos);
				pos = 10;
				AssertLengthOfRest(data, ref pos);
			}
			for (int n = 128; n < 400; n++)
			{
				byte[] data = Unzip(new NoteData().CreateCompressedNoteData(true, 2, Encoding.UTF8.GetBytes(new string('a', n)), n, new List<BaseIOSNoteAttachmentRecord>()));
				int pos = 3;
				AssertLengthOfRest(data, ref pos);
				pos += 5;
				AssertLengthOfRest(data, ref pos);
			}
		}

		// A long note does not change the body of a short one made after it by the same instance.
		[Fact]
		public void LongNoteLeavesTheNextBodyAsItWas()
		{
			var none = new List<BaseIOSNoteAttachmentRecord>();
			var noteData = new NoteData();
			noteData.CreateCompressedNoteData(true, 2, new byte[300], 300, none);
			Assert.Equal(Unzip(new NoteData().CreateCompressedNoteData(true, 2, new byte[5], 5, none)), Unzip(noteData.CreateCompressedNoteData(true, 2, new byte[5], 5, none)));
		}
	}
}
