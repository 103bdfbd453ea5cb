namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Adds the country code, item kind (number or email) and a version number to a blocked entry.
    /// </summary>
    internal interface IIOSBlockedCallItem : IBlockedCallItem
    {
        string CountryCode { get; set; }
        BlockedItemType ItemType { get; set; }
        int ItemVersion { get; set; }
    }
}
