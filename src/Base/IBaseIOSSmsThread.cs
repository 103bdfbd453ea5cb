namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// IsMadrid selects between the two account kinds passed to CheckAddAccount and
    /// CheckAddAccountLogin.
    /// </summary>
    public interface IBaseIOSSmsThread : ISmsThread2
    {
        void AddAllSmsNumbers();

        string TwoLetterRegionName { get; set; }

        bool TelephonyCapability { get; }

        string ChatIdentifier { get; }

        SmsType SmsType { get; }

        bool IsMadrid { get; set; }

        string LastNumber { get; }

        string CheckAddAccount(string accountLogin, bool isMadrid);

        string CheckAddAccountLogin(string accountLogin, bool isMadrid);
    }
}
