namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// Values 1 to 8 follow the EXIF orientation tag numbering; 0 means Unknown.
    /// </summary>
    internal enum EXIFOrientation : int
    {
        Unknown = 0,
        Top = 1,
        TopFlip = 2,
        Bottom = 3,
        BottomFlip = 4,
        LeftFlip = 5,
        Left = 6,
        RightFlip = 7,
        Right = 8,
    }
}
