namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Base for a single device-backed object (not a list) that loads in the background and counts
	/// its completed loads in SyncVersion.
	/// </summary>
	internal abstract class ReadSync : IMobileReadSync
	{
		protected SyncState syncState;

		protected int syncVersion;

		public SyncState SyncState
		{
			get
			{
				return syncState;
			}
			set
			{
				syncState = value;
			}
		}

		public int SyncVersion => syncVersion;

		public virtual MobileSyncSupports SyncSupports => MobileSyncSupports.Read;

		protected abstract bool OnLoad(AsyncTask task, object userState);

		public AsyncTask GetLoadTask(SyncCompletedHandler complted, object userState)
		{
			return GetLoadTask(MobileResLoadWay.DefaultOrRemote, complted, userState);
		}

		public virtual AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler complted, object userState)
		{
			return AsyncTask.NewTask(string.Empty, new AsyncTaskFunc<MobileResLoadWay>(OnLoadWork), loadWay, complted, userState);
		}

		protected virtual bool OnLoad(AsyncTask task, MobileResLoadWay loadWay)
		{
			// The cast to object picks the abstract overload; without it this method would call
			// itself forever.
			return OnLoad(task, (object)loadWay);
		}

		private bool OnLoadWork(AsyncTask task, MobileResLoadWay loadWay)
		{
			bool succeeded = OnLoad(task, loadWay);
			if (succeeded)
			{
				syncState = SyncState.Completed;
			}
			else
			{
				syncState = SyncState.Failed;
			}
			// The version goes up after every load, whether it succeeded or failed.
			syncVersion++;
			return succeeded;
		}

		public bool SyncLoad(AsyncTask parentTask)
		{
			AsyncTask loadTask = GetLoadTask(null, null);
			if (parentTask != null)
			{
				return parentTask.ExecuteTask(loadTask);
			}
			return loadTask.Run();
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			// Marked Busy before starting so callers see it immediately; SyncLoad does not set
			// this.
			syncState = SyncState.Busy;
			AsyncTask loadTask = GetLoadTask(callback, userState);
			loadTask.Start();
			return loadTask;
		}
	}
}
