namespace ZALRELIN.Device.Base {

    /// <summary>
    /// Base for read-only loading: subclasses supply OnLoad, and this class tracks sync state and a
    /// version counter.
    /// </summary>
    public abstract class BaseMobileReadSync : IMobileReadSync, IMobileReadSyncEx {
        protected SyncState syncState;

        protected int syncVersion;

        protected abstract bool OnLoad(AsyncTask task, object userState);

        /// <summary>
        /// Sets the final state from the load result and bumps the version on success or failure,
        /// so observers can tell a load has finished.
        /// </summary>
        private bool OnLoadWork(AsyncTask task, object userState) {
            bool success = OnLoad(task, userState);

            if (success) {
                this.syncState = SyncState.ServerSynced;
            } else {
                this.syncState = SyncState.FailedFlash;
            }

            syncVersion++;

            return success;
        }

        /// <summary>
        /// Marks the state as synchronizing before the task starts, so the state is already set
        /// when this call returns.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState) {
            this.syncState = SyncState.Synchronizing;

            return Load(ExpectTaskState.Start, SyncLoadKind.Normal, syncVersion, completed, userState);
        }

        /// <summary>
        /// Only ExpectTaskState.Start starts the task; otherwise the caller must start it. loadKind
        /// and currVersion are not consulted here.
        /// </summary>
        public IAsyncTask Load(ExpectTaskState taskState, SyncLoadKind loadKind, int currVersion, SyncCompletedHandler completed, object userState) {
            AsyncTask task = new AsyncTask(OnLoadWork, null, completed, userState);

            if (taskState == ExpectTaskState.Start) {
                task.Start();
            }

            return task;
        }

        public SyncState SyncState {
            get {
                return this.syncState;
            }

            set {
                this.syncState = value;
            }
        }

        public int SyncVersion {
            get {
                return this.syncVersion;
            }
        }

        public virtual MobileSyncSupports SyncSupports {
            get {
                return MobileSyncSupports.Load;
            }
        }
    }
}
