using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// One party of a message thread or call: its id in the store, its number (or JID, email,
    /// user name) and its name.
    /// </summary>
    public interface IMsgNumber
    {
        int Id { get; }
        string Number { get; }
        string Name { get; }
        IThumbnailImage HeadImage { get; set; }
    }

    /// <summary>The parties of a thread, in order.</summary>
    public interface IMsgNumberList : IEnumerable<IMsgNumber>
    {
        int Count { get; }
        IMsgNumber this[int index] { get; }
    }
}
