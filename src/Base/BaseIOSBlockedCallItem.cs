/*
 * Extends the blocked-call item with the iOS fields country code, item type and item version. Each
 * is stored on the IOSBlockedCallItemRecord it wraps. Assign layers its copy on top of the base
 * copy.
 */
namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Base class of IOS's blocked call item.
    /// </summary>
    /// <typeparam name="T">type of <see cref="DataRecord"/></typeparam>
    public class BaseIOSBlockedCallItem<T> : BaseBlockedCallItem<T>, IIOSBlockedCallItem
        where T : IOSBlockedCallItemRecord, new()
    {
        public BaseIOSBlockedCallItem()
        {
        }

        public BaseIOSBlockedCallItem(T record)
            : base(record)
        {
        }

        public override void Assign(object source)
        {
            // The base copies Number and UnCanonNumber first. The iOS fields follow only when the
            // source also implements IIOSBlockedCallItem, so a plain IBlockedCallItem source
            // updates just the numbers.
            base.Assign(source);
            var m = source as IIOSBlockedCallItem;
            if (m != null)
            {
                this.CountryCode = m.CountryCode;
                this.ItemType = m.ItemType;
                this.ItemVersion = m.ItemVersion;
            }
        }

        #region IIOSBlockedCallItem Members

        /// <summary>
        /// 国家码
        /// </summary>
        public string CountryCode
        {
            get { return this.Record.CountryCode; }
            set { this.Record.CountryCode = value; }
        }

        /// <summary>
        /// 类型
        /// </summary>
        public BlockedItemType ItemType
        {
            get { return this.Record.ItemType; }
            set { this.Record.ItemType = value; }
        }

        /// <summary>
        /// 版本
        /// </summary>
        public int ItemVersion
        {
            get { return this.Record.ItemVersion; }
            set { this.Record.ItemVersion = value; }
        }

        #endregion

    }
}
