using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Writes go between BeginUpdate and EndUpdate, like IBookmarkDB.
    /// </summary>
    public interface IBrowserHistoryDB : IDisposable
    {
        bool Exists { get; }
        int GetBrowserHistoryCount();
        IEnumerable<BaseBrowserHistoryRecord> GetItems();
        int UpdateItem(BaseBrowserHistory<BaseBrowserHistoryRecord> item);
        int ClearAll();

        void BeginUpdate();
        void EndUpdate();
    }
}
