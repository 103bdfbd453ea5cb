namespace ZALRELIN.Device
{
    public static class IRecoveryDataItemHelper
    {
        public static bool IsRecovered(this IRecoveryDataItem This)
        {
            // Tests the single Recovered flag, ignoring any other RecoveryState bits.
            return (This.RecoveryState & RecoveryDataItemState.Recovered) != 0;
        }
    }
}
