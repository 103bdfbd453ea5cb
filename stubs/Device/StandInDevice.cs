// Stand-in for a connected phone. The phone is a device and is not rebuilt: this plays it so that
// the library's device jobs run. A local folder stands for the phone's file system (a device path
// "/a/b" is the file "<folder>/a/b") behind IFileManager; the device's connection is a service
// container; the device reports the capabilities, platform and info values it is given. Storages,
// media capabilities and the app list are plain values or folder-backed stand-ins too.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.StandIn
{
    public class StandInDeviceBaseInfo : IDeviceBaseInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string FriendlyName { get; set; }
        public string Model { get; set; }
        public string Brand { get; set; }
        public string Manufacturer { get; set; }
        public string Alias { get; set; }
        public string PSN { get; set; }
        public MobilePlatformID OSPlatform { get; set; }

        public event EventHandler Changed;

        /// <summary>Raises Changed, as the connection layer does when the phone reports new details.</summary>
        public void RaiseChanged()
        {
            if (this.Changed != null)
                this.Changed(this, EventArgs.Empty);
        }
    }

    /// <summary>The link to the phone: a service container that is always connected.</summary>
    public class StandInConnection : ServiceContainer, IDeviceConnection
    {
        public void CancelConnect()
        {
        }

        public IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler completed, object userState)
        {
            return new DummyAsyncTask(true, completed, userState);
        }

        public DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return DeviceConnectPrepareStatus.Ready;
        }
    }

    public class StandInMobileDevice : IMobileDevice, IMobileBackupMode, IMobileRestoreMode
    {
        public StandInMobileDevice(IDeviceBaseInfo baseInfo, DeviceCapacitabilities capacitabilities)
        {
            this.Connection = new StandInConnection();
            this.DeviceInfo = new DeviceInfo(baseInfo);
            this.Capacitabilities = capacitabilities;
            this.BackupManager = new StandInBackupManager();
            this.RestoreManager = new StandInRestoreManager();
        }

        public IMobileBackupManager BackupManager { get; private set; }
        public IMobileRestoreManager RestoreManager { get; private set; }
        public IDeviceConnection Connection { get; private set; }
        public IDeviceInfo DeviceInfo { get; private set; }
        public DeviceCapacitabilities Capacitabilities { get; private set; }
        public IMobileResManager SmsManager { get; set; }
    }

    /// <summary>The phone's backup service: a backup it is asked for is counted and succeeds.</summary>
    public class StandInBackupManager : BaseBackupManager
    {
        public int Backups;

        protected override IAsyncTask GetBackupTask(SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask("backup", task => { System.Threading.Interlocked.Increment(ref this.Backups); return true; }, completed, userState);
        }
    }

    /// <summary>The phone's restore service: a restore it is asked for is counted, with whether it committed, and succeeds.</summary>
    public class StandInRestoreManager : BaseRestoreManager
    {
        public int Restores;
        public bool Committed;

        protected override bool RestoreWorker(AsyncTask task, bool commit)
        {
            this.Restores++;
            this.Committed = commit;
            return true;
        }
    }

    /// <summary>A messenger's manager on the phone, to be added to the connection as a service.</summary>
    public class StandInMsgResManager : IWhatsappManager, IWeChatManager, IKikManager, IViberManager, ILineManager
    {
    }

    /// <summary>The phone's photo albums: the folders it is given.</summary>
    public class StandInPhotoFolderList : List<IPhotoFolder>, IPhotoFolderList
    {
    }

    /// <summary>The phone's file system, played by a local folder.</summary>
    public class StandInFileManager : IFileManager
    {
        private readonly string root;

        public StandInFileManager(string root)
        {
            this.root = root;
        }

        /// <summary>The local file that stands for a device path.</summary>
        public string LocalPath(string devicePath)
        {
            return Path.Combine(this.root, devicePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        public Stream Open(string path, FileStreamAccess access, FileOptions options)
        {
            string local = LocalPath(path);
            if (access == FileStreamAccess.Read)
                return new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, options);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            return new FileStream(local, access == FileStreamAccess.Write ? FileMode.Create : FileMode.OpenOrCreate,
                access == FileStreamAccess.Write ? FileAccess.Write : FileAccess.ReadWrite, FileShare.Read, 4096, options);
        }

        public bool Exists(string path)
        {
            string local = LocalPath(path);
            return File.Exists(local) || Directory.Exists(local);
        }

        public void Delete(string path)
        {
            string local = LocalPath(path);
            if (Directory.Exists(local))
                Directory.Delete(local, true);
            else
                File.Delete(local);
        }

        public IAsyncTask PutFile(string destPath, IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return Run(delegate
            {
                using (Stream input = source.OpenRead(FileOptions.SequentialScan))
                using (Stream output = Open(destPath, FileStreamAccess.Write, FileOptions.None))
                    input.CopyTo(output);
            }, completed, userState);
        }

        public IAsyncTask GetFile(string deviceFile, IFileConsumer dest, SyncCompletedHandler completed, object userState)
        {
            return Run(delegate
            {
                using (Stream input = Open(deviceFile, FileStreamAccess.Read, FileOptions.SequentialScan))
                using (Stream output = dest.Create(FileOptions.None))
                    input.CopyTo(output);
            }, completed, userState);
        }

        /// <summary>The phone makes no thumbnails here: the file itself is given.</summary>
        public IAsyncTask GetThumbnail(IFileConsumer dest, string deviceFile, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return GetFile(deviceFile, dest, completed, userState);
        }

        public string GetFileHash(string path, HashAlgorithmType algorithm)
        {
            using (HashAlgorithm hash = algorithm == HashAlgorithmType.Sha1 ? (HashAlgorithm)SHA1.Create() : MD5.Create())
            using (Stream input = Open(path, FileStreamAccess.Read, FileOptions.None))
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash.ComputeHash(input))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>The entry for a device path, or null when the folder holds nothing there.</summary>
        public StandInFileInfo GetFileInfo(string path)
        {
            string local = LocalPath(path);
            if (!File.Exists(local) && !Directory.Exists(local))
                return null;
            return new StandInFileInfo(path, local);
        }

        /// <summary>The entries of a device folder.</summary>
        public BaseDeviceFileInfoList List(string dir)
        {
            BaseDeviceFileInfoList list = new BaseDeviceFileInfoList(MobileSyncSupports.Load, MobileSyncMethods.ListBased);
            foreach (string local in Directory.GetFileSystemEntries(LocalPath(dir)))
                list.Add(new StandInFileInfo(dir.TrimEnd('/') + "/" + Path.GetFileName(local), local));
            list.AcceptChanges();
            return list;
        }

        private static IAsyncTask Run(Action work, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(delegate(AsyncTask t, object us) { work(); return true; }, null, completed, userState);
            task.Start();
            return task;
        }
    }

    /// <summary>A file or folder of the phone's file system.</summary>
    public class StandInFileInfo : BaseDeviceFileSystemInfo, IDeviceFileInfo, IDeviceFileInfo2
    {
        public StandInFileInfo(string path, string local)
            : base(path)
        {
            if (Directory.Exists(local))
            {
                this.FileType = FileSystemType.MetaDir;
            }
            else
            {
                FileInfo info = new FileInfo(local);
                this.FileType = FileSystemType.File;
                this.Length = info.Length;
                this.CreationTime = info.CreationTime;
                this.LastWriteTime = this.LastAccessTime = info.LastWriteTime;
            }
        }

        public string Path
        {
            get { return this.FullName; }
        }
    }

    public class StandInStorageSpaceInfo : IStorageSpaceInfo
    {
        public StandInStorageSpaceInfo(long available, string rootPath, StoreMedium storeMedium)
        {
            this.Available = available;
            this.RootPath = rootPath;
            this.StoreMedium = storeMedium;
        }

        public long Available { get; private set; }
        public string RootPath { get; private set; }
        public StoreMedium StoreMedium { get; private set; }
    }

    public class StandInStorageSpaceInfos : IStorageSpaceInfos
    {
        public IStorageSpaceInfo Card { get; set; }
        public IStorageSpaceInfo ExternalCard { get; set; }
        public IStorageSpaceInfo Memory { get; set; }
    }

    public class StandInMediaCapacitability : IMediaCapacitability
    {
        public StandInMediaCapacitability(MediaCapacitabilities capacitabilities, params string[] extensions)
        {
            this.Capacitabilities = capacitabilities;
            this.SupportFileExtensions = extensions;
        }

        public string[] SupportFileExtensions { get; private set; }
        public MediaCapacitabilities Capacitabilities { get; private set; }
    }

    /// <summary>The phone's apps: installing one puts its package under /Applications/ in the folder.</summary>
    public class StandInAppItemList : IAppItemList
    {
        private readonly StandInFileManager fileManager;

        public StandInAppItemList(StandInFileManager fileManager)
        {
            this.fileManager = fileManager;
        }

        public IDeviceAppItem Add(string name)
        {
            return new StandInAppItem(this.fileManager, "/Applications/" + name);
        }
    }

    public class StandInAppItem : IDeviceAppItem
    {
        private readonly StandInFileManager fileManager;

        public StandInAppItem(StandInFileManager fileManager, string path)
        {
            this.fileManager = fileManager;
            this.Path = path;
        }

        public string Path { get; private set; }

        public IAsyncTask Put(IFileProvider source, AppInstallMedia media, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            return this.fileManager.PutFile(this.Path, source, completed, userState);
        }
    }
}
