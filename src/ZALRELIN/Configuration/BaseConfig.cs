using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// The program's settings: the working (cache) folders, the names given to devices and the
    /// paths of the data files the drivers use.
    /// </summary>
    public class BaseConfig
    {
        public static readonly BaseConfig Instance = new BaseConfig();

        private readonly WorkingConfig working = new WorkingConfig();
        private readonly DeviceNamesConfig deviceNames = new DeviceNamesConfig();
        private readonly DriversConfig drivers;

        private BaseConfig()
        {
            this.drivers = new DriversConfig(this.working);
        }

        public WorkingConfig Working { get { return this.working; } }
        public DeviceNamesConfig DeviceNames { get { return this.deviceNames; } }
        public DriversConfig Drivers { get { return this.drivers; } }

        public class WorkingConfig
        {
            /// <summary>
            /// The cache folder: ZALRELIN/Cache under the system's temporary folder.
            /// </summary>
            public string CachePath
            {
                get { return Path.Combine(Path.GetTempPath(), "ZALRELIN", "Cache"); }
            }

            public string ThumbnailCachePath
            {
                get { return Path.Combine(CachePath, "Thumbnails"); }
            }

            /// <summary>
            /// The file in folder that caches the data of key (a URL): the MD5 of the key in hex,
            /// with the key's extension when it has one.
            /// </summary>
            public string GetCachedFileName(string folder, string key)
            {
                string name;
                using (MD5 md5 = MD5.Create())
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty)))
                        sb.Append(b.ToString("x2"));
                    name = sb.ToString();
                }
                string ext = string.Empty;
                Uri uri;
                string path = Uri.TryCreate(key, UriKind.Absolute, out uri) ? uri.AbsolutePath : key;
                if (!string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                    ext = Path.GetExtension(path);
                return Path.Combine(folder, name + ext);
            }
        }

        /// <summary>
        /// Names the user gave to devices, by device id, for this run.
        /// </summary>
        public class DeviceNamesConfig
        {
            private readonly Dictionary<string, string> names = new Dictionary<string, string>();

            public string GetDeviceName(string id)
            {
                string name;
                lock (this.names)
                    return id != null && this.names.TryGetValue(id, out name) ? name : null;
            }

            public void SetDeviceName(string id, string name)
            {
                if (id == null)
                    return;
                lock (this.names)
                    this.names[id] = name;
            }
        }

        public class DriversConfig
        {
            private readonly WorkingConfig working;

            internal DriversConfig(WorkingConfig working)
            {
                this.working = working;
            }

            /// <summary>
            /// The list of Apple's own wallpapers, kept in the cache folder.
            /// </summary>
            public string AppleWallpaperListPath
            {
                get { return Path.Combine(this.working.CachePath, "AppleWallpaperList.plist"); }
            }

            /// <summary>
            /// The address (file or http) the wallpaper list is fetched from; a run sets it with
            /// ZALRELIN_WALLPAPER_LIST_URL. Empty: the list already in the cache is used.
            /// </summary>
            public string AppleWallpaperListUrl { get; set; } = Environment.GetEnvironmentVariable("ZALRELIN_WALLPAPER_LIST_URL");
        }
    }
}
