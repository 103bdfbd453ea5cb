namespace ZALRELIN.Device
{
    /// <summary>
	/// Helper class for IStorageSpaceInfos
	/// </summary>
	/// <seealso cref="ZALRELIN.Device.IStorageSpaceInfos"/>
    public static class IStorageSpaceInfosHelper {
        /// <summary>
        ///Gets the storage with the most available space
        /// </summary>
        /// <param name="This"></param>
        /// <returns>the external card if it has the most space, otherwise the card storage</returns>
        public static IStorageSpaceInfo GetMaxAvailableStorage(this IStorageSpaceInfos This)
        {
            // The external card wins only when it is strictly larger than each non-null other
            // storage. On a tie the card storage is returned: external 8 GB and card 8 GB gives
            // the card. Memory only takes part in the comparison and is never the result.
            IStorageSpaceInfo sdStorage = This.ExternalCard;
            IStorageSpaceInfo appStorage = This.Card;
            IStorageSpaceInfo internalStorage = This.Memory;
            if (sdStorage != null)
            {
                if ((appStorage == null || sdStorage.Available > appStorage.Available) &&
                    (internalStorage == null || sdStorage.Available > internalStorage.Available)) return sdStorage;
            }
            return appStorage;
        }

        ///<summary>
        ///Gets the root path of the storage with the most available space
        ///</summary>
        ///<param name="This"></param>
        ///<returns>the root path of that storage, or an empty string if there is none</returns>
        public static string GetMaxAvailableStorageRootPath(this IStorageSpaceInfos This)
        {
            // Returns an empty string when no storage is chosen.
            var info = This.GetMaxAvailableStorage();
            if (info != null)
                return info.RootPath;

            return string.Empty;
        }

        /// <summary>
        ///Get the storage according to the medium
        /// </summary>
        /// <param name="medium">The storage device medium</param>
        /// <returns>the storage according medium</returns>
        public static IStorageSpaceInfo GetStorage(this IStorageSpaceInfos This, StoreMedium medium) {
            // Unknown delegates to the max-available choice. Otherwise the card, external and
            // memory storages are checked in that order, and the first matching medium wins; no
            // match gives the card. For any medium other than Unknown, a missing storage is
            // skipped.
            IStorageSpaceInfo sdStorage = This.ExternalCard;
            IStorageSpaceInfo appStorage = This.Card;
            IStorageSpaceInfo internalStorage = This.Memory;
            if (medium == StoreMedium.Unknown)
                return This.GetMaxAvailableStorage();
            else if (appStorage != null && medium == appStorage.StoreMedium)
                return appStorage;
            else if (sdStorage != null && medium == sdStorage.StoreMedium)
                return sdStorage;
            else if (internalStorage != null && medium == internalStorage.StoreMedium)
                return internalStorage;
            else
                return appStorage;
        }
    }
}
