namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 表示 IOS 设备上的一个黑名单条目
    /// </summary>
    public class IOSBlockedCallItemRecord : BlockedCallItemRecord
    {
        /// <summary>
        /// 国家码
        /// </summary>
        public string CountryCode;

        /// <summary>
        /// 类型
        /// </summary>
        public BlockedItemType ItemType;

        /// <summary>
        /// 版本
        /// </summary>
        public int ItemVersion;

        /// <summary>
        /// New records start at version 1, the same value Save writes in place of 0.
        /// </summary>
        public IOSBlockedCallItemRecord()
        {
            ItemVersion = 1;
        }
    }

}
