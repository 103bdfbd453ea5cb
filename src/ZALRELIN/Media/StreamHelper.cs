using System;
using System.IO;

namespace ZALRELIN.Device
{
    public static class StreamHelper
    {
        public static void CopyTo(Stream source, Stream dest)
        {
            source.CopyTo(dest);
        }

        /// <summary>
        /// Writes count bytes and returns how many were written.
        /// </summary>
        public static int FixSizeWrite(this Stream stream, byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
            return count;
        }

        /// <summary>
        /// Reads until count bytes are read or the stream ends, and returns how many were read.
        /// </summary>
        public static int FixSizeRead(this Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, offset + total, count - total);
                if (read <= 0)
                    break;
                total += read;
            }
            return total;
        }
    }

    /// <summary>
    /// Media type of a MIME type or a file name.
    /// </summary>
    public static class MediaTypeHelper
    {
        /// <summary>
        /// image/* is a picture, audio/*, video/* and text/* their kinds, another type Other and none
        /// None.
        /// </summary>
        public static MediaType MediaTypeByMimeType(string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType))
                return MediaType.None;
            string m = mimeType.Trim().ToLowerInvariant();
            if (m.StartsWith("image/"))
                return MediaType.Picture;
            if (m.StartsWith("audio/"))
                return MediaType.Audio;
            if (m.StartsWith("video/"))
                return MediaType.Video;
            if (m == "text/vcard" || m == "text/x-vcard")
                return MediaType.Contact;
            if (m.StartsWith("text/"))
                return MediaType.Text;
            return MediaType.Other;
        }

        public static MediaType MediaTypeByFileName(string fileName)
        {
            return MediaTypeByMimeType(ZALRELIN.Common.MimeTypes.MimeTypeByFileName(fileName));
        }
    }

    /// <summary>
    /// Path rules of the phone's file system, as IPathService.
    /// </summary>
    public class UnixPathUtilsBase : IPathService
    {
        public static readonly UnixPathUtilsBase Instance = new UnixPathUtilsBase();

        public string CombineExtension(string name, string extension)
        {
            return UnixPath.CombineExtension(name, extension);
        }

        public string ReplaceFileNameInvalidChars(string fileName, char replacement)
        {
            return UnixPath.ReplaceFileNameInvalidChars(fileName, replacement);
        }
    }
}
