/*
 * Reads and writes browser history kept as a binary property list. The constructors pick the file
 * path and load it at once into a list of Item objects. Each Item converts between a plist
 * dictionary, the IBrowserHistory interface and BaseBrowserHistoryRecord. UpdateItem and ClearAll
 * change only the in-memory list. EndUpdate rebuilds the plist from that list and saves it, unless
 * the load failed. Entries are matched by URL and title together, not by id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Base
{
    public class BrowserHistoryPList : IDisposable, IBrowserHistoryDB
    {
        /// <summary>
        /// One history entry. The dictionary constructor and ToDict store each field under the same
        /// keys, so an entry that is read and saved keeps its URL, title, id, visit count, date and
        /// redirect list.
        /// </summary>
        private class Item
        {
            public int id;
            public string title;
            public string url;
            public DateTime lastVisitedDate;
            public string[] redirectURLs;
            public int visitCount;

            public Item(NSDictionary dict)
            {
                // The id is the first element of the "D" array. A missing or empty array leaves it
                // 0.
                var array = dict.TryGetArray("D");
                if (array != null && array.Count > 0)
                {
                    this.id = Convert.ToInt32(array[0]);
                }
                this.url = dict.TryGetString("");
                this.title = dict.TryGetString("title");
                this.visitCount = dict.TryGetValue("visitCount", 0);
                double d;
                // The date is stored as a number in text form. If it fails to parse,
                // lastVisitedDate stays DateTime's default value.
                if (double.TryParse(dict.TryGetString("lastVisitedDate"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
                {
                    this.lastVisitedDate = DateTimeUtils.DateTimeFrom2001(d, DateTimeKind.Utc);
                }
                var redirect = dict.TryGetArray("redirectURLs");
                if (redirect != null)
                {
                    this.redirectURLs = (string[])redirect.ToArray(typeof(string));
                }
            }

            public Item(IBrowserHistory item)
            {
                From(item);
            }

            /// <summary>
            /// Copies only id, title, URL, visit time and count. The redirect list already held is
            /// left as it was.
            /// </summary>
            public void From(IBrowserHistory item)
            {
                this.id = item.Id;
                this.title = item.Title;
                this.url = item.Url;
                this.lastVisitedDate = item.VisitTime;
                this.visitCount = item.VisitCount;
            }

            public void Fill(BaseBrowserHistoryRecord record)
            {
                record.id = this.id;
                record.title = this.title;
                record.url = this.url;
                record.visittime = this.lastVisitedDate;
                record.visitcount = this.visitCount;
                // The record is marked loaded successfully whenever the entry has at least one
                // visit.
                record.loadsuccessful = this.visitCount > 0;
            }

            public NSDictionary ToDict()
            {
                var dict = new NSDictionary();
                dict.Add("", this.url);
                dict.Add("title", this.title);
                dict.Add("D", new NSArray(new[] { this.id }));
                dict.Add("visitCount", this.visitCount);
                dict.Add("lastVisitedDate", DateTimeUtils.ToEpoch2001(this.lastVisitedDate).ToString(CultureInfo.InvariantCulture));
                if (this.redirectURLs != null && this.redirectURLs.Length > 0)
                {
                    dict.Add("redirectURLs", new NSArray(this.redirectURLs));
                }
                else
                {
                    dict.Add("redirectURLs", new NSArray(new[] { this.url }));
                }
                return dict;
            }
        }

        private string dbPath;
        private Version version;
        private NSDictionary plist;
        private List<Item> items = new List<Item>();
        /// <summary>
        /// Read from the file, defaulting to 1, and written back unchanged on save.
        /// </summary>
        private int webHistoryFileVersion;
        private bool needCheckCreateDB;
        /// <summary>
        /// Set only when reading an existing file throws. EndUpdate then leaves the file alone.
        /// </summary>
        private bool loadFailed;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="version"></param>
        public BrowserHistoryPList(string dbPath, Version version, bool needCreateDB)
        {
            this.dbPath = dbPath;
            this.version = version;
            this.needCheckCreateDB = needCreateDB;
            this.Load();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="backupInfo"></param>
        public BrowserHistoryPList(IIOSBackupStorage backupInfo, bool needCreateDB)
        {
            this.version = backupInfo.ProductVersion;

            // For example, a backup whose major version is 7 or later uses the BrowserHistory7DB
            // file. Version 6.1 uses BrowserHistory6DB.
            if (this.version.Major >= 7)
            {
                this.dbPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.BrowserHistory7DB);
            }
            else
            {
                this.dbPath = backupInfo.GetBackupFilePath(IOSBackupFileIds.BrowserHistory6DB);
            }
            this.needCheckCreateDB = needCreateDB;

            this.Load();
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~BrowserHistoryPList()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
        }

        private void Load()
        {
            // A missing file starts an empty dictionary. A read error is logged, not thrown, and
            // items then holds the entries parsed before the failure, and EndUpdate does not save.
            if (File.Exists(this.dbPath))
            {
                try
                {
                    this.items.Clear();
                    this.plist = NSDictionary.FromFile(this.dbPath);
                    NSArray array = this.plist.TryGetArray("WebHistoryDates");
                    if (array != null)
                    {
                        foreach (NSDictionary dict in array)
                        {
                            var item = new Item(dict);
                            this.items.Add(item);
                        }
                    }
                    this.webHistoryFileVersion = plist.TryGetValue("WebHistoryFileVersion", 1);
                }
                catch (Exception e)
                {
                    Loger.Write(e);
                    this.loadFailed = true;
                }
            }
            else
            {
                this.plist = new NSDictionary();
            }
        }

        public void BeginUpdate()
        {

        }

        public void EndUpdate()
        {
            // Otherwise the whole dictionary is cleared and rebuilt with only the version and
            // dates keys. Any other top-level keys read from the file are not written back.
            if (this.loadFailed)
            {
                return;
            }
            ((IDictionary<string, object>)this.plist).Clear();
            var data = new NSArray();
            foreach (var item in this.items)
            {
                data.Add(item.ToDict());
            }
            ((IDictionary<string, object>)this.plist).Add("WebHistoryFileVersion", this.webHistoryFileVersion);
            ((IDictionary<string, object>)this.plist).Add("WebHistoryDates", data);
            this.plist.Save(this.dbPath, NSPropertyListFormat.Binary);
        }

        public IEnumerable<BaseBrowserHistoryRecord> GetItems()
        {
            // Records are built lazily as the caller enumerates. Each pass yields new records from
            // the current list.
            if (this.Exists)
            {
                foreach (var item in this.items)
                {
                    BaseBrowserHistoryRecord record = new BaseBrowserHistoryRecord();
                    item.Fill(record);
                    yield return record;
                }
            }
        }

        public int GetBrowserHistoryCount()
        {
            return this.items.Count;
        }

        private int DeletItem(IBrowserHistory item)
        {
            int count = 0;
            // The loop walks backwards so RemoveAt does not shift entries that are still to be
            // checked. Every entry matching both URL and title is removed.
            for (int i = this.items.Count - 1; i >= 0; --i)
            {
                var check = this.items[i];
                if (check.url == item.Url && check.title == item.Title)
                {
                    this.items.RemoveAt(i);
                    ++count;
                }
            }
            return count;
        }

        private int UpdateItem(IBrowserHistory item, bool add)
        {
            int count = 0;
            // Every entry matching URL and title is overwritten, not just the first. The return
            // value counts those matches.
            foreach (var check in this.items)
            {
                if (check.url == item.Url && check.title == item.Title)
                {
                    check.From(item);
                    ++count;
                }
            }
            // A new entry is appended only when nothing matched. In that case the method still
            // returns 0.
            if (count == 0 && add)
            {
                this.items.Add(new Item(item));
            }
            return count;
        }

        /// <summary>
        /// 更新浏览历史条目。
        /// </summary>
        /// <param name="item">The item to be update.</param>
        /// <returns>The count updated</returns>
        public int UpdateItem(BaseBrowserHistory<BaseBrowserHistoryRecord> item)
        {
            int count = 0;
            // Deleted removes the item, Modified changes existing matches only, and New updates a
            // match or adds the item. Any other state returns 0.
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    count = this.DeletItem(item);
                    break;
                case DataItemState.Modified:
                    count = this.UpdateItem(item, false);
                    break;
                case DataItemState.New:
                    count = this.UpdateItem(item, true);
                    break;
            }

            return count;
        }


        /// <summary>
        /// 清空所有浏览历史
        /// </summary>
        /// <returns></returns>
        public int ClearAll()
        {
            this.items.Clear();
            return 1;
        }

        public bool Exists
        {
            // With needCheckCreateDB set this is true without a file, which also lets GetItems
            // enumerate.
            get { return this.needCheckCreateDB || File.Exists(this.dbPath); }
        }
    }

}
