using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 短信记录列表
    /// </summary>
    abstract class BaseMsgItemList<T, TI> : ReadWriteSyncItemList<T, TI>
        where T : IDataItem, TI
        where TI : IMsgItem
    {
        /// <summary>
        /// Ascending order, oldest message first.
        /// </summary>
        public void SortByTime()
        {
            ListSort(TimeComparer);
        }
        public int TimeComparer(T a, T b)
        {
            return a.Time.CompareTo(b.Time);
        }

        #region IMsgItemList 成员
        /// <summary>
        /// The cast throws InvalidCastException when the item is not a TI.
        /// </summary>
        public bool Remove(IMsgItem item)
        {
            return base.Remove((TI)item);
        }
        public IMsgItem this[int index]
        {
            get
            {
                return base[index];
            }

            set
            {
                // Casting through object lets an interface value convert to the type parameter; a
                // value that is not a TI throws.
                base[index] = (TI)(object)value;
            }
        }

        #endregion
    }
}
