namespace ZALRELIN.Device
{
    /// <summary>
    /// A manager of one kind of the device's resources (messages, an app's chats, ...).
    /// </summary>
    public interface IMobileResManager
    {
    }

    /// <summary>
    /// A resource manager that tells the ways its data can be loaded.
    /// </summary>
    public interface IMobileResLoadWay
    {
        MobileResLoadWays LoadWays { get; }
    }

    /// <summary>
    /// A manager of a messenger's chats and messages.
    /// </summary>
    public interface IMsgResManager : IMobileResManager
    {
    }

    public interface IWhatsappManager : IMsgResManager
    {
    }

    public interface IWeChatManager : IMsgResManager
    {
    }

    public interface IKikManager : IMsgResManager
    {
    }

    public interface IViberManager : IMsgResManager
    {
    }

    public interface ILineManager : IMsgResManager
    {
    }
}
