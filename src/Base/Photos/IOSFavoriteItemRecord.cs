/*
 * Plain data record that places one media id in a folder, with a sort order and a category.
 */
namespace ZALRELIN.Device.Base.Photos
{
    public class IOSFavoriteItemRecord : DataRecord
    {
        public string id;
        public string mediaId;
        public string folderid; 
        public int order;
        public MediaFolderCategory category;
    }
}
