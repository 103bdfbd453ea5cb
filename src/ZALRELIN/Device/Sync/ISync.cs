using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// An object whose data is synchronised with the device in the background.
    /// </summary>
    public interface IMobileSync
    {
        SyncState SyncState { get; }

        /// <summary>Goes up each time a load finishes, so a reader can tell new data came.</summary>
        int SyncVersion { get; }

        MobileSyncSupports SyncSupports { get; }
    }

    public interface IMobileReadSync : IMobileSync
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
    }

    public interface IMobileReadSyncEx : IMobileReadSync
    {
        IAsyncTask Load(ExpectTaskState taskState, SyncLoadKind loadKind, int currVersion, SyncCompletedHandler completed, object userState);
    }

    public interface IMobileWriteSync : IMobileSync
    {
        IAsyncTask Save(SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// A list that loads and saves as a whole and can report the save of each item.
    /// </summary>
    public interface IMobileListSync : IMobileReadSync, IMobileWriteSync
    {
        MobileSyncMethods SupportSyncMethods { get; }

        IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState);
    }

    /// <summary>
    /// One item that saves itself.
    /// </summary>
    public interface IMobileItemSync
    {
        IAsyncTask Save(SyncItemCompletedHandler completed, object userState);
    }

    /// <summary>
    /// Loading counts: StatItem holds them, LoadStat fills it.
    /// </summary>
    public interface IMobileStatistics
    {
        IStatItem StatItem { get; }

        IAsyncTask LoadStat(SyncCompletedHandler completed, object userState);
    }

    public interface IMobileWayStatistics : IMobileStatistics
    {
        IAsyncTask LoadStat(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// A list that loads by a chosen way. Its loads share the running-loader registry of
    /// IMobileStatistics (IMobileWayReadSyncHelper.Load).
    /// </summary>
    public interface IMobileWayReadSync : IMobileReadSync, IMobileStatistics
    {
        IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// Count and size of one kind of data; -1 means not known yet.
    /// </summary>
    public interface IStatItem
    {
        int Count { get; }

        long Size { get; }

        bool IsDirtied { get; }
    }

    public interface IStatItem2 : IStatItem
    {
        string Name { get; }

        MobileDataType Type { get; }
    }

    /// <summary>
    /// The counts of every kind of data of one device.
    /// </summary>
    public interface IDataStatistics : IMobileReadSync
    {
        IStatItem Contacts { get; }
        IStatItem Sms { get; }
        IStatItem MMS { get; }
        IStatItem Msg { get; }
        IStatItem AppInfo { get; }
        IStatItem Photos { get; }
        IStatItem Musics { get; }
        IStatItem Movies { get; }
        IStatItem Calllog { get; }
        IStatItem Events { get; }
        IStatItem Playlists { get; }
        IStatItem Medias { get; }
        IStatItem Books { get; }
        IStatItem Cameras { get; }
        IStatItem Reminders { get; }
        IStatItem Notes { get; }
        IStatItem Bookmarks { get; }
        IStatItem Recordings { get; }
        IStatItem Ringtones { get; }
        IStatItem Voicemails { get; }
        IStatItem UserData { get; }
        IStatItem Pictures { get; }
    }

    /// <summary>
    /// Nested backup sessions: only the outermost leave gives the real backup task.
    /// </summary>
    public interface IMobileBackupManager : IDisposable
    {
        bool EnterBackupMode();

        bool LeaveBackupMode(bool waitdone);

        IAsyncTask GetBackupTask(bool commit, SyncCompletedHandler completed, object userState);
    }

    /// <summary>
    /// Nested restore sessions: only the outermost leave gives the real restore task.
    /// </summary>
    public interface IMobileRestoreManager : IDisposable
    {
        bool EnterRestoreMode();

        bool LeaveRestoreMode(bool waitdone);

        IAsyncTask GetRestoreTask(bool commit, SyncCompletedHandler completed, object userState);
    }

    public interface IMobileBackupMode
    {
        IMobileBackupManager BackupManager { get; }
    }

    public interface IMobileRestoreMode
    {
        IMobileRestoreManager RestoreManager { get; }
    }
}
