using System;
using System.IO;
using System.Reflection;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Crypto;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DTPlusCameraCommon.Tests
{
    public class AppConfigTests : IDisposable
    {
        /// <summary>
        /// The GUID folder does not exist yet, so every test starts with no settings file at all.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Settings.xml");

        public AppConfigTests()
        {
            AppConfig.Values = null;
            AppConfigDefines.IsFirstStartProcess = true;
        }

        public void Dispose()
        {
            AppConfig.Values = null;
            AppConfigDefines.IsFirstStartProcess = true;
        }

        /// <summary>
        /// Writes a settings file with the given version, SSID and log level, plus the module name
        /// "MY_CAM", through AppConfig.Save. It then clears Values so that the next Init has to
        /// read the file back.
        /// </summary>
        private void WriteFile(string version, string ssid, string logLevel)
        {
            var values = AppConfigValues.CreateDefaultObj(AppConfigDefines.AppName);
            values.Version = version;
            values.PrevSettingsSSID = ssid;
            values.PrevSettingsModuleName = "MY_CAM";
            values.LogLevel = logLevel;
            AppConfig.Values = values;
            AppConfig.Save(path);
            AppConfig.Values = null;
        }

        /// <summary>
        /// This is the version Init is expected to stamp into the file, which is the assembly
        /// version of the library that holds AppConfig.
        /// </summary>
        private static string CurrentVersion => typeof(AppConfig).Assembly.GetName().Version.ToString();

        [Fact]
        public void FirstStartWritesDefaults()
        {
            AppConfig.Init(path);

            Assert.True(File.Exists(path));
            // Clearing Values and calling Init again makes the asserts below check what was read
            // back from disk, not the values still held in memory.
            AppConfig.Values = null;
            AppConfig.Init(path);
            Assert.Equal("DTPLUS_CAMERA", AppConfig.Values.PrevSettingsSSID);
            Assert.Equal("2", AppConfig.Values.LogLevel);
            Assert.Equal(CurrentVersion, AppConfig.Values.Version);
            // the Wi-Fi settings screen decrypts the stored password when it opens
            Assert.Equal("", CryptoUtil.DecFromBase64(AppConfig.Values.PrevSettingsPassword));
        }

        [Fact]
        public void DamagedOrNewerFileIsRebuiltFromDefaults()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<AppConfigValues><broken");
            AppConfig.Init(path);
            Assert.Equal("DTPLUS_CAMERA", AppConfig.Values.PrevSettingsSSID);

            WriteFile("99.0.0.0", "NEWER_SSID", "3");
            AppConfig.Init(path);
            Assert.Equal("DTPLUS_CAMERA", AppConfig.Values.PrevSettingsSSID);
            Assert.Equal(CurrentVersion, AppConfig.Values.Version);
            Assert.Contains("DTPLUS_CAMERA", File.ReadAllText(path));
        }

        [Fact]
        public void OlderFileIsUpgradedKeepingUserValues()
        {
            WriteFile("0.0.0.1", "HOME_SSID", "3");

            AppConfig.Init(path);

            Assert.Equal("HOME_SSID", AppConfig.Values.PrevSettingsSSID);
            Assert.Equal("MY_CAM", AppConfig.Values.PrevSettingsModuleName);
            // The log level written as "3" comes back as the default "2", while the SSID and
            // module name survive the upgrade.
            Assert.Equal("2", AppConfig.Values.LogLevel);
            Assert.Contains(CurrentVersion, File.ReadAllText(path));
        }

        [Fact]
        public void SecondProcessWritesNothing()
        {
            // As a second process, Init must still load values but must not create the file.
            AppConfigDefines.IsFirstStartProcess = false;

            AppConfig.Init(path);

            Assert.NotNull(AppConfig.Values);
            Assert.False(File.Exists(path));
        }
    }
}
