namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// 0 means unknown.
    /// </summary>
    internal enum DRCALLTYPE
    {
        UNKOWNC = 0,
        NORMAL = 1,
        FACETIME = 2,
        FACETIMEAUDIO = 3,
    }
}
