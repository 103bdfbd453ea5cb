using ZALRELIN.Common;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// Successe is 0 and is the default for an unset result.
    /// </summary>
    public enum ScanResult
    {
        Successe,
        Error,
        ScanError,
        Cancled,
        DeviceLost,
        DirverLost,
        DFU_ConnectFail,
        DFU_LoadDBFail,
        DFU_LoadFileFail,
    };

    public enum ScanState
    {
        /// <summary>
        /// Cancel is negative, so OK is the only zero state.
        /// </summary>
        Cancel = -1,
        OK = 0,
    };
}
