using System;
using System.IO;
using System.Linq;
using CameraStandIn;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.Service;
using Xunit;

namespace DTPlusCameraCommon.Tests
{
    public class WipServiceTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so both cameras are answering before
        /// the service's first search.
        /// </summary>
        private readonly Camera first = new Camera("127.0.0.1", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).Start();
        private readonly Camera second = new Camera("127.0.0.2", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).Start();
        private readonly WipService service;

        /// <summary>
        /// ModuleListViewModel.OnInitialize と同じくサービスを生成する（生成時に本機のブロードキャストアドレスへ初回検索する）。
        /// </summary>
        public WipServiceTests()
        {
            AppConfig.Values = AppConfigValues.CreateDefaultObj(AppConfigDefines.AppName);
            // Init clears the static list, so each test starts empty; the empty-list check in the
            // last test depends on it.
            WipModuleManager.Init();
            // ReceiveTimeout is static and is set before the service is made, so it also holds for
            // the first search.
            WipService.ReceiveTimeout = 1000;
            service = new WipService();
        }

        /// <summary>
        /// 検索して、ModuleListViewModel.OnSubThreaDetectWillp と同じく応答ごとに一覧を更新する。
        /// （Mono の Dispatcher は同期 Invoke を実装していないため、UIスレッドへの受け渡しはここでは通らない）
        /// </summary>
        private void Research()
        {
            service.StartScanProcess();
            service.FoundModules.ForEach(WipModuleManager.UpdateList);
        }

        public void Dispose()
        {
            service.StopService();
            first.Dispose();
            second.Dispose();
            AppConfig.Values = null;
        }

        [Fact]
        public void NewServiceHasFoundBothCameras()
        {
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, service.FoundModules.Select(m => m.IPAddress).OrderBy(ip => ip));
        }

        [Fact]
        public void SearchFindsBothCamerasWithTheirFields()
        {
            // The name is set over the command channel before searching, so the search answer
            // carries it.
            DeviceNameSetupExecuter.Exec("127.0.0.2", "SECOND_CAM");
            // Status 2 and network status 0 read back as SDMountError and Ethernet.
            second.Status = 2;
            second.NetworkStatus = 0;
            second.Rssi = -55;

            Research();

            Assert.Equal(2, WipModuleManager.ModuleList.Count);
            Assert.All(WipModuleManager.ModuleList, m => Assert.True(m.Connected));
            var module = WipModuleManager.ModuleList.Single(m => m.IPAddress == "127.0.0.2");
            Assert.Equal(second.Mac, module.MACAddress);
            Assert.Equal("SECOND_CAM", module.DeveiceName);
            Assert.Equal(-55, module.Rssi);
            Assert.Equal(WipModule.WipStatusDef.SDMountError, module.Status);
            Assert.Equal(WipModule.WipNetworkStatusDef.Ethernet, module.NetworkStatus);
            // The search settles on the loopback address as the interface in use.
            Assert.Equal("127.0.0.1", WipService.OnUseNetWorkInterface.IPAddress);
        }

        [Fact]
        public void WeakCameraIsDisconnectedAndScanUniRefreshesStatus()
        {
            Research();
            // At -80 the camera is marked disconnected on the next search, while -55 in the
            // previous test stayed connected.
            second.Rssi = -80;
            first.Status = 5;

            Research();
            // Status 5 shows up as FirmwareUpdateRunning after ScanUni on 127.0.0.1.
            service.ScanUni("127.0.0.1");

            Assert.False(WipModuleManager.ModuleList.Single(m => m.IPAddress == "127.0.0.2").Connected);
            Assert.Equal(WipModule.WipStatusDef.FirmwareUpdateRunning,
                WipModuleManager.ModuleList.Single(m => m.IPAddress == "127.0.0.1").Status);
        }

        [Fact]
        public void ScanUniWithoutAnswerOrAfterStopThrows()
        {
            Assert.Throws<TimeoutException>(() => service.ScanUni("127.0.0.3"));

            service.StopService();
            // Once the service is stopped, even a camera that answers gives TimeoutException.
            Assert.Throws<TimeoutException>(() => service.ScanUni("127.0.0.1"));
            // No Research ran in this test, so nothing was merged into the list.
            Assert.Empty(WipModuleManager.ModuleList);
        }
    }
}
