/*
 * Reads and edits a device photo-library SQLite database, usually taken from a backup, and turns
 * its rows into folder, favorite-folder and photo records. The constructor opens a SqliteHelper
 * and calls InitSqls, which builds SQL text that depends on the major version. Each query picks
 * ZGENERICASSET or, from major version 14, ZASSET. Rows are read into small row classes
 * (AlbumInfo, AlbumMemoryInfo, PhotoInfo, FavoriteInfo), whose Fill methods map raw kinds and
 * asset types onto record kinds and categories. Join-table names are built from entity numbers in
 * Z_PRIMARYKEY, so InitPrimaryKeys must run before any query formats those names. Most listings
 * are lazy iterators over the one connection, which DeletePhoto and ClearPhotos also write
 * through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Text;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;
using System.Reflection;
using ZALRELIN.Localization;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.Base.Photos
{
    /// <summary>
    /// Owns one SqliteHelper connection for its lifetime. The instance is bound to a single
    /// database path and version, and Dispose releases the connection.
    /// </summary>
    class PhotoDB5 : IPhotoDB, IDisposable
    {
        /// <summary>
        /// Values are compared with ZGENERICALBUM.ZKIND and with the literal kind column that some
        /// built-in album queries select. RecentlyDeleted (-6) and Hidden (-16) match the constants
        /// selected by selectRecentlyDeletedAlbum and selectHiddenAlbum.
        /// </summary>
        public enum AlbumKind
        {
            None = 0,
            User = 2,
            Face = 15,
            Camera = 1000,
            /// <summary>
            /// VirtualCamera shares the Camera handling in both Fill methods and in GetAlbums, so
            /// only one of a Camera or VirtualCamera album becomes the camera folder.
            /// </summary>
            VirtualCamera = 3999,
            Generic = 1550,
            Event = 1551,
            MyStream = 1500,
            SharedStream = 1505,
            PhotoLib = 1552,
            LastImport = 1603,
            RecentlyDeleted = -6,
            People = -12,
            DepthEffect = -14,
            Animated = -15,
            Hidden = -16,
            /// <summary>
            /// Memories here is -17, while selectMemoryAlbums selects -16 as the subtype, which is
            /// Kindsubtype.Memories. The memory rows are therefore told apart by subtype, not by
            /// this kind.
            /// </summary>
            Memories = -17,
        }

        /// <summary>
        /// Matches the ZSAVEDASSETTYPE column. The Camera folder query also accepts the raw values
        /// 1 and 0, which have no member here.
        /// </summary>
        enum AssetType
        {
            None,
            MyStream = 2,
            Camera = 3,
            ShareStream = 4,
            Import = 5,
            iCloudCamera = 6,
            PhotoLib = 0x100,
        }

        /// <summary>
        /// Matches the asset ZKIND column by position: 0 is Photo, 1 is Video and 2 is Audio. The
        /// videos queries filter on ZKIND = 1, which is Video.
        /// </summary>
        enum AssetKind
        {
            Photo,
            Video,
            Audio,
        }

        /// <summary>
        /// Positive members match ZKINDSUBTYPE values and are passed to
        /// QueryCameraVirtualAlbumPhotos. Negative members match the literal subtype columns of the
        /// built-in album queries, for example -10 in selectFavoritesAlbum and -5 in
        /// selectSelfiesAlbum.
        /// </summary>
        enum Kindsubtype
        {
            None = 0,
            Selfies = -5,
            Panoramas = 1,
            Videos = -1,
            LivePhotos = 2,
            SloMo = 101,
            TimeLapse = 102,
            Bursts = -7,
            Screenshots = 10,
            AllImport = -8,
            LastImport = -9,
            Favorites = -10,
            Places = -11,
            People = -12,
            DepthEffect = -14,
            Animated = -15,
            Memories = -16,
        }

        #region Regions
        /// <summary>
        /// Scalar SQL function registered with System.Data.SQLite under this exact name, taking
        /// five arguments. SQL on this connection that calls a function of this name can then
        /// resolve it.
        /// </summary>
        [SQLiteFunction(Name = "NSCoreDataTriggerUpdateAffectedObjectValue", Arguments = 5, FuncType = FunctionType.Scalar)]
        class NSCoreDataTriggerUpdateAffectedObjectValue : SQLiteFunction
        {
            /// <summary>
            /// Ignores all five arguments and returns the constant text "Z_PK" on every call.
            /// </summary>
            public override object Invoke(object[] args)
            {
                return "Z_PK";
            }
        }
        #endregion
        /// <summary>
        /// Major version of the database's product. It selects schema branches throughout: 7 adds
        /// subtype and editor columns, 8 adds trash, title and favorite columns, and 14 switches to
        /// the ZASSET table.
        /// </summary>
        private Version dbVersion;

        #region Privates

        /// <summary>
        /// A static constructor runs once, before the first instance is created, so the function is
        /// registered before any PhotoDB5 opens its connection. The lock serializes registration
        /// with other SqliteHelper users that share SyncRoot.
        /// </summary>
        static PhotoDB5()
        {
            lock (SqliteHelper.SyncRoot)
            {
                SQLiteFunctionHelper.SafeRegisterFunction(typeof(NSCoreDataTriggerUpdateAffectedObjectValue));
            }
        }

        /// <summary>
        /// Created in the constructor and disposed only by Dispose(true). Every query and write in
        /// this class goes through it.
        /// </summary>
        SqliteHelper connection;
        string dbPath;
        /// <summary>
        /// Uid given to the Photo Library folder that GetAlbums creates when the database has no
        /// PhotoLib album row.
        /// </summary>
        readonly string LIBALBUM_GUID = "00000000-0000-0000-0000-000000000064";
        /// <summary>
        /// Uid given to the Camera Roll folder that GetAlbums creates when no Camera or
        /// VirtualCamera album survives its loop.
        /// </summary>
        readonly string CameraAlbumGUID = "00000000-0000-0000-0000-000000000063";

        /// <summary>
        /// Null until InitPrimaryKeys loads Z_PRIMARYKEY, and non-null afterwards. This makes the
        /// load happen at most once per instance.
        /// </summary>
        List<PrimaryKey> primaryKeys;
        int albumsuper;
        /// <summary>
        /// Fills {0} in the join-table templates. For example, with 26 here and 3 in assetsuper,
        /// Z_{0}ASSETS becomes Z_26ASSETS. It stays 0 if neither face-album key is found.
        /// </summary>
        int facealbumsuper;
        /// <summary>
        /// Fills {1} in the join-table templates, as in the column Z_{1}ASSETS. With 3 here, that
        /// column becomes Z_3ASSETS.
        /// </summary>
        int assetsuper;

        /// <summary>
        /// Id given to the Photo Library folder that GetAlbums creates.
        /// </summary>
        const int PHOTOLIB_ID = -1;
        #endregion

        /// <summary>
        /// Row shape for selectCameraVirtualAlbumType: one distinct ZKINDSUBTYPE value, selected
        /// under the alias cameratype.
        /// </summary>
        class CameraType
        {
            [Obfuscation]
            public int cameratype;
        }
        /// <summary>
        /// Row shape for both people-id queries, which select the person key under the alias pid.
        /// </summary>
        class PeopleID
        {
            [Obfuscation]
            public int pid;
        }
        /// <summary>
        /// One row of Z_PRIMARYKEY. id is Z_ENT, name is Z_NAME, super is Z_SUPER and max is Z_MAX,
        /// as aliased in GetPrimayKeys.
        /// </summary>
        class PrimaryKey
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public string name;
            [Obfuscation]
            public int super;
            [Obfuscation]
            public int max;
        }
        /// <summary>
        /// One distinct ZAVALANCHEUUID, read by QueryCameraBursts to run one photo query per burst.
        /// </summary>
        class CameraBurstsUUID
        {
            [Obfuscation]
            public string burstsuuid;
        }

        /// <summary>
        /// Holds the ZMOVIEASSETSTATE blob of a single ZMEMORY row, which selectMemoryPhotos reads
        /// by memory uid.
        /// </summary>
        class MemoryPhotos
        {
            [Obfuscation]
            public byte[] movieassets;

            /// <summary>
            /// Parses the blob as a property list and scans its "$objects" array. It keeps every
            /// string entry longer than 20 characters as an asset uid, and GetMemorysFrom then
            /// looks each one up. It returns null when the blob is null or when parsing throws, and
            /// an empty array when parsing yields no list.
            /// </summary>
            public string[] GetPhotoUids()
            {
                try
                {
                    if (this.movieassets != null)
                    {
                        List<string> uids = new List<string>();
                        var plist = NSPropertyList.FromData(this.movieassets);
                        if (plist != null)
                        {
                            var objects = plist.ContentDict.TryGetArray("$objects");
                            foreach (var obj in objects)
                            {
                                if (obj is string)
                                {
                                    // The length test filters the string entries of the archive. A
                                    // 36-character uuid string passes, while a 10-character key
                                    // string is dropped.
                                    if (obj.ToString().Length > 20)
                                    {
                                        uids.Add(obj.ToString());
                                    }
                                }
                            }
                        }
                        return uids.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while parsing is logged and ends in the null return below, never
                    // in an exception to the caller.
                    Loger.WriteLine("Get Memory Album Photo Uids failed: ", ex);
                }
                // GetMemorysFrom treats a null array as an empty result.
                return null;
            }
        }

        /// <summary>
        /// Row shape for selectMemoryAlbums. Fill converts it into an AlbumInfo so that memories
        /// can share the favorite-folder mapping.
        /// </summary>
        class AlbumMemoryInfo
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public int category;
            [Obfuscation]
            public int icloudstate;
            [Obfuscation]
            public int keyphoto;
            [Obfuscation]
            public object keyphotouid;
            [Obfuscation]
            public string uid;
            [Obfuscation]
            public DateTime createTime;
            [Obfuscation]
            public DateTime lastMoviePlayTime;
            [Obfuscation]
            public DateTime lastViewTime;
            [Obfuscation]
            public double score;
            [Obfuscation]
            public string subtitle;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public byte[] movieassets;
            [Obfuscation]
            public byte[] moviedata;
            [Obfuscation]
            public byte[] photodata;
            [Obfuscation]
            public Kindsubtype subtype;

            /// <summary>
            /// Sets kind to Memories and copies the -16 subtype from the row. In AlbumInfo.Fill for
            /// favorite folders, kind Memories matches no case and goes to the default branch,
            /// where subtype Memories picks the Memories case. photocount is not copied and stays
            /// 0.
            /// </summary>
            public void Fill(AlbumInfo album)
            {
                album.icloudstate = this.icloudstate;
                album.kind = AlbumKind.Memories;
                album.uid = this.uid;
                album.title = this.title;
                album.subtitle = subtitle;
                album.keyphoto = this.keyphoto;
                album.keyphotouid = this.keyphotouid;
                album.id = this.id;
                album.subtype = subtype;
            }
        }

        /// <summary>
        /// Shared row shape for stored albums, built-in smart albums, people and memories. uid and
        /// keyphotouid are typed as object because the column may arrive as bytes, a Guid or text,
        /// and ValueToGuidString handles all three.
        /// </summary>
        class AlbumInfo
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public object uid;
            [Obfuscation]
            public AlbumKind kind;
            [Obfuscation]
            public Kindsubtype subtype;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public int photocount;
            [Obfuscation]
            public int keyphoto;
            [Obfuscation]
            public object keyphotouid;
            [Obfuscation]
            public int icloudstate;
            public string subtitle;

            /// <summary>
            /// Maps the album kind onto a photo-folder record. User, Face, Generic, Event and every
            /// unlisted kind become Virtual, and GetAlbums drops Virtual records. Camera, PhotoLib,
            /// SharedStream, MyStream, VirtualCamera, RecentlyDeleted and Hidden become Real
            /// folders.
            /// </summary>
            public void Fill(IOSPhotoFolderRecord record)
            {
                record.id = this.id;
                // ValueToGuidString returns an empty string for a null uid, so albums without a
                // uuid still get a non-null uid.
                record.uid = ValueToGuidString(this.uid);
                record.title = this.title;
                record.keyPhotoId = ValueToGuidString(this.keyphotouid);
                switch (kind)
                {
                    case AlbumKind.User:
                    case AlbumKind.Face:
                    case AlbumKind.Generic:
                    case AlbumKind.Event:
                        {
                            record.kind = MediaFolderKind.Virtual;
                            record.albumType = AlbumType.Virtual;
                            record.category = MediaFolderCategory.All;
                        }
                        break;

                    case AlbumKind.Camera:
                        {
                            record.kind = MediaFolderKind.Camera;
                            record.category = MediaFolderCategory.Camera;
                            record.albumType = AlbumType.Real;
                            // The stored album title is replaced by the localized Camera Roll
                            // text.
                            record.title = ML.GetText("INF_PhotoCameraRoll", "Camera Roll");
                        }
                        break;
                    case AlbumKind.PhotoLib:
                        {
                            record.kind = MediaFolderKind.Camera;
                            // The Photo Library folder always gets id 0, whatever Z_PK the row
                            // had.
                            record.id = 0;
                            record.category = MediaFolderCategory.PhotoLib;
                            record.albumType = AlbumType.Real;
                            record.title = ML.GetText("INF_PhotoLibrary", "Photo Libary");
                        }
                        break;
                    case AlbumKind.SharedStream:
                        {
                            record.kind = MediaFolderKind.User;
                            record.category = MediaFolderCategory.ShareStream;
                            record.albumType = AlbumType.Real;
                        }
                        break;
                    case AlbumKind.MyStream:
                        {
                            record.kind = MediaFolderKind.Camera;
                            record.category = MediaFolderCategory.MyStream;
                            record.albumType = AlbumType.Real;
                            record.title = ML.GetText("INF_PhotoStream", "My Photo Stream");
                        }
                        break;
                    case AlbumKind.VirtualCamera:
                        {
                            record.kind = MediaFolderKind.Camera;
                            record.category = MediaFolderCategory.Camera;
                            record.albumType = AlbumType.Real;
                            // A zero cloud state keeps the "Camera Roll" default text, and any
                            // other value uses "All Photos". Both share the same text key, so the
                            // default text only matters when no translation is found.
                            if (icloudstate == 0)
                            {
                                record.title = ML.GetText("INF_PhotoCameraRoll", "Camera Roll");
                            }
                            else
                            {
                                record.title = ML.GetText("INF_PhotoCameraRoll", "All Photos");
                            }
                        }
                        break;
                    #region Regions
                    case AlbumKind.RecentlyDeleted:
                        {
                            record.kind = MediaFolderKind.Camera;
                            // Id -6 matches the constant id and kind that
                            // selectRecentlyDeletedAlbum selects.
                            record.id = (int)AlbumKind.RecentlyDeleted;
                            // A new random uid is made on every Fill, so this folder's uid differs
                            // between calls to GetAlbums.
                            record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
                            record.albumType = AlbumType.Real;
                            record.category = MediaFolderCategory.RecentlyDeleted;
                            record.title = ML.GetText("INF_RecentlyDeleted", "Recently Deleted");
                        }
                        break;
                    case AlbumKind.Hidden:
                        {
                            record.kind = MediaFolderKind.Camera;
                            // Id -16 matches selectHiddenAlbum. As with RecentlyDeleted, the uid
                            // is regenerated on every call.
                            record.id = (int)AlbumKind.Hidden;
                            record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
                            record.albumType = AlbumType.Real;
                            record.category = MediaFolderCategory.Hidden;
                            record.title = ML.GetText("INF_Hidden", "Hidden");
                        }
                        break;
                    #endregion
                    // Unknown kinds become Virtual user folders, which GetAlbums then leaves out.
                    default:
                        {
                            record.kind = MediaFolderKind.User;
                            record.albumType = AlbumType.Virtual;
                            record.category = MediaFolderCategory.All;
                        }
                        break;
                }
            }
            /// <summary>
            /// Maps an album onto a favorite-folder record. Stored Generic, Face and Event albums
            /// become smart albums, and User albums become virtual albums. The built-in queries
            /// select a subtype but no kind, so kind stays None and those rows reach the default
            /// branch, where the subtype decides.
            /// </summary>
            public void Fill(IOSFavoriteFolderRecord record)
            {
                record.id = this.id;
                record.uid = ValueToGuidString(this.uid);
                record.title = this.title;
                record.keyPhotoId = ValueToGuidString(this.keyphotouid);
                switch (kind)
                {
                    case AlbumKind.Generic:
                        {
                            record.kind = MediaFolderKind.All;
                            record.category = MediaFolderCategory.SmartAlbum;
                            record.subClass = FavoriteSubClass.Generic;
                            record.albumType = AlbumType.Virtual;
                        }
                        break;
                    case AlbumKind.Face:
                        {
                            record.kind = MediaFolderKind.All;
                            record.category = MediaFolderCategory.SmartAlbum;
                            record.subClass = FavoriteSubClass.Face;
                            record.albumType = AlbumType.Virtual;
                        }
                        break;
                    case AlbumKind.Event:
                        {
                            record.kind = MediaFolderKind.All;
                            record.category = MediaFolderCategory.SmartAlbum;
                            record.subClass = FavoriteSubClass.Event;
                            record.albumType = AlbumType.Virtual;
                        }
                        break;
                    case AlbumKind.User:
                        {
                            record.kind = MediaFolderKind.All;
                            record.category = MediaFolderCategory.VirtualAlbum;
                            record.subClass = FavoriteSubClass.Generic;
                            record.albumType = AlbumType.Virtual;
                        }
                        break;
                    case AlbumKind.LastImport:
                        {
                            record.kind = MediaFolderKind.Camera;
                            // A fixed uid and fixed Kindsubtype-based subclass identify the
                            // last-import folder on every call.
                            record.uid = "53CA8F81-666D-40D5-B492-4BA1F6B8F341";
                            // The subclass holds the raw Kindsubtype value (-9) cast to
                            // FavoriteSubClass, not a named FavoriteSubClass member.
                            record.subClass = (FavoriteSubClass)(Kindsubtype.LastImport);
                            record.albumType = AlbumType.Virtual;
                            record.category = MediaFolderCategory.VirtualAlbum;
                            record.title = ML.GetText("INF_LastImport", "LastImport");

                        }
                        break;
                    default:
                        {
                            // Every case below sets albumType to Virtual, except the default.
                            // GetFolderRecords keeps only Virtual records, so an unknown subtype
                            // never reaches the favorites list.
                            switch (subtype)
                            {
                                #region Regions
                                case Kindsubtype.Memories:
                                    {
                                        record.kind = MediaFolderKind.Camera;
                                        record.albumType = AlbumType.Virtual;
                                        record.subClass = (FavoriteSubClass)Kindsubtype.Memories;
                                        record.category = MediaFolderCategory.RegularAlbum;
                                        // The title comes from the memory row. When that is empty,
                                        // the memory's subtitle is used.
                                        if (string.IsNullOrEmpty(record.title))
                                        {
                                            record.title = subtitle;
                                        }
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.DepthEffect:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        // Id and uid are fixed per built-in album, so every call
                                        // gives the same identity. GetFolderRecords later replaces
                                        // this title with "Portrait" on version 12 and later.
                                        record.id = (int)Kindsubtype.DepthEffect;
                                        record.uid = "695E1439-3C26-4d54-9AB3-488B86FED069";
                                        record.subClass = (FavoriteSubClass)subtype;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_DepthEffect", "DepthEffect");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.People:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.subClass = FavoriteSubClass.People;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        // The person's name is kept only when present. Unnamed
                                        // people are numbered later by GetFolderRecords.
                                        if (!string.IsNullOrEmpty(title))
                                        {
                                            record.title = title;
                                        }
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.Places:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        // Places uses the same id and uid on every call. Unlike
                                        // the row from selectPlaceAlbum, the uid is the one
                                        // written here.
                                        record.id = (int)Kindsubtype.Places;
                                        record.uid = "13A4349C-0597-416c-8A82-043D83AB3A54";
                                        record.subClass = FavoriteSubClass.Places;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_Places", "Places");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.Favorites:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = (int)Kindsubtype.Favorites;
                                        record.uid = "F1792C63-3E10-44AB-8072-1387CD383467";
                                        record.subClass = FavoriteSubClass.Favorites;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_Favorites", "Favorites");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.Selfies:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = (int)Kindsubtype.Selfies;
                                        record.uid = "97693223-2B08-4A95-B09F-8BDEFE113C07";
                                        record.subClass = FavoriteSubClass.Selfies;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_Selfies", "Selfies");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.Panoramas:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        // The fixed ids in these cases need not equal the subtype.
                                        // Videos, for example, has subtype -1 but id -7, and
                                        // Bursts has subtype -7 but id -8.
                                        record.id = -1;
                                        record.uid = "428B64AA-0D5A-4AA8-969B-A3F02DE1E0D6";
                                        record.subClass = FavoriteSubClass.Panoramas;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_Panoramas", "Panoramas");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.Videos:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = -7;
                                        record.uid = "5E223119-2205-4EA4-A8DF-FDC4E330549D";
                                        record.subClass = FavoriteSubClass.Videos;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_Videos", "Videos");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.Bursts:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = -8;
                                        record.uid = "C2E905F4-18F4-40C2-BC13-5300BD648807";
                                        record.subClass = FavoriteSubClass.Bursts;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_Bursts", "Bursts");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.Screenshots:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = -2;
                                        record.uid = "72F0E12B-03EA-411E-A47A-1DD6FF834A02";
                                        record.subClass = FavoriteSubClass.Screenshots;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_Screenshot", "Screenshots");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.AllImport:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = -9;
                                        record.uid = "3F556EAE-B072-4055-B41E-BEDA118386C5";
                                        record.subClass = FavoriteSubClass.AllImport;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_AllImport", "AllImport");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.LivePhotos:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = (int)Kindsubtype.Places;
                                        record.uid = "41FB45A6-8AFA-4538-A24B-CB6EDBFFC8DC";
                                        record.subClass = FavoriteSubClass.LivePhotos;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_LivePhotos", "LivePhotos");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.Animated:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = (int)Kindsubtype.Animated;
                                        record.uid = "E451A714-8C6D-4906-B59A-13728F824A04";
                                        record.subClass = (FavoriteSubClass)subtype;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_Animated", "Animated");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.SloMo:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = -3;
                                        record.uid = "B9F97794-70FC-4C86-A0EA-355C7A7AFD4B";
                                        record.subClass = FavoriteSubClass.SloMo;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_SloMo", "Slo-mo");
                                    }
                                    break;
                                #endregion

                                #region Regions
                                case Kindsubtype.TimeLapse:
                                    {
                                        record.kind = MediaFolderKind.All;
                                        record.id = -4;
                                        record.uid = "840F7216-F10E-4D47-9935-10AF08046573";
                                        record.subClass = FavoriteSubClass.TimeLapse;
                                        record.albumType = AlbumType.Virtual;
                                        record.category = MediaFolderCategory.VirtualAlbum;
                                        record.title = ML.GetText("INF_TimeLapse", "Time-lapse");
                                    }
                                    break;
                                #endregion

                                // A random uid and a Real album type. GetFolderRecords skips Real
                                // records, so this branch only fills a record that is then thrown
                                // away.
                                default:
                                    {
                                        record.uid = GuidHelper.ToUUIDString(Guid.NewGuid());
                                        record.albumType = AlbumType.Real;
                                        record.category = MediaFolderCategory.All;
                                        record.subClass = FavoriteSubClass.Generic;
                                    }
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Minimal row for listing a favorite folder's items. order comes from the Z_FOK join
        /// column in the virtual-album query.
        /// </summary>
        class FavoriteInfo
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public object uid;
            [Obfuscation]
            public int order;
            [Obfuscation]
            public AssetType assetype;
            /// <summary>
            /// Each call makes a new random record id. mediaId is the asset uuid, and the category
            /// follows the saved asset type.
            /// </summary>
            public void Fill(IOSFavoriteItemRecord record)
            {
                record.id = GuidHelper.ToUUIDString(Guid.NewGuid());
                record.order = this.order;
                record.mediaId = ValueToGuidString(this.uid);
                switch (this.assetype)
                {
                    case AssetType.None:
                    case AssetType.Camera:
                    // Imported assets are filed under Camera, and unlisted saved types fall back
                    // to PhotoLib.
                    case AssetType.Import:
                        {
                            record.category = MediaFolderCategory.Camera;
                        }
                        break;
                    case AssetType.PhotoLib:
                        {
                            record.category = MediaFolderCategory.PhotoLib;
                        }
                        break;
                    case AssetType.MyStream:
                        {
                            record.category = MediaFolderCategory.MyStream;
                        }
                        break;
                    case AssetType.ShareStream:
                        {
                            record.category = MediaFolderCategory.ShareStream;
                        }
                        break;
                    case AssetType.iCloudCamera:
                        {
                            record.category = MediaFolderCategory.iCloudCamera;
                        }
                        break;
                    default:
                        record.category = MediaFolderCategory.PhotoLib;
                        break;
                }
            }
        }

        /// <summary>
        /// Full asset row produced by selectPhotoFieldsSql. Columns added only for versions 7 and 8
        /// are absent from the SQL built for older databases.
        /// </summary>
        class PhotoInfo
        {
            [Obfuscation]
            public int id;
            [Obfuscation]
            public object uid;
            [Obfuscation]
            public string title;
            [Obfuscation]
            public string filename;
            [Obfuscation]
            public string directory;
            [Obfuscation]
            public string uti;
            [Obfuscation]
            public long filesize;
            [Obfuscation]
            public AssetKind kind;
            /// <summary>
            /// These dates are cast to double in SQL and passed into the record without conversion.
            /// </summary>
            [Obfuscation]
            public double addeddbTime;
            [Obfuscation]
            public double datecreated;
            [Obfuscation]
            public double datemodified;
            [Obfuscation]
            public AssetType assetype;
            [Obfuscation]
            public int thumbnailIndex;
            /// <summary>
            /// Expected to hold two 8-byte doubles. Fill checks for exactly 16 bytes.
            /// </summary>
            [Obfuscation]
            public byte[] locationdata;
            [Obfuscation]
            public int width;
            [Obfuscation]
            public int height;
            [Obfuscation]
            public int complete;
            [Obfuscation]
            public double duration;
            [Obfuscation]
            public string originalfilename;
            [Obfuscation]
            public int isadjustments;
            [Obfuscation]
            public string editorid;
            [Obfuscation]
            public Kindsubtype kindsubtype;
            [Obfuscation]
            public int ZFAVORITE;
            [Obfuscation]
            public string ZAVALANCHEUUID;
            [Obfuscation]
            public int ZAVALANCHEPICKTYPE;
            [Obfuscation]
            public int ZMOMENT;
            [Obfuscation]
            public string master_fingerprint;

            /// <summary>
            /// Copies the row into a photo record, then derives path, extension, MIME type, storage
            /// medium, location, media type and state flags.
            /// </summary>
            public void Fill(IOSPhotoRecord record)
            {
                record.id = this.id;
                record.uid = ValueToGuidString(this.uid);
                record.syntitle = title;
                record.filename = this.filename;
                record.originalfilename = originalfilename;
                record.master_fingerprint = master_fingerprint;

                // Title falls back to the file name without its extension. For example,
                // "IMG_0001.HEIC" gives "IMG_0001".
                if (string.IsNullOrEmpty(record.title))
                {
                    record.title = UnixPath.GetFileNameWithoutExtension(filename);
                }
                // Path is directory plus file name with Unix separators. The check below depends
                // on this relative form.
                record.path = UnixPath.Combine(this.directory, this.filename);
                if (!string.IsNullOrEmpty(this.filename))
                {
                    record.extension = UnixPath.GetExtensionWithoutDot(this.filename);
                }
                record.mimetype = MimeTypes.FromUTIType(this.uti);
                record.storeMedium = StoreMedium.Internal;
                // Assets not saved as PhotoLib whose path does not start with "DCIM" are marked
                // AppSpecific. For example, "DCIM/100/IMG_1.JPG" stays Internal.
                if (this.assetype != AssetType.PhotoLib && !record.path.StartsWith("DCIM"))
                {
                    record.storeMedium = StoreMedium.AppSpecific;
                }
                record.addeddbTime = this.addeddbTime;

                record.datecreated = this.datecreated;
                record.datemodified = this.datemodified;
                record.filesize = this.filesize;
                record.thumbnailindex = this.thumbnailIndex;
                record.resolution = new Size(this.width, this.height);
                record.duration = this.duration;

                // Latitude is read from bytes 0–7 and longitude from bytes 8–15, in BitConverter's
                // machine byte order. Any other length, including null, gives PositiveInfinity for
                // both, which marks "no location".
                if (this.locationdata != null && this.locationdata.Length == 16)
                {
                    record.latitude = BitConverter.ToDouble(this.locationdata, 0);
                    record.longitude = BitConverter.ToDouble(this.locationdata, 8);
                }
                else
                {
                    record.latitude = double.PositiveInfinity;
                    record.longitude = double.PositiveInfinity;
                }

                switch (kind)
                {
                    case AssetKind.Video:
                        {
                            // A Video-kind asset with a JPG extension, compared without regard to
                            // case, is reported as a photo.
                            if (string.Equals(record.extension, "JPG", StringComparison.OrdinalIgnoreCase))
                            {
                                record.mediaType = MediaType.Photo;
                            }
                            else
                            {
                                record.mediaType = MediaType.Video;
                            }
                        }
                        break;
                    case AssetKind.Photo:
                        {
                            record.mediaType = MediaType.Photo;
                        }
                        break;
                    case AssetKind.Audio:
                        {
                            record.mediaType = MediaType.Audio;
                        }
                        break;
                    default:
                        break;
                }
                // The Modified flag is set when the adjustments flag is non-zero or an editor id
                // is present.
                if (this.isadjustments != 0 || !string.IsNullOrEmpty(this.editorid))
                {
                    record.state |= IOSPhotoStates.Modified;
                }
                if (this.kindsubtype == Kindsubtype.LivePhotos)
                {
                    record.state |= IOSPhotoStates.LivePhoto;
                    // The Live Photo movie is assumed to sit next to the still under the same base
                    // name. For example, "DCIM/100/IMG_1.HEIC" gives "DCIM/100/IMG_1.MOV".
                    record.LivePhotoPath = UnixPath.ChangeExtension(record.path, ".MOV");
                    record.LivePhotoName = UnixPath.ChangeExtension(record.filename, ".MOV");
                }

                if (HEIF.IsHEICFile(filename))
                {
                    record.state |= IOSPhotoStates.HEIF;
                }

                if (ZFAVORITE != 0)
                {
                    record.state |= IOSPhotoStates.Favorite;
                }

                // burstuid is set whenever the asset has a burst uuid, but the Burst state flag
                // also needs a non-zero ZMOMENT.
                if (!string.IsNullOrEmpty(ZAVALANCHEUUID))
                {
                    if (ZMOMENT != 0)
                    {
                        record.state |= IOSPhotoStates.Burst;
                    }
                    record.burstuid = ZAVALANCHEUUID;
                }
            }
            /// <summary>
            /// Same category mapping as FavoriteInfo.Fill, but without order. Here Import is
            /// unlisted and falls through to PhotoLib.
            /// </summary>
            public void Fill(IOSFavoriteItemRecord record)
            {
                record.id = GuidHelper.ToUUIDString(Guid.NewGuid());
                record.mediaId = ValueToGuidString(this.uid);
                switch (this.assetype)
                {
                    case AssetType.None:
                    case AssetType.Camera:
                        {
                            record.category = MediaFolderCategory.Camera;
                        }
                        break;
                    case AssetType.MyStream:
                        {
                            record.category = MediaFolderCategory.MyStream;
                        }
                        break;
                    case AssetType.ShareStream:
                        {
                            record.category = MediaFolderCategory.ShareStream;
                        }
                        break;
                    case AssetType.iCloudCamera:
                        {
                            record.category = MediaFolderCategory.iCloudCamera;
                        }
                        break;
                    case AssetType.PhotoLib:
                    default:
                        {
                            record.category = MediaFolderCategory.PhotoLib;
                        }
                        break;
                }
            }
        }
        #region Init & Dispose

        /// <summary>
        /// Checked on each call, so it reflects whether the file exists now.
        /// </summary>
        public bool Exists { get { return File.Exists(dbPath); } }

        /// <summary>
        /// Opens the helper with Unix-epoch date handling and builds all version-dependent SQL at
        /// once. The file is not checked here, and Exists guards only InitPrimaryKeys.
        /// </summary>
        public PhotoDB5(string dbPath, Version dbVersion)
        {
            this.dbPath = dbPath;
            this.dbVersion = dbVersion;
            connection = new SqliteHelper(dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Unspecified);
            InitSqls(dbVersion);
        }

        /// <summary>
        /// Takes the photos database path and product version from a backup.
        /// </summary>
        public PhotoDB5(IIOSBackupStorage backupInfo)
            : this(backupInfo.GetBackupFilePath(IOSBackupFileIds.PhotosDB), backupInfo.ProductVersion)
        {

        }

        /// <summary>
        /// The finalizer passes false, so the connection is left alone when the object is collected
        /// without Dispose.
        /// </summary>
        ~PhotoDB5()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the connection, then suppresses the finalizer because nothing is left for it to
        /// do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit path disposes managed state. A second call disposes the connection
        /// again, because the field is not cleared.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// Loads Z_PRIMARYKEY once, and only when the file exists. Otherwise it leaves the entity
        /// fields at 0 and tries again on the next call. FaceAlbum is preferred, with
        /// LegacyFaceAlbum as the fallback.
        /// </summary>
        void InitPrimaryKeys()
        {
            if (Exists && primaryKeys == null)
            {
                primaryKeys = GetPrimayKeys();
                PrimaryKey key = primaryKeys.Find(IsAlbumKey);
                if (key != null)
                {
                    albumsuper = key.super;
                }
                key = primaryKeys.Find(IsFaceAlbumKey);
                if (key != null)
                {
                    facealbumsuper = key.super;
                }
                else
                {
                    key = primaryKeys.Find(IsLegacyFaceAlbumKey);
                    if (key != null)
                    {
                        facealbumsuper = key.super;
                    }
                }
                key = primaryKeys.Find(IsAssetKey);
                if (key != null)
                {
                    assetsuper = key.super;
                    // From version 14 the asset's own entity number is used instead of its
                    // parent's. For an Asset row with Z_ENT 3 and Z_SUPER 0, assetsuper is 3 on
                    // version 14 and 0 before.
                    if (dbVersion.Major >= 14)
                    {
                        assetsuper = key.id;
                    }
                }
            }
        }

        /// <summary>
        /// Key names are matched ignoring case, using the current culture's rules.
        /// </summary>
        private bool IsAlbumKey(PrimaryKey key)
        {
            return string.Equals(key.name, "Album", StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsFaceAlbumKey(PrimaryKey key)
        {
            return string.Equals(key.name, "FaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsLegacyFaceAlbumKey(PrimaryKey key)
        {
            return string.Equals(key.name, "LegacyFaceAlbum", StringComparison.CurrentCultureIgnoreCase);
        }

        private bool IsAssetKey(PrimaryKey key)
        {
            return string.Equals(key.name, "Asset", StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion
        #region Regions
        /// <summary>
        /// Finds the asset's Z_PK by uuid, then reads its album links. It deletes the attribute
        /// row, the asset row and the links, then updates each album it was in. Any exception is
        /// logged and gives false.
        /// </summary>
        public bool DeletePhoto(object id)
        {
            const string SelectPhotoId = "select Z_PK from ZGENERICASSET where ZUUID = @uid";
            const string selectPhotoIdiOS14 = "select Z_PK from ZASSET where ZUUID = @uid";

            const string SelectAlbumByPhotoId = "SELECT Z_{0}ALBUMS as albumId FROM Z_{0}ASSETS WHERE Z_{1}ASSETS = @photoId";
            const string DeleteZADDITIONALASSETATTRIBUTES = "DELETE FROM ZADDITIONALASSETATTRIBUTES WHERE ZASSET = @photoId";
            const string DeleteZGENERICASSET = "DELETE FROM ZGENERICASSET WHERE Z_PK = @photoId";
            const string DeleteZASSETiOS14 = "DELETE FROM ZASSET WHERE Z_PK = @photoId";
            const string DeleteFromRelationTable = "DELETE FROM Z_{0}ASSETS WHERE Z_{1}ASSETS = @photoId";

            const string SelectCoverId = "SELECT MAX(Z_{0}ASSETS) as coverId FROM Z_{1}ASSETS WHERE Z_{1}ALBUMS = @albumId";
            const string SelectCover = "SELECT ZKEYASSET as coverId FROM ZGENERICALBUM WHERE Z_PK = @albumId";
            const string UpdateCover = "UPDATE ZGENERICALBUM SET ZKEYASSET = @coverId WHERE Z_PK = @albumId";

            const string UpdateAlbumByAlbumId = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT-1, ZCACHEDPHOTOSCOUNT = ZCACHEDPHOTOSCOUNT-1 WHERE Z_PK = @albumId";
            try
            {
                InitPrimaryKeys();
                int photoId = 0;

                // The uuid lookup must use the same asset table as the delete below, ZASSET from
                // version 14.
                if (dbVersion.Major >= 14)
                {
                    photoId = connection.ExecuteIntScalar(selectPhotoIdiOS14, new SQLiteParameter("@uid", id));
                }
                else
                {
                    photoId = connection.ExecuteIntScalar(SelectPhotoId, new SQLiteParameter("@uid", id));
                }
                var ps = new SQLiteParameter("@photoId", photoId);
                // Placeholder order here is {0} = facealbumsuper, {1} = assetsuper. With 26 and 3
                // this reads "SELECT Z_26ALBUMS as albumId FROM Z_26ASSETS WHERE Z_3ASSETS =
                // @photoId".
                var selectAlbumByPhotoId = string.Format(SelectAlbumByPhotoId, facealbumsuper, assetsuper);
                var deleteFromRelationTable = string.Format(DeleteFromRelationTable, facealbumsuper, assetsuper);
                // The arguments are passed in reverse order because the template puts the asset
                // column first. With 3 and 26 this reads "SELECT MAX(Z_3ASSETS) as coverId FROM
                // Z_26ASSETS WHERE Z_26ALBUMS = @albumId".
                var selectCoverId = string.Format(SelectCoverId, assetsuper, facealbumsuper);

                // Album ids must be read before the link rows are deleted, or the per-album
                // updates below would find nothing.
                var albumids = connection.ExecuteIntList(selectAlbumByPhotoId, ps);
                connection.ExecuteNonQuery(DeleteZADDITIONALASSETATTRIBUTES, ps);
                if (dbVersion.Major >= 14)
                {
                    connection.ExecuteNonQuery(DeleteZASSETiOS14, ps);
                }
                else
                {
                    connection.ExecuteNonQuery(DeleteZGENERICASSET, ps);
                }

                // Removes every link from this asset to any album in one statement.
                connection.ExecuteNonQuery(deleteFromRelationTable, ps);

                if (albumids != null && albumids.Count > 0)
                {
                    foreach (var albumid in albumids)
                    {
                        var ps2 = new SQLiteParameter("@albumId", albumid);
                        // Both cached counts of each album drop by one per deleted asset.
                        connection.ExecuteNonQuery(UpdateAlbumByAlbumId, ps2);
                        var currentCoverId = connection.ExecuteIntScalar(SelectCover, ps2);
                        // The cover is replaced only when it was the deleted asset. The new cover
                        // is the highest asset Z_PK still linked to that album.
                        if (currentCoverId == photoId)
                        {
                            var coverId = connection.ExecuteIntScalar(selectCoverId, ps2);
                            var ps3 = new SQLiteParameter[] { new SQLiteParameter("@albumId", albumid), new SQLiteParameter("@coverId", coverId) };
                            connection.ExecuteNonQuery(UpdateCover, ps3);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.WriteLine("DeletePhoto failed: " + id, ex);
                return false;
            }
        }

        /// <summary>
        /// Empties the attribute table, the asset table for this version and the album-link table
        /// in one batched call. Album rows, with their cached counts and covers, are not changed
        /// here.
        /// </summary>
        public bool ClearPhotos()
        {
            const string ClearZADDITIONALASSETATTRIBUTES = "DELETE FROM ZADDITIONALASSETATTRIBUTES";
            const string ClearZGENERICASSET = "DELETE FROM ZGENERICASSET";
            const string ClearZASSETiOS14 = "DELETE FROM ZASSET";
            const string ClearPhotoAlbum = "DELETE FROM Z_{0}ASSETS";

            try
            {
                InitPrimaryKeys();
                // This template has only the {0} placeholder, which is filled with facealbumsuper.
                var clearPhotoAlbum = string.Format(ClearPhotoAlbum, facealbumsuper);
                var sqls = new List<string>();
                sqls.Add(ClearZADDITIONALASSETATTRIBUTES);
                if (dbVersion.Major >= 14)
                {
                    sqls.Add(ClearZASSETiOS14);
                }
                else
                {
                    sqls.Add(ClearZGENERICASSET);
                }
                sqls.Add(clearPhotoAlbum);

                connection.ExecuteNonQuery(sqls.ToArray());
            }
            catch (Exception ex)
            {
                Loger.WriteLine("ClearPhotos failed: ", ex);
                return false;
            }
            return true;
        }
        #endregion
        #region Public
        /// <summary>
        /// Counts every asset row, including trashed and hidden ones, because no filter is applied.
        /// </summary>
        public int GetPhotoCount()
        {
            const string selectPhotoCountSql = "select count(*) as count from ZGENERICASSET";
            const string selectPhotoCountSqliOS14 = "select count(*) as count from ZASSET";
            if (dbVersion.Major >= 14)
            {
                return connection.ExecuteIntScalar(selectPhotoCountSqliOS14);
            }
            return connection.ExecuteIntScalar(selectPhotoCountSql);
        }

        /// <summary>
        /// Left-joins each asset to its attributes and sums ZORIGINALFILESIZE. Assets with no
        /// attribute row add NULL, which SQL SUM ignores.
        /// </summary>
        public Int64 GetAllPhotoSize()
        {
            var selectTempPhotoSize = "select sum(addasset.ZORIGINALFILESIZE) from {0} as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET";
            var assetTable = "ZGENERICASSET";

            if (dbVersion.Major >= 14)
            {
                assetTable = "ZASSET";
            }
            var selectPhotoSizeSql = string.Format(selectTempPhotoSize, assetTable);
            return connection.ExecuteInt64Scalar(selectPhotoSizeSql);
        }

        /// <summary>
        /// Passes through to QueryAlbumKind, which gives PhotoLib on any query failure.
        /// </summary>
        public PhotoDB5.AlbumKind GetAlbumKind(string uid)
        {
            return QueryAlbumKind(uid);
        }

        /// <summary>
        /// Yields the Recently Deleted album first, then Hidden, then the stored albums. The first
        /// two are null below versions 8 and 12 and are then skipped.
        /// </summary>
        IEnumerable<PhotoDB5.AlbumInfo> GetAllAlbumInfos()
        {
            var deletedInfo = QueryRecentlyDeletedAlbums();
            if (deletedInfo != null)
            {
                yield return deletedInfo;
            }
            var hiddenInfo = QueryHiddenAlbums();
            if (hiddenInfo != null)
            {
                yield return hiddenInfo;
            }

            foreach (var info in QueryAlbums())
            {
                yield return info;
            }
        }

        /// <summary>
        /// Fills a folder record per album and keeps one camera and one Photo Library folder, the
        /// first of each. It drops Virtual records and any record with no title and a zero count.
        /// It then makes sure both special folders exist and puts the camera first. For example,
        /// [Camera, MyStream] with no PhotoLib becomes [Camera, PhotoLib, MyStream].
        /// </summary>
        public IEnumerable<IOSPhotoFolderRecord> GetAlbums()
        {
            var result = new List<IOSPhotoFolderRecord>();
            IOSPhotoFolderRecord cameraRecord = null;
            IOSPhotoFolderRecord photoLibRecord = null;
            foreach (var info in GetAllAlbumInfos())
            {
                try
                {
                    var record = new IOSPhotoFolderRecord();
                    info.Fill(record);
                    switch (info.kind)
                    {
                        case AlbumKind.VirtualCamera:
                        case AlbumKind.Camera:
                            {
                                if (cameraRecord != null)
                                {
                                    // Inside the foreach, this continue skips the whole album, not
                                    // just the switch.
                                    continue;
                                }
                                cameraRecord = record;
                            }
                            break;
                        case AlbumKind.PhotoLib:
                            {
                                if (photoLibRecord != null)
                                {
                                    continue;
                                }
                                if (string.IsNullOrEmpty(record.title))
                                {
                                    record.title = ML.GetText("INF_PhotoLibrary", "Photo Library");
                                }
                                photoLibRecord = record;
                            }
                            break;
                        case AlbumKind.Hidden:
                            {
                                if (string.IsNullOrEmpty(record.title))
                                {
                                    record.title = ML.GetText("INF_Hidden", "Hidden");
                                }
                            }
                            break;
                        case AlbumKind.RecentlyDeleted:
                            {
                                // An empty Recently Deleted album is left out entirely.
                                if (info.photocount == 0)
                                    continue;
                                if (string.IsNullOrEmpty(record.title))
                                {
                                    record.title = ML.GetText("INF_RecentlyDeleted", "Recently Deleted");
                                }
                            }
                            break;
                        case AlbumKind.People:
                            {
                                if (string.IsNullOrEmpty(record.title))
                                {
                                    record.title = ML.GetText("INF_People", "People");
                                }
                            }
                            break;
                    }
                    // Virtual records are left out here. GetFavoriteAlbums lists them instead.
                    if (record.albumType == AlbumType.Virtual)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(record.title) || info.photocount != 0)
                    {
                        result.Add(record);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one album is logged, and the loop goes on with the next.
                    Loger.WriteLine(string.Format("Parse Album {0} Error: ", info.title), ex);
                }
            }
            if (photoLibRecord == null)
            {
                // Goes right after the camera when one exists, and at the front otherwise.
                photoLibRecord = new IOSPhotoFolderRecord(PHOTOLIB_ID, LIBALBUM_GUID, ML.GetText("INF_PhotoLibrary", "Photo Library"), MediaFolderCategory.PhotoLib, AlbumType.Real);
                if (cameraRecord != null)
                {
                    result.Insert(1, photoLibRecord);
                }
                else
                {
                    result.Insert(0, photoLibRecord);
                }
            }
            if (cameraRecord != null)
            {
                // The camera is moved to the front only when the list has other entries and the
                // camera is not already first.
                if (result.Count > 1 && !object.ReferenceEquals(result[0], cameraRecord))
                {
                    result.Remove(cameraRecord);
                    result.Insert(0, cameraRecord);
                }
            }
            else if (cameraRecord == null)
            {
                // The created Camera Roll uses id -2 and the fixed camera uid.
                cameraRecord = new IOSPhotoFolderRecord(-2, CameraAlbumGUID, ML.GetText("INF_PhotoCameraRoll", "Camera Roll"), MediaFolderCategory.Camera, AlbumType.Real);
                result.Insert(0, cameraRecord);
            }
            return result;
        }

        /// <summary>
        /// Fills a favorite-folder record per album, skipping null entries returned by queries
        /// gated on version. Unnamed People albums are numbered in order of enumeration, as
        /// People1, People2 and so on.
        /// </summary>
        IEnumerable<IOSFavoriteFolderRecord> GetFolderRecords(IEnumerable<AlbumInfo> albums)
        {
            int virtualAlbumIndex = 0;
            foreach (var info in albums)
            {
                if (info == null)
                    continue;
                IOSFavoriteFolderRecord record = new IOSFavoriteFolderRecord();
                info.Fill(record);
                if (record.subClass == FavoriteSubClass.People && string.IsNullOrEmpty(info.title))
                {
                    virtualAlbumIndex++;
                    record.title = string.Format("People{0}", virtualAlbumIndex);
                }

                // From version 12, these two subclasses get the "Imports" and "Portrait" texts,
                // overriding Fill's titles.
                if (dbVersion.Major >= 12)
                {
                    if (record.subClass == FavoriteSubClass.AllImport)
                    {
                        record.title = ML.GetText("INF_Imports", "Imports");
                    }
                    else if (record.subClass == FavoriteSubClass.DepthEffect)
                    {
                        record.title = ML.GetText("INF_Portrait", "Portrait");
                    }
                }

                // && binds tighter than ||, so a record is skipped when it is Real, or when it is
                // a LastImport or DepthEffect album with a zero count.
                if (record.albumType != AlbumType.Virtual || (info.kind == AlbumKind.LastImport || info.kind == AlbumKind.DepthEffect) && info.photocount == 0)
                {
                    continue;
                }
                yield return record;
            }
        }
        /// <summary>
        /// Fixed order: memories, then favorites and selfies (only with a positive count), then
        /// videos, bursts and animated, then each camera subtype with a positive count, then
        /// imports, places, people and depth effect. Each is gated on its version.
        /// </summary>
        IEnumerable<AlbumInfo> GetVirtualAlbumInfos()
        {
            AlbumInfo info = null;

            if (dbVersion.Major >= 10)
            {
                foreach (var memoryInfo in QueryMemoryAlbums())
                {
                    yield return memoryInfo;
                }
            }
            info = QueryFavoritesAlbum();
            if (info != null && info.photocount > 0)
            {
                yield return info;
            }
            info = QuerySelfiesAlbum();
            if (info != null && info.photocount > 0)
            {
                yield return info;
            }
            // These three may yield null on older versions. GetFolderRecords skips the nulls.
            yield return QueryCameraVideosAlbum();
            yield return QueryCameraBurstsAlbum();
            yield return QueryCameraGifAnimatedAlbum();

            var infos = QueryCameraVirtualAlbums();
            if (infos != null)
            {
                foreach (var ainfo in infos)
                {
                    if (ainfo.photocount <= 0)
                        continue;
                    yield return ainfo;
                }
            }
            if (dbVersion.Major >= 9)
            {
                yield return QueryCameraAllImportAlbum();
            }

            if (dbVersion.Major >= 10)
            {
                info = QueryPlacesAlbum();
                if (info != null)
                {
                    yield return info;
                }
            }
            if (dbVersion.Major >= 10)
            {
                var ainfos = QueryPeopleAlbums();
                if (ainfos != null)
                {
                    foreach (var ainfo in ainfos)
                    {
                        yield return ainfo;
                    }
                }
            }
            if (dbVersion.Major >= 10)
            {
                yield return QueryDepthEffectAlbum();
            }
        }

        IEnumerable<IOSFavoriteFolderRecord> GetVirtualFavoriteAlbums()
        {
            return GetFolderRecords(GetVirtualAlbumInfos());
        }

        /// <summary>
        /// Lists the built-in virtual albums first, then stored albums. Fill turns a stored camera
        /// album (kind 1000, subtype 0) into a Real record, which GetFolderRecords drops.
        /// </summary>
        public IEnumerable<IOSFavoriteFolderRecord> GetFavoriteAlbums()
        {
            foreach (var folder in GetVirtualFavoriteAlbums())
            {
                yield return folder;
            }
            foreach (var folder in GetFolderRecords(QueryAlbums()))
            {
                yield return folder;
            }
        }

        /// <summary>
        /// Lists a folder's assets as photo records. Camera and cloud folders force AppSpecific
        /// storage, Recently Deleted items are marked Deleted, and the WantCache attribute is
        /// cleared for Recently Deleted, Hidden and RecentBurst folders.
        /// </summary>
        public IEnumerable<IOSPhotoRecord> GetPhotos(IBaseIOSPhotoFolder folder)
        {
            foreach (var info in QueryPhotos(folder))
            {
                IOSPhotoRecord record = null;
                try
                {
                    record = new IOSPhotoRecord();
                    info.Fill(record);
                    switch (folder.Category)
                    {
                        case MediaFolderCategory.Camera:
                        case MediaFolderCategory.iCloudCamera:
                        case MediaFolderCategory.iCloudShareAlbum:
                            {
                                record.storeMedium = StoreMedium.AppSpecific;
                            }
                            break;
                    }

                    if (folder.Category == MediaFolderCategory.RecentlyDeleted)
                    {
                        record.RecoveryState = RecoveryDataItemState.Deleted;
                    }
                    if (folder.Category == MediaFolderCategory.RecentlyDeleted ||
                        folder.Category == MediaFolderCategory.Hidden ||
                        folder.Category == MediaFolderCategory.RecentBurst)
                    {
                        // Clears only the WantCache bit and leaves every other attribute bit as it
                        // is.
                        if ((record.attrs & MediaAttributes.WantCache) == MediaAttributes.WantCache)
                        {
                            record.attrs &= ~MediaAttributes.WantCache;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while filling one photo is logged, and enumeration goes on.
                    Loger.WriteLine(string.Format("Parse Photo {0} Error: ", info.title), ex);
                }
                if (record != null)
                {
                    yield return record;
                }
            }
        }

        /// <summary>
        /// Lists a favorite folder's items through the subclass dispatch in QueryPhotos. Each
        /// item's Fill errors are logged, and enumeration goes on.
        /// </summary>
        public IEnumerable<IOSFavoriteItemRecord> GetPhotos(IBaseIOSFavoriteFolder folder)
        {
            foreach (var info in QueryPhotos(folder))
            {
                IOSFavoriteItemRecord record = null;
                try
                {
                    record = new IOSFavoriteItemRecord();

                    info.Fill(record);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format("Parse Photo {0} Error: ", info.uid), ex);
                }
                if (record != null)
                {
                    yield return record;
                }
            }
        }

        /// <summary>
        /// Looks up one memory asset with the full photo query but reads only the FavoriteInfo
        /// fields. Returns null when no row has a file name and this uuid.
        /// </summary>
        FavoriteInfo GetMemoryPhoto(string uid)
        {
            object param;
            // From version 8 the uuid is bound as text. Before that, it is bound as bytes from
            // GuidHelper.GetBytes.
            if (this.dbVersion.Major >= 8)
            {
                param = uid;
            }
            else
            {
                param = GuidHelper.GetBytes(uid);
            }
            return connection.ExecuteDataItem<FavoriteInfo>(selectPhotoByZUUIDSql, new SQLiteParameter("@id", param));
        }

        /// <summary>
        /// Same uuid binding rule as GetMemoryPhoto. Returns null when no asset with a file name
        /// has this uuid.
        /// </summary>
        public IOSPhotoRecord GetPhoto(string uid)
        {
            object param;
            if (this.dbVersion.Major >= 8)
            {
                param = uid;
            }
            else
            {
                param = GuidHelper.GetBytes(uid);
            }
            var info = connection.ExecuteDataItem<PhotoInfo>(selectPhotoByZUUIDSql, new SQLiteParameter("@id", param));
            if (info != null)
            {
                var record = new IOSPhotoRecord();
                info.Fill(record);
                return record;
            }
            return null;
        }
        #endregion
        #region Query By Part

        /// <summary>
        /// First lists the distinct non-zero, untrashed subtypes, then runs one count query per
        /// subtype. For example, subtypes {1, 2} give two albums with subtype 1 and 2. Fill then
        /// gives each its own fixed id and uid. Below version 8 it yields nothing.
        /// </summary>
        IEnumerable<AlbumInfo> QueryCameraVirtualAlbums()
        {
            if (this.dbVersion.Major >= 8)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                string selectDistinctSql = string.Format(selectCameraVirtualAlbumType, assetTable);
                var infos = connection.ExecuteDataReader<CameraType>(selectDistinctSql);
                foreach (var info in infos)
                {
                    // The subtype is written into the SQL as an integer read from the database,
                    // filling {1}, and the asset table fills {0}.
                    var selectSql = string.Format(selectCameraVirtualAlbums, assetTable, info.cameratype);
                    var ainfos = connection.ExecuteDataReader<AlbumInfo>(selectSql);
                    foreach (var ainfo in ainfos)
                    {
                        yield return ainfo;
                    }
                }
            }
        }

        /// <summary>
        /// photocount counts distinct burst uuids, so it is the number of bursts, not of frames.
        /// </summary>
        AlbumInfo QueryCameraBurstsAlbum()
        {

            if (this.dbVersion.Major >= 8)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectBurtsSql = string.Format(selectCameraBurstsAlbums, assetTable);

                return connection.ExecuteDataItem<AlbumInfo>(selectBurtsSql);
            }
            return null;
        }

        /// <summary>
        /// Only from version 11. Animated assets are found by the GIF type identifier.
        /// </summary>
        AlbumInfo QueryCameraGifAnimatedAlbum()
        {

            if (this.dbVersion.Major >= 11)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectGifAnimatedSql = string.Format(selectGifAnimatedAlbums, assetTable);

                return connection.ExecuteDataItem<AlbumInfo>(selectGifAnimatedSql);
            }
            return null;
        }
        /// <summary>
        /// Counts untrashed assets whose ZKIND is 1, the Video member of AssetKind.
        /// </summary>
        AlbumInfo QueryCameraVideosAlbum()
        {
            if (this.dbVersion.Major >= 8)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectVideoSql = string.Format(selectCameraVideosAlbums, assetTable);

                return connection.ExecuteDataItem<AlbumInfo>(selectVideoSql);
            }
            return null;
        }


        AlbumInfo QueryFavoritesAlbum()
        {

            if (this.dbVersion.Major >= 8)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectFavoritSql = string.Format(selectFavoritesAlbum, assetTable);

                return connection.ExecuteDataItem<AlbumInfo>(selectFavoritSql);
            }
            return null;
        }

        /// <summary>
        /// Only from version 9. Selfies are assets whose attributes have ZCAMERACAPTUREDEVICE = 1.
        /// </summary>
        AlbumInfo QuerySelfiesAlbum()
        {

            if (this.dbVersion.Major >= 9)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectSelfeSql = string.Format(selectSelfiesAlbum, assetTable);

                return connection.ExecuteDataItem<AlbumInfo>(selectSelfeSql);
            }
            return null;
        }

        /// <summary>
        /// Lists person ids, then builds one album per id. From version 12 every ZPERSON value in
        /// ZFACECROP is used. Before that, only people meeting the face-count conditions are used,
        /// ordered by face count, largest first. A person whose query gives no row is skipped.
        /// </summary>
        IEnumerable<AlbumInfo> QueryPeopleAlbums()
        {
            if (dbVersion.Major >= 10)
            {
                string selectDistinctSql = selectPeopleAlbumId;
                if (dbVersion.Major >= 12)
                {
                    selectDistinctSql = selectPeopleAlbumId12;
                }
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                string selectAlbumSql = string.Format(selectPeopleAlbum, assetTable);

                var infos = connection.ExecuteDataReader<PeopleID>(selectDistinctSql);
                foreach (var info in infos)
                {
                    // The album row's id is the person's Z_PK, which QueryPeople later receives
                    // through folder.IntId.
                    var ainfo = connection.ExecuteDataItem<AlbumInfo>(selectAlbumSql, new SQLiteParameter("@id", info.pid));
                    if (ainfo != null)
                        yield return ainfo;
                }
            }
        }

        /// <summary>
        /// From version 15 depth assets are those with ZDEPTHTYPE = 1. From versions 10 to 14,
        /// those with ZCUSTOMRENDEREDVALUE of 8 or 9.
        /// </summary>
        AlbumInfo QueryDepthEffectAlbum()
        {
            if (this.dbVersion.Major >= 10)
            {
                var sql = selectDepthEffectAlbum;
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                if (dbVersion.Major >= 15)
                {
                    sql = selectDepthEffectAlbumiOS15;
                }
                var selectSql = string.Format(sql, assetTable);

                return connection.ExecuteDataItem<AlbumInfo>(selectSql);
            }
            return null;
        }

        /// <summary>
        /// Counts untrashed assets whose attributes carry a non-zero, non-null location hash.
        /// </summary>
        AlbumInfo QueryPlacesAlbum()
        {
            if (this.dbVersion.Major >= 10)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectCameraPlacesSql = string.Format(selectPlaceAlbum, assetTable);

                return connection.ExecuteDataItem<AlbumInfo>(selectCameraPlacesSql);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Counts assets with ZTRASHEDSTATE = 1. Below version 8 it returns null, and
        /// GetAllAlbumInfos skips it.
        /// </summary>
        AlbumInfo QueryRecentlyDeletedAlbums()
        {
            if (dbVersion.Major >= 8)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectRecentlyDeletedSql = string.Format(selectRecentlyDeletedAlbum, assetTable);
                return connection.ExecuteDataItem<AlbumInfo>(selectRecentlyDeletedSql);
            }
            return null;
        }

        /// <summary>
        /// Counts untrashed assets with ZHIDDEN = 1. Below version 12 it returns null.
        /// </summary>
        AlbumInfo QueryHiddenAlbums()
        {
            if (dbVersion.Major >= 12)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectHiddenSql = string.Format(selectHiddenAlbum, assetTable);
                return connection.ExecuteDataItem<AlbumInfo>(selectHiddenSql);
            }
            return null;
        }

        /// <summary>
        /// Three schemas. From version 12, the asset's ZIMPORTSESSION is used. From 8 to 11, the
        /// attribute's ZIMPORTSESSIONID is used with a trash filter. Below 8, the same attribute
        /// column is used without a trash filter. A failure is logged and gives null.
        /// </summary>
        AlbumInfo QueryCameraAllImportAlbum()
        {
            try
            {
                InitPrimaryKeys();
                if (dbVersion.Major >= 12)
                {
                    string assetTable = "ZGENERICASSET";
                    if (dbVersion.Major >= 14)
                    {
                        assetTable = "ZASSET";
                    }
                    var selectAllImportSql = string.Format(selectCameraAllImportAlbums_12, assetTable);

                    return connection.ExecuteDataItem<AlbumInfo>(selectAllImportSql);
                }
                else if (dbVersion.Major >= 8)
                {
                    return connection.ExecuteDataItem<AlbumInfo>(selectCameraAllImportAlbums_8);
                }
                else
                {
                    return connection.ExecuteDataItem<AlbumInfo>(selectCameraAllImportAlbums);
                }
            }
            catch (Exception ex)
            {
                Loger.Error("QueryCameraAllImportAlbum failed: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Reads ZKIND by album uuid, always from ZGENERICALBUM. Any exception gives PhotoLib
        /// instead of a thrown error.
        /// </summary>
        AlbumKind QueryAlbumKind(string uid)
        {
            const string selectkindSql = "select ZKIND from ZGENERICALBUM where ZUUID = @uid";
            try
            {
                return (AlbumKind)connection.ExecuteIntScalar(selectkindSql, new SQLiteParameter("@uid", uid));
            }
            catch (Exception ex)
            {
                Loger.Error("QueryAlbumKind failed: ", ex);
                return AlbumKind.PhotoLib;
            }
        }

        /// <summary>
        /// From version 8, trashed albums are left out and the cloud state is read. Older databases
        /// use the fixed ZGENERICASSET join with no trash filter and no cloud state.
        /// </summary>
        IEnumerable<AlbumInfo> QueryAlbums()
        {

            if (this.dbVersion.Major >= 8)
            {
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectAlbumsSql = string.Format(selectIOS8AlbumsSql, assetTable);

                return connection.ExecuteDataReader<AlbumInfo>(selectAlbumsSql);
            }
            else
            {
                return connection.ExecuteDataReader<AlbumInfo>(selectAlbumsSql);
            }
        }

        /// <summary>
        /// Reads every ZMEMORY row and wraps each as an AlbumInfo through AlbumMemoryInfo.Fill. The
        /// key asset is left-joined, so memories without one still appear.
        /// </summary>
        IEnumerable<AlbumInfo> QueryMemoryAlbums()
        {
            string assetTable = "ZGENERICASSET";
            if (dbVersion.Major >= 14)
            {
                assetTable = "ZASSET";
            }
            var selectAlbumsSql = string.Format(selectMemoryAlbums,assetTable);

            var infos = connection.ExecuteDataReader<AlbumMemoryInfo>(selectAlbumsSql);
            foreach (var info in infos)
            {
                var albumInfo = new AlbumInfo();
                info.Fill(albumInfo);
                yield return albumInfo;
            }
        }

        IEnumerable<PhotoInfo> QueryPhotos(IBaseIOSPhotoFolder folder)
        {
            // All lists every asset with a file name by sort token. Recently Deleted lists trashed
            // assets, newest first. Camera and user folders go through their own query methods.
            switch (folder.Category)
            {
                case MediaFolderCategory.PhotoLib:
                    {
                        // Only assets saved as AssetType.PhotoLib are listed.
                        return connection.ExecuteDataReader<PhotoInfo>(selectAlbumPhotosSql, new SQLiteParameter("@savedassettype", (int)AssetType.PhotoLib));
                    }
                case MediaFolderCategory.All:
                    {
                        return connection.ExecuteDataReader<PhotoInfo>(selectPhotosSql + " where ZFILENAME is not null order by asset.ZSORTTOKEN ASC");
                    }
                case MediaFolderCategory.RecentlyDeleted:
                    {
                        return connection.ExecuteDataReader<PhotoInfo>(selectRecentlyDeletedPhotos);
                    }
                case MediaFolderCategory.Hidden:
                    {
                        return connection.ExecuteDataReader<PhotoInfo>(selectHiddenPhotos);
                    }
                case MediaFolderCategory.Camera:
                    {
                        return QueryCameraPhotos();
                    }
                default:
                    {
                        return QueryPhotos(folder.IntId);
                    }
            }
        }

        /// <summary>
        /// Reads the memory's asset blob by the folder's Id as text, then resolves each uid it
        /// holds, lazily. Returns null when no memory has that uuid.
        /// </summary>
        IEnumerable<FavoriteInfo> QueryMemoryPhotos(IBaseIOSFavoriteFolder folder)
        {
            var info = connection.ExecuteDataItem<MemoryPhotos>(selectMemoryPhotos, new SQLiteParameter("@uid", ((IObjectIdKeyDataItem)folder).Id.ToString()));
            if (info != null)
            {
                return GetMemorysFrom(info.GetPhotoUids());
            }
            return null;
        }

        /// <summary>
        /// Lazy. Each uid costs one query, and uids with no matching asset are skipped.
        /// </summary>
        IEnumerable<FavoriteInfo> GetMemorysFrom(string[] uids)
        {
            if (uids != null)
            {
                foreach (var uid in uids)
                {
                    var record = GetMemoryPhoto(uid);
                    if (record != null)
                    {
                        yield return record;
                    }
                }
            }
        }

        /// <summary>
        /// InitPrimaryKeys must run first because the join-table names come from facealbumsuper and
        /// assetsuper. Results keep the album's own order from its Z_FOK column, and from version 8
        /// trashed assets are left out.
        /// </summary>
        IEnumerable<PhotoInfo> QueryPhotos(int albumId)
        {
            InitPrimaryKeys();

            if (this.dbVersion.Major >= 8)
            {
                return connection.ExecuteDataReader<PhotoInfo>(string.Format(selectUserAlbumPhotosSqlIOS8, facealbumsuper, assetsuper), new SQLiteParameter("@id", albumId));
            }
            else
            {
                return connection.ExecuteDataReader<PhotoInfo>(string.Format(selectUserAlbumPhotosSql, facealbumsuper, assetsuper), new SQLiteParameter("@id", albumId));
            }
        }

        /// <summary>
        /// Same join as QueryPhotos(int), but it reads the item order into FavoriteInfo. Before
        /// version 8 the full photo query is used.
        /// </summary>
        IEnumerable<FavoriteInfo> QueryVirtualAlbumPhotos(int albumId)
        {
            InitPrimaryKeys();
            if (this.dbVersion.Major >= 8)
            {
                return connection.ExecuteDataReader<FavoriteInfo>(string.Format(selectVirtualAlbumPhotosOrderSql, facealbumsuper, assetsuper), new SQLiteParameter("@id", albumId));
            }
            else
            {
                return connection.ExecuteDataReader<FavoriteInfo>(string.Format(selectUserAlbumPhotosSql, facealbumsuper, assetsuper), new SQLiteParameter("@id", albumId));
            }
        }

        /// <summary>
        /// Unlike GetPhotos, there is no per-item catch here, so an exception from Fill reaches the
        /// caller and ends the enumeration.
        /// </summary>
        public IEnumerable<IOSPhotoRecord> GetCameraPhotos()
        {
            foreach (var info in QueryCameraPhotos())
            {
                var record = new IOSPhotoRecord();
                info.Fill(record);
                yield return record;
            }
        }

        /// <summary>
        /// Lists assets whose saved type is 3, 6, 1, 5 or 0. The left join has no album filter, and
        /// the DISTINCT in the field list collapses rows repeated by multiple album links. From
        /// version 8, trashed assets are left out and the order is by added date.
        /// </summary>
        IEnumerable<PhotoInfo> QueryCameraPhotos()
        {
            InitPrimaryKeys();
            if (dbVersion.Major >= 8)
            {
                return connection.ExecuteDataReader<PhotoInfo>(string.Format(selectUserCameraPhotosSqlIOS8_SE, facealbumsuper, assetsuper));
            }
            else
            {
                return connection.ExecuteDataReader<PhotoInfo>(string.Format(selectUserCameraPhotosSql_SE, facealbumsuper, assetsuper));
            }
        }

        /// <summary>
        /// Below version 8 it returns null instead of an empty sequence. The query methods below
        /// follow the same pattern, with their own version.
        /// </summary>
        IEnumerable<FavoriteInfo> QueryCameraVideos()
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<FavoriteInfo>(selectCameraVideos);
            }
            return null;
        }

        IEnumerable<FavoriteInfo> QueryAnimatedGif()
        {
            if (dbVersion.Major >= 11)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<FavoriteInfo>(selectAnimatedGif);
            }
            return null;
        }

        /// <summary>
        /// Lists untrashed assets with at least one detected face belonging to person folderid.
        /// </summary>
        IEnumerable<FavoriteInfo> QueryPeople(int folderid)
        {
            if (dbVersion.Major >= 10)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<FavoriteInfo>(selectCameraPeople, new SQLiteParameter("@folderid", folderid));
            }
            return null;
        }

        IEnumerable<FavoriteInfo> QueryDepthEffect()
        {
            if (dbVersion.Major >= 10)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<FavoriteInfo>(selectDepthEffect);
            }
            return null;
        }


        IEnumerable<FavoriteInfo> QueryPlaces()
        {
            if (dbVersion.Major >= 10)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<FavoriteInfo>(selectCameraPlaces);
            }
            return null;
        }

        IEnumerable<FavoriteInfo> QuerySelfies()
        {
            if (dbVersion.Major >= 9)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<FavoriteInfo>(selectCameraSelfies);
            }
            return null;
        }

        IEnumerable<FavoriteInfo> QueryFavorites()
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<FavoriteInfo>(selectCameraFavorites);
            }
            return null;
        }

        /// <summary>
        /// Primary keys are loaded, but the SQL here has no join-table placeholders.
        /// </summary>
        IEnumerable<FavoriteInfo> QueryCameraAllImport()
        {
            InitPrimaryKeys();
            if (this.dbVersion.Major >= 12)
            {
                return connection.ExecuteDataReader<FavoriteInfo>(selectCameraAllImport12);
            }
            else
            {
                return connection.ExecuteDataReader<FavoriteInfo>(selectCameraAllImport);
            }
        }

        IEnumerable<PhotoInfo> QueryHidden()
        {
            if (this.dbVersion.Major >= 12)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<PhotoInfo>(selectHiddenPhotos);
            }
            return null;
        }

        IEnumerable<PhotoInfo> QueryRecentlyDeleted()
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                return connection.ExecuteDataReader<PhotoInfo>(selectRecentlyDeletedPhotos);
            }
            return null;
        }

        /// <summary>
        /// The subtype number is formatted straight into the SQL in place of {0}.
        /// </summary>
        IEnumerable<FavoriteInfo> QueryCameraVirtualAlbumPhotos(int cameratype)
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                string sql = string.Format(selectCameraVirtualAlbumPhotos, cameratype);
                return connection.ExecuteDataReader<FavoriteInfo>(sql);
            }
            return null;
        }

        /// <summary>
        /// Runs one query per distinct untrashed burst uuid. Each query groups by that uuid, so
        /// each burst gives a single asset row.
        /// </summary>
        IEnumerable<FavoriteInfo> QueryCameraBursts()
        {
            if (dbVersion.Major >= 8)
            {
                InitPrimaryKeys();
                string assetTable = "ZGENERICASSET";
                if (dbVersion.Major >= 14)
                {
                    assetTable = "ZASSET";
                }
                var selectBurstsUUIDSql = string.Format(selectCameraBurstsUUID, assetTable);
                var infos = connection.ExecuteDataReader<CameraBurstsUUID>(selectBurstsUUIDSql);
                foreach (var info in infos)
                {
                    var photos = connection.ExecuteDataReader<FavoriteInfo>(string.Format(selectCameraBursts, this.facealbumsuper, this.assetsuper),
                        new SQLiteParameter("@burstsuuid", info.burstsuuid));
                    foreach (var photo in photos)
                    {
                        yield return photo;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches by subclass. The values passed to QueryCameraVirtualAlbumPhotos are the
        /// ZKINDSUBTYPE values that Kindsubtype names.
        /// </summary>
        IEnumerable<FavoriteInfo> QueryPhotos(IBaseIOSFavoriteFolder folder)
        {
            // The folder must also implement IFavoriteFolder, or this cast throws.
            var subClass = ((IFavoriteFolder)folder).SubClass;
            switch (subClass)
            {
                case FavoriteSubClass.Memories:
                    {
                        return QueryMemoryPhotos(folder);
                    }
                case FavoriteSubClass.Animated:
                    {
                        return QueryAnimatedGif();
                    }
                case FavoriteSubClass.DepthEffect:
                    {
                        return QueryDepthEffect();
                    }
                case FavoriteSubClass.People:
                    {
                        return QueryPeople(folder.IntId);
                    }
                case FavoriteSubClass.Places:
                    {
                        return QueryPlaces();
                    }
                case FavoriteSubClass.Favorites:
                    {
                        return QueryFavorites();
                    }
                case FavoriteSubClass.Selfies:
                    {
                        return QuerySelfies();
                    }
                case FavoriteSubClass.AllImport:
                    {
                        return QueryCameraAllImport();
                    }

                case FavoriteSubClass.Screenshots:
                    {
                        return QueryCameraVirtualAlbumPhotos((int)Kindsubtype.Screenshots);
                    }
                case FavoriteSubClass.Bursts:
                    {
                        // The first burst asset's uid becomes the folder's key photo before
                        // returning. The returned sequence is lazy and runs its queries again when
                        // the caller enumerates it.
                        var infos = QueryCameraBursts();
                        foreach (var info in QueryCameraBursts())
                        {
                            folder.KeyPhotoId = ValueToGuidString(info.uid);
                            break;
                        }

                        return infos;
                    }
                case FavoriteSubClass.Panoramas:
                    {
                        return QueryCameraVirtualAlbumPhotos((int)Kindsubtype.Panoramas);
                    }

                case FavoriteSubClass.Videos:
                    {
                        return QueryCameraVideos();
                    }

                case FavoriteSubClass.SloMo:
                    {
                        return QueryCameraVirtualAlbumPhotos((int)Kindsubtype.SloMo);
                    }
                case FavoriteSubClass.TimeLapse:
                    {
                        return QueryCameraVirtualAlbumPhotos((int)Kindsubtype.TimeLapse);
                    }
                case FavoriteSubClass.LivePhotos:
                    {
                        return QueryCameraVirtualAlbumPhotos((int)Kindsubtype.LivePhotos);
                    }
                default:
                    {
                        // Any other subclass is treated as a stored album whose Z_PK is the
                        // folder's IntId.
                        return QueryVirtualAlbumPhotos(folder.IntId);
                    }
            }
        }

        /// <summary>
        /// Reads every entity row of Z_PRIMARYKEY. InitPrimaryKeys picks out the Album, FaceAlbum,
        /// LegacyFaceAlbum and Asset rows from it.
        /// </summary>
        List<PrimaryKey> GetPrimayKeys()
        {
            const string selectPrimaryKeySql = "select Z_ENT as id, Z_NAME as name, Z_MAX as max, Z_SUPER as super from Z_PRIMARYKEY";
            return connection.ExecuteDataList<PrimaryKey>(selectPrimaryKeySql);
        }

        /// <summary>
        /// Bytes are parsed as a GUID and formatted. A Guid is formatted directly, and a string is
        /// returned unchanged. Null and any other type give an empty string.
        /// </summary>
        static string ValueToGuidString(object value)
        {
            if (value is byte[])
            {
                return GuidHelper.ToUUIDString(GuidHelper.Parse(((byte[])value)));
            }
            else if (value is System.Guid)
            {
                return GuidHelper.ToUUIDString(((System.Guid)value));
            }
            else if (value is string)
            {
                return ((string)value);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds all instance SQL for the given version; the constructor calls it before anything
        /// else. The field list grows with the version: 7 adds subtype and editor id, 8 adds title,
        /// added date, adjustments, favorite, burst and moment. From version 14 the FROM clause
        /// uses ZASSET.
        /// </summary>
        void InitSqls(Version version)
        {
            selectPhotoFieldsSql = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, cast(ZDATECREATED as double) as datecreated, cast(ZMODIFICATIONDATE as double) as datemodified, ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration, ZORIGINALFILENAME as originalfilename, ZUNIFORMTYPEIDENTIFIER as uti ";
            if (version.Major >= 7)
            {
                selectPhotoFieldsSql += ", ZKINDSUBTYPE as kindsubtype, ZEDITORBUNDLEID as editorid  ";
            }
            if (version.Major >= 8)
            {
                selectPhotoFieldsSql += ", ZTITLE as title, cast(asset.ZADDEDDATE as double) as addeddbTime, ZHASADJUSTMENTS as isadjustments, ZFAVORITE, ZAVALANCHEUUID, ZAVALANCHEPICKTYPE, ZMOMENT ";
            }
            string photoFromSql = selectPhotoFromSql;
            if (version.Major >= 14)
            {
                photoFromSql = selectPhotoFromSqliOS14;
            }
            selectPhotosSql = selectPhotoFieldsSql + photoFromSql;
            // The only parameter is @savedassettype. QueryPhotos binds it to 256 for the Photo
            // Library folder.
            selectAlbumPhotosSql = selectPhotosSql + " where ZFILENAME is not null and  asset.ZSAVEDASSETTYPE = @savedassettype order by asset.ZSORTTOKEN ASC";
            selectPhotoByZUUIDSql = selectPhotosSql + " where ZFILENAME is not null and [ZUUID] = @id";
            // The {0} and {1} placeholders stay in the text until QueryPhotos and
            // QueryVirtualAlbumPhotos format them. The WHERE on assets.Z_{0}ALBUMS keeps only
            // assets linked to the album.
            selectUserAlbumPhotosSql = selectPhotoFieldsSql + photoFromSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and assets.Z_{0}ALBUMS = @id order by assets.Z_FOK_{1}ASSETS ASC";
            selectiOS8UserAlbumPhotoSql = selectPhotoFieldsSql + ", ZTRASHEDSTATE as deletestate " + photoFromSql;
            // Adds ZTRASHEDSTATE to the field list and filters on it being 0, so from version 8
            // trashed assets never appear in user albums.
            selectUserAlbumPhotosSqlIOS8 = selectiOS8UserAlbumPhotoSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and ZTRASHEDSTATE = 0 and assets.Z_{0}ALBUMS = @id order by assets.Z_FOK_{1}ASSETS ASC ";
            selectUserCameraPhotosSql_SE = selectPhotosSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and (asset.ZSAVEDASSETTYPE = 3 or asset.ZSAVEDASSETTYPE = 6 or asset.ZSAVEDASSETTYPE = 1 or asset.ZSAVEDASSETTYPE = 5 or asset.ZSAVEDASSETTYPE = 0) order by asset.ZSORTTOKEN ASC";
            selectUserCameraPhotosSqlIOS8_SE = selectPhotosSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and ZTRASHEDSTATE = 0 and (asset.ZSAVEDASSETTYPE = 3 or asset.ZSAVEDASSETTYPE = 6 or asset.ZSAVEDASSETTYPE = 1 or asset.ZSAVEDASSETTYPE = 5 or asset.ZSAVEDASSETTYPE = 0) order by asset.ZADDEDDATE ASC";
            selectRecentlyDeletedPhotos = selectPhotosSql + " where ZTRASHEDSTATE = 1 order by asset.ZTRASHEDDATE DESC";

            // The {1} in the order column is filled by the same format call as the join.
            string selectVirtualAlbumFieldsSql = "select DISTINCT asset.Z_PK as id, ZUUID as uid, ZSAVEDASSETTYPE as assetype, assets.Z_FOK_{1}ASSETS as [order] ";
            selectVirtualAlbumPhotosSql = selectVirtualAlbumFieldsSql + photoFromSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where ZFILENAME is not null and assets.Z_{0}ALBUMS = @id";
            selectVirtualAlbumPhotosOrderSql = selectVirtualAlbumPhotosSql + " order by assets.Z_FOK_{1}ASSETS ASC";

            selectCameraSelfies = selectPhotosSql + " where ZTRASHEDSTATE = 0 and addasset.ZCAMERACAPTUREDEVICE = 1 order by asset.ZSORTTOKEN ASC";
            selectCameraFavorites = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZFAVORITE=1 order by asset.ZSORTTOKEN ASC";
            // Its single {0} is the subtype number, filled by QueryCameraVirtualAlbumPhotos.
            selectCameraVirtualAlbumPhotos = selectPhotosSql + " where ZTRASHEDSTATE = 0  and ZKINDSUBTYPE = {0} order by asset.ZSORTTOKEN ASC";
            selectCameraVideos = selectPhotosSql + "  where ZTRASHEDSTATE = 0 and ZKIND = 1 order by asset.ZSORTTOKEN ASC";
            selectAnimatedGif = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZUNIFORMTYPEIDENTIFIER = 'com.compuserve.gif'";
            // Grouping by ZAVALANCHEUUID under an equality filter on it reduces each burst to one
            // row.
            selectCameraBursts = selectPhotosSql + " left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK  where ZTRASHEDSTATE = 0 and ZAVALANCHEUUID = @burstsuuid group by ZAVALANCHEUUID order by asset.ZSORTTOKEN ASC";
            selectCameraAllImport = selectPhotosSql + " where ZTRASHEDSTATE = 0 and addasset.ZIMPORTSESSIONID is not null";
            selectCameraAllImport12 = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZIMPORTSESSION is not null";
            // The scalar subquery takes its first row, the attribute row with the highest Z_PK
            // that has an import session id.
            selectCameraLastImport = selectPhotosSql + " where ZTRASHEDSTATE = 0 and addasset.ZIMPORTSESSIONID = (select ZIMPORTSESSIONID from ZADDITIONALASSETATTRIBUTES where ZIMPORTSESSIONID is not null  order by Z_PK desc)";
            selectCameraPlaces = selectPhotosSql + " where ZTRASHEDSTATE = 0 and addasset.ZLOCATIONHASH != 0 and addasset.ZLOCATIONHASH is not null";
            selectCameraPeople = selectPhotosSql + "where ZTRASHEDSTATE = 0 and asset.Z_PK in (select distinct ZASSET from ZDETECTEDFACE where ZPERSON = @folderid)";
            // Same version split as QueryDepthEffectAlbum, so the folder's count and its listing
            // use the same rule.
            if (version.Major >= 15)
            {
                selectDepthEffect = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZDEPTHTYPE = 1";
            }
            else
            {
                selectDepthEffect = selectPhotosSql + " where ZTRASHEDSTATE = 0 and (ZCUSTOMRENDEREDVALUE = 8 or ZCUSTOMRENDEREDVALUE = 9)";
            }
            selectHiddenPhotos = selectPhotosSql + " where ZTRASHEDSTATE = 0 and ZHIDDEN = 1";
        }

        const string selectPhotoCountSql = "select count(*) as count from ZGENERICASSET";
        const string selectPhotoCountSqliOS14 = "select count(*) as count from ZASSET";

        const string selectAlbumFieldsSql = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid ";
        const string selectAlbumsSql = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid  from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK ";
        /// <summary>
        /// {0} is the asset table. The left join keeps albums with no key asset, whose keyphotouid
        /// then becomes an empty string in ValueToGuidString.
        /// </summary>
        const string selectIOS8AlbumsSql = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid , album.ZCLOUDLOCALSTATE as icloudstate  from ZGENERICALBUM as album left join {0} as asset on album.ZKEYASSET=asset.Z_PK  where album.ZTRASHEDSTATE = 0 ";

        const string selectPrimaryKeySql = "select Z_ENT as id, Z_NAME as name, Z_MAX as max, Z_SUPER as super from Z_PRIMARYKEY";

        string selectPhotoFieldsSql;
        const string selectPhotoFromSql = " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET ";
        const string selectPhotoFromSqliOS14 = " from ZASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET ";
        string selectPhotosSql;
        string selectAlbumPhotosSql;
        string selectPhotoByZUUIDSql;
        string selectUserAlbumPhotosSql;
        string selectiOS8UserAlbumPhotoSql;
        string selectUserAlbumPhotosSqlIOS8;

        string selectUserCameraPhotosSql_SE;
        string selectUserCameraPhotosSqlIOS8_SE;
        const string selectPeopleAlbumId12 = "select ZPERSON as pid from ZFACECROP";
        /// <summary>
        /// Keeps people with no associated face group and a positive face count, and faces not
        /// acting as a group's key face whose person has a positive face count and a key face.
        /// </summary>
        const string selectPeopleAlbumId = "select distinct(ZPERSON) as pid from ZDETECTEDFACE as face left join ZPERSON as people on face.[ZPERSON] = people.Z_PK  where ((people.ZASSOCIATEDFACEGROUP is null and people.ZFACECOUNT > 0)  or (face.ZFACEGROUPBEINGKEYFACE is null and people.Z_PK in (select Z_PK from ZPERSON where ZFACECOUNT > 0 and ZKEYFACE is not null)))  order by people.[ZFACECOUNT] DESC";

        /// <summary>
        /// The joins give one row per untrashed face asset of the person. The subtype -12 routes
        /// the album to the People case of Fill.
        /// </summary>
        const string selectPeopleAlbum = "select people.Z_PK as id, people.[ZPERSONUUID] as uid, -12 as subtype,  people.ZFACECOUNT as photocount, people.ZFULLNAME as title, 0 as keyphoto, asset.[ZUUID] as keyphotouid  from ZPERSON as people left join ZDETECTEDFACE as face on people.[Z_PK] = face.ZPERSON  left join {0} as asset on face.[ZASSET] = asset.Z_PK  where asset.ZTRASHEDSTATE = 0 And people.Z_PK = @id";

        /// <summary>
        /// With an aggregate and no GROUP BY, SQLite gives exactly one row even when nothing
        /// matches. Then the count is 0 and the bare ZUUID, used as the key photo, comes from one
        /// counted row, or is NULL.
        /// </summary>
        const string selectDepthEffectAlbum = "select -14 as id, '695E1439-3C26-4d54-9AB3-488B86FED069' as uid, -14 as subtype, count(*) as photocount, 'DepthEffect' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and (a.ZCUSTOMRENDEREDVALUE = 8 or a.ZCUSTOMRENDEREDVALUE = 9)";
        const string selectDepthEffectAlbumiOS15 = "select -14 as id, '695E1439-3C26-4d54-9AB3-488B86FED069' as uid, -14 as subtype, count(*) as photocount, 'DepthEffect' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and a.ZDEPTHTYPE = 1 ";
        const string selectPlaceAlbum = "select -11 as id, 'D1E81625-C464-4558-AA79-7BE6EDE70590' as uid, -11 as subtype, count(*) as photocount, 'Places' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and b.ZLOCATIONHASH != 0 and b.ZLOCATIONHASH is not null";

        /// <summary>
        /// Selects -6 as kind, not subtype, so the row goes through the RecentlyDeleted case of the
        /// folder mapping.
        /// </summary>
        const string selectRecentlyDeletedAlbum = "select -6 as id, '34626B4F-FE67-4249-B054-DD5C920EBA95' as uid, -6 as kind, count(*) as photocount, 'Recently Deleted' as title, -6 as keyphoto, ZUUID as keyphotouid  from {0} as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 1 ";
        /// <summary>
        /// Hidden also selects its constant as kind (-16), matching AlbumKind.Hidden.
        /// </summary>
        const string selectHiddenAlbum = "select -16 as id, 'E0359E41-3DEC-4682-9D1C-EA778714B724' as uid, -16 as kind, count(*) as photocount, 'Hidden' as title, -16 as keyphoto, ZUUID as keyphotouid  from {0} as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZHIDDEN = 1 and a.ZTRASHEDSTATE = 0 ";


        /// <summary>
        /// Built by InitSqls. Lists trashed assets ordered by trash date, newest first.
        /// </summary>
        string selectRecentlyDeletedPhotos;

        const string selectSelfiesAlbum = "select -5 as id, '97693223-2B08-4A95-B09F-8BDEFE113C07' as uid, -5 as subtype, count(*) as photocount, 'Selfies' as title, -5 as keyphoto, ZUUID as keyphotouid  from {0}, ZADDITIONALASSETATTRIBUTES where {0}.ZADDITIONALATTRIBUTES = ZADDITIONALASSETATTRIBUTES.[Z_PK]  and ZTRASHEDSTATE = 0 and ZADDITIONALASSETATTRIBUTES.ZCAMERACAPTUREDEVICE = 1";
        const string selectFavoritesAlbum = "select -10 as id, 'F1792C63-3E10-44AB-8072-1387CD383467' as uid, -10 as subtype, count(*) as photocount, 'Favorites' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} where ZTRASHEDSTATE = 0 and ZFAVORITE=1";
        const string selectCameraVirtualAlbumType = "select DISTINCT ZKINDSUBTYPE as cameratype from {0} where ZKINDSUBTYPE != 0 and ZTRASHEDSTATE = 0 ";
        /// <summary>
        /// {0} is the asset table and {1} the subtype number. Every row shares id 0 and one uid
        /// until Fill gives each subtype its own.
        /// </summary>
        const string selectCameraVirtualAlbums = "select 0 as id, '18B063AD-8852-46C3-AEC3-F591F3FDDC3D' as uid, ZKINDSUBTYPE as subtype, count(*) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} where ZTRASHEDSTATE = 0 and ZKINDSUBTYPE = {1}";
        const string selectCameraVideosAlbums = "select -7 as id, '5E223119-2205-4EA4-A8DF-FDC4E330549D' as uid, -1 as subtype, count(*) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and  ZKIND = 1";

        /// <summary>
        /// count(DISTINCT ...) makes the count the number of bursts.
        /// </summary>
        const string selectCameraBurstsAlbums = "select -8 as id, 'C2E905F4-18F4-40C2-BC13-5300BD648807' as uid, -7 as subtype, count(DISTINCT ZAVALANCHEUUID) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} where ZTRASHEDSTATE = 0 and ZAVALANCHEUUID is not null order by  ZADDITIONALATTRIBUTES asc ";
        const string selectCameraBurstsUUID = "select DISTINCT ZAVALANCHEUUID as burstsuuid from {0} WHERE  ZTRASHEDSTATE = 0 and  ZAVALANCHEUUID is not null";
        const string selectCameraAllImportAlbums = "select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and b.ZIMPORTSESSIONID is not null";
        const string selectCameraAllImportAlbums_8 = "select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from ZGENERICASSET as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and b.ZIMPORTSESSIONID is not null";
        const string selectCameraAllImportAlbums_12 = "select -9 as id, '3F556EAE-B072-4055-B41E-BEDA118386C5' as uid, -8 as subtype, count(b.Z_PK) as photocount, '' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} as a, ZADDITIONALASSETATTRIBUTES as b where a.ZADDITIONALATTRIBUTES = b.Z_PK and a.ZTRASHEDSTATE = 0 and a.ZIMPORTSESSION is not null";

        const string selectCameraAlbumId = "select Z_PK from ZGENERICALBUM where ZKIND = 1000";
        const string selectGifAnimatedAlbums = "select -15 as id, 'E451A714-8C6D-4906-B59A-13728F824A04' as uid, -15 as subtype, count(*) as photocount, 'Animated' as title, 0 as keyphoto, ZUUID as keyphotouid  from {0} where ZTRASHEDSTATE = 0 and ZUNIFORMTYPEIDENTIFIER = 'com.compuserve.gif'";

        /// <summary>
        /// Each Core-style date is shifted by a fixed offset before SQLite's DATETIME reads it as
        /// Unix seconds and formats it in local time. The -16 subtype marks every row as a memory.
        /// </summary>
        const string selectMemoryAlbums = @"select a.Z_PK as id, a.ZCATEGORY as category,  a.ZCLOUDLOCALSTATE as isicloud,  a.ZKEYASSET as keyphoto, 
                                            DATETIME(a.ZCREATIONDATE + 978307200, 'unixepoch', 'localtime') as createTime,
                                            DATETIME(a.ZLASTMOVIEPLAYEDDATE + 978307200, 'unixepoch', 'localtime') as lastMoviePlayTime,
                                            DATETIME(a.ZLASTVIEWEDDATE + 978307200, 'unixepoch', 'localtime') as lastViewTime,
                                            a.ZSCORE as score, a.ZSUBTITLE as subtitle, a.ZTITLE as title, a.ZUUID as uid, a.ZMOVIEASSETSTATE as movieassets, 
                                            a.ZMOVIEDATA as moviedata, a.ZPHOTOSGRAPHDATA as photodata, b.[ZUUID] as keyphotouid, -16 as subtype 
                                            from ZMEMORY as a left join {0} as b on a.[ZKEYASSET] = b.Z_PK";



        /// <summary>
        /// Read by QueryMemoryPhotos with the memory's uuid as text.
        /// </summary>
        const string selectMemoryPhotos = "select ZMOVIEASSETSTATE as movieassets from ZMEMORY where ZUUID = @uid";

        const string DeleteZADDITIONALASSETATTRIBUTES = "DELETE FROM ZADDITIONALASSETATTRIBUTES WHERE ZASSET = @photoId";
        const string DeleteZGENERICASSET = "DELETE FROM ZGENERICASSET WHERE Z_PK = @photoId";
        const string SelectPhotoId = "select Z_PK from ZGENERICASSET where ZUUID = @uid";

        const string SelectAlbumByPhotoId = "SELECT Z_{0}ALBUMS as albumId FROM Z_{0}ASSETS WHERE Z_{1}ASSETS = @photoId";
        const string DeleteFromRelationTable = "DELETE FROM Z_{0}ASSETS WHERE Z_{1}ASSETS = @photoId";

        const string SelectCoverId = "SELECT MAX(Z_{0}ASSETS) as coverId FROM Z_{1}ASSETS WHERE Z_{1}ALBUMS = @albumId";
        const string SelectCover = "SELECT ZKEYASSET as coverId FROM ZGENERICALBUM WHERE Z_PK = @albumId";
        const string ClearZADDITIONALASSETATTRIBUTES = "DELETE FROM ZADDITIONALASSETATTRIBUTES";
        const string ClearZGENERICASSET = "DELETE FROM ZGENERICASSET";

        const string ClearPhotoAlbum = "DELETE FROM Z_{0}ASSETS";
        const string UpdateCover = "UPDATE ZGENERICALBUM SET ZKEYASSET = @coverId WHERE Z_PK = @albumId";
        const string UpdateAlbumByAlbumId = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = ZCACHEDCOUNT-1, ZCACHEDPHOTOSCOUNT = ZCACHEDPHOTOSCOUNT-1 WHERE Z_PK = @albumId";
        const string UpdateAlbum = "UPDATE ZGENERICALBUM SET ZCACHEDCOUNT = 0, ZCACHEDVIDEOSCOUNT = 0, ZCACHEDPHOTOSCOUNT = 0, ZKEYASSET = 0 ";

        const string DeleteZASSETiOS14 = "DELETE FROM ZASSET WHERE Z_PK = @photoId";
        const string ClearZASSETiOS14 = "DELETE FROM ZASSET";
        const string SelectPhotoIdiOS14 = "select Z_PK from ZASSET where ZUUID = @uid";
        /// <summary>
        /// Built by InitSqls with {0} and {1} placeholders. Null until the constructor has run
        /// InitSqls.
        /// </summary>
        string selectVirtualAlbumPhotosSql;
        string selectVirtualAlbumPhotosOrderSql;

        /// <summary>
        /// The fields below are also set only by InitSqls. Each one adds a filter and order to
        /// selectPhotosSql for one built-in album's listing.
        /// </summary>
        string selectCameraVirtualAlbumPhotos;
        string selectCameraSelfies;
        string selectCameraFavorites;
        string selectCameraVideos;
        string selectCameraBursts;
        string selectCameraAllImport12;
        string selectCameraAllImport;
        string selectCameraLastImport;
        string selectCameraPlaces;
        string selectCameraPeople;
        string selectDepthEffect;
        string selectAnimatedGif;
        string selectHiddenPhotos;
    }
}
