using System;
using System.ComponentModel.Design;

using ZALRELIN;
using ZALRELIN.Device;

namespace ZALRELIN.Device
{
    public static class DeviceConnectionHelper
    {
        [Obsolete]
        public static void CancelConnect(this IMobileDevice This)
        {
            This.Connection.CancelConnect();
        }

        [Obsolete]
        public static bool Eject(this IMobileDevice This, EjectDeviceOptions options)
        {
            return This.Connection.Eject(options, null, null).WaitDone();
        }

        [Obsolete]
        public static DeviceConnectPrepareStatus ConnectPrepareCheck(this IMobileDevice This)
        {
            return This.Connection.ConnectPrepareCheck();
        }

        /// <summary>
        /// The cast throws if the registered service does not match T. If no service is registered,
        /// the result is null.
        /// </summary>
        public static T GetService<T>(this IMobileDevice This)
            where T : class
        {
            return (T)This.Connection.GetService(typeof(T));
        }

        public static void AddService<T>(this IMobileDevice This, object serviceInstance)
            where T : class
        {
            ((IServiceContainer)This.Connection).AddService(typeof(T), serviceInstance);
        }

        public static void RemoveService<T>(this IMobileDevice This)
            where T : class
        {
            ((IServiceContainer)This.Connection).RemoveService(typeof(T));
        }

        public static bool IsCompatible(this IMobileDevice This, DeviceCapacitabilities capa)
        {
            // An empty capability set never counts as compatible. Every requested flag must be
            // present.
            return capa != 0 && (This.Capacitabilities & capa) == capa;
        }

        public static bool IsAppCompatible(this IMobileDevice This, IMobileDevice other)
        {
            bool result = false;

            if (This != null && other != null)
            {
                MobilePlatformID thisPlatform = This.DeviceInfo.OSPlatform;
                IBackupDeviceInfo backupInfo = This.DeviceInfo as IBackupDeviceInfo;
                if (backupInfo != null)
                {
                    // A backup is compared by the platform it was taken from, not by its own
                    // platform.
                    thisPlatform = backupInfo.OriginalOSPlatform;
                }

                // A Virtual platform on either side is compatible with any platform.
                result = other.DeviceInfo.OSPlatform == thisPlatform ||
                    thisPlatform == MobilePlatformID.Virtual ||
                    other.DeviceInfo.OSPlatform == MobilePlatformID.Virtual;
            }

            return result;
        }

        public static bool IsAppCompatible(this IMobileDevice This, IMobileDevice other, DeviceCapacitabilities capa)
        {
            bool result = false;

            if (This != null && other != null)
            {
                result = IsAppCompatible(This, other) &&
                    (This.Capacitabilities & capa) == capa &&
                    (other.Capacitabilities & capa) == capa;
            }

            return result;
        }

        /// <summary>
        /// Begins the keep alive operation. When you get an implementation of IMobileKeepAlive, the system prevents 
        /// the mobile device from entering standby to conserve power. To allow the mobile device to go into standby
        /// mode, release the IMobileKeepAlive instance with call Dispose explicitly or use it within a using block.
        /// </summary>
        public static IMobileKeepAlive BeginKeepAlive(this IMobileDevice This)
        {
            // Returns null when the device cannot keep itself awake, so callers must check for
            // null before disposing.
            IMobileKeepAliveMode mobileKeepAlive = This as IMobileKeepAliveMode;
            if (mobileKeepAlive != null)
            {
                return mobileKeepAlive.KeepAliveManager.Begin();
            }

            return null;
        }

        public static IWhatsappManager GetWhatsappManager(this IMobileDevice This)
        {
            return This.GetService<IWhatsappManager>();
        }

        public static IWeChatManager GetWeChatManager(this IMobileDevice This)
        {
            return This.GetService<IWeChatManager>();
        }

        public static IKikManager GetKikManager(this IMobileDevice This)
        {
            return This.GetService<IKikManager>();
        }

        public static IViberManager GetViberManager(this IMobileDevice This)
        {
            return This.GetService<IViberManager>();
        }

        public static ILineManager GetLineManager(this IMobileDevice This)
        {
            return This.GetService<ILineManager>();
        }

        /// <summary>
        /// Only the listed messaging capabilities are accepted. Any other value, including combined
        /// flags, throws ArgumentException.
        /// </summary>
        public static IMsgResManager GetMsgResManager(this IMobileDevice This, DeviceCapacitabilities capa)
        {
            switch (capa)
            {
                case DeviceCapacitabilities.SmsManager:
                    // Gives null if the SMS manager does not implement IMsgResManager.
                    return This.SmsManager as IMsgResManager;

                case DeviceCapacitabilities.WhatsappManager:
                    return This.GetWhatsappManager();

                case DeviceCapacitabilities.WeChatManager:
                    return This.GetWeChatManager();

                case DeviceCapacitabilities.ViberManager:
                    return This.GetViberManager();

                case DeviceCapacitabilities.KikManager:
                    return This.GetKikManager();

                case DeviceCapacitabilities.LineManager:
                    return This.GetLineManager();

                default:
                    throw new ArgumentException("capa");
            }
        }
    }
}
