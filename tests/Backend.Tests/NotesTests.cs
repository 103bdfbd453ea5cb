/*
 * Tests of the notes and restore notes commands, and of the note stores behind them. Each test
 * builds a real SQLite store in a temporary backup. The NotesDB8 or NotesDB9 constructor runs once
 * and is disposed to lay out the store, Exec inserts rows, and TestBackup.Run drives the command
 * line, capturing its output and exit code. Expected dates are built with Local, so they follow
 * the test machine's time zone. Two tests call NoteData and NotesDB8 directly, to check the packed
 * body and the key counters.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Text;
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
			// With Pooling=False, disposing really closes the file, so later opens, byte
			// comparisons and the folder cleanup are not held up by a pooled connection.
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
			// Example: 600000000 is that many seconds after the start of 2001 in UTC, then shown
			// in the machine's local zone, the form the note listing is expected to print.
			return new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds2001).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		static byte[] Body(string text)
		{
			// text.Length counts chars, which equals the UTF-8 byte count only for ASCII text such
			// as the body used here; the attachment list is empty.
			return new NoteData().CreateCompressedNoteData(true, 2, Encoding.UTF8.GetBytes(text), text.Length, new List<BaseIOSNoteAttachmentRecord>());
		}

		// An iOS 12 store made by NotesDB9: the local account, folder "Work", a note whose body NoteData
		// packed, and a JPEG attachment with its media row.
		static void MakeNotes9(TestBackup backup)
		{
			string path = backup.FilePath(Notes9Domain, Notes9Path);
			new NotesDB9(path, new Version(12, 4), true).Dispose();
			// Rows are linked by key: account 1 owns folder 2, note 3 sits in folder 2 and points
			// at note data 1, and attachment 4 belongs to note 3 and names media row 5, whose file
			// name photo.jpg is what the listing shows.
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
				// The body is expected unpacked from ZDATA, after the title and both dates, all
				// joined by ' | '.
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
				// No folder row is inserted; the expected line folder 1: Notes has to come from
				// the command itself.
				Exec(path, @"
INSERT INTO ZNOTE (Z_PK, ZTITLE, ZCREATIONDATE, ZMODIFICATIONDATE) VALUES (1, 'Hello', 600000000, 600003600);
INSERT INTO ZNOTEBODY (Z_PK, ZOWNER, ZCONTENT) VALUES (1, 1, '<div>Hello</div><div>World &amp; more</div>');");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "notes", backup.Dir));
				Assert.Contains("folder 1: Notes", output);
				// Each div becomes a line, joined by a literal backslash-n in the output, and
				// &amp; is decoded to &.
				Assert.Contains("  note 1: Hello | created " + Local(600000000) + " | modified " + Local(600003600) + " | Hello\\nWorld & more", output);
			}
		}

		[Fact]
		public void RestoreNotesIntoNewStore()
		{
			using (var from = new TestBackup("12.4"))
			using (var to = new TestBackup("14.2"))
			{
				MakeNotes9(from);
				string output;
				// Keys in the new store need not match the old ones, so the pattern below matches
				// ids with \d+, and \r is stripped so it works with either line ending.
				Assert.Equal(0, TestBackup.Run(out output, "restore", "notes", from.Dir, to.Dir));
				Assert.Contains("restored 1 notes", output);
				Assert.Equal(0, TestBackup.Run(out output, "notes", to.Dir));
				Assert.Contains("folder", output);
				Assert.Matches(@"folder (\d+): Work[^\n]*\n  note \d+: Shopping \| [^\n]*\| Milk & eggs", output.Replace("\r", ""));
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
				// The whole file is kept to prove that the refused restore changed no byte, the
				// Keep row included.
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
				// Reading a missing store must not create the store file as a side effect.
				Assert.False(File.Exists(backup.Storage.GetBackupFilePath(IOSBackupFileIds.Notes9DB)));
			}
		}

		// NotesDB8.ClearAll resets the key counters to 0 (it bound @max with no value, leaving NULL).
		[Fact]
		public void ClearAllResetsNotes8Counters()
		{
			using (var backup = new TestBackup())
			{
				// A plain local file rather than a backup path, since NotesDB8 is opened here
				// directly.
				string path = backup.Local("notes.sqlite");
				using (var db = new NotesDB8(path, new Version(8, 4), true))
				{
					// The counter row sets Z_MAX for Note to 7, the one note's key, so a reset to
					// 0 can be told apart from no change.
					Exec(path, "INSERT INTO Z_PRIMARYKEY VALUES (1, 'Note', 0, 7); INSERT INTO ZNOTE (Z_PK) VALUES (7);");
					Assert.Equal(1, db.ClearAll());
					Assert.Equal(0, db.GetNotesCount());
				}
				using (var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False"))
				{
					connection.Open();
					// SQLite returns integers as Int64, hence 0L; a NULL would come back as DBNull
					// and fail the check.
					Assert.Equal(0L, new SQLiteCommand("SELECT Z_MAX FROM Z_PRIMARYKEY WHERE Z_NAME = 'Note'", connection).ExecuteScalar());
				}
			}
		}

		// With attachments the body's length field is patched in place; it must read back as the
		// body's length for every two-byte length (a low byte of exactly 128 took the wrong branch).
		[Fact]
		public void AttachmentBodyLengthFieldMatchesBody()
		{
			var attachment = new BaseIOSNoteAttachmentRecord { uid = "U", utitype = "public.jpeg" };
			// Bodies of 60 to 329 zero bytes are packed; only those whose unpacked data minus its
			// first 5 bytes reaches 256 are checked.
			for (int n = 60; n < 330; n++)
			{
				byte[] packed = new NoteData().CreateCompressedNoteData(true, 2, new byte[n], n, new List<BaseIOSNoteAttachmentRecord> { attachment });
				var body = new MemoryStream();
				using (var gzip = new GZipStream(new MemoryStream(packed), CompressionMode.Decompress))
					gzip.CopyTo(body);
				byte[] data = body.ToArray();
				if (data.Length - 5 < 256)
					continue;
				// Byte 3 holds the low seven bits and byte 4 the multiples of 128. Example: a
				// length of 300 reads back as 300 & 0x7f = 44 plus 2 × 128 from byte 4, giving
				// 300.
				Assert.Equal(data.Length - 5, (data[3] & 0x7f) + data[4] * 128);
			}
		}
	}
}
