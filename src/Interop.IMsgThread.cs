namespace ZALRELIN.Device
{
    public static class IMsgThreadHelper
    {
        /// <summary>
        /// Prefers NumberInfos and falls back to ISmsThread.Numbers. Otherwise returns an empty
        /// array, never null from this method itself.
        /// </summary>
        public static string[] GetNumbers(this IMsgThread This)
        {
            IMsgNumberList mnl = This.NumberInfos;
            if (mnl != null)
                return mnl.ToNumbers();
            ISmsThread smsthread = This as ISmsThread;
            if (smsthread != null)
                return smsthread.Numbers;
            return new string[0];
        }

        /// <summary>
        /// Same fallback order as GetNumbers, so names and numbers come from the same source.
        /// </summary>
        public static SmsContactName[] GetNames(this IMsgThread This)
        {
            IMsgNumberList mnl = This.NumberInfos;
            if (mnl != null)
                return mnl.ToNames();
            ISmsThread smsthread = This as ISmsThread;
            if (smsthread != null)
                return smsthread.Names;
            return new SmsContactName[0];
        }
    }
}
