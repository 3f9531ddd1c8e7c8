namespace DTPlusCamera.View
{
    /// <summary>
    /// CameraColorSettingsViewModel の画面インターフェース
    /// </summary>
    public interface ICameraColorSettingsViewModel
    {
    }

    /// <summary>
    /// DeviceNameSettingsViewModel の画面インターフェース
    /// </summary>
    public interface IDeviceNameSettingsViewModel
    {
    }

    /// <summary>
    /// FrameRateSettingsViewModel の画面インターフェース
    /// </summary>
    public interface IFrameRateSettingsViewModel
    {
    }

    /// <summary>
    /// IPSettingsViewModel の画面インターフェース
    /// </summary>
    public interface IIPSettingsViewModel
    {
    }

    /// <summary>
    /// LicenseWindowViewModel の画面インターフェース
    /// </summary>
    public interface ILicenseWindowViewModel
    {
    }

    /// <summary>
    /// LogWindowViewModel の画面インターフェース
    /// </summary>
    public interface ILogWindowViewModel
    {
    }

    /// <summary>
    /// SplashWindowViewModel の画面インターフェース
    /// </summary>
    public interface ISplashWindowViewModel
    {
    }

    /// <summary>
    /// StartTimeSettingsViewModel の画面インターフェース
    /// </summary>
    public interface IStartTimeSettingsViewModel
    {
    }

    /// <summary>
    /// TimeConfigViewModel の画面インターフェース
    /// </summary>
    public interface ITimeConfigViewModel
    {
    }

    /// <summary>
    /// VersionWindowViewModel の画面インターフェース
    /// </summary>
    public interface IVersionWindowViewModel
    {
    }

    /// <summary>
    /// WirelessDownloadViewModel の画面インターフェース
    /// </summary>
    public interface IWirelessDownloadViewModel
    {
    }

    /// <summary>
    /// WirelessSettingsViewModel の画面インターフェース
    /// </summary>
    public interface IWirelessSettingsViewModel
    {
    }
}
