using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    internal partial class WallpaperBlacklist
    {
        /// <summary>
        /// Preset MD5 keys loaded from the wallpaper list file; null until a load succeeds.
        /// </summary>
        private static readonly object syncRoot;
        private static NSDictionary filterWallpaperDic;

        private static bool downloaded;
        private static IAsyncTask downloadTask;

        /// <summary>
        /// Starts the list download as soon as the class is first used, so the first check can
        /// overlap with it.
        /// </summary>
        static WallpaperBlacklist()
        {
            syncRoot = new object();
            Download();
        }

        private static void OnDownloaded(object sender, SyncCompletedEventArgs e)
        {
            Loger.Trace(string.Format("download wallpaper blacklist {0}", e.Status));
            downloadTask = null;
            Load();
        }

        private static bool Load()
        {
            bool ret = false;
            try
            {
                lock (syncRoot)
                {
                    string filename = BaseConfig.Instance.Drivers.AppleWallpaperListPath;
                    if (File.Exists(filename))
                    {
                        // Only the PresetMD5List entry is kept, with keys being file MD5 strings.
                        // If the entry is missing, the list is empty rather than null.
                        filterWallpaperDic = NSDictionary.FromFile(filename).TryGetDict("PresetMD5List", new NSDictionary());
                        if (filterWallpaperDic != null)
                        {
                            Loger.Trace(string.Format("load wallpaper blacklist file ok, count:{0}", filterWallpaperDic.Count));
                            ret = true;
                        }
                    }
                    else
                    {
                        Loger.Trace(string.Format("wallpaper blacklist file {0} not exists", filename));
                    }
                }
            }
            catch (System.Exception ex)
            {
                Loger.Error("Load wallpaper blacklist file error: ", ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// When no list is loaded yet, waits up to 20000 ms for a running download and then tries
        /// the local file. If nothing is loaded, returns false, so images are treated as user
        /// images.
        /// </summary>
        public static bool IsPresetWallpaper(string wallpapermd5)
        {
            if (filterWallpaperDic == null)
            {
                IAsyncTask task = downloadTask;
                if (task != null)
                {
                    task.WaitDone(20000);
                }

                if (filterWallpaperDic == null)
                {
                    Load();
                }
            }

            return filterWallpaperDic != null ? filterWallpaperDic.ContainsKey(wallpapermd5) : false;
        }
    }
}
