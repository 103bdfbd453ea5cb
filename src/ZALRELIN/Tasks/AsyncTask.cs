using System;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Runs its work callback on a thread-pool thread (or on the calling thread for Run), then
    /// raises the completed handler with a SyncCompletedEventArgs: Success when the work returned
    /// true, Cancel when it returned false after Cancel, else Fail. An exception thrown by the
    /// work is a failure whose error text is the exception's message.
    /// </summary>
    public class AsyncTask : IAsyncTask, IAsyncTaskControl
    {
        const int StateCreated = 0;
        const int StateStarted = 1;
        const int StateRunning = 2;
        const int StateDone = 3;

        /// <summary>The task whose work runs on this thread, for RunningIsCancelled.</summary>
        [ThreadStatic]
        static AsyncTask running;

        readonly object syncRoot = new object();
        readonly ManualResetEvent runningEvent = new ManualResetEvent(false);
        readonly ManualResetEvent doneEvent = new ManualResetEvent(false);
        readonly AsyncTaskWorkCallback workCallback;
        readonly object workUserState;
        readonly object userState;
        SyncCompletedHandler completed;
        SyncCompletedEventArgs completedArgs;
        int state = StateCreated;
        volatile bool cancelled;
        AsyncTask parent;
        bool autoStart = true;
        bool disabledRun;
        object syncObject;
        int errorCode;
        string errorText = string.Empty;
        internal SingleAsyncTaskScheduler Scheduler;

        public AsyncTask(AsyncTaskWorkCallback workCallback, object workUserState, SyncCompletedHandler completed, object userState)
        {
            this.workCallback = workCallback;
            this.workUserState = workUserState;
            this.completed = completed;
            this.userState = userState;
        }

        /// <summary>
        /// A task with no work: it succeeds when run, or ends when FireCompleted is called.
        /// </summary>
        public AsyncTask(SyncCompletedHandler completed, object userState)
            : this(null, null, completed, userState)
        {
        }

        public static AsyncTask NewTask(string name, AsyncTaskFunc work, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask((task, us) => work(task), null, completed, userState);
        }

        public static AsyncTask NewTask<T>(string name, AsyncTaskFunc<T> work, T arg, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask((task, us) => work(task, arg), null, completed, userState);
        }

        public static AsyncTask NewTask<T1, T2>(string name, AsyncTaskFunc<T1, T2> work, T1 arg1, T2 arg2, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask((task, us) => work(task, arg1, arg2), null, completed, userState);
        }

        /// <summary>
        /// True when the task whose work runs on the calling thread was cancelled.
        /// </summary>
        public static bool RunningIsCancelled
        {
            get
            {
                AsyncTask task = running;
                return task != null && task.IsCancelled;
            }
        }

        public event SyncCompletedHandler Completed
        {
            add
            {
                SyncCompletedEventArgs done;
                lock (this.syncRoot)
                {
                    done = this.completedArgs;
                    if (done == null)
                        this.completed += value;
                }
                if (done != null && value != null)
                    value(this, done);
            }
            remove
            {
                lock (this.syncRoot)
                {
                    this.completed -= value;
                }
            }
        }

        /// <summary>A task not yet started is started by WaitDone. On by default.</summary>
        public bool AutoStart
        {
            get { return this.autoStart; }
            set { this.autoStart = value; }
        }

        /// <summary>
        /// While set, Start does not run the task: it ends only through FireCompleted.
        /// </summary>
        public bool DisabledRun
        {
            get { return this.disabledRun; }
            set { this.disabledRun = value; }
        }

        /// <summary>The object the task works on.</summary>
        public object SyncObject
        {
            get { return this.syncObject; }
            set { this.syncObject = value; }
        }

        public bool IsCancelled
        {
            get { return this.cancelled || (this.parent != null && this.parent.IsCancelled); }
        }

        /// <summary>Set by the work to tell why it failed; reported on completion.</summary>
        public int ErrorCode
        {
            get { return this.errorCode; }
            set { this.errorCode = value; }
        }

        public string ErrorText
        {
            get { return this.errorText; }
            set { this.errorText = value; }
        }

        public void Cancel()
        {
            this.cancelled = true;
        }

        /// <summary>
        /// Queues the task on the thread pool (or on its scheduler).
        /// </summary>
        public bool Start()
        {
            if (this.disabledRun || !TryBegin())
                return false;
            if (this.Scheduler != null)
                this.Scheduler.Enqueue(this);
            else
                ThreadPool.QueueUserWorkItem(state => Execute());
            return true;
        }

        /// <summary>
        /// Runs the task on the calling thread when sync is set, else starts it in the background.
        /// </summary>
        public bool Start(bool sync)
        {
            if (!sync)
                return Start();
            if (this.disabledRun || !TryBegin())
                return false;
            Execute();
            return true;
        }

        /// <summary>
        /// Starts the task and returns once it reached the state asked for.
        /// </summary>
        public AsyncTask Start(ExpectTaskState taskState)
        {
            switch (taskState)
            {
                case ExpectTaskState.Sync:
                    Run();
                    break;
                case ExpectTaskState.Running:
                    if (Start())
                        WaitHandle.WaitAny(new WaitHandle[] { this.runningEvent, this.doneEvent });
                    break;
                default:
                    Start();
                    break;
            }
            return this;
        }

        /// <summary>
        /// Runs the task to its end on the calling thread and tells whether it succeeded. A task
        /// already started is waited for.
        /// </summary>
        public bool Run()
        {
            if (!this.disabledRun && TryBegin())
                Execute();
            return WaitDone();
        }

        /// <summary>
        /// Runs a child task on this task's thread as part of this one: cancelling this task
        /// cancels the child, and the child's error becomes this task's error.
        /// </summary>
        public bool ExecuteTask(AsyncTask task)
        {
            task.parent = this;
            bool result = task.Run();
            if (!result)
            {
                this.errorCode = task.ErrorCode;
                this.errorText = task.ErrorText;
            }
            return result;
        }

        public bool WaitDone()
        {
            return WaitDone(Timeout.Infinite);
        }

        public bool WaitDone(int millisecondsTimeout)
        {
            if (this.autoStart && this.state == StateCreated)
                Start();
            if (!this.doneEvent.WaitOne(millisecondsTimeout))
                return false;
            return this.completedArgs.IsSuccessCompleted;
        }

        /// <summary>
        /// Ends the task with the given result without running its work, and raises completion.
        /// </summary>
        public void FireCompleted(SyncCompletedEventArgs e)
        {
            lock (this.syncRoot)
            {
                if (this.state == StateDone)
                    return;
                this.state = StateDone;
            }
            Complete(e);
        }

        /// <summary>
        /// Raises the completed handler and the Completed event.
        /// </summary>
        protected virtual void OnCompleted(SyncCompletedEventArgs e)
        {
            SyncCompletedHandler handler;
            lock (this.syncRoot)
            {
                handler = this.completed;
                this.completed = null;
            }
            if (handler != null)
                handler(this, e);
        }

        bool TryBegin()
        {
            lock (this.syncRoot)
            {
                if (this.state != StateCreated)
                    return false;
                this.state = StateStarted;
                return true;
            }
        }

        internal void Execute()
        {
            lock (this.syncRoot)
            {
                if (this.state != StateStarted)
                    return;
                this.state = StateRunning;
            }
            this.runningEvent.Set();

            AsyncTask outer = running;
            running = this;
            bool succeed;
            try
            {
                succeed = this.workCallback == null || this.workCallback(this, this.workUserState);
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
                succeed = false;
                if (this.errorCode == 0)
                    this.errorCode = -1;
                this.errorText = ex.Message;
            }
            finally
            {
                running = outer;
            }

            SyncResult result = succeed ? SyncResult.Success : (IsCancelled ? SyncResult.Cancel : SyncResult.Fail);
            lock (this.syncRoot)
            {
                if (this.state == StateDone)
                    return;
                this.state = StateDone;
            }
            Complete(new SyncCompletedEventArgs(this.userState, result, this.errorCode, this.errorText));
        }

        /// <summary>
        /// The result is recorded before the handlers run, so a handler added from now on is
        /// called at once instead of being lost; waiters are released after the handlers.
        /// </summary>
        void Complete(SyncCompletedEventArgs e)
        {
            lock (this.syncRoot)
            {
                this.completedArgs = e;
            }
            try
            {
                OnCompleted(e);
            }
            catch (Exception ex)
            {
                Loger.Error(ex);
            }
            finally
            {
                this.doneEvent.Set();
            }
        }
    }
}
