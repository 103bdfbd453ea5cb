using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Common;
using System.Reflection;

namespace ZALRELIN.Device
{
    [Obfuscation]
    public class DataItemList<T, TI>
        : DataItemListInternal, IDataItemList
        , IList<TI>
        where T : IDataItem, TI
    {
        protected List<T> list; 

        public DataItemList()
        {
            list = new List<T>();
        }

        #region IDataItemListInternal Members

        /// <summary>
        /// Plain removal with no events and no OnRemoveItem call. Items use this to detach
        /// themselves. The cast throws for items of another type.
        /// </summary>
        public override void ListRemove(IDataItem item)
        {
            list.Remove((T)item);
        }

        #endregion

        public void ListSort(Comparison<T> comparison)
        {
            list.Sort(comparison);
        }

        public void ListSort(IComparer<T> comparer)
        {
            list.Sort(comparer);
        }

        public void AcceptChanges()
        {
            // Iterates over a snapshot, because AcceptChanges on an item can remove it from the
            // list, for example a deleted item.
            foreach (T row in list.ToArray())
            {
                row.AcceptChanges();
            }
        }

        public void AcceptChanges(DataItemState states)
        {
            foreach (T row in list.ToArray())
            {
                if ((row.ItemState & states) != 0)
                    row.AcceptChanges();
            }
        }

        public void RejectChanges()
        {
            foreach (T row in list.ToArray())
            {
                row.RejectChanges();
            }
        }

        /// <summary>
        /// For an inserted parent every child is new, so all are returned. For a modified parent
        /// only the changed children are. Any other state gives none.
        /// </summary>
        public T[] GetSubChanges(DataItemState mainItemState)
        {
            switch (mainItemState)
            {
                case DataItemState.Inserted: return list.ToArray();
                case DataItemState.Modified: return GetChanges(DataItemState.New | DataItemState.Modified | DataItemState.Deleted);
            }
            return new T[0];
        }

        public T[] GetChanges()
        {
            return GetChanges(DataItemState.New | DataItemState.Modified | DataItemState.Deleted);
        }

        public void SetModified()
        {
            foreach (T row in list)
            {
                row.SetModified();
            }
        }

        public bool Modified
        {
            get
            {
                DataItemState states = DataItemState.New | DataItemState.Modified | DataItemState.Deleted;
                foreach (T row in list)
                {
                    if ((row.ItemState & states) != 0) return true;
                }
                return false;
            }
        }

        public T[] GetChanges(DataItemState states)
        {
            // A row matches if its state shares any flag with states.
            List<T> changes = new List<T>(this.Count);
            foreach (T row in list)
            {
                if ((row.ItemState & states) != 0)
                    changes.Add(row);
            }
            return changes.ToArray();
        }

        /// <summary>
        /// Adds without raising change events. Used for loading and by AddInternal.
        /// </summary>
        public void ListAdd(T item)
        {
            item.Attach(this);
            list.Add(item);
            OnAddItem(item);
        }

        protected virtual void OnAddItem(T item)
        {
        }

        protected virtual void OnRemoveItem(T item)
        {
        }

        public void ListRemove(T item)
        {
            OnRemoveItem(item);
            list.Remove(item);
        }

        public void ListRemoveAt(int index)
        {
            OnRemoveItem(list[index]);
            list.RemoveAt(index);
        }

        /// <summary>
        /// Bumps the version so that readers notice the list was reset. Items are not detached or
        /// deleted.
        /// </summary>
        public void ListClear()
        {
            IncVersion();
            list.Clear();
        }

        void AddInternal(T item)
        {
            // Attach also runs inside ListAdd, so the item is attached twice. Attaching it before
            // ItemChanging lets handlers see it bound to this list.
            item.Attach(this);
            this.RaiseItemChanging(item, DataItemAction.Add);
            ListAdd(item);
            this.RaiseItemChanged(item, DataItemAction.Add);
        }

        void RemoveInternal(T item)
        {
            // Removal marks the item deleted rather than dropping it. The item decides, through
            // ListRemove, whether it leaves the list.
            item.Delete();
        }

        #region IEnumerable<T> Members

        public virtual void Add(T item)
        {
            AddInternal(item);
        }

        #endregion

        #region IEnumerable<T> Members

        public void Add(TI item)
        {
            Add((T)item);
        }

        #endregion

        #region IEnumerable<T> Members

        public void Insert(int index, T item)
        {
            item.Attach(this);
            this.RaiseItemChanging(item, DataItemAction.Add);
            list.Insert(index, item);
            OnAddItem(item);
            this.RaiseItemChanged(item, DataItemAction.Add);
        }

        #endregion

        #region IEnumerable<T> Members

        public void Insert(int index, TI item)
        {
            Insert(index, (T)item);
        }

        #endregion

        #region IEnumerable<T> Members

        public bool Remove(TI item)
        {
            // Returns false for items not in the list. Items that are found are deleted, not
            // removed directly.
            bool removed = IndexOf(item) >= 0;
            if (removed)
                RemoveInternal((T)item);
            return removed;
        }

        #endregion

        #region IEnumerable<T> Members

        public void RemoveAt(int index)
        {
            RemoveInternal(list[index]);
        }

        #endregion

        #region IEnumerable<T> Members

        public void Clear()
        {
            // Goes backwards, because a delete may remove the item and shift the later indexes.
            // Failures on single items are swallowed, so Clear always tries every item.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                try
                {
                    RemoveInternal(list[i]);
                }
                catch
                { }
            }
        }

        #endregion

        #region IEnumerable<T> Members

        public int IndexOf(TI item)
        {
            return list.IndexOf((T)item);
        }

        #endregion

        #region IEnumerable<T> Members

        public bool Contains(TI item)
        {
            return list.Contains((T)item);
        }

        #endregion

        #region IEnumerable<T> Members

        public T[] ToArray()
        {
            return list.ToArray();
        }

        #endregion

        #region IEnumerable<T> Members

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        #endregion

        #region IEnumerable<T> Members

        public void CopyTo(TI[] array, int arrayIndex)
        {
            for (int i = 0; i < list.Count; i++)
            {
                array[i + arrayIndex] = list[i];
            }
        }

        #endregion

        #region ICollection Members

        public void CopyTo(Array array, int arrayIndex)
        {
            ((ICollection)list).CopyTo(array, arrayIndex);
        }

        #endregion

        #region IEnumerable<T> Members

        public TI this[int index]
        {
            get
            {
                return list[index];
            }
            set
            {
                // Replacing an item raises no events and does not attach the new item.
                list[index] = (T)value;
            }
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Each item's Record must be an R, or the cast throws.
        /// </summary>
        public R[] GetRecords<R>() where R : DataRecord
        {
            R[] array = new R[this.Count];
            int i = 0;
            using (IEnumerator<TI> enr = this.GetEnumerator())
            {
                while (enr.MoveNext())
                {
                    IDataItem item = (IDataItem)enr.Current;
                    array[i++] = (R)item.Record;
                }
            }
            return array;
        }

        #endregion

        #region IEnumerable<T> Members

        public int Count
        {
            get { return this.list.Count; }
        }

        /// <summary>
        /// Counts Exists and Modified only. New items are not counted, unlike ItemExists.
        /// </summary>
        public int ExitsCount
        {
            get
            {
                int count = 0;
                foreach (T item in list)
                {
                    DataItemState state = item.ItemState;
                    if (state == DataItemState.Exists || state == DataItemState.Modified)
                        ++count;
                }
                return count;
            }
        }

        public bool IsReadOnly
        {
            get { return ((IList)list).IsReadOnly; }
        }

        public bool IsSynchronized
        {
            get { return ((ICollection)list).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((IList)list).SyncRoot; }
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<TI> GetEnumerator()
        {
            return new TIEnumerator(list.GetEnumerator());
        }

        /// <summary>
        /// Adapts the List&lt;T&gt; enumerator to IEnumerator&lt;TI&gt;. Dispose does nothing.
        /// </summary>
        [Serializable]
        public struct TIEnumerator : IEnumerator<TI>
        {
            IEnumerator<T> list;
            internal TIEnumerator(IEnumerator<T> list)
            {
                this.list = list;
            }
            public void Dispose() { }
            public bool MoveNext() { return list.MoveNext(); }
            public TI Current { get { return list.Current; } }
            object IEnumerator.Current { get { return list.Current; } }
            void IEnumerator.Reset() { list.Reset(); }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
    }
}
