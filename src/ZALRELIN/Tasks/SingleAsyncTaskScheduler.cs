using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Runs the tasks added to it one at a time, in the order they are started, on one
    /// thread-pool thread at a time.
    /// </summary>
    public class SingleAsyncTaskScheduler
    {
        readonly Queue<AsyncTask> queue = new Queue<AsyncTask>();
        bool running;

        /// <summary>
        /// Ties the task to this scheduler: when it is started it waits for the tasks before it.
        /// </summary>
        public void Add(AsyncTask task)
        {
            task.Scheduler = this;
        }

        internal void Enqueue(AsyncTask task)
        {
            lock (this.queue)
            {
                this.queue.Enqueue(task);
                if (this.running)
                    return;
                this.running = true;
            }
            ThreadPool.QueueUserWorkItem(state => RunQueue());
        }

        void RunQueue()
        {
            while (true)
            {
                AsyncTask task;
                lock (this.queue)
                {
                    if (this.queue.Count == 0)
                    {
                        this.running = false;
                        return;
                    }
                    task = this.queue.Dequeue();
                }
                task.Execute();
            }
        }
    }
}
