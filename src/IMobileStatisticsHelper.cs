namespace ZALRELIN.Device
{
    using System.Collections.Generic;

	/// <summary>
	/// Helper class for IMobileStatistics
	/// </summary>
	/// <seealso cref="ZALRELIN.Device.IMobileStatistics"/>
	public static class IMobileStatisticsHelper
	{
        //synchronize accessing loaders object
        static readonly object syncRoot = new object();
        /// <summary>
        /// Maps each statistics object to its in-flight loader. An entry is removed when its load
        /// completes, so the next call starts a new load.
        /// </summary>
        static Dictionary<IMobileStatistics, SyncLoader> loaders = new Dictionary<IMobileStatistics, SyncLoader>();

        /// <summary>
        /// Shares one LoadStat task among concurrent callers. The first caller starts it; later
        /// callers are queued in handlers and called back when it completes.
        /// </summary>
        class SyncLoader
        {
            class Handler
            {
                public SyncCompletedHandler handler;
                public object userState;

                public Handler(SyncCompletedHandler handler, object userState)
                {
                    this.handler = handler;
                    this.userState = userState;
                }
            }

            IMobileStatistics readSync;
            IAsyncTask loadTask;
            List<Handler> handlers;

            public SyncLoader(IMobileStatistics readSync)
            {
                this.readSync = readSync;
            }

            /// <summary>
            /// Adopts a task that is already running by hooking OnLoaded to its Completed event.
            /// The loader is registered first, so a task that has already ended removes it again.
            /// </summary>
            public SyncLoader(IMobileStatistics readSync, IAsyncTask loadTask) {
                this.readSync = readSync;
                this.loadTask = loadTask;
                lock (syncRoot) {
                    loaders[readSync] = this;
                }
                if (loadTask != null)
                    loadTask.Completed += this.OnLoaded;
            }

            public IAsyncTask Load(SyncCompletedHandler completed, object userState)
            {
                // The starting caller's callback is combined after OnLoaded, so queued handlers
                // run before it.
                if (this.loadTask == null)
                    this.loadTask = this.readSync.LoadStat(this.OnLoaded + completed, userState);

                return this.loadTask;
            }

            public void AddEventHandler(SyncCompletedHandler handler, object userState)
            {
                if (handler != null)
                {
                    lock (syncRoot)
                    {
                        if (this.handlers == null)
                            this.handlers = new List<Handler>();
                        this.handlers.Add(new Handler(handler, userState));
                    }
                }
            }

            /// <summary>
            /// The loader is removed before anyone is notified, so a LoadStat call made from a
            /// callback starts a fresh load. The handler list is read under the lock but invoked
            /// outside it.
            /// </summary>
            private void OnLoaded(object sender, SyncCompletedEventArgs e) {
                List<Handler> hs;
                lock (syncRoot) {
                    RemoveLoader(this.readSync);
                    hs = this.handlers;
                }

                if (hs != null) {
                    foreach (Handler h in hs) {
                        if (h != null && h.handler != null) {
                            h.handler(sender, e);
                        }
                    }
                }
            }

            public IAsyncTask LoadTask
            {
                get { return this.loadTask; }
            }
        }

		/// <summary>
		///Loads the device statistics of generic album table data with thread-synchronization using the async mode 
		/// </summary>
		/// <param name="This"></param>
		/// <returns></returns>
		public static IAsyncTask LoadStat(this IMobileStatistics This) {
            // Passes Always, so the clean-item shortcut is never taken; a load already running is
            // still joined.
            return LoadStat(This, SyncLoadKind.Always, null, null);
		}

		/// <summary>
		///Loads the device statistics of generic album table data with thread-synchronization using the async mode 
		/// </summary>
		/// <param name="This"></param>
		/// <param name="loadKind"></param>
		/// <returns></returns>
		public static IAsyncTask LoadStat(this IMobileStatistics This, SyncLoadKind loadKind) {
            return LoadStat(This, loadKind, null, null);
		}

		/// <summary>
		///Loads the device statistics of generic album table data with thread-synchronization using the async mode 
		/// </summary>
		/// <param name="This"></param>
		/// <param name="loadKind">Specify how to load data, load from cache or be from mobile device always.</param>
		/// <param name="completed">Which callback need be invoked by library with all parameters necessary to complete an async work </param>
		/// <param name="userState">User state which corresponds to current async work</param>
		/// <returns></returns>
		public static IAsyncTask LoadStat(this IMobileStatistics This, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState) {
            // Joins a load already in flight if there is one. Otherwise, CheckMark with a clean
            // stat item gives a DummyAsyncTask without loading, and any other case starts a new
            // load. A null This returns null.
            IAsyncTask task = null;
            if (This != null) {
                lock (syncRoot) {
                    task = GetLoadTask(This, completed, userState);
                    if (task == null) {
                        if (!This.StatItem.IsDirtied && loadKind == SyncLoadKind.CheckMark)
                            task = new DummyAsyncTask(true, completed, userState);
                        else
                            task = AddLoader(This, completed, userState);
                    }
                }
            }
            return task;
		}

        /// <summary>
        /// Replaces any existing loader entry for the same object.
        /// </summary>
        private static IAsyncTask AddLoader(IMobileStatistics This, SyncCompletedHandler completed, object userState) {
            SyncLoader loader = new SyncLoader(This);
            lock (syncRoot) {
                loaders[This] = loader;
            }

            return loader.Load(completed, userState);
        }

        internal static IAsyncTask AddLoader(this IMobileStatistics This, IAsyncTask loadTask, SyncCompletedHandler completed, object userState) {
            SyncLoader loader = new SyncLoader(This, loadTask);

            return loader.Load(completed, userState);
        }

        /// <summary>
        /// Registers the callback on the running loader and returns its task, or returns null when
        /// nothing is loading.
        /// </summary>
        internal static IAsyncTask GetLoadTask(this IMobileStatistics This, SyncCompletedHandler completed, object userState) {
            lock (syncRoot) {
                SyncLoader loader;
                if (loaders.TryGetValue(This, out loader)) {
                    loader.AddEventHandler(completed, userState);
                    return loader.LoadTask;
                }
            }
            return null;
        }

        private static void RemoveLoader(IMobileStatistics This) {
            lock (syncRoot) {
                loaders.Remove(This);
            }
        }
	}
}
