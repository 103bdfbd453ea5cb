namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// Explicit values 0 to 5.
    /// </summary>
    internal enum AlbumSubClass : int
    {
        Unknown = 0,
        Default = 1,
        Normal = 2,
        Face = 3,
        Event = 4,
        Library = 5,
    }
}
