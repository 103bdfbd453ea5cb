/*
 * Record layers for device objects. Each class extends the one before it with more fields: first
 * title, size and times, then file name and path, then category, and finally playback details such
 * as duration and artist.
 */
using System;

namespace ZALRELIN.Device.Base
{
    public class BaseObjectRecord : DataRecord
    {
        public string Title;
        public MediaType MediaType;
        public long Size;
        public DateTime AddedTime;
        public DateTime ModifiedTime;
        public StoreMedium StoreMedium;
    }

    public class BaseFileMediaRecord : BaseObjectRecord
    {
        public string FileName;
        public string Extension;
        public string Path;
        public string MimeType;
    }

    public class BaseMediaRecord : BaseFileMediaRecord
    {
        public MediaCategoryType Category;
    }

    public class BasePlayableMediaRecord : BaseMediaRecord
    {
        public long Id;
        public double Duration;
        public string Artist;
        public string Album;
        public string Genre;
        public int Year;
    }
}
