namespace ZALRELIN.Device.Base
{
    using System;
    using System.Data.SQLite;
    using System.Text;

    /// <summary>
    /// Scans serialized thumbnail bytes for a fixed 8-byte marker and reads the length-prefixed
    /// path that follows it.
    /// </summary>
    class JavaObjectStream
    {
        public JavaObjectStream(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Returns the first path whose declared length fits inside the buffer. Returns an empty
        /// string when there is no marker or no fitting path.
        /// </summary>
        public string GetPath()
        {
            unsafe
            {
                fixed (byte* p = data)
                {
                    // The bound keeps the 8-byte read at p+i inside the buffer: the last index
                    // tried is Length-9.
                    for (int i = 0; i < data.Length - 8; ++i)
                    {
                        if (*(Int64*)(p + i) == thumb_image_path_key_value)
                        {
                            // The length byte sits 16 bytes after the match. If that byte is past
                            // the end, no later match can have one either, so the scan stops.
                            if (i + 16 >= data.Length)
                            {
                                break;
                            }

                            // A single byte gives a path length of 0–255. The text starts at
                            // offset i+17, so for a match at i=4 with a length byte of 20, the
                            // path is bytes 21..40.
                            byte pathlen = data[i + 16];
                            // A declared length that overruns the buffer marks a false match; the
                            // scan continues with the next position.
                            if (pathlen > data.Length - (i + 17))
                            {
                                continue;
                            }

                            return Encoding.UTF8.GetString(data, i + 17, pathlen);
                        }
                    }
                }
            }

            return string.Empty;
        }

        private readonly static byte[] thumb_image_path_key = new byte[]{ 
            0x4c,0x00,0x04,0x70,0x61,0x74,0x68,0x71,0x00,0x7e,0x00,0x02,0x78,0x70,0x74,0x00,0x32 };

        private const Int64 thumb_image_path_key_value = 8171909485703725132;
        private byte[] data;
    }
}
