using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A connected phone (or a backup standing for one): its connection, its info and what it can do.
    /// </summary>
    public interface IMobileDevice
    {
        IDeviceConnection Connection { get; }

        IDeviceInfo DeviceInfo { get; }

        DeviceCapacitabilities Capacitabilities { get; }

        IMobileResManager SmsManager { get; }
    }

    /// <summary>
    /// The link to a device. It is also the container of the device's services
    /// (DeviceConnectionHelper casts it to IServiceContainer).
    /// </summary>
    public interface IDeviceConnection : IServiceProvider
    {
        void CancelConnect();

        IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler completed, object userState);

        DeviceConnectPrepareStatus ConnectPrepareCheck();
    }

    public interface IMobileKeepAliveMode
    {
        IMobileKeepAliveManager KeepAliveManager { get; }
    }

    public interface IMobileKeepAliveManager
    {
        IMobileKeepAlive Begin();
    }

    /// <summary>
    /// Keeps the device awake until disposed.
    /// </summary>
    public interface IMobileKeepAlive : IDisposable
    {
    }

    [Flags]
    public enum DeviceCapacitabilities
    {
        None = 0,
        SmsManager = 0x01,
        WhatsappManager = 0x02,
        WeChatManager = 0x04,
        ViberManager = 0x08,
        KikManager = 0x10,
        LineManager = 0x20,
    }

    public enum MobilePlatformID
    {
        None = 0,
        Android,
        iOS,
        Virtual,
    }

    [Flags]
    public enum EjectDeviceOptions
    {
        None = 0,
    }

    public enum DeviceConnectPrepareStatus
    {
        Ready = 0,
    }
}
