// Stand-in for the HEIF/HEIC picture decoder (ZALRELIN.Conversion.HEIF). The decoder is outside
// code that can't be had here: ImageFromStream hands the stream to System.Drawing, which cannot
// read HEIF, so a HEIF picture gives no image. IsHEICFile tells a HEIF file by its name.
using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Conversion
{
    public static class HEIF
    {
        public static bool IsHEICFile(string fileName)
        {
            string ext = Path.GetExtension(fileName ?? string.Empty);
            return string.Equals(ext, ".heic", StringComparison.OrdinalIgnoreCase) || string.Equals(ext, ".heif", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The picture of the stream, or null when it cannot be decoded.
        /// </summary>
        public static Image ImageFromStream(Stream stream)
        {
            try
            {
                return Image.FromStream(stream);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
