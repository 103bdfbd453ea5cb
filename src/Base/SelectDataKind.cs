namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Values 0 to 2 in order; the contact reader filters on them.
    /// </summary>
    public enum SelectDataKind : int
    {
        All,
        ExcludeLocal, 
        OnlyLocal,
    }
}
