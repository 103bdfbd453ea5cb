using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;
using ZALRELIN.Tasks;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Dal.Backup;
using ZALRELIN.Message;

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
                if (This.StatItem.IsDirtied) // 未加载
                {
                    // WhenNeed skips the reload and completes through a dummy task. Note this
                    // happens only on the dirtied branch; a clean StatItem always reloads.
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
                else // 已加载
                {
                    task = This.LoadStat(loadWay, completed, userState);
                    task = This.AddLoader(task, completed, userState);
                }
            }
            return task;
        }
    }
}
