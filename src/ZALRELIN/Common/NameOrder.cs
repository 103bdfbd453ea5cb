namespace ZALRELIN.Common
{
    /// <summary>
    /// Order of the parts of a full name: Normal follows the names and the culture (last name first
    /// for CJK), Reverse always puts the last name first.
    /// </summary>
    public enum NameOrder
    {
        Normal,
        Reverse,
    }
}
