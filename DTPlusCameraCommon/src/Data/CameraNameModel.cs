/*
 * Holds a camera's name, SSID and password together with a device table. Static regex checks, each
 * paired with a display text, give the allowed length and characters for each value.
 */
using System.Text.RegularExpressions;

namespace DTPlusCameraCommon.Data
{
    public class CameraNameModel
    {
        public string Name;
        public string SSID;
        public string Password;

        /// <summary>
        /// Accepts 1–10 characters from letters, digits and the listed symbols. For example,
        /// "camera-front-1" (14 characters) fails here but passes VerifyDeviceName. A null value
        /// makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        public static bool VerifyName(string value)
        {
            return Regex.IsMatch(value, "^[0-9a-zA-Z!#\\$%&\\(\\)\\-~@`\\{\\}_]{1,10}$");
        }

        public static bool VerifyDeviceName(string value)
        {
            return Regex.IsMatch(value, "^[0-9a-zA-Z!#\\$%&\\(\\)\\-~@`\\{\\}_]{1,16}$");
        }

        public static bool VerifySSID(string value)
        {
            return Regex.IsMatch(value, "^[0-9a-zA-Z_\\-]{1,32}$");
        }

        public static bool VerifyPassword(string value)
        {
            return Regex.IsMatch(value, "^[0-9a-zA-Z_\\-]{8,63}$");
        }

        public static readonly string VerifyNameDescription = "1～10文字 半角英数字 ! # $ % & ( ) - ~ @ ` { } _";
        public static readonly string VerifySSIDDescription = "1～32文字 半角英数字 _ -";
        public static readonly string VerifyPasswordDescription = "8～63文字 半角英数字 _ -";
        public static readonly string VerifyDeviceNameDescription = "1～16文字 半角英数字 ! # $ % & ( ) - ~ @ ` { } _";

        public DeviceTable DeviceTable = new DeviceTable();
    }
}
