/*
 * Gives a List<T> an asynchronous load. Load marks the list Loading and starts a task that runs
 * the subclass's OnLoad, and the task then records Completed or Error.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    abstract class ReadSyncList<T> : List<T>, IMobileReadSync
    {
        protected SyncState syncState;
        protected int syncVersion;

        protected abstract bool OnLoad(AsyncTask task, object userState);

        /// <summary>
        /// Returns the task without starting it and without setting Loading; the caller must Start
        /// it.
        /// </summary>
        internal AsyncTask GetLoadTask(SyncCompletedHandler complted, object userState)
        {
            return new AsyncTask(OnLoadWork, null, complted, userState);
        }

        private bool OnLoadWork(AsyncTask task, object userState)
        {
            bool result = this.OnLoad(task, userState);
            if (result)
            {
                this.syncState = SyncState.Completed;
            }
            else
            {
                this.syncState = SyncState.Error;
            }

            // Incremented after every load, failed or not, so readers can tell that a load ran.
            this.syncVersion++;
            return result;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            this.syncState = SyncState.Loading;

            AsyncTask task = GetLoadTask(callback, userState);

            task.Start();

            return task;
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public virtual MobileSyncSupports SyncSupports
        {
            // Reject and Read are the baseline. Subclasses add to it.
            get { return MobileSyncSupports.Reject | MobileSyncSupports.Read; }
        }
    }
}
