/*
 * Adds asynchronous saving to the read-sync list. Save builds a task around the subclass's OnSave
 * and starts it, and the list reports Write support plus item-based and list-based sync methods.
 */
namespace ZALRELIN.Device.Base
{
    abstract class ReadWriteSyncList<T> : ReadSyncList<T>, IMobileWriteSync where T : class
    {
        protected abstract bool OnSave(AsyncTask task, object userState);

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            AsyncTask task = GetSaveTask(allCompleted, itemCompleted, userState);

            task.Start();

            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            // Same as the three-argument overload, with no per-item handler.
            return Save(callback, null, userState);
        }

        internal AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // Returns an unstarted task; Save is the path that starts it.
            return new AsyncTask(SaveWork, itemCompleted, allCompleted, userState);
        }

        private bool SaveWork(AsyncTask task, object userState)
        {
            bool result = OnSave(task, userState);

            // true gives Completed, while false gives Cancel when the task was cancelled and Error
            // otherwise.
            SyncResult syncResult = result ? SyncResult.Completed : task.IsCancelled ? SyncResult.Cancel : SyncResult.Error;

            SyncItemCompletedHandler itemCompleted = userState as SyncItemCompletedHandler;
            if (itemCompleted != null)
            {
                foreach (T item in this)
                {
                    SyncItemCompletedEventArgs itemArgs = new SyncItemCompletedEventArgs(userState,
                            item, syncResult, task.ErrorCode, task.ErrorText, SyncItemAction.None);

                    itemCompleted(task, itemArgs);
                }
            }

            return result;
        }

        public override MobileSyncSupports SyncSupports
        {
            get { return base.SyncSupports | MobileSyncSupports.Write; }
        }

        public virtual MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.ItemBased | MobileSyncMethods.ListBased; }
        }
    }
}
