namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A contact as the iCloud delete path sees it: the external identifier and store a change
    /// entry is written for, and the guid iOS 10 and later record with it. The item also
    /// implements IIntIdKeyDataItem, whose Id is the ABPerson ROWID.
    /// </summary>
    public interface IContactiCloud
    {
        string ExIdentify { get; }
        int StoreId { get; }
        string guid { get; }
    }
}
