namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Carries both UID and UUID, which are distinct properties.
    /// </summary>
    public interface IIOSReminder : IReminder
    {
        string UID { get; }
        string UUID { get; }
    }
}
