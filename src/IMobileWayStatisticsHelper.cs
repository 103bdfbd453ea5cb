using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device
{
    public static class IMobileWayStatisticsHelper
    {
        /// <summary>
        /// Same reuse rule as IMobileWayReadSyncHelper.Load, keyed on StatItem.IsDirtied instead of
        /// SyncState.
        /// </summary>
        public static IAsyncTask LoadStat(this IMobileWayStatistics This, SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            IAsyncTask task = This.GetLoadTask(completed, userState);
            if (task == null)
            {
                if (!This.StatItem.IsDirtied) // 已加载
                {
                    // WhenNeed skips the reload and completes through a dummy task.
                    if (loadKind == SyncLoadKind.WhenNeed)
                    {
                        DummyAsyncTask dummyTask = new DummyAsyncTask(true, completed, userState);
                        task = dummyTask;
                        dummyTask.Start();
                    }
                    else
                    {
                        task = This.LoadStat(loadWay, completed, userState);
                        task = This.AddLoader(task, completed, userState);
                    }
                }
                else // 未加载
                {
                    task = This.LoadStat(loadWay, completed, userState);
                    task = This.AddLoader(task, completed, userState);
                }
            }
            return task;
        }
    }
}
