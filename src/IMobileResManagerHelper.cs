namespace ZALRELIN.Device
{
    public static class IMobileResManagerHelper
    {
        /// <summary>
        /// Managers that do not implement IMobileResLoadWay report Unknown.
        /// </summary>
        public static MobileResLoadWays LoadWays(this IMobileResManager This)
        {
            MobileResLoadWays ways = MobileResLoadWays.Unknown;
            IMobileResLoadWay mobileResLoadWay = This as IMobileResLoadWay;
            if (mobileResLoadWay != null)
                ways = mobileResLoadWay.LoadWays;
            return ways;
        }

        public static bool HaveLoadWays(this IMobileResManager This, MobileResLoadWays ways)
        {
            // True if any one of the given flags is set, not all of them.
            return (This.LoadWays() & ways) != 0;
        }
    }
}
