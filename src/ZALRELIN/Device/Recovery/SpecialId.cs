using System;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Ids that stand for no stored record, for numbers and names the scanner found.
    /// </summary>
    static class SpecialId
    {
        public const Int32 None = 0;
    }
}
