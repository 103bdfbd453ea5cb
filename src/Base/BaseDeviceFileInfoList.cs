/*
 * Holds device file and directory entries as BaseDeviceFileSystemInfo items and exposes them
 * through the file-list and sync interfaces. Only in-memory operations work: adding by path,
 * adding links, loading and saving all throw NotSupportedException, so the list is filled through
 * Add. Sync supports and methods are fixed at construction, and syncState is left for subclasses
 * to set.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Device.Base
{
    public class BaseDeviceFileInfoList
        : DataItemList<BaseDeviceFileSystemInfo, IDeviceFileSystemInfo>,
        IDeviceFileInfoList
    {
        MobileSyncSupports syncSupports;
        MobileSyncMethods supportSyncMethods;
        protected SyncState syncState;

        public BaseDeviceFileInfoList(MobileSyncSupports syncSupports,
            MobileSyncMethods supportSyncMethods)
        {
            this.syncSupports = syncSupports;
            this.supportSyncMethods = supportSyncMethods;
        }

        #region IDeviceFileInfoList
        //for nativefilesystem
        IDeviceFileInfo2 IDeviceFileInfoList.AddFile(string fullFileName)
        {
            throw new NotSupportedException();
        }

        IDeviceDirectoryInfo IDeviceFileInfoList.AddDirectory(string fullDirectoryName)
        {
            throw new NotSupportedException();
        }

        IDeviceFileSystemInfo IDeviceFileInfoList.AddLink(string name, string target, FileSystemType fileType, FileLinkType linkType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Linear scan that returns the first item whose FullName equals path under ordinal,
        /// case-sensitive comparison. It returns null when nothing matches, including on an empty
        /// list.
        /// </summary>
        public IDeviceFileSystemInfo Find(string path)
        {
            foreach (var item in this)
            {
                if (item.FullName == path)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        #region
        #region IList<IFileInfo> Members

        /// <summary>
        /// The explicit cast throws InvalidCastException for an IFileSystemInfo that is not a
        /// BaseDeviceFileSystemInfo; Contains and Remove behave the same way.
        /// </summary>
        public void Add(IFileSystemInfo item)
        {
            base.Add((BaseDeviceFileSystemInfo)item);
        }

        public bool Contains(IFileSystemInfo item)
        {
            return base.Contains((BaseDeviceFileSystemInfo)item);
        }

        public void CopyTo(IFileSystemInfo[] array, int arrayIndex)
        {
            // The cast to Array binds the call to a CopyTo overload that takes an Array.
            base.CopyTo((Array)array, arrayIndex);
        }

        public bool Remove(IFileSystemInfo item)
        {
            return base.Remove((BaseDeviceFileSystemInfo)item);
        }

        #endregion

        #endregion

        #region IMobileListSync

        IAsyncTask IMobileReadSync.Load(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        IAsyncTask IMobileWriteSync.Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        IAsyncTask IMobileListSync.Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IMobilItemlSync
        public MobileSyncMethods SupportSyncMethods
        {
            get { return this.supportSyncMethods; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return this.syncSupports; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }
        #endregion
    }
}
