/*
 * Plain data record for one favorite folder: numeric id, uid, default folder id, title, sub-class,
 * key photo id and album classification.
 */
namespace ZALRELIN.Device.Base.Photos
{
    internal class IOSFavoriteFolderRecord : DataRecord
    {
        public int id;
        public string uid;            
        public string defaultfolderid;
        public string title;
        public FavoriteSubClass subClass;
        public string keyPhotoId;
        public AlbumType albumType;
        public MediaFolderCategory category;
        public MediaFolderKind kind;
    }
}
