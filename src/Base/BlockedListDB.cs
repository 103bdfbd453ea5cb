/*
 * Holds the iOS call-block list as a property-list file. Entries are kept in memory, keyed by
 * their number or email string. Load reads the file lazily, once per instance, on the first call
 * to GetCount, GetItems, ClearAll, DeleteCallItem or UpdateItem. Every change stays in memory
 * until Commit rewrites the whole file in binary plist form. Commit does not load first, so stored
 * entries survive only if one of those methods has run before it. The store version and revision
 * read on load are carried into the next save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    class BlockedListDB : IBlockedListDB
    {
        /// <summary>
        /// These nested types mirror the stored layout: a top-level key object holding the item
        /// array with its revision, timestamp, type and version. PlistHelper reads and writes the
        /// file through them.
        /// </summary>
        [Serializable]
        private class BlockListPlistContent
        {
            [Obfuscation(Exclude = true)]
            public kCMFBlockListStoreTopLevelKey __kCMFBlockListStoreTopLevelKey;
        }

        [Serializable]
        private class kCMFBlockListStoreTopLevelKey
        {
            [Obfuscation(Exclude = true)]
            public kCMFBlockListItem[] __kCMFBlockListStoreArrayKey;
            [Obfuscation(Exclude = true)]
            public int __kCMFBlockListStoreRevisionKey;
            [Obfuscation(Exclude = true)]
            public DateTime __kCMFBlockListStoreRevisionTimestampKey;
            [Obfuscation(Exclude = true)]
            public string __kCMFBlockListStoreTypeKey;
            [Obfuscation(Exclude = true)]
            public int __kCMFBlockListStoreVersionKey;
        }

        /// <summary>
        /// An entry fills either the unformatted phone and country-code fields or the email field,
        /// depending on its type.
        /// </summary>
        [Serializable]
        private class kCMFBlockListItem
        {
            [Obfuscation(Exclude = true)]
            public string __kCMFItemEmailUnformattedKey;
            [Obfuscation(Exclude = true)]
            public string __kCMFItemPhoneNumberCountryCodeKey;
            [Obfuscation(Exclude = true)]
            public string __kCMFItemPhoneNumberUnformattedKey;
            [Obfuscation(Exclude = true)]
            public int __kCMFItemTypeKey;
            [Obfuscation(Exclude = true)]
            public int __kCMFItemVersionKey;
        }

        private string dbPath;
        private Version version;
        private bool loaded;
        /// <summary>
        /// When true, Exists reports the list as present even if the file is absent.
        /// </summary>
        private bool needCheckCreate;

        /// <summary>
        /// Taken from the file on load and reused by Save. Both stay 0 when the file has no usable
        /// content.
        /// </summary>
        private int storeVersion;
        private int storeRevision;

        /// <summary>
        /// Holds the last size read from disk, so GetDBSize keeps returning it after the file
        /// disappears.
        /// </summary>
        private long dbSize;

        /// <summary>
        /// Keyed by record.number with the default case-sensitive comparer. Adding, deleting and
        /// updating all go through item.Number as the key.
        /// </summary>
        private Dictionary<string, IOSBlockedCallItemRecord> items =
            new Dictionary<string, IOSBlockedCallItemRecord>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="version"></param>
        /// <param name="needCheckCreate"></param>
        public BlockedListDB(string dbPath, Version version, bool needCheckCreate)
        {
            this.dbPath = dbPath;
            this.version = version;
            this.needCheckCreate = needCheckCreate;
        }

        public void Dispose()
        {
        }

        private void Load()
        {
            if (!this.loaded)
            {
                // The flag is set before reading, so a later call never reloads, even when the
                // file is missing or its content is unusable.
                this.loaded = true;
                this.items.Clear();
                PlistHelper helper = new PlistHelper();
                var content = helper.LoadPList<BlockListPlistContent>(this.dbPath);

                // If any level is missing, items stays empty and version and revision stay 0, so
                // Save falls back to its defaults.
                if (content != null &&
                    content.__kCMFBlockListStoreTopLevelKey != null &&
                    content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreArrayKey != null)
                {
                    this.storeVersion = content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreVersionKey;
                    this.storeRevision = content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreRevisionKey;
                    foreach (var item in content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreArrayKey)
                    {
                        string number, nationalNumber;
                        // A phone entry is keyed by its unformatted number, and nationalNumber
                        // takes the parsed form. The country code from ParseNumber is discarded in
                        // favour of the stored one. An email entry has no such form, so
                        // nationalNumber is empty.
                        if (!string.IsNullOrEmpty(item.__kCMFItemPhoneNumberUnformattedKey))
                        {
                            number = item.__kCMFItemPhoneNumberUnformattedKey;
                            string countryCode;
                            PhoneNumberUtils.ParseNumber(number, out countryCode, out nationalNumber);
                        }
                        else
                        {
                            number = item.__kCMFItemEmailUnformattedKey;
                            nationalNumber = string.Empty;
                        }
                        var record = new IOSBlockedCallItemRecord();
                        record.CountryCode = item.__kCMFItemPhoneNumberCountryCodeKey;
                        record.ItemType = (BlockedItemType)item.__kCMFItemTypeKey;
                        record.ItemVersion = item.__kCMFItemVersionKey;
                        record.number = number ?? string.Empty;
                        record.unCanonNumber = nationalNumber;

                        // When two stored entries share a number, the later one overwrites the
                        // earlier. A null number is keyed as an empty string.
                        this.items[record.number] = record;
                    }
                }
            }
        }

        private void Save()
        {
            // Defaults for a list that was never loaded from a file. A fresh store is written as
            // version 1 with revision 129, because 128 is incremented on the next line.
            if (this.storeVersion == 0)
            {
                this.storeVersion = 1;
            }
            if (this.storeRevision == 0)
            {
                this.storeRevision = 128;
            }
            var content = new BlockListPlistContent();
            content.__kCMFBlockListStoreTopLevelKey = new kCMFBlockListStoreTopLevelKey();
            content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreVersionKey = this.storeVersion;
            // The revision rises on every save. A loaded revision of 200 is written as 201, and a
            // second Commit in the same instance writes 202.
            content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreRevisionKey = ++this.storeRevision;
            content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreRevisionTimestampKey = DateTime.Now;
            content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreTypeKey = "__kCMFBlockListStoreTypeValue";

            var list = new List<kCMFBlockListItem>();
            foreach (var item in items.Values)
            {
                var plistItem = new kCMFBlockListItem();
                plistItem.__kCMFItemVersionKey = item.ItemVersion;
                // A stored item version of 0 is written as 1. Records created by
                // IOSBlockedCallItemRecord already start at 1.
                if (plistItem.__kCMFItemVersionKey == 0)
                {
                    plistItem.__kCMFItemVersionKey = 1;
                }
                // Any string containing '@' is forced to the Email type, and the in-memory record
                // is changed too. So "x@y" held as a Number is written under the email key.
                if (!string.IsNullOrEmpty(item.number) && item.number.Contains("@"))
                {
                    item.ItemType = BlockedItemType.Email;
                }
                plistItem.__kCMFItemTypeKey = (int)item.ItemType;
                // A number is written as a phone entry with its country code. Every other type
                // goes under the email key.
                if (item.ItemType == BlockedItemType.Number)
                {
                    plistItem.__kCMFItemPhoneNumberUnformattedKey = item.number;
                    plistItem.__kCMFItemPhoneNumberCountryCodeKey = item.CountryCode;
                }
                else
                {
                    plistItem.__kCMFItemEmailUnformattedKey = item.number;
                }
                list.Add(plistItem);
            }
            content.__kCMFBlockListStoreTopLevelKey.__kCMFBlockListStoreArrayKey = list.ToArray();

            var helper = new PlistHelper();
            helper.SavePList(this.dbPath, content, ZALRELIN.Serialization.NSPropertyListFormat.Binary);
        }

        public bool Exists
        {
            get
            {
                // With needCheckCreate set this is true even before any file exists, so callers
                // treat the list as present.
                return needCheckCreate || File.Exists(this.dbPath);
            }
        }

        /// <summary>
        /// 获取数据库大小
        /// </summary>
        /// <returns></returns>
        public long GetDBSize()
        {
            // The size is refreshed only when the path is set and the file exists. Otherwise the
            // cached value, 0 at first, is returned.
            if (!string.IsNullOrEmpty(this.dbPath))
            {
                FileInfo file = new FileInfo(this.dbPath);
                if (file.Exists)
                {
                    this.dbSize = file.Length;
                }
            }
            return this.dbSize;
        }

        /// <summary>
        /// 清空黑名单
        /// </summary>
        /// <returns>实际清空数</returns>
        public int ClearAll()
        {
            // The count covers the stored entries and any held since.
            this.Load();
            var count = this.items.Count;
            this.items.Clear();
            return count;
        }

        /// <summary>
        /// 提交修改
        /// </summary>
        public void Commit()
        {
            this.Save();
        }

        /// <summary>
        /// 获取黑名单条目数
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            this.Load();
            return this.items.Count;
        }

        /// <summary>
        /// 获取所有黑名单条目
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IOSBlockedCallItemRecord> GetItems()
        {
            this.Load();
            return this.items.Values;
        }

        /// <summary>
        /// 事物删除黑名单
        /// </summary>
        /// <param name="item">不关注的中间状态的<see cref="IOSBlockedCallItem"/></param>
        public int DeleteCallItem(IIOSBlockedCallItem item)
        {
            this.Load();
            int count = 0;
            // Matching is exact on item.Number, so the result is 1 when that key was held and 0
            // otherwise.
            if (this.items.Remove(item.Number))
            {
                ++count;
            }
            return count;
        }

        /// <summary>
        /// 更新黑名单条目
        /// </summary>
        /// <param name="item">表示 IOS 设备上的一个黑名单条目</param>
        /// <param name="countryCode">国家代码，用于其它数据不完整的情况</param>
        /// <returns>更新了的字段数</returns>
        public int UpdateItem(IIOSBlockedCallItem item, string countryCode)
        {
            this.Load();
            int count = 0;
            // The item's state picks the action. Any state other than Deleted, Modified or New
            // leaves the list unchanged and returns 0.
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    count = this.DeleteCallItem(item);
                    break;
                case DataItemState.Modified:
                    IOSBlockedCallItemRecord origRecord;
                    // The stored record is found by the item's current Number and overwritten
                    // field by field.
                    if (this.items.TryGetValue(item.Number, out origRecord))
                    {
                        origRecord.id = item.Id;
                        origRecord.number = item.Number;
                        origRecord.unCanonNumber = item.UnCanonNumber;
                        origRecord.CountryCode = item.CountryCode;
                        origRecord.ItemType = item.ItemType;
                        origRecord.ItemVersion = item.ItemVersion;
                    }
                    count++;
                    break;
                case DataItemState.New:
                    // A number that is already held is not added again, and the method returns 0.
                    if (!this.items.ContainsKey(item.Number))
                    {
                        var record = new IOSBlockedCallItemRecord();
                        record.id = item.Id;
                        record.number = item.Number;
                        record.unCanonNumber = item.UnCanonNumber;
                        record.CountryCode = item.CountryCode;
                        // The countryCode argument is used only when the item brings no country
                        // code of its own.
                        if (string.IsNullOrEmpty(record.CountryCode))
                        {
                            record.CountryCode = countryCode;
                        }
                        record.ItemType = item.ItemType;
                        record.ItemVersion = item.ItemVersion;
                        this.items.Add(item.Number, record);
                        count++;
                    }
                    break;
            }

            return count;
        }
    }
}
