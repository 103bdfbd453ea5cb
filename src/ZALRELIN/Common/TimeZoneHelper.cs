using System;

namespace ZALRELIN.Common
{
    public static class TimeZoneHelper
    {
        /// <summary>
        /// The id of this computer's time zone; under Mono on Linux the tz database name
        /// ("Europe/Berlin"), the form iOS keeps.
        /// </summary>
        public static string CurrentTimeZoneId
        {
            get { return TimeZoneInfo.Local.Id; }
        }
    }
}
