using System;
using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The details the connection layer reports for a device before its full info is read.
    /// </summary>
    public interface IDeviceBaseInfo
    {
        string Id { get; }
        string DisplayName { get; }
        string FriendlyName { get; set; }
        string Model { get; set; }
        string Brand { get; set; }
        string Manufacturer { get; set; }
        string Alias { get; }
        string PSN { get; }
        MobilePlatformID OSPlatform { get; }

        event EventHandler Changed;
    }

    public interface IDeviceInfo
    {
        string Id { get; }
        string DisplayName { get; }
        MobilePlatformID OSPlatform { get; }
        IDeviceInfoDictionary DeviceInfoDict { get; }

        event EventHandler Changed;
    }

    /// <summary>
    /// The info of a backup, which also tells the platform of the device it was taken from.
    /// </summary>
    public interface IBackupDeviceInfo : IDeviceInfo
    {
        MobilePlatformID OriginalOSPlatform { get; }
    }

    public interface IDeviceInfoDictionary
    {
        ICollection Keys { get; }
        ICollection Values { get; }
        bool ContainsValue(Object value);
    }

    public enum BatteryStatus
    {
        Unknown = 0,
    }

    public class BatteryNotifyEventArgs : EventArgs
    {
    }

    public delegate void BatteryNotifyEventHandler(object sender, BatteryNotifyEventArgs e);
}
