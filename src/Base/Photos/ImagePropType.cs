using System;

namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// Orientation, DateTime and ExifDTOrig are EXIF tag ids. The values 1 to 4 are GPS tag ids, so
    /// they must be read from the GPS section.
    /// </summary>
    internal enum ImagePropType : int
    {
        //exif orientation id
        Orientation = 274,
        //exif datetime
        DateTime = 306,
        //image captured time
        ExifDTOrig = 36867,
        //latitude
        latitude = 2,
        //longitude
        longitude = 4,
        //LatitudeRef
        LatitudeRef = 1,
        //LongitudeRef
        LongitudeRef = 3,
    }
}
