using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// State of a load or save. The files name one state in several ways; each group of names
    /// shares one value, so one state compares equal everywhere.
    /// </summary>
    public enum SyncState
    {
        None = 0,
        Unsync = 0,
        Busy = 1,
        Loading = 1,
        Synchronizing = 1,
        Completed = 2,
        Loaded = 2,
        ServerSynced = 2,
        Failed = 3,
        Error = 3,
        FailedFlash = 3,
        Dirtied = 4,
    }

    /// <summary>
    /// Outcome of a task. Success, OK and Completed are one value, Fail and Error another.
    /// </summary>
    public enum SyncResult
    {
        Success = 0,
        OK = 0,
        Completed = 0,
        Fail = 1,
        Error = 1,
        Cancel = 2,
    }

    /// <summary>
    /// How a load treats data that is already there: Normal and Always load again, WhenNeed
    /// loads only what is not loaded yet, CheckMark loads only what is marked dirty.
    /// </summary>
    public enum SyncLoadKind
    {
        Normal = 0,
        Always = 1,
        WhenNeed = 2,
        CheckMark = 3,
    }

    /// <summary>
    /// What a save did to one item. The names of one action share its value.
    /// </summary>
    public enum SyncItemAction
    {
        None = 0,
        Add = 1,
        Added = 1,
        Create = 1,
        Update = 2,
        Synced = 2,
        Remove = 3,
        Removed = 3,
        Delete = 3,
    }

    [Flags]
    public enum MobileSyncSupports
    {
        Reject = 0,
        Read = 1,
        Load = 1,
        Write = 2,
        All = Read | Write,
    }

    [Flags]
    public enum MobileSyncMethods
    {
        ItemBased = 1,
        ListBased = 2,
    }

    /// <summary>
    /// Where a resource is loaded from. The bits in LoadWayMask name the way; Unknown names none.
    /// </summary>
    [Flags]
    public enum MobileResLoadWay
    {
        Unknown = 0,
        DefaultOrRemote = 0x03,
        LoadWayMask = 0xFF,
    }

    /// <summary>
    /// The load ways a resource manager offers.
    /// </summary>
    [Flags]
    public enum MobileResLoadWays
    {
        Unknown = 0,
    }

    public enum PurposeOfPrepareSave
    {
        Sync = 0,
        Reinstall = 1,
        Maintenance = 2,
    }

    public enum MobileDataType
    {
        Unknown = 0,
    }
}
