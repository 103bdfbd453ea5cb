using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Plain data holder for one account's identity and login time.
    /// </summary>
    public class KikAccountRecord
    {
        public string userName;

        public string email;

        public string phoneNumber;

        public string firstName;

        public string lastName;

        public DateTime loginTime;
    }
}
