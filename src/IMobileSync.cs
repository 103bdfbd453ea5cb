using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device
{
    public static class IMobileBackupModeHelper
    {
        /// <summary>
        /// Forwards to BackupManager, which must be non-null.
        /// </summary>
        public static IAsyncTask GetBackupTask(this IMobileBackupMode This, bool commit, SyncCompletedHandler completed, object userState)
        {
            return This.BackupManager.GetBackupTask(commit, completed, userState);
        }

        public static bool EnterBackupMode(this IMobileBackupMode This)
        {
            return This.BackupManager.EnterBackupMode();
        }

        /// <summary>
        /// Unlike LeaveRestoreMode, waitdone has no default here and must be passed explicitly.
        /// </summary>
        public static bool LeaveBackupMode(this IMobileBackupMode This, bool waitdone)
        {
            return This.BackupManager.LeaveBackupMode(waitdone);
        }
    }

    public static class IMobileWayReadSyncHelper
    {
        /// <summary>
        /// A load task that is already running is reused, so callers join it instead of starting a
        /// second one.
        /// </summary>
        public static IAsyncTask Load(this IMobileWayReadSync This, SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            IAsyncTask task = This.GetLoadTask(completed, userState);
            if (task == null)
            {
                SyncState state = This.SyncState;
                // When the data is already loaded and WhenNeed is asked for, no reload happens. A
                // dummy task that has already started stands in so that completed still fires.
                if (state == SyncState.Loaded)
                {
                    if (loadKind == SyncLoadKind.WhenNeed)
                    {
                        DummyAsyncTask dummyTask = new DummyAsyncTask(true, completed, userState);
                        task = dummyTask;
                        dummyTask.Start();
                    }
                    else
                    {
                        task = This.Load(loadWay, completed, userState);
                        // The new task is registered so that later calls find it through
                        // GetLoadTask.
                        task = This.AddLoader(task, completed, userState);
                    }
                }
                else
                {
                    task = This.Load(loadWay, completed, userState);
                    task = This.AddLoader(task, completed, userState);
                }
            }
            return task;
        }
    }
}
