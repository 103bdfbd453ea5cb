/*
 * Data record for one photo or video, holding identity, names, path, size, times, location,
 * resolution and media flags. The parameterless constructor sets default attribute flags and marks
 * the location as unknown. Create then derives names, extension and MIME type from a sanitized
 * path and stores all times through DateTimeUtils.ToEpoch2001.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Localization;
using System.IO;

namespace ZALRELIN.Device.Base.Photos
{
    //------------------------------------------------------------------------------
    // class IOSPhotoRecord
    //------------------------------------------------------------------------------
    public class IOSPhotoRecord : DataRecord
    {
        public int id;
        public string uid;
        public string title;
        public string syntitle;
        public string filename;
        public string originalfilename;
        public string extension;
        public string path;
        public long filesize;
        /// <summary>
        /// These time fields hold doubles produced by DateTimeUtils.ToEpoch2001 rather than
        /// DateTime values.
        /// </summary>
        public double addeddbTime;
        public double datecreated;
        public double datemodified;
        /// <summary>
        /// Positive infinity marks an unknown coordinate; both the constructor and Create set it.
        /// </summary>
        public double longitude;
        public double latitude;
        public double duration;
        public System.Drawing.Size resolution;
        public PhotoOrientation orientation;
        public string mimetype;
        public string LivePhotoPath;      
        public string LivePhotoName;
        public MediaAttributes attrs;
        public IOSPhotoStates state;
        public string burstuid;
        public string master_fingerprint;
        public StoreMedium storeMedium = StoreMedium.PhoneStorage;
        public MediaType mediaType = MediaType.Photo;     // MediaType_Photo = 0x04 # iPhoneTranscodingMediaType_Picture
        public int thumbnailindex = -1;    

        public IOSPhotoRecord()
        {
            attrs = MediaAttributes.MediaAttribute_IsPhoto |
              MediaAttributes.MediaAttribute_VisibleInPhotoRoll |
              MediaAttributes.MediaAttribute_Unknown9 |
              MediaAttributes.MediaAttribute_Unknown8 |
              MediaAttributes.MediaAttribute_IsNotLive |
              MediaAttributes.MediaAttribute_Unknown0;
            longitude = Double.PositiveInfinity;
            latitude = Double.PositiveInfinity;
        }

        public void Create(int id, string uid, string path, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            // Invalid path characters become underscores before anything is derived. If the
            // sanitized path is null or empty, title, names, extension, path and MIME type are
            // left unchanged.
            path = PathUtils.ReplacePathInvalidChars(path, '_');
            if (!string.IsNullOrEmpty(path)) 
            {
                // For a path ending in IMG_0001.JPG, title would be IMG_0001, filename
                // IMG_0001.JPG and extension JPG, and the MIME type is then looked up from that
                // extension.
                title = UnixPath.GetFileNameWithoutExtension(path);
                syntitle = title;
                filename = UnixPath.GetFileName(path);
                originalfilename = filename;
                extension = UnixPath.GetExtensionWithoutDot(path);
                this.path = path;
                mimetype = MimeTypes.MimeTypeByExtension(extension);
            }

            this.id = id;
            this.uid = uid;
            this.mediaType = mediaType;
            // The added time is the moment Create runs, taken from the local clock rather than
            // from any argument.
            addeddbTime = DateTimeUtils.ToEpoch2001(DateTime.Now);
            datecreated = DateTimeUtils.ToEpoch2001(createTime);
            datemodified = DateTimeUtils.ToEpoch2001(modifiedTime);
            // Location is reset to unknown, so calling Create on a reused record discards any
            // earlier coordinates.
            longitude = Double.PositiveInfinity;
            latitude = Double.PositiveInfinity;
        }
    }
}
