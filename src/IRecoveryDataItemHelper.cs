using ZALRELIN.Device.Dal.Recovery;

namespace ZALRELIN.Device
{
    public static class IRecoveryDataItemHelper
    {
        public static bool IsRecovered(this IRecoveryDataItem This)
        {
            // Tests the single Recoveried flag, ignoring any other RecoveryState bits.
            return (This.RecoveryState & RecoveryState.Recoveried) != 0;
        }
    }
}
