namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Ringtone media record; ToneType tells which kind of tone the entry is.
    /// </summary>
    public class BaseRingtoneRecord : BasePlayableMediaRecord
    {
        public RingtoneType ToneType;
    }
}
