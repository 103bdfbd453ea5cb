using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Writes are followed by Commit.
    /// </summary>
    internal interface IWallpaperDB
    {
        bool Exists { get; }
        int GetCount();
        long GetDBSize();
        IEnumerable<BaseWallpaperRecord> GetItems();
        int UpdateItem(IWallpaper item);
        int ClearAll();
        void Commit();
    }
}
