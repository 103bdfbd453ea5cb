namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The underlying ints 0 and 1 follow declaration order, so inserting a member shifts stored
    /// values.
    /// </summary>
    public enum BlockedItemType : int
    {
        Number,
        Email,
    }
}
