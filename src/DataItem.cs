using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Tracks one record through three slots: oldRecord is the accepted copy, newRecord the current
	/// one and tempRecord a pending edit. The item's state is derived only from which of old and
	/// new are null and whether they are the same reference.
	/// </summary>
	public abstract class DataItem<T>: IDataItem, IRecoveryDataItem
		where T: class, ICloneable, new()
	{
		protected IDataItemListInternal ownerList;

		private T oldRecord;
		private T newRecord;
		private T tempRecord;

		public DataItem()
		{
			// A fresh item has only a current record and no original, so once attached it reports
			// Added.
			this.newRecord = new T();
		}

		public DataItem(T record)
		{
		    if (record == null)
		    {
		        // A null argument is replaced so the item still starts with a current record, as
		        // the parameterless constructor does.
		        record = new T();
		    }

			this.newRecord = record;
		}

		public void Attach(IDataItemListInternal owner)
		{
			this.ownerList = owner;
		}

		public void Detach()
		{
			// Keeps the last visible record in tempRecord so Record can still return data after
			// both state slots are cleared.
			if(this.tempRecord == null)
			{
				this.tempRecord = this.Record;
			}

			this.oldRecord = default(T);
			this.newRecord = default(T);

			this.ownerList = null;
		}

		public void BeginEdit()
		{
			// An Added item has no accepted copy to protect, so it is edited in place without
			// cloning.
			if(this.tempRecord == null && this.ItemState != DataItemState.Added)
			{
				tempRecord = this.CopyRecord(this.newRecord);
			}
		}

		public void EndEdit()
		{
			// Commits only while an edit is pending. Once committed, newRecord holds a clone that
			// differs from oldRecord by reference, so the item reads as Modified.
			if(this.newRecord != null && this.tempRecord != null)
			{
				if(this.ownerList != null)
				{
					// Notifications run in a fixed order: item hook, then list, then swap, then
					// list, then item hook. Listeners see the old state while changing and the new
					// state when changed.
					this.OnItemChanging(DataItemAction.Change);
					this.ownerList.RaiseItemChanging(this, DataItemAction.Change);

					this.newRecord = tempRecord;
					this.tempRecord = default(T);

					this.ownerList.RaiseItemChanged(this, DataItemAction.Change);
					this.OnItemChanged(DataItemAction.Change);
				}
				else
				{
					this.OnItemChanging(DataItemAction.Change);
					this.newRecord = tempRecord;
					this.tempRecord = default(T);
					this.OnItemChanged(DataItemAction.Change);
				}
			}
		}

		public void CancelEdit()
		{
			this.tempRecord = default(T);
		}

		public virtual void AcceptChanges()
		{
			this.EndEdit();

			// Both slots are compared by reference, so an Unchanged item raises no events here.
			if(this.newRecord != this.oldRecord)
			{
				if(this.ownerList != null)
				{
					DataItemState srcState = this.ItemState;
					this.OnItemChanging(DataItemAction.AcceptChanges);
					this.ownerList.RaiseItemChanging(this, DataItemAction.AcceptChanges);

					// A deleted item has no current record, so the last data is kept in tempRecord
					// and Record still returns it after the commit.
					if(srcState == DataItemState.Deleted)
					{
						this.tempRecord = this.newRecord ?? this.oldRecord;
					}

					// Makes old and new the same reference, so the state becomes Unchanged, or
					// Detached for a deleted item once both slots are null.
					this.oldRecord = this.newRecord;

					this.ownerList.RaiseItemChanged(this, DataItemAction.AcceptChanges);
					this.OnItemChanged(DataItemAction.AcceptChanges);
					// The commit events receive the state from before acceptance, because
					// ItemState has already changed by this point.
					this.ownerList.RaiseItemCommiting(this, srcState);

					// The item is removed from the list only after the commit-changed handlers
					// have run, which lets them still see it in the list.
					if(srcState == DataItemState.Deleted)
					{
						this.newRecord = default(T);
						this.ownerList.ListRemove(this);
					}

					this.ownerList.RaiseItemCommited(this, srcState);
				}
				else
				{
					DataItemState srcState = this.ItemState;
					this.OnItemChanging(DataItemAction.AcceptChanges);

					if(srcState == DataItemState.Deleted)
					{
						this.tempRecord = this.newRecord ?? this.oldRecord;
					}

					this.oldRecord = this.newRecord;

					this.OnItemChanged(DataItemAction.AcceptChanges);

					if(srcState == DataItemState.Deleted)
					{
						this.newRecord = default(T);
					}
				}
			}
		}

		private T CopyRecord(T srcRecord)
		{
			return srcRecord == null ? default(T) : (T)srcRecord.Clone();
		}

		public void RejectChanges()
		{
			this.CancelEdit();

			if(this.newRecord != this.oldRecord)
			{
				if(this.ownerList != null)
				{
					DataItemState srcState = this.ItemState;
					this.OnItemChanging(DataItemAction.RejectChanges);
					this.ownerList.RaiseItemChanging(this, DataItemAction.RejectChanges);

					// With no original, as for an Added item, newRecord is left as it is here and
					// is cleared further down.
					if(oldRecord != null)
					{
						this.newRecord = this.oldRecord;
					}

					this.ownerList.RaiseItemChanged(this, DataItemAction.RejectChanges);
					this.OnItemChanged(DataItemAction.RejectChanges);

					// Rejecting an Added item discards it: the record is cleared and the item
					// leaves the list.
					if(srcState == DataItemState.Added)
					{
						this.newRecord = default(T);
						this.ownerList.ListRemove(this);
					}
				}
				else
				{
					DataItemState srcState = this.ItemState;
					this.OnItemChanging(DataItemAction.RejectChanges);

					if(this.oldRecord != null)
					{
						this.newRecord = this.oldRecord;
					}

					this.OnItemChanged(DataItemAction.RejectChanges);

					if(srcState == DataItemState.Added)
					{
						this.newRecord = default(T);
					}
				}
			}
		}

		public void Delete()
		{
			if(this.newRecord != null)
			{
				if(this.ownerList != null)
				{
					DataItemState srcState = this.ItemState;
					this.OnItemChanging(DataItemAction.Delete);
					this.ownerList.RaiseItemChanging(this, DataItemAction.Delete);

					// Clearing the current record makes the state Deleted while the original data
					// stays reachable; an item without an original keeps its current one there.
					this.oldRecord = this.oldRecord ?? this.newRecord;
					this.newRecord = default(T);

					this.ownerList.RaiseItemChanged(this, DataItemAction.Delete);
					this.OnItemChanged(DataItemAction.Delete);

					// Deleting an item that was never accepted drops it completely. Its data stays
					// in tempRecord only so Record can still return it.
					if(srcState == DataItemState.Added)
					{
						this.tempRecord = this.oldRecord;
						this.oldRecord = default(T);
						this.ownerList.ListRemove(this);
					}
				}
				else
				{
					DataItemState srcState = this.ItemState;
					this.OnItemChanging(DataItemAction.Delete);
					this.oldRecord = this.oldRecord ?? this.newRecord;
					this.newRecord = default(T);
					this.OnItemChanged(DataItemAction.Delete);

					if(srcState == DataItemState.Added)
					{
						this.tempRecord = this.oldRecord;
						this.oldRecord = default(T);
					}
				}
			}
		}

		public void Recover()
		{
			// Only items whose record is marked as not existing can be recovered.
			if(this.RecoveryState == RecoveryDataItemState.Exist)
			{
				throw new InvalidOperationException("Cannot recover exists data.");
			}

			this.SetAdded();
		}

		public void SetAdded()
		{
			if(this.ItemState != DataItemState.Unchanged)
			{
				throw new InvalidOperationException("SetAddedAndModifiedCalledOnnonUnchanged");
			}

            this.OnItemChanging(DataItemAction.SetAdded);
            if (ownerList != null)
            {
                this.ownerList.RaiseItemChanging(this, DataItemAction.SetAdded);
            }

			// Clearing the original makes the item read as Added, because the current record
			// remains.
			this.oldRecord = default(T);

            if (ownerList != null)
            {
                this.ownerList.RaiseItemChanged(this, DataItemAction.SetAdded);
            }
            this.OnItemChanged(DataItemAction.SetAdded);
		}

		public void SetModified()
		{
			DataItemState state = this.ItemState;

			// Marking an Added item as modified does nothing, since it already counts as changed.
			if(state != DataItemState.Added)
			{
				if(state != DataItemState.Unchanged)
				{
					throw new InvalidOperationException("SetAddedAndModifiedCalledOnnonUnchanged");
				}

                this.OnItemChanging(DataItemAction.Change);
			    if (ownerList != null)
			    {
                    this.ownerList.RaiseItemChanging(this, DataItemAction.Change);
			    }

				// A clone gives newRecord a different reference from oldRecord, which is what
				// makes the state Modified.
				this.newRecord = this.CopyRecord(this.oldRecord);

			    if (ownerList != null)
			    {
                    this.ownerList.RaiseItemChanged(this, DataItemAction.Change);
			    }
                this.OnItemChanged(DataItemAction.Change);
			}
		}

		protected virtual void OnItemChanging(DataItemAction action)
		{
		}

		protected virtual void OnItemChanged(DataItemAction action)
		{
		}

	    public bool Modified
	    {
            // Relies on DataItemState being a flags enum, so a single mask test covers all three
            // changed states.
            get { return (ItemState & (DataItemState.Added | DataItemState.Modified | DataItemState.Deleted)) != 0; }
	    }

		public virtual T Record
		{
			// Returns the first non-null of pending edit, current and original. If all are null it
			// creates an empty record and caches it in tempRecord.
			get 
			{
				if(this.tempRecord != null)
					return this.tempRecord;
				else if(this.newRecord != null)
					return this.newRecord;
				else if(this.oldRecord != null)
					return this.oldRecord;
				else
				{
					// The record is cached in tempRecord so repeated reads return the same
					// instance.
					return this.tempRecord = new T();
				}
			}
			set
			{
				// Any pending edit is replaced too, so the value just set is what Record returns.
				if(this.tempRecord != null)
				{
					this.tempRecord = value;
				}

				this.newRecord = value;
			}
		}

		object IDataItem.Record
		{
			get { return this.Record; }
		}

	    object IDataItem.OriginalRecord
	    {
            get { return this.OriginalRecord; }
	    }

	    public T OriginalRecord
		{
			get
			{
				if(this.oldRecord == null)
				{
					throw new InvalidOperationException("NoOriginalData");
				}

				return this.oldRecord;
			}
		}

		public T CurrentRecord
		{
			get
			{
				if(this.newRecord == null)
				{
					throw new InvalidOperationException("NoCurrentData");
				}

				return this.newRecord;
			}
		}

		public DataItemState ItemState
		{
			get
			{
				if(this.ownerList == null)
				{
					return DataItemState.Detached;
				}

				// Two nulls mean there is no data at all, which is reported as Detached even while
				// the item is still in a list.
				if(oldRecord == newRecord)
				{
					if(oldRecord == null)
					{
						return DataItemState.Detached;
					}
					
					return DataItemState.Unchanged;
				}

				if(oldRecord == null)
				{
					return DataItemState.Added;
				}
				else if(newRecord == null)
				{
					return DataItemState.Deleted;
				}

				return DataItemState.Modified;
			}
		}

		public bool ItemExists
		{
			get
			{
				var state = this.ItemState;
					
				return state == DataItemState.Added || state == DataItemState.Modified || state == DataItemState.Unchanged;
			}
		}

	    public bool HasChange
	    {
            get { return oldRecord != newRecord; }
	    }

	    public RecoveryDataItemState RecoveryState
	    {
            get
            {
                // Records that do not derive from DataRecord carry no recovery flag and always
                // count as existing.
                var rec = this.Record as DataRecord;
                return rec != null ? rec.RecoveryState : RecoveryDataItemState.Exist;
            }
            set
            {
                var rec = this.Record as DataRecord;
                if (rec != null)
                {
                    rec.RecoveryState = value;
                }
            }
	    }
	}
}
