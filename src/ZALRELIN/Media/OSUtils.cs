using System;

namespace ZALRELIN.Common
{
    /// <summary>
    /// The system the program runs on.
    /// </summary>
    public static class OSUtils
    {
        public static bool IsWindows
        {
            get
            {
                PlatformID platform = Environment.OSVersion.Platform;
                return platform == PlatformID.Win32NT || platform == PlatformID.Win32Windows || platform == PlatformID.Win32S || platform == PlatformID.WinCE;
            }
        }

        /// <summary>
        /// Android sets ANDROID_ROOT for every process.
        /// </summary>
        public static bool IsAndroid
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ANDROID_ROOT")); }
        }
    }
}
