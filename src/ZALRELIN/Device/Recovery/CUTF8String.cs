using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A pointer to a native NUL-terminated UTF-8 string, read as a string (null for a null pointer).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct CUTF8String
    {
        public IntPtr Pointer;

        public static implicit operator String(CUTF8String value)
        {
            return StringUtils.StringFromUTF8(value.Pointer);
        }
    }

    /// <summary>
    /// Marshals a string to native code as NUL-terminated UTF-8 and back.
    /// </summary>
    class UTF8Marshaler : ICustomMarshaler
    {
        static readonly UTF8Marshaler instance = new UTF8Marshaler();

        public static ICustomMarshaler GetInstance(String cookie)
        {
            return instance;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
                return IntPtr.Zero;
            byte[] bytes = Encoding.UTF8.GetBytes((String)managedObj);
            IntPtr ptr = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            Marshal.WriteByte(ptr, bytes.Length, 0);
            return ptr;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return StringUtils.StringFromUTF8(pNativeData);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
                Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }
}
