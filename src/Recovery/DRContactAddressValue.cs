using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Sequential layout; the field order must match the native structure exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DRContactAddressValue
    {
        public CUTF8String Street;
        public CUTF8String City;
        public CUTF8String State;
        public CUTF8String ZIP;
        public CUTF8String Country;
        public CUTF8String SubLocality;
        public CUTF8String CountryCode;
    }
}
