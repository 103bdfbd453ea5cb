namespace ZALRELIN.Device
{
    /// <summary>
    /// A voicemail message, as IVoicemailDB.UpdateItem writes it.
    /// </summary>
    public interface IVoicemail : IDataItem
    {
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A voicemail row, as IVoicemailDB.GetItems reads it.
    /// </summary>
    public class IOSVoicemailRecord : DataRecord
    {
    }
}
