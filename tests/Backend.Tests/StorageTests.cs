using System.IO;
using Xunit;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
	public class StorageTests
	{
		[Fact]
		public void InfoPrintsTheBackupsDeviceAndRefusesAFolderWithoutInfoPlist()
		{
			using (var backup = new TestBackup())
			{
				string output;
				// Without Info.plist the command fails with a single line naming the missing file.
				Assert.NotEqual(0, TestBackup.Run(out output, "info", backup.Dir));
				Assert.Single(output.Trim().Split('\n'));
				Assert.Contains("Info.plist", output);

				backup.WriteInfo("12.4.1");
				Assert.Equal(0, TestBackup.Run(out output, "info", backup.Dir));
				foreach (var value in new[] { "Bob's iPhone", "iPhone10,4", "12.4.1", "F2LVX0ABCDEF", "00008030-001A2B3C4D5E6F70" })
					Assert.Contains(value, output);
			}
		}

		/// <summary>
		/// Backups of 9.3 keep files directly in the folder, and 10.0 nests them in a subfolder;
		/// each case gives that subfolder.
		/// </summary>
		[Theory]
		[InlineData("9.3", "")]
		[InlineData("10.0", "3d")]
		public void FileIdIsResolvedInBothLayouts(string version, string subFolder)
		{
			using (var backup = new TestBackup(version))
			{
				var storage = backup.Storage;
				string id = storage.GetBackupFileId("HomeDomain", "Library/SMS/sms.db");
				Assert.Equal(IOSBackupFileIds.SMSDB, id);
				string path = Path.Combine(backup.Dir, subFolder, id);
				Assert.Equal(path, storage.GetBackupFilePath(id));
				// The path is resolved even while the file is absent; Exists only reports that it
				// is missing.
				Assert.False(storage.GetBackupFile(id).Exists);

				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, "x");
				var file = storage.GetBackupFile(id);
				Assert.True(file.Exists);
				Assert.Equal(path, file.FullName);
			}
		}
	}
}
