namespace ZALRELIN.Device
{
    /// <summary>
    /// A piece of work that runs in the background and reports its end through Completed.
    /// </summary>
    public interface IAsyncTask
    {
        /// <summary>
        /// Raised once when the task ends; a handler added after the end is called at once.
        /// </summary>
        event SyncCompletedHandler Completed;

        /// <summary>
        /// Waits for the end (starting a task not yet started when it starts by itself) and
        /// tells whether it succeeded.
        /// </summary>
        bool WaitDone();

        /// <summary>
        /// As WaitDone(), but gives false when the task has not ended within the time.
        /// </summary>
        bool WaitDone(int millisecondsTimeout);

        /// <summary>
        /// Asks the work to stop; the work sees IsCancelled and ends with Cancel.
        /// </summary>
        void Cancel();
    }

    public interface IAsyncTaskControl
    {
        /// <summary>
        /// Starts the task; false when it was started before or may not run.
        /// </summary>
        bool Start();
    }

    /// <summary>
    /// How far Start(ExpectTaskState) takes a task before returning: Start queues it, Running
    /// returns once its work has begun, Sync runs it to its end on the calling thread.
    /// </summary>
    public enum ExpectTaskState
    {
        Start = 0,
        Running = 1,
        Sync = 2,
    }

    public delegate bool AsyncTaskWorkCallback(AsyncTask task, object userState);

    public delegate bool AsyncTaskFunc(AsyncTask task);

    public delegate bool AsyncTaskFunc<T>(AsyncTask task, T arg);

    public delegate bool AsyncTaskFunc<T1, T2>(AsyncTask task, T1 arg1, T2 arg2);
}
