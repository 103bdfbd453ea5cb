namespace ZALRELIN.Device
{
    using ZALRELIN.Common;
    using System.Security.Authentication;

    public static class IDeviceAppItemHelper
    {
        ///<param name="sourcePath">file full path</param>
        ///<param name="destFileName">dest to name with ext</param>
        public static IDeviceAppItem Install(this IAppItemList This, string sourcePath, string destFileName, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler completed, object userState, out IAsyncTask task) {
            // Adds a list entry named destFileName, then starts putting the package into
            // it. The entry is returned at once, and the running task comes back through the out
            // parameter.
            FileProvider sourceProvider = new FileProvider(sourcePath);
            // Overwrite is the only option, added when overwrite is set.
            AppInstallOptions options = AppInstallOptions.None;
            if (overwrite)
                options |= AppInstallOptions.Overwrite;
            IDeviceAppItem appItem = This.Add(destFileName);
            task = appItem.Put(sourceProvider, appInstallMedia,options,completed, userState);
            return appItem;
        }

        ///<param name="sourcePath">file full path</param>
        ///<param name="destFileName">dest to name with ext</param>
        public static IAsyncTask Write(this IDeviceAppItem This, string sourcePath, string destFileName, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler completed, object userState)
        {
            // Same option mapping as Install, but for an app item that already exists.
            AppInstallOptions options = AppInstallOptions.None;
            if (overwrite)
                options |= AppInstallOptions.Overwrite;
            return This.Put(new FileProvider(sourcePath),appInstallMedia,options,completed, userState);
        }
    }
}
