using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What the device accepts of one media kind: the file extensions (without the dot, "*" for all).
    /// </summary>
    public interface IMediaCapacitability
    {
        string[] SupportFileExtensions { get; }
        MediaCapacitabilities Capacitabilities { get; }
    }

    [Flags]
    public enum MediaCapacitabilities
    {
        None = 0,
        /// <summary>Files of a kind not supported are refused, not converted.</summary>
        DenyNotSupported = 0x01,
    }
}
