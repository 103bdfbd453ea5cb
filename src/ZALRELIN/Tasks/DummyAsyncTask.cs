namespace ZALRELIN.Device
{
    /// <summary>
    /// A task with nothing to do that ends with the result it was made with, so that a caller's
    /// completed handler still fires where no work is needed. Start ends it on the calling
    /// thread; WaitDone starts it when it was not started.
    /// </summary>
    public class DummyAsyncTask : AsyncTask, IAsyncTaskControl
    {
        public DummyAsyncTask(bool forSucceed, SyncCompletedHandler completed, object userState)
            : base((task, us) => forSucceed, null, completed, userState)
        {
        }

        public new bool Start()
        {
            return Start(true);
        }
    }
}
