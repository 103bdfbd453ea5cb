using System;

namespace ZALRELIN.Device.Base {

    /// <summary>
    /// Reference-counted backup mode: nested enter calls share one session, and only the last leave
    /// produces the real backup task.
    /// </summary>
    public abstract class BaseBackupManager : IMobileBackupManager {
        protected int enterCount;
        private AsyncTask waitTask;
        protected abstract IAsyncTask GetBackupTask(SyncCompletedHandler completed, object userState);

        public event EventHandler EnteredBackupMode;

        public event EventHandler LeavedBackupMode;

        public BaseBackupManager() {
        }

        public void Dispose() {
            Reset();
        }

        public void Reset() {
        }

        public void BeginUpdate() {
            EnterBackupMode();
        }

        public void EndUpdate() {
            LeaveBackupMode(false);
        }

        public bool InBackupMode {
            get {
                return this.enterCount > 0;
            }
        }

        protected readonly object syncObject = new object();

        /// <summary>
        /// Only the first enter (count going from 0 to 1) resets state and raises
        /// EnteredBackupMode; nested calls just increase the count.
        /// </summary>
        public bool EnterBackupMode() {
            int incount;

            lock (this.syncObject) {
                incount = this.enterCount++;
            }

            if (incount == 0) {
                Reset();
                OnEnteredBackupMode(EventArgs.Empty);
            }

            return true;
        }

        /// <summary>
        /// With waitdone set the caller blocks until the task finishes; otherwise the task is
        /// started and the call returns at once.
        /// </summary>
        public bool LeaveBackupMode(bool waitdone) {
            bool leaved = false;
            IAsyncTask task = GetBackupTask(true, null, null);

            if (task != null) {
                if (waitdone) {
                    leaved = task.WaitDone();
                } else {
                    IAsyncTaskControl taskControl = task as IAsyncTaskControl;

                    if (taskControl != null) {
                        leaved = taskControl.Start();
                    }
                }
            }

            return leaved;
        }

        /// <summary>
        /// Decrements the nesting count. At zero it builds the real task (commit) or a dummy one
        /// and raises LeavedBackupMode; at any deeper level it returns one shared wait task, which
        /// runs disabled until the outer session completes.
        /// </summary>
        public IAsyncTask GetBackupTask(bool commit, SyncCompletedHandler completed, object userState) {
            IAsyncTask task = null;

            lock (this.syncObject) {
                if (--enterCount == 0) {
                    if (commit) {
                        // Both completion paths go through OnCompleted first so callers waiting on
                        // inner leaves are released before the caller's own handler runs.
                        task = GetBackupTask((sender, e) => {
                            OnCompleted(sender, e);

                            if (completed != null) {
                                completed(sender, e);
                            }
                        }, userState);
                    } else {
                        task = new DummyAsyncTask(true, (sender, e) => {
                            OnCompleted(sender, e);

                            if (completed != null) {
                                completed(sender, e);
                            }
                        }, userState);
                    }

                    OnLeavedBackupMode(EventArgs.Empty);
                } else {
                    // Created once per session and reused, so every inner leave gets the same task
                    // to wait on.
                    if (this.waitTask == null) {
                        this.waitTask = new AsyncTask(completed, userState);
                        this.waitTask.AutoStart = false;
                        this.waitTask.DisabledRun = true;
                    }

                    task = waitTask;
                }
            }

            return task;
        }

        /// <summary>
        /// Detaches the shared wait task under the lock so it completes only once, then enables it
        /// and fires its completion with the outer result.
        /// </summary>
        private void OnCompleted(object sender, SyncCompletedEventArgs e) {
            AsyncTask task;

            lock (this.syncObject) {
                task = this.waitTask;
                this.waitTask = null;
            }

            if (task != null) {
                if (task != null) {
                    task.DisabledRun = false;
                }

                task.FireCompleted(e);
            }
        }

        protected void OnEnteredBackupMode(EventArgs e) {
            EventHandler events = this.EnteredBackupMode;

            if (events != null) {
                events(this, e);
            }
        }

        protected void OnLeavedBackupMode(EventArgs e) {
            EventHandler events = this.LeavedBackupMode;

            if (events != null) {
                events(this, e);
            }
        }
    }

}
