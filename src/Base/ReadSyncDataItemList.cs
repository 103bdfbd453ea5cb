using System;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Base for a device-backed item list that loads in the background and keeps two separate
	/// states: SyncState for the list contents and statItem.statState for the item count
	/// statistics.
	/// </summary>
	internal abstract class ReadSyncDataItemList<T, TI> : DataItemList<T, TI>, IMobileReadSync, IMobileWayReadSync, IMobileStatistics where T : IDataItem, TI
	{
		protected SyncState syncState;

		protected StatItem statItem = new StatItem();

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

		/// <summary>
		/// Read support only; the read-write subclass ORs in its own flag.
		/// </summary>
		public virtual MobileSyncSupports SyncSupports => MobileSyncSupports.Read;

		public StatItem StatItem => statItem;

		IStatItem IMobileStatistics.StatItem => statItem;

		public SyncState StatState => statItem.statState;

		public void Reset()
		{
			ListClear();
			syncState = SyncState.Unsync;
			IncVersion();
		}

		public void MarkDirty()
		{
			syncState = SyncState.Dirtied;
			statItem.statState = SyncState.Dirtied;
			IncVersion();
		}

		public void MarkStatDirtied()
		{
			statItem.statState = SyncState.Dirtied;
		}

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			syncState = SyncState.Busy;
			return GetLoadTask(completed, userState).Start(ExpectTaskState.Running);
		}

		public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
		{
			return GetLoadTask(loadWay, completed, userState).Start(ExpectTaskState.Running);
		}

		public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
		{
			return GetLoadTask(MobileResLoadWay.DefaultOrRemote, completed, userState);
		}

		public virtual AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
		{
			return AsyncTask.NewTask(string.Empty, new AsyncTaskFunc<MobileResLoadWay>(OnLoadWork), loadWay, completed, userState);
		}

		protected virtual bool OnLoad(AsyncTask task, object userState)
		{
			return false;
		}

		protected virtual bool OnWayLoad(AsyncTask task, MobileResLoadWay loadWay)
		{
			return OnLoad(task, loadWay);
		}

		private bool OnLoadWork(AsyncTask task, MobileResLoadWay loadWay)
		{
			syncState = SyncState.Busy;
			IncVersion();
			bool result = false;
			try
			{
				result = OnWayLoad(task, loadWay);
			}
			catch (Exception)
			{
				syncState = SyncState.Failed;
				throw;
			}
			if (result)
			{
				syncState = SyncState.Completed;
			}
			else
			{
				syncState = SyncState.Failed;
			}
			return result;
		}

		public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
		{
			if (SyncState == SyncState.Completed)
			{
				OnStatLoaded(this, new SyncCompletedEventArgs(null, SyncResult.Success, 0, string.Empty));
				// A count of zero or less, including the -1 "unknown" value, is replaced by the
				// list Count. Size is set to 0 because this list gives no byte total.
				if (statItem.Count <= 0)
				{
					statItem.Count = Count;
					statItem.Size = 0L;
				}
				statItem.statState = SyncState.Completed;
				statItem.IsDirtied = false;
				return new DummyAsyncTask(forSucceed: true, completed, userState);
			}
			statItem.statState = SyncState.Busy;
			// OnStatLoaded is combined ahead of the caller's handler, so the statistics are
			// already updated when the caller is notified.
			return GetLoadStatTask((SyncCompletedHandler)Delegate.Combine(new SyncCompletedHandler(OnStatLoaded), completed), userState).Start(ExpectTaskState.Running);
		}

		public virtual AsyncTask GetLoadStatTask(SyncCompletedHandler completed, object userState)
		{
			return AsyncTask.NewTask(string.Empty, new AsyncTaskFunc(OnLoadStatWork), completed, userState);
		}

		protected virtual bool OnLoadStatWork(AsyncTask task)
		{
			return OnLoadWork(task, MobileResLoadWay.DefaultOrRemote);
		}

		protected virtual void OnStatLoaded(object sender, SyncCompletedEventArgs e)
		{
			if (e.IsSuccessCompleted)
			{
				// The count is only taken from the list when the contents really loaded; otherwise
				// Count would not be meaningful.
				if (statItem.Count <= 0 && SyncState == SyncState.Completed)
				{
					statItem.Count = Count;
					statItem.Size = 0L;
				}
				statItem.statState = SyncState.Completed;
				statItem.IsDirtied = false;
			}
			else
			{
				statItem.statState = SyncState.Failed;
			}
		}
	}
}
