using System;
using ZALRELIN.Device.Recovery;

namespace ZALRELIN
{
	public static partial class Program
	{
		static partial void RegisterRecovery()
		{
			Commands["scan"] = Scan;
		}

		/// <summary>
		/// scan &lt;app database&gt;: AppRecover.Scan over the database, live and deleted records, every
		/// app kind; prints each record the scanner reports, then the scan's result.
		/// </summary>
		static int Scan(string[] args)
		{
			if (args.Length < 2)
				return Usage("scan <app database>");
			int count = 0;
			AppRecover.ScanItemCallBack<DRAppContactName> found = (item, percent) =>
			{
				count++;
				Console.WriteLine("record: " + (string)item.Name + " " + (string)item.Number + " (" + percent + "%)");
			};
			ScanResult result = AppRecover.Scan(args[1], found, AppRecover.ScanType.All, AppRecover.ScanDBType.ALL);
			Console.WriteLine("scan: " + result + ", " + count + " records");
			return result == ScanResult.Successe ? 0 : 1;
		}
	}
}
