using System;
using DTPlusCameraCommon.Data;
using Xunit;

namespace DTPlusCameraCommon.Tests
{
    public class CameraNameModelTests
    {
        private static void AssertRule(Func<string, bool> verify_, string[] valid_, string[] invalid_)
        {
            Assert.All(valid_, v => Assert.True(verify_(v), v));
            Assert.All(invalid_, v => Assert.False(verify_(v), v));
        }

        /// <summary>The rules the Wi-Fi and device-name screens check before anything is sent.</summary>
        [Fact]
        public void SsidPasswordAndDeviceNameRules()
        {
            // SSID: 1-32 letters, digits, _ and -
            AssertRule(CameraNameModel.VerifySSID,
                new[] { "a", "Office_AP-2", new string('s', 32) },
                new[] { "", new string('s', 33), "a,b", "my ap", "ap!" });
            // password: 8-63 letters, digits, _ and -
            AssertRule(CameraNameModel.VerifyPassword,
                new[] { "pass_w-1", new string('p', 63) },
                new[] { "", "pass-w1", new string('p', 64), "pass word1", "password!" });
            // device name: 1-16 letters, digits and the symbols ! # $ % & ( ) - ~ @ ` { } _
            AssertRule(CameraNameModel.VerifyDeviceName,
                new[] { "c", "!#$%&()-~@`{}_ab", new string('n', 16) },
                new[] { "", new string('n', 17), "cam 01", "cam,01", "カメラ" });
        }
    }
}
