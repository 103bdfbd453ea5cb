using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A voice memo (see Base.BaseRecordingItem&lt;T&gt;); FolderId is the folder it is filed in, 0
    /// for none.
    /// </summary>
    public interface IRecordingMedia : IPlayableMedia, IObjectIdKeyDataItem
    {
        int FolderId { get; set; }
    }

    /// <summary>
    /// The recordings of a folder.
    /// </summary>
    public interface IRecordingList : IEnumerable<IRecordingMedia>
    {
        int Count { get; }
    }

    /// <summary>
    /// A voice memo folder (iOS 15 on, see Base.BaseRecordingFolder&lt;T&gt;).
    /// </summary>
    public interface IRecordingFolder : IDataItem, IMobileItemSync
    {
        int Id { get; set; }
        string Title { get; set; }
        string UUID { get; set; }
        int rank { get; set; }
        int type { get; set; }
        IRecordingList Items { get; }
    }
}
