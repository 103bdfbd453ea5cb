namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// 0 means unknown.
    /// </summary>
    internal enum DRCalendarEventType
    {
        UNKNOWN = 0,
        CALENDAR = 1,
        REMINDER = 2,
    }
}
