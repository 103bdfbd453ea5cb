namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Callback that fills in number info for a message number item.
    /// </summary>
    public delegate void MsgNumberInfoInit(IMsgNumber item);
}
