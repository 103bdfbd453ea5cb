using ZALRELIN.Device.Base;
namespace ZALRELIN.Device
{
    public static class IBookmarkHelper
    {
        /// <summary>
        /// A recovered record with parentid 0 matches any ParentId, so a recovered bookmark still
        /// compares equal after its parent link is lost.
        /// </summary>
        public static bool Equal(this IBookmark This, BaseBookmarkRecord record)
        {
            return This.Title == record.title
                && This.Url == record.url
                && (This.ParentId == record.parentid || (record.IsRecovered && record.parentid == 0));
        }
    }
}
