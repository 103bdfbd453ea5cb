using System;
using System.IO;
using Xunit;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class StorageTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N"));

		public StorageTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		void WriteInfo(string version)
		{
			var info = new NSDictionary();
			info["Device Name"] = "Bob's iPhone";
			info["Product Type"] = "iPhone10,4";
			info["Product Version"] = version;
			info["Serial Number"] = "F2LVX0ABCDEF";
			info["Unique Identifier"] = "00008030-001A2B3C4D5E6F70";
			info.Save(Path.Combine(dir, "Info.plist"), NSPropertyListFormat.Xml);
		}

		static int Run(out string output, params string[] args)
		{
			var saved = Console.Out;
			var writer = new StringWriter();
			Console.SetOut(writer);
			try
			{
				return Program.Main(args);
			}
			finally
			{
				Console.SetOut(saved);
				output = writer.ToString();
			}
		}

		[Fact]
		public void InfoPrintsTheBackupsDeviceAndRefusesAFolderWithoutInfoPlist()
		{
			string output;
			Assert.NotEqual(0, Run(out output, "info", dir));
			Assert.Single(output.Trim().Split('\n'));
			Assert.Contains("Info.plist", output);

			WriteInfo("12.4.1");
			Assert.Equal(0, Run(out output, "info", dir));
			foreach (var value in new[] { "Bob's iPhone", "iPhone10,4", "12.4.1", "F2LVX0ABCDEF", "00008030-001A2B3C4D5E6F70" })
				Assert.Contains(value, output);
		}

		[Theory]
		[InlineData("9.3", "")]
		[InlineData("10.0", "3d")]
		public void FileIdIsResolvedInBothLayouts(string version, string subFolder)
		{
			WriteInfo(version);
			var storage = new IOSBackupStorage(dir);
			string id = storage.GetBackupFileId("HomeDomain", "Library/SMS/sms.db");
			Assert.Equal(IOSBackupFileIds.SMSDB, id);
			string path = Path.Combine(dir, subFolder, id);
			Assert.Equal(path, storage.GetBackupFilePath(id));
			Assert.False(storage.GetBackupFile(id).Exists);

			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, "x");
			var file = storage.GetBackupFile(id);
			Assert.True(file.Exists);
			Assert.Equal(path, file.FullName);
		}
	}
}
