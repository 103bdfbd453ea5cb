/*
 * Data record for one photo folder or album: numeric id, uid, title, key photo id, classification
 * by category, kind and album type, and a subtitle.
 */
namespace ZALRELIN.Device.Base.Photos
{
    //------------------------------------------------------------------------------
    // class IOSPhotoFolderRecord
    //------------------------------------------------------------------------------
    internal class IOSPhotoFolderRecord : DataRecord
    {
        public int id;
        public string uid;
        public string keyPhotoId;
        public string title;
        public MediaFolderCategory category;
        public MediaFolderKind kind;
        public AlbumType albumType;  
        public string subtitle;     

        public IOSPhotoFolderRecord() { }

        /// <summary>
        /// Sets only id, uid, title, category and album type. keyPhotoId, kind and subtitle keep
        /// their default values of null or the enum's zero value.
        /// </summary>
        public IOSPhotoFolderRecord(int id, string uid, string title, MediaFolderCategory category, AlbumType albumType)
        {
            this.id = id;
            this.uid = uid;
            this.title = title;
            this.category = category;
            this.albumType = albumType;
        }
    }
}
