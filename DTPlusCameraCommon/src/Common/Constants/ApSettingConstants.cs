/*
 * Holds the index positions of the SSID and password fields and the 8–63 character length limits
 * for each.
 */
namespace DTPlusCameraCommon.Common.Constants
{
    public static class ApSettingConstants
    {
        internal const int SSIDIndex = 0;
        internal const int PasswordIndex = 1;

        public const int SSIDMaxLength = 63;
        public const int SSIDMinLength = 8;
        public const int PasswordMaxLength = 63;
        public const int PasswordMinLength = 8;
    }
}
