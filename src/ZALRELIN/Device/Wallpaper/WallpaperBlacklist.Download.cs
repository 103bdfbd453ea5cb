using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Tasks.Download;

namespace ZALRELIN.Device.Base
{
	internal partial class WallpaperBlacklist
	{
		/// <summary>
		/// Fetches the preset wallpaper list from the address in the settings to its cache file in
		/// the background; OnDownloaded then loads it. Without an address nothing is fetched and the
		/// cached list, if any, is loaded when first needed. The list is fetched once a run.
		/// </summary>
		private static void Download()
		{
			string url = BaseConfig.Instance.Drivers.AppleWallpaperListUrl;
			if (string.IsNullOrEmpty(url))
			{
				Loger.Trace("wallpaper blacklist address not set");
				return;
			}
			if (downloaded)
			{
				return;
			}
			downloaded = true;
			DownloadFileTask task = new DownloadFileTask(BaseConfig.Instance.Drivers.AppleWallpaperListPath, url);
			downloadTask = task;
			task.Completed += OnDownloaded;
			task.Start();
		}
	}
}
