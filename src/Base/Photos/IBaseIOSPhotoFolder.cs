namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// Integer id of the album.
    /// </summary>
    internal interface IBaseIOSPhotoFolder : IPhotoFolder
    {
        int IntId { get; }
    }
}
