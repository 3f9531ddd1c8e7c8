/*
 * Checks that a string is a dotted IPv4 address whose four octets each fall in 0–255.
 */
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace DTPlusCameraCommon.Common.Networks
{
    public class NetworkUtil
    {
        /// <summary>
        /// 正規表現を使用して、IPの文字列がIPの形式になっているかをチェックする
        /// </summary>
        /// <param name="ip_">IPの文字列。(ex. 192.168.1.1)</param>
        /// <returns>true:正しい形式, false:間違った形式</returns>
        public bool IsValidIP(string ip_)
        {
            return Regex.IsMatch(ip_, @"^(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)$");
        }
    }
}
