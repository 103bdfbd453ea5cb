using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A native array: a pointer to Count structs of type T laid out one after another.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct DRItems<T> where T : struct
    {
        public IntPtr Items;
        public Int32 Count;

        public IEnumerator<T> GetEnumerator()
        {
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < Count; i++)
            {
                yield return (T)Marshal.PtrToStructure(new IntPtr(Items.ToInt64() + (long)i * size), typeof(T));
            }
        }
    }

    /// <summary>
    /// A native bool stored in one byte (non-zero is true).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ByteBool
    {
        public Byte Value;

        public static implicit operator Boolean(ByteBool value)
        {
            return value.Value != 0;
        }
    }

    /// <summary>
    /// A native byte buffer: a pointer and its length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct DRStreamBuffer
    {
        public IntPtr Buffer;
        public Int64 Length;
    }
}
