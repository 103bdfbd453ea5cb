using System;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// GetPhotos is overloaded on the folder type, so pass the concrete interface to choose normal
    /// or favorite albums. GetPhoto finds a photo by its uid.
    /// </summary>
    internal interface IPhotoDB : IDisposable
    {
        bool Exists { get; }

        int GetPhotoCount();

        IEnumerable<IOSPhotoFolderRecord> GetAlbums();

        IEnumerable<IOSFavoriteFolderRecord> GetFavoriteAlbums();

        IEnumerable<IOSPhotoRecord> GetPhotos(IBaseIOSPhotoFolder folder);
        IEnumerable<IOSFavoriteItemRecord> GetPhotos(IBaseIOSFavoriteFolder folder);

        IOSPhotoRecord GetPhoto(string uid);
    }
}
