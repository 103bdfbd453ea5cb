/*
 * Tracks nested entry into restore mode with a counter guarded by a lock. The first
 * EnterRestoreMode resets state and raises EnteredRestoreMode. Each GetRestoreTask decrements the
 * counter, and only the call that brings it to zero creates a task running RestoreWorker and
 * raises LeavedRestoreMode. LeaveRestoreMode requests that task with commit set and then either
 * waits for it or starts it.
 */
using System;
using System.Security.Cryptography;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    public abstract class BaseRestoreManager : IMobileRestoreManager
    {
        protected int enterCount = 0;

        readonly object syncObject = new object();

        protected abstract bool RestoreWorker(AsyncTask task, bool commit);

        public BaseRestoreManager()
        {
        }

        public void Dispose()
        {
            Reset();
        }

        public bool InRestoreMode { get { return this.enterCount > 0; } }

        public virtual void Reset()
        {
        }

        public bool EnterRestoreMode()
        {
            int count;
            lock (this.syncObject)
            {
                // Post-increment yields the count before this entry, so only the caller that found
                // zero resets and raises the event. Both of these run outside the lock.
                count = this.enterCount++;
            }

            if (count == 0)
            {
                Reset();
                OnEnteredRestoreMode(EventArgs.Empty);
            }

            return true;
        }

        public bool LeaveRestoreMode(bool waitdone)
        {
            bool ret = false;

            // Inner levels get no task and return false; only the final leave acts.
            IAsyncTask task = GetRestoreTask(true, null, null);
            if (task != null)
            {
                if (waitdone)
                {
                    ret = task.WaitDone();
                }
                else
                {
                    IAsyncTaskControl taskControl = task as IAsyncTaskControl;
                    if (taskControl != null)
                    {
                        ret = taskControl.Start();
                    }
                }
            }
            return ret;
        }

        public IAsyncTask GetRestoreTask(bool commit, SyncCompletedHandler completed, object userState)
        {
            int count;
            lock (this.syncObject)
            {
                // Example: after two enters, the first call leaves the counter at 1 and returns
                // null. The second call leaves 0, builds the task and raises the event.
                count = --this.enterCount;
            }

            IAsyncTask task = null;
            if (count == 0)
            {
                task = AsyncTask.NewTask<bool>("RestoreTask", RestoreWorker, commit, completed, userState);
                OnLeavedRestoreMode(EventArgs.Empty);
            }

            return task;
        }

        public event EventHandler EnteredRestoreMode;

        private void OnEnteredRestoreMode(EventArgs e)
        {
            EventHandler handler = EnteredRestoreMode;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler LeavedRestoreMode;

        private void OnLeavedRestoreMode(EventArgs e)
        {
            EventHandler handler = LeavedRestoreMode;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public object SyncRoot
        {
            get { return this.syncObject; }
        }
    }
}
