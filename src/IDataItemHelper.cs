namespace ZALRELIN.Device
{
    /// <summary>
    /// IDataItem 接口助手
    /// </summary>
    public static class IDataItemHelper
    {
        /// <summary>
        /// New, Exists and Modified count as present. Deleted and any other states do not.
        /// </summary>
        public static bool ItemExists(this IDataItem This)
        {
            DataItemState state = This.ItemState;
            return (state == DataItemState.Exists || state == DataItemState.Modified || state == DataItemState.New);
        }

        /// <summary>
        /// Tries the id interfaces in a fixed order and returns the first match as a boxed object.
        /// Returns null when the thread implements none of them.
        /// </summary>
        public static object GetId(this IMsgThread This)
        {
            IIntIdKeyDataItem item0 = This as IIntIdKeyDataItem;
            if (item0 != null)
                return item0.Id;
            IRWIntIdKeyDataItem item = This as IRWIntIdKeyDataItem;
            if (item != null)
                return item.Id;
            IStringIdKeyDataItem item2 = This as IStringIdKeyDataItem;
            if (item2 != null)
                return item2.Id;
            IObjectIdKeyDataItem item3 = This as IObjectIdKeyDataItem;
            if (item3 != null)
                return item3.Id;
            return null;
        }
    }
}
