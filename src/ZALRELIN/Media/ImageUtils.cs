using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace ZALRELIN.Device
{
    public static class ImageUtils
    {
        /// <summary>
        /// A new bitmap of the image sized for the resolution. ToFit and PreserveAspectRatio keep the
        /// aspect ratio inside the bounds, and ToFit never enlarges; Enlarge scales the image to
        /// cover the bounds and cuts off what lies outside, centred. An empty resolution keeps the
        /// image's size.
        /// </summary>
        public static Bitmap StretchImage(this Image image, Size resolution, StretchSizeMode mode, bool highQuality)
        {
            int width = image.Width;
            int height = image.Height;
            Rectangle dest = new Rectangle(0, 0, width, height);
            Size canvas = new Size(width, height);
            if (resolution.Width > 0 && resolution.Height > 0 && width > 0 && height > 0)
            {
                double sx = (double)resolution.Width / width;
                double sy = (double)resolution.Height / height;
                if (mode == StretchSizeMode.Enlarge)
                {
                    double scale = Math.Max(sx, sy);
                    int w = Math.Max(1, (int)Math.Round(width * scale));
                    int h = Math.Max(1, (int)Math.Round(height * scale));
                    canvas = resolution;
                    dest = new Rectangle((resolution.Width - w) / 2, (resolution.Height - h) / 2, w, h);
                }
                else
                {
                    double scale = Math.Min(sx, sy);
                    if (mode == StretchSizeMode.ToFit && scale > 1)
                        scale = 1;
                    int w = Math.Max(1, (int)Math.Round(width * scale));
                    int h = Math.Max(1, (int)Math.Round(height * scale));
                    canvas = new Size(w, h);
                    dest = new Rectangle(0, 0, w, h);
                }
            }

            Bitmap bitmap = new Bitmap(canvas.Width, canvas.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.InterpolationMode = highQuality ? InterpolationMode.HighQualityBicubic : InterpolationMode.Bilinear;
                g.DrawImage(image, dest);
            }
            return bitmap;
        }

        /// <summary>
        /// The image encoded in the bytes, or null when they are empty or hold no image.
        /// </summary>
        public static Image ImageFromData(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            try
            {
                // The stream stays with the image, which reads from it while it lives.
                return Image.FromStream(new MemoryStream(data));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
