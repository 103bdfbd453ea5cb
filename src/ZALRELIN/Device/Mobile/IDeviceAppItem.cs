using System;

namespace ZALRELIN.Device
{
    public interface IAppItemList
    {
        /// <summary>Adds an entry for an app to install, named after its package file.</summary>
        IDeviceAppItem Add(string name);
    }

    public interface IDeviceAppItem
    {
        /// <summary>Installs the package read from source.</summary>
        IAsyncTask Put(IFileProvider source, AppInstallMedia media, AppInstallOptions options, SyncCompletedHandler completed, object userState);
    }

    /// <summary>Where an app is installed.</summary>
    public enum AppInstallMedia
    {
        Auto = 0,
        Internal,
        External,
    }

    [Flags]
    public enum AppInstallOptions
    {
        None = 0,
        Overwrite = 0x01,
    }
}
