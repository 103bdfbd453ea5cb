using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Wallpaper store over a device backup directory. Items are read lazily from the SpringBoard
    /// folder on first access; Commit writes the current lock and home items back as cpbitmap files
    /// and resets the springboard plist wallpaper keys.
    /// </summary>
    internal class WallpaperDB : IWallpaperDB
    {
        private string dbDir;
        private Version version;

        private bool loaded;
        private List<BaseWallpaperRecord> items = new List<BaseWallpaperRecord>();

        private bool needCheckCreate;
        private long dbSize;
        private Size screenSize;

        public WallpaperDB(string dbDir, Version version)
            : this(dbDir, version, Size.Empty, false)
        {
        }

        /// <summary>
        /// needCheckCreate makes Exists report true even when the SpringBoard folder is absent, so
        /// a store can be created for a backup without one.
        /// </summary>
        public WallpaperDB(string dbDir, Version version, Size screenSize, bool needCheckCreate)
        {
            this.dbDir = dbDir;
            this.version = version;
            this.screenSize = screenSize;
            this.needCheckCreate = needCheckCreate;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Loads at most once per instance; loaded is set before any work, so a failure partway
        /// still blocks a second attempt. Always yields exactly two items, lock first, then home.
        /// </summary>
        private void Load()
        {
            if (!loaded)
            {
                loaded = true;
                items.Clear();
                string homePath;
                bool hasHomeWallpaper;
                string lockPath;
                bool hasLockWallpaper;

                LoadWallpaper(out homePath, out hasHomeWallpaper, out lockPath, out hasLockWallpaper);
                // If only one screen has a file, the other screen reuses its path and preset flag.
                // If both are missing, both paths stay empty.
                if (string.IsNullOrEmpty(homePath) || string.IsNullOrEmpty(lockPath))
                {
                    if (string.IsNullOrEmpty(homePath))
                    {
                        homePath = lockPath;
                        hasHomeWallpaper = hasLockWallpaper;
                    }

                    if (string.IsNullOrEmpty(lockPath))
                    {
                        lockPath = homePath;
                        hasLockWallpaper = hasHomeWallpaper;
                    }
                }

                // On non-Android hosts the cpbitmap files are converted to PNG beside the original
                // so they can be shown; the path only changes when conversion succeeds.
                if (!OSUtils.IsAndroid)
                {
                    string oldLockPath = lockPath;
                    string pngPath = Path.ChangeExtension(lockPath, "png");
                    if (CPBitmap.ConvertTo(lockPath, pngPath, ImageFormat.Png))
                    {
                        lockPath = pngPath;
                    }

                    // When home shares the lock file, reuse the converted lock path instead of
                    // converting the same file twice.
                    if (oldLockPath == homePath)
                    {
                        homePath = lockPath;
                    }
                    else
                    {
                        pngPath = Path.ChangeExtension(homePath, "png");
                        if (CPBitmap.ConvertTo(homePath, pngPath, ImageFormat.Png))
                        {
                            homePath = pngPath;
                        }
                    }
                }

                BaseWallpaperRecord item = new BaseWallpaperRecord(lockPath);
                item.Type = WallpaperType.Lockscreen;
                item.Title = "Lock Screen";
                item.Path = lockPath;
                // A preset wallpaper is marked Preset; any other file is treated as a user image.
                item.Kind = hasLockWallpaper ? WallpaperKind.Preset : WallpaperKind.Image;
                this.items.Add(item);

                item = new BaseWallpaperRecord(homePath);
                item.Type = WallpaperType.Home;
                item.Title = "Home Screen";
                item.Path = homePath;
                item.Kind = hasHomeWallpaper ? WallpaperKind.Preset : WallpaperKind.Image;
                this.items.Add(item);
            }
        }

        /// <summary>
        /// Paths are empty when the file is missing or zero bytes. The MD5 of each file is checked
        /// against the preset blacklist, which may block while the list downloads.
        /// </summary>
        private void LoadWallpaper(out string homePath, out bool hasHomeWallpaper, out string lockPath, out bool hasLockWallpaper)
        {
            homePath = string.Empty;
            hasHomeWallpaper = false;
            lockPath = string.Empty;
            hasLockWallpaper = false;

            homePath = WallpaperFilePath(dbDir, "HomeBackground.cpbitmap");
            lockPath = WallpaperFilePath(dbDir, "LockBackground.cpbitmap");
            string homemd5 = string.Empty;
            if (!string.IsNullOrEmpty(homePath))
            {
                homemd5 = HashHelper.ComputeFileMD5(homePath, false);
            }

            string lockmd5 = string.Empty;
            if (!string.IsNullOrEmpty(lockPath))
            {
                lockmd5 = HashHelper.ComputeFileMD5(lockPath, false);
            }

            // From major version 9 on, a named wallpaper key in the springboard plist also marks
            // the screen as preset. If the plist is missing or cannot be parsed, neither screen is
            // flagged, even when its hash matches.
            if (version.Major > 8)
            {
                NSDictionary springboard = IOS9SpringboardDict(dbDir);
                if (springboard != null)
                {
                    if (!string.IsNullOrEmpty(springboard.TryGetValue("SBWallpaperNameHomeScreenKey", "")))
                    {
                        hasHomeWallpaper = true;
                    }
                    else if (!string.IsNullOrEmpty(homemd5) && WallpaperBlacklist.IsPresetWallpaper(homemd5))
                    {
                        hasHomeWallpaper = true;
                    }

                    if (!string.IsNullOrEmpty(springboard.TryGetValue("SBWallpaperNameLockScreenKey", "")))
                    {
                        hasLockWallpaper = true;
                    }
                    else if (!string.IsNullOrEmpty(lockmd5) && WallpaperBlacklist.IsPresetWallpaper(lockmd5))
                    {
                        hasLockWallpaper = true;
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(homemd5) && WallpaperBlacklist.IsPresetWallpaper(homemd5))
                {
                    hasHomeWallpaper = true;
                }

                if (!string.IsNullOrEmpty(lockmd5) && WallpaperBlacklist.IsPresetWallpaper(lockmd5))
                {
                    hasLockWallpaper = true;
                }
            }
        }

        /// <summary>
        /// Returns null when the plist is absent or fails to parse as binary; the error is logged,
        /// not thrown.
        /// </summary>
        private NSDictionary IOS9SpringboardDict(string dbDir)
        {
            NSDictionary dict = null;
            string plist = PathUtils.Combine(dbDir, "Preferences", "com.apple.springboard.plist");
            if (File.Exists(plist))
            {
                try
                {
                    dict = NSDictionary.FromFile(plist, NSPropertyListFormat.Binary);
                }
                catch (Exception ex)
                {
                    Loger.Error("Parse " + plist, ex);
                }
            }

            return dict;
        }

        private void SaveIOS9SpringboardDict(string dbDir, NSDictionary dict)
        {
            string plist = PathUtils.Combine(dbDir, "Preferences", "com.apple.springboard.plist");
            try
            {
                dict.Save(plist, NSPropertyListFormat.Binary);
            }
            catch (Exception ex)
            {
                Loger.Error("Save " + plist, ex);
            }
        }

        /// <summary>
        /// Returns the full path only for an existing, non-empty file; otherwise returns an empty
        /// string.
        /// </summary>
        private string WallpaperFilePath(string dbDir, string localcpbitmap)
        {
            string path = string.Empty;
            string cpbitmap = PathUtils.Combine(dbDir, "SpringBoard", localcpbitmap);
            FileInfo fi = new FileInfo(cpbitmap);
            if (fi.Exists && fi.Length > 0)
            {
                path = cpbitmap;
            }

            return path;
        }

        /// <summary>
        /// The screen size is taken from the plist before converting, because GetScaledSize and the
        /// thumbnail size depend on it.
        /// </summary>
        private void Save()
        {
            NSDictionary springboard = IOS9SpringboardDict(dbDir);
            if (springboard != null)
            {
                // The stored value looks like "{w, h}". Braces are stripped so SizeConverter can
                // parse "w, h". The fallback is used only when the key is missing.
                string strSize = springboard.TryGetValue("XBRecentScreenSize", "{414, 896}").TrimStart('{').TrimEnd('}');
                SizeConverter converter = new SizeConverter();
                screenSize = (Size)converter.ConvertFromString(null, System.Globalization.CultureInfo.InvariantCulture, strSize);
            }

            BaseWallpaperRecord lockItem = Find(WallpaperType.Lockscreen);
            BaseWallpaperRecord homeItem = Find(WallpaperType.Home);

            if (lockItem != null)
            {
                ConvertToCPBitmap(lockItem);
            }

            if (homeItem != null)
            {
                ConvertToCPBitmap(homeItem);
            }

            // Clears preset names, procedural options, crop, zoom and parallax so the device shows
            // the written bitmaps unmodified.
            if (springboard != null)
            {
                springboard["SBWallpaperNameHomeScreenKey"] = string.Empty;
                springboard["SBWallpaperNameLockScreenKey"] = string.Empty;
                springboard.Remove("kSBProceduralWallpaperHomeDefaultKey");
                springboard.Remove("kSBProceduralWallpaperHomeOptionsKey");
                springboard["kSBProceduralWallpaperHomeUserSetKey"] = false;
                springboard.Remove("kSBProceduralWallpaperLockDefaultKey");
                springboard.Remove("kSBProceduralWallpaperLockOptionsKey");
                springboard["kSBProceduralWallpaperLockUserSetKey"] = false;
                springboard["SBWallpaperCropRectHomeScreenKey"] = "{{inf, inf}, {0, 0}}";
                springboard["SBWallpaperCropRectLockScreenKey"] = "{{inf, inf}, {0, 0}}";
                springboard["SBWallpaperZoomScaleHomeScreen"] = 1.0;
                springboard["SBWallpaperZoomScaleLockScreen"] = 1.0;
                springboard["SBWallpaperParallaxFactorHomeScreen"] = 0.0;
                springboard["SBWallpaperParallaxFactorLockScreen"] = 0.0;
                springboard["SBWallpaperHasVideoKey"] = false;
                springboard["SBWallpaperPortraitHomeScreenKey"] = true;
                springboard["SBWallpaperPortraitLockScreenKey"] = true;

                SaveIOS9SpringboardDict(dbDir, springboard);
            }
        }

        /// <summary>
        /// Writes the screen image, its "Original" copy and a JPEG thumbnail into SpringBoard. A
        /// missing source file is skipped without error.
        /// </summary>
        private void ConvertToCPBitmap(BaseWallpaperRecord item)
        {
            MutableFileInfo src = new MutableFileInfo(item.Path);
            if (src.Exists)
            {
                string cpbitmap = string.Empty;
                string cpbitmapOriginal = string.Empty;
                string thumbnailJpg = string.Empty;

                switch (item.Type)
                {
                    case WallpaperType.Home:
                        cpbitmap = "HomeBackground.cpbitmap";
                        cpbitmapOriginal = "OriginalHomeBackground.cpbitmap";
                        thumbnailJpg = "HomeBackgroundThumbnail.jpg";
                        break;
                    case WallpaperType.Lockscreen:
                        cpbitmap = "LockBackground.cpbitmap";
                        cpbitmapOriginal = "OriginalLockBackground.cpbitmap";
                        thumbnailJpg = "LockBackgroundThumbnail.jpg";
                        break;
                }

                string cpbitmapPath = PathUtils.Combine(dbDir, "SpringBoard", cpbitmap);
                string cpbitmapOriginalPath = PathUtils.Combine(dbDir, "SpringBoard", cpbitmapOriginal);
                string thumbnailJpgPath = PathUtils.Combine(dbDir, "SpringBoard", thumbnailJpg);

                this.ConvertCPBitmap(src.FullName, cpbitmapPath, cpbitmapOriginalPath, thumbnailJpgPath, GetScaledSize(2448, 3264));
            }
        }

        /// <summary>
        /// Keeps the given width and derives the height from the screen's aspect ratio. For
        /// example, a width of 1152 on a 414x896 screen gives a height of round(1152*896/414) =
        /// 2493. Without a known screen size, the given size is returned unchanged.
        /// </summary>
        private Size GetScaledSize(int width, int height)
        {
            if (screenSize.Width > 0 && screenSize.Height > 0)
            {
                return new Size(width, (int)Math.Round(width * (double)screenSize.Height / screenSize.Width));
            }
            else
            {
                return new Size(width, height);
            }
        }

        /// <summary>
        /// Skipped when the source already is the destination, because reading and overwriting one
        /// file at once would corrupt it. Errors are logged and swallowed, so a failed screen
        /// leaves its old files in place.
        /// </summary>
        private void ConvertCPBitmap(string srcFilePath, string destFilePath, string destOriginalFilePath, string thumbnailFilePath, Size originalSize)
        {
            if (!string.IsNullOrEmpty(destFilePath) && !string.Equals(srcFilePath, destFilePath))
            {
                try
                {
                    if (string.Equals(PathUtils.GetExtensionWithoutDot(srcFilePath), "cpbitmap", StringComparison.OrdinalIgnoreCase))
                    {
                        using (Bitmap bmpOriginal = CPBitmap.FromFile(srcFilePath))
                        {
                            // A cpbitmap source also gets a PNG copy beside the destination.
                            bmpOriginal.Save(Path.ChangeExtension(destFilePath, "png"), ImageFormat.Png);

                            using (Bitmap bmpCPbitmap = bmpOriginal.StretchImage(GetScaledSize(1152, 1792), StretchSizeMode.Enlarge, false))
                            {
                                CPBitmap.SaveToFile(bmpCPbitmap, destFilePath, version);
                            }

                            CPBitmap.SaveToFile(bmpOriginal, destOriginalFilePath, version);

                            if (!string.IsNullOrEmpty(thumbnailFilePath))
                            {
                                // The thumbnail uses the raw screenSize; when that is empty, the
                                // result depends on StretchImage.
                                using (Bitmap bmpThumb = bmpOriginal.StretchImage(screenSize, StretchSizeMode.Enlarge, false))
                                {
                                    bmpThumb.Save(thumbnailFilePath, ImageFormat.Jpeg);
                                }
                            }
                        }
                    }
                    else
                    {
                        using (Image imgOriginal = Image.FromFile(srcFilePath))
                        {
                            using (Bitmap bmpCPbitmap = imgOriginal.StretchImage(GetScaledSize(1152, 1792), StretchSizeMode.Enlarge, false))
                            {
                                CPBitmap.SaveToFile(bmpCPbitmap, destFilePath, version);
                            }

                            CPBitmap.SaveToFile(imgOriginal, destOriginalFilePath, version);

                            if (!string.IsNullOrEmpty(thumbnailFilePath))
                            {
                                using (Bitmap bmpThumb = imgOriginal.StretchImage(screenSize, StretchSizeMode.Enlarge, false))
                                {
                                    bmpThumb.Save(thumbnailFilePath, ImageFormat.Jpeg);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.Error("Convert {0} to CPBitmap error:", ex.Message);
                }
            }
        }

        /// <summary>
        /// True when creation is allowed or the SpringBoard folder exists.
        /// </summary>
        public bool Exists
        {
            get
            {
                return needCheckCreate || Directory.Exists(PathUtils.Combine(dbDir, "SpringBoard"));
            }
        }

        /// <summary>
        /// Reports the springboard plist length. If the file is gone, the last known size is
        /// returned, or 0 if none was read.
        /// </summary>
        public long GetDBSize()
        {
            if (!string.IsNullOrEmpty(dbDir))
            {
                FileInfo fi = new FileInfo(PathUtils.Combine(dbDir, "Preferences", "com.apple.springboard.plist"));
                if (fi.Exists)
                {
                    this.dbSize = fi.Length;
                }
            }

            return dbSize;
        }

        /// <summary>
        /// Clears only the in-memory list; nothing is written until Commit.
        /// </summary>
        public int ClearAll()
        {
            Load();
            int count = this.items.Count;
            this.items.Clear();
            return count;
        }

        public void Commit()
        {
            Save();
        }

        public int GetCount()
        {
            Load();
            return items.Count;
        }

        public IEnumerable<BaseWallpaperRecord> GetItems()
        {
            Load();
            return this.items;
        }

        /// <summary>
        /// Removes every item that matches by path or by screen type, so deleting one screen
        /// removes all entries of that type.
        /// </summary>
        public int DeleteItem(IWallpaper item)
        {
            Load();
            int count = 0;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                BaseWallpaperRecord dbItem = this.items[i];
                if (dbItem.Path == item.Path || dbItem.Type == item.Type)
                {
                    this.items.RemoveAt(i);
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Searches from the end, so the most recently added item of that type wins.
        /// </summary>
        private BaseWallpaperRecord Find(WallpaperType type)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                BaseWallpaperRecord dbItem = this.items[i];
                if (dbItem.Type == type)
                {
                    return dbItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Prefers a match on type via Find(type); otherwise matches on path, returning the first
        /// in list order.
        /// </summary>
        private BaseWallpaperRecord Find(IWallpaper item)
        {
            BaseWallpaperRecord typeItem = Find(item.Type);
            if (typeItem != null)
            {
                return typeItem;
            }

            foreach (BaseWallpaperRecord dbItem in this.items)
            {
                if (dbItem.Path == item.Path)
                {
                    return dbItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Updated counts 1 even when no match is found. Other states return 0.
        /// </summary>
        public int UpdateItem(IWallpaper item)
        {
            Load();
            int count = 0;
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    count = this.DeleteItem(item);
                    break;

                case DataItemState.Updated:
                    BaseWallpaperRecord dbItem = Find(item);
                    if (dbItem != null)
                    {
                        Assign(item, dbItem);
                    }

                    count++;
                    break;

                case DataItemState.New:
                    BaseWallpaperRecord newItem = new BaseWallpaperRecord();
                    Assign(item, newItem);
                    this.items.Add(newItem);
                    count++;
                    break;
            }

            return count;
        }

        private void Assign(IWallpaper item, BaseWallpaperRecord newItem)
        {
            newItem.Type = item.Type;
            newItem.Kind = item.Kind;
            newItem.Title = item.Title;
            newItem.Path = item.Path;
            newItem.FileName = item.FileName;
            newItem.Extension = item.Extension;
            newItem.MimeType = item.MimeType;
            newItem.MediaType = item.MediaType;
            newItem.StoreMedium = item.StoreMedium;
            newItem.AddedTime = item.AddedTime;
            newItem.ModifiedTime = item.ModifiedTime;
            newItem.Size = item.Size;
        }
    }
}
