namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// 微信账户
    /// </summary>
    public class WeChatAccountRecord
    {
        /// <summary>
        /// The messenger account id, which is hashed to find the per-account directory.
        /// </summary>
        public string id;
        public string number;
        public string name;
        public string headimage;
    }
}
