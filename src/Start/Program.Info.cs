using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN
{
	public static partial class Program
	{
		/// <summary>
		/// info &lt;backup&gt;: the backup's device from its Info.plist.
		/// </summary>
		static int Info(string[] args)
		{
			if (args.Length < 2)
				return Usage("info <backup>");
			// No database is opened. Every line comes from the storage's own device fields.
			var storage = new IOSBackupStorage(args[1]);
			Console.WriteLine("name: " + storage.Name);
			Console.WriteLine("product type: " + storage.ProductType);
			Console.WriteLine("iOS version: " + storage.ProductVersion);
			Console.WriteLine("serial number: " + storage.SerialNumber);
			Console.WriteLine("UDID: " + storage.UniqueDeviceID);
			return 0;
		}
	}
}
