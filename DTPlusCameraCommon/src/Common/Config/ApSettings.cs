/*
 * Pairs an SSID with a password in public fields set by the constructor.
 */
namespace DTPlusCameraCommon.Common.Config
{
    public class ApSettings
    {
        public string SSID;
        public string Password;

        public ApSettings(string ssid_, string password_)
        {
            SSID = ssid_;
            Password = password_;
        }
    }
}
