using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// One call of the call history (see Base.BaseCalllog&lt;T&gt;). The call log stores write it
    /// through UpdateCallItem and give it the new row's id.
    /// </summary>
    public interface ICallItem : IRWIntIdKeyDataItem, IMobileItemSync
    {
        string UID { get; set; }
        string Number { get; set; }
        DateTime Time { get; set; }
        TimeSpan Duration { get; set; }
        CallType CallType { get; set; }
        ExtCallType ExtCallType { get; set; }
        int ContactId { get; set; }
        string ContactName { get; set; }
        IThumbnailImage HeadImage { get; set; }
        string Location { get; set; }
        string ServiceProvider { get; set; }
        bool Read { get; set; }
    }
}
