using System;
using System.IO;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// A temporary iOS backup folder (Info.plist at its top) or plain folder for a test, and the start
	/// run with its printed lines captured.
	/// </summary>
	public sealed class TestBackup : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N"));

		public TestBackup()
		{
			Directory.CreateDirectory(Dir);
		}

		/// <summary>A backup folder of the given iOS version.</summary>
		public TestBackup(string version) : this()
		{
			WriteInfo(version);
		}

		public void Dispose()
		{
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}

		public void WriteInfo(string version)
		{
			var info = new NSDictionary();
			info["Device Name"] = "Bob's iPhone";
			info["Product Type"] = "iPhone10,4";
			info["Product Version"] = version;
			info["Serial Number"] = "F2LVX0ABCDEF";
			info["Unique Identifier"] = "00008030-001A2B3C4D5E6F70";
			info.Save(Path.Combine(Dir, "Info.plist"), NSPropertyListFormat.Xml);
		}

		public IOSBackupStorage Storage
		{
			get { return new IOSBackupStorage(Dir); }
		}

		/// <summary>
		/// Where the backup keeps domain-relativePath; its folder is created so a test can write there.
		/// </summary>
		public string FilePath(string domain, string relativePath)
		{
			var storage = Storage;
			string path = storage.GetBackupFilePath(storage.GetBackupFileId(domain, relativePath));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		/// <summary>A path inside the folder, its parent folders created.</summary>
		public string Local(string relativePath)
		{
			string path = Path.Combine(Dir, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			return path;
		}

		/// <summary>The printed lines, empty ones left out.</summary>
		public static string[] Lines(string output)
		{
			return output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>Runs the start and returns its exit code; output gets what it printed.</summary>
		public static int Run(out string output, params string[] args)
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
	}
}
