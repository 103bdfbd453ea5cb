namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// Real is 0 and Virtual is 1.
    /// </summary>
    internal enum AlbumType : int
    {
        Real = 0,
        Virtual = 1
    }
}
