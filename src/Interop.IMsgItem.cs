namespace ZALRELIN.Device
{
    public static class IMsgItemHelper
    {
        /// <summary>
        /// Items that are not ISmsItem report Unknown.
        /// </summary>
        public static SmsType GetSmsType(this IMsgItem This)
        {
            ISmsItem item = This as ISmsItem;
            if (item != null)
                return item.SmsType;
            return SmsType.Unknown;
        }
    }
}
