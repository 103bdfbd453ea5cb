namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// IntId is the integer id; KeyPhotoId can be set.
    /// </summary>
    internal interface IBaseIOSFavoriteFolder : IFavoriteFolder
    {
        int IntId { get; }
        string KeyPhotoId { get; set; }
    }
}
