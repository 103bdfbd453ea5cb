using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// UpdateItem takes a SyncItemAction that states what is done to the recording; Commit ends the
    /// batch.
    /// </summary>
    public interface IIOSRecordingDB : IDisposable
    {
        int GetCount();
        IEnumerable<BaseIOSRecordingRecord> GetAllRecordings();
        IEnumerable<BaseRecordingFolderRecord> GetAllRecordingFolders();
        int UpdateFolder(IRecordingFolder folder);
        int UpdateItem(IRecordingMedia item, SyncItemAction action);
        bool ClearAll();
        void Commit();

        bool Exists { get; }
    }
}
