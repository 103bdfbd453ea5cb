/*
 * Adds the two identifier strings that BaseIOSReminder exposes as UID and UUID.
 */
namespace ZALRELIN.Device.Base
{
    public class BaseIOSReminderRecord : BaseReminderRecord
    {
        public string uid;
        public string uuid;
    }
}
