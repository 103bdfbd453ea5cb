using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Common.Data;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
	public class RecordingsTests
	{
		/// <summary>
		/// Seconds since 2001, the unit ZDATE is written in. The fixed UTC instant keeps the stored
		/// value the same on every machine.
		/// </summary>
		static readonly double Date = new DateTime(2021, 10, 3, 9, 30, 0, DateTimeKind.Utc).ToEpoch2001();

		static void Exec(string path, string sql)
		{
			using (var db = new SqliteHelper(path))
				db.ExecuteNonQuery(sql);
		}

		/// <summary>
		/// Expected times are formatted from the same 2001-based seconds, so no zone offset is
		/// hard-coded into the assertions.
		/// </summary>
		static string Local(double seconds2001)
		{
			return DateTimeUtils.DateTimeFrom2001(seconds2001).ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// An iOS 15 backup's voice memo database (MediaDomain, Library/Recordings), created by the
		/// reader (CreateRecordingNewDB): folder Work (1) and two recordings, the first filed in it,
		/// with its audio file beside it.
		/// </summary>
		static void MakeRecordings15(TestBackup backup)
		{
			string path = backup.FilePath("MediaDomain", "Library/Recordings/CloudRecordings.db");
			// Creating the reader with version 15.4 builds the schema. It is disposed before the
			// inserts so they go into the tables it made.
			using (new IOSRecordingDB(path, new Version(15, 4))) { }
			// Dates are formatted with the invariant culture so that a comma decimal separator
			// cannot break the SQL. Recording 2 has a NULL folder and is 60 seconds later.
			Exec(path, @"INSERT INTO ZFOLDER (Z_PK, Z_ENT, Z_OPT, ZRANK, ZTYPE, ZENCRYPTEDNAME, ZUUID) VALUES (1, 4, 1, 1, 0, 'Work', 'F-1');
INSERT INTO ZCLOUDRECORDING (Z_PK, Z_ENT, Z_OPT, ZFLAGS, ZFOLDER, ZDATE, ZDURATION, ZCUSTOMLABEL, ZPATH) VALUES
 (1, 1, 4, 12, 1, " + Date.ToString(CultureInfo.InvariantCulture) + @", 12.5, 'Meeting', '/var/mobile/Library/Recordings/20211003 093000.m4a'),
 (2, 1, 2, 4, NULL, " + (Date + 60).ToString(CultureInfo.InvariantCulture) + @", 3, 'Idea', '/var/mobile/Library/Recordings/idea.m4a');");
			// Only the first recording gets an audio file: 100 bytes, valued 0 to 99.
			File.WriteAllBytes(backup.FilePath("MediaDomain", "Library/Recordings/20211003 093000.m4a"), Enumerable.Range(0, 100).Select(i => (byte)i).ToArray());
		}

		[Fact]
		public void RecordingsReadsFoldersAndRecordingsOfIOS15()
		{
			using (var backup = new TestBackup("15.4"))
			{
				MakeRecordings15(backup);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "recordings", backup.Dir));
				var lines = output.Trim().Split('\n');
				// One folder line, then one line per recording.
				Assert.Equal(3, lines.Length);
				Assert.Equal("folder 1: Work, rank 1, type 0, 1 recordings, uuid F-1", lines[0].TrimEnd());
				string file = backup.FilePath("MediaDomain", "Library/Recordings/20211003 093000.m4a");
				Assert.Equal("recording 1: Meeting, " + Local(Date) + ", 12.5s, /var/mobile/Library/Recordings/20211003 093000.m4a, file " + file + ", 100 bytes", lines[1].TrimEnd());
				// The second recording's file is absent, so its line still names a file path but
				// reports 0 bytes.
				Assert.StartsWith("recording 2: Idea, " + Local(Date + 60) + ", 3s, /var/mobile/Library/Recordings/idea.m4a, file ", lines[2]);
				Assert.EndsWith(", 0 bytes", lines[2].TrimEnd());
				using (var db = new IOSRecordingDB(backup.Storage))
					Assert.Equal(new[] { 1, 0 }, db.GetAllRecordings().Select(r => r.FolderId));
			}
		}

		/// <summary>
		/// Before iOS 15 the reader opens CloudRecordings.db (ZCLOUDRECORDING, iOS 12 on) or
		/// Recordings.db (ZRECORDING); recordings without a path are left out.
		/// </summary>
		[Theory]
		[InlineData("12.4", "Media/Recordings/CloudRecordings.db", "ZCLOUDRECORDING", ", ZFLAGS")]
		[InlineData("9.3", "Media/Recordings/Recordings.db", "ZRECORDING", "")]
		public void RecordingsReadsTheOlderLayouts(string version, string relativePath, string table, string flags)
		{
			using (var backup = new TestBackup(version))
			{
				string path = backup.FilePath("MediaDomain", relativePath);
				Exec(path, "CREATE TABLE " + table + " (Z_PK INTEGER PRIMARY KEY, ZITUNESPERSISTENTID INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZCUSTOMLABEL VARCHAR, ZPATH VARCHAR" + flags + @");
INSERT INTO " + table + " (Z_PK, ZDATE, ZDURATION, ZCUSTOMLABEL, ZPATH) VALUES (3, " + Date.ToString(CultureInfo.InvariantCulture) + ", 7, 'Old', 'Recordings/old.m4a'), (4, 0, 1, 'No file', NULL);");
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "recordings", backup.Dir));
				Assert.StartsWith("recording 3: Old, " + Local(Date) + ", 7s, Recordings/old.m4a, file ", output.Trim());
				Assert.Single(output.Trim().Split('\n'));
			}
		}

		[Fact]
		public void RestoreRecordingsCopiesFoldersAndRecordings()
		{
			using (var from = new TestBackup("15.4"))
			using (var to = new TestBackup("16.1"))
			{
				MakeRecordings15(from);
				string output;
				Assert.Equal(0, TestBackup.Run(out output, "restore", "recordings", from.Dir, to.Dir));
				Assert.True(File.Exists(to.FilePath("MediaDomain", "Library/Recordings/CloudRecordings.db")));
				// One folder and both recordings, with none skipped.
				Assert.Equal("restored 1 folders, 2 of 2 recordings", output.Trim());
				Assert.Equal(0, TestBackup.Run(out output, "recordings", to.Dir));
				var lines = output.Trim().Split('\n');
				Assert.Equal(3, lines.Length);
				Assert.StartsWith("folder 1: Work, rank 1, type 0, 1 recordings, uuid F-1", lines[0]);
				string file = to.FilePath("MediaDomain", "Library/Recordings/20211003 093000.m4a");
				Assert.Equal("recording 1: Meeting, " + Local(Date) + ", 12.5s, /var/mobile/Library/Recordings/20211003 093000.m4a, file " + file + ", 100 bytes", lines[1].TrimEnd());
				// The audio file is copied byte for byte into the target backup.
				Assert.Equal(File.ReadAllBytes(from.FilePath("MediaDomain", "Library/Recordings/20211003 093000.m4a")), File.ReadAllBytes(file));
				Assert.StartsWith("recording 2: Idea, " + Local(Date + 60) + ", 3s, ", lines[2]);
			}
		}

		[Fact]
		public void RecordingsRefuseABackupWithoutVoiceMemosAndWriteNothing()
		{
			using (var from = new TestBackup("16.1"))
			using (var to = new TestBackup("16.1"))
			{
				string output;
				Assert.Equal(1, TestBackup.Run(out output, "recordings", from.Dir));
				Assert.Equal(1, TestBackup.Run(out output, "restore", "recordings", from.Dir, to.Dir));
				// Each backup holds one file both before and after, so a refused command adds
				// nothing to either.
				Assert.Single(Directory.GetFiles(from.Dir, "*", SearchOption.AllDirectories));
				Assert.Single(Directory.GetFiles(to.Dir, "*", SearchOption.AllDirectories));
			}
		}
	}
}
