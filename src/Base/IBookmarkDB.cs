using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Writes go between BeginUpdate and EndUpdate.
    /// </summary>
    public interface IBookmarkDB : IDisposable
    {
        bool Exists { get; }
        int GetBookmarksCount();
        IEnumerable<BaseIOSBookmarkRecord> GetItems();
        int UpdateItem(BaseIOSBookmark<BaseIOSBookmarkRecord> item);
        int ClearAll();

        void BeginUpdate();
        void EndUpdate();
    }
}
