/*
 * Maps one exact version string to 1.0.0 and returns any other string unchanged; a null input
 * throws NullReferenceException.
 */
using System;

namespace DTPlusCameraCommon.Common.Camera
{
    public static class CameraVersionUtil
    {
        private const string FirstVersionString = "5076-1205-002:HDR062B110WDT";

        public static string ExecuteCorrection(string baseVer_)
        {
            string result = baseVer_;

            if(result.Equals(FirstVersionString))
            {
                result = "1.0.0";
            }

            return result;
        }
    }
}
