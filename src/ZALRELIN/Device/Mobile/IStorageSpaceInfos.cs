namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's storages: the card (where apps and data go), the external card and the memory.
    /// Any of them may be null.
    /// </summary>
    public interface IStorageSpaceInfos
    {
        IStorageSpaceInfo Card { get; }
        IStorageSpaceInfo ExternalCard { get; }
        IStorageSpaceInfo Memory { get; }
    }

    public interface IStorageSpaceInfo
    {
        /// <summary>Free bytes.</summary>
        long Available { get; }
        string RootPath { get; }
        StoreMedium StoreMedium { get; }
    }
}
