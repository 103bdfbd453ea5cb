namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Data record of blocked call item in phone.
    /// </summary>
    public class BlockedCallItemRecord : DataRecord
    {
        /// <summary>
        /// ID
        /// </summary>
        public int id;

        /// <summary>
        /// 号码
        /// </summary>
        public string number;

        /// <summary>
        /// 未规范化的号码
        /// </summary>
        public string unCanonNumber;
    }
}
