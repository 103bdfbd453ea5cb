/*
 * Exposes a blocked-call record through IBlockedCallItem. Id, Number and UnCanonNumber read and
 * write the wrapped record's fields directly. Assign copies the two number fields from any other
 * IBlockedCallItem.
 */
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Base Class of blocked call item in phone.
    /// </summary>
    public class BaseBlockedCallItem<T> : DataItem<T>, IBlockedCallItem
        where T : BlockedCallItemRecord, new()
    {
        public BaseBlockedCallItem()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="record"></param>
        public BaseBlockedCallItem(T record)
            : base(record)
        {
        }

        public virtual void Assign(object source)
        {
            // A source without IBlockedCallItem is ignored. Id is not copied, so the target keeps
            // its own key.
            var r = source as IBlockedCallItem;
            if (r != null)
            {
                this.Number = r.Number;
                this.UnCanonNumber = r.UnCanonNumber;
            }
        }

        #region IBlockedCallItem Members

        /// <summary>
        /// ID
        /// </summary>
        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// 号码
        /// </summary>
        public string Number
        {
            get { return Record.number; }
            set { Record.number = value; }
        }

        /// <summary>
        /// 未规范化的号码
        /// </summary>
        public string UnCanonNumber
        {
            get { return Record.unCanonNumber; }
            set { Record.unCanonNumber = value; }
        }

        #endregion
    }
}
