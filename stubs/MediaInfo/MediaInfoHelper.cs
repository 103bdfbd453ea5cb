// Stand-in for the media decoder that takes a frame of a video (or the cover of an audio file) as
// a thumbnail. The decoder is outside code that can't be had here: this stand-in decodes nothing,
// so audio and video files get no thumbnail.
using System.Drawing;
using ZALRELIN.Device;

namespace ZALRELIN.Multimedia
{
    public static class MediaInfoHelper
    {
        /// <summary>
        /// False, with no bytes: no frame is decoded.
        /// </summary>
        public static bool GetThumbnail(IFileProvider source, Size resolution, out byte[] buffer)
        {
            buffer = null;
            return false;
        }
    }
}
