namespace ZALRELIN.Device.Base.Contacts
{
    /// <summary>
    /// Account identity as read from the contacts store.
    /// </summary>
    internal class BaseAccountRecord : DataRecord
    {
        public int id;
        public string name;
        public string type;
    }
}
