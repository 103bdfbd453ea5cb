namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Bookmark base class of IOS
    /// </summary>
    public class BaseIOSBookmarkRecord : BaseBookmarkRecord
    {
        /// <summary>
        /// 书签同步ID
        /// </summary>
        public string syncId;

        /// <summary>
        /// 书签父级同步ID
        /// </summary>
        public string parentSyncId;

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public int editable;
        /// <summary>
        /// 是否可删除
        /// </summary>
        public int deletable;
        /// <summary>
        /// 是否支持同步
        /// </summary>
        public bool syncable;

        /// <summary>
        /// 书签图标
        /// </summary>
        public byte[] icon;
    }
}
