/*
 * Maps request names to 16-bit command numbers. The three device operations take their values from
 * WipCommandConstans, so both tables give the same number. Because the enum is short, those
 * constants must fit in the short range at compile time.
 */
namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// WIPコマンド番号テーブル。WipCommandConstans と同じ要求はその値を使う。
    /// </summary>
    internal enum ComInfoTable : short
    {
        // 本体設定
        STAdmin_SystemClock = 300,
        STAdmin_FrameRate = 302,
        STAdmin_RecordTIme = 304,
        CmdFixedIPInfo = 306,
        STAdmin_NTPSync = 308,
        SetNtpSync = 309,

        // RTC
        RealTimeClockTime = 310,
        RealTimeClockSync = 311,
        Sync_SetRTC = 313,

        // 本体操作
        SDCardFormat = Common.Constants.WipCommandConstans.FormatSDCardCommand,
        CmdReboot = Common.Constants.WipCommandConstans.RebootDeviceCommand,
        CmdFactoryReset = Common.Constants.WipCommandConstans.FactoryResetCommand,
        CmdStopRecording = 320,
        LogOutput = 330,

        // UDPストリーミング
        StreamingStart = 340,
        StreamingStateQuiry = 341,
        StreamingExtension = 342,
    }
}
