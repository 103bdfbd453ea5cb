namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A recording read by IOSRecordingDB.GetAllRecordings, as UpdateItem takes it.
    /// </summary>
    class IOSRecordingItem : BaseRecordingItem<BaseIOSRecordingRecord>
    {
        public IOSRecordingItem(BaseIOSRecordingRecord record)
            : base(record)
        {
        }
    }

    /// <summary>
    /// A folder read by IOSRecordingDB.GetAllRecordingFolders, as UpdateFolder takes it.
    /// </summary>
    class IOSRecordingFolder : BaseRecordingFolder<BaseRecordingFolderRecord>
    {
        public IOSRecordingFolder(BaseRecordingFolderRecord record)
            : base(record)
        {
        }
    }
}
