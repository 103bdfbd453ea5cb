using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IPhotoFolder
    {
        /// <summary>
        /// Id is an object, so boxed ids must be compared with Equals; == compares references.
        /// </summary>
        object Id { get; }
        MediaFolderCategory Category { get; }
        string KeyPhotoId { get; set; }
    }

    public interface IPhotoFolderList : IEnumerable<IPhotoFolder>
    {
    }
}
