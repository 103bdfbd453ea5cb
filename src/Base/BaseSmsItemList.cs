using System;

namespace ZALRELIN.Device.Base {
    /// <summary>
    /// Message list whose items are ordered and looked up by time and id.
    /// </summary>
    internal abstract class BaseSmsItemList<T, TI> : BaseMsgItemList<T, TI> where T : IDataItem, TI where TI : ISmsItem {
        public void SortByTime() {
            ListSort(TimeComparer);
        }

        /// <summary>
        /// Orders by time, then by id when times are equal, so messages sharing a timestamp still
        /// get a stable, repeatable order.
        /// </summary>
        public int TimeComparer(T a, T b) {
            int compare = a.Time.CompareTo(b.Time);

            if (compare == 0) {
                compare = a.Id.CompareTo(b.Id);
            }

            return compare;
        }

        public IMsgItem Add(string number, string body) {
            return ((ISmsItemList) this).Add(SmsType.Normal, number, body);
        }

        /// <summary>
        /// Linear search; returns null when no item has the id, and the first match if ids repeat.
        /// </summary>
        public ISmsItem Find(int id) {
            foreach (ISmsItem item in this) {
                if (item.Id == id) {
                    return item;
                }
            }

            return null;
        }

        public bool Remove(ISmsItem item) {
            return base.Remove(item);
        }

        public new ISmsItem this[int index] {
            get {
                return (ISmsItem) base[index];
            }
            set {
                base[index] = value;
            }
        }
    }
}
