namespace ZALRELIN.Device
{
    public static class MobileResLoadWayHelper
    {
        public static bool IsUnknown(this MobileResLoadWay This)
        {
            // Only the bits in LoadWayMask decide this; flags outside the mask are ignored.
            return (This & MobileResLoadWay.LoadWayMask) == MobileResLoadWay.Unknown;
        }

        public static bool IsUnknownOrInclude(this MobileResLoadWay This, MobileResLoadWay way)
        {
            MobileResLoadWay way2 = This & MobileResLoadWay.LoadWayMask;
            // An unknown way is treated as permitting everything. Otherwise every bit of way must
            // be set.
            return (way2 == MobileResLoadWay.Unknown) || ((This & way) == way);
        }

        public static bool IsInclude(this MobileResLoadWay This, MobileResLoadWay way)
        {
            return (This & way) == way;
        }

        public static bool IsExclude(this MobileResLoadWay This, MobileResLoadWay way)
        {
            // True when any bit of way is missing, so a partial match counts as excluded.
            return !((This & way) == way);
        }
    }
}
