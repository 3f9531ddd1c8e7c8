/*
 * Lets the user pick a date and time, then finds the recording that covers it: first among files
 * already downloaded to disk, and failing that in the list fetched from the selected module,
 * downloading that file when needed. The result goes into _startPlayFileInfo, which
 * GetStartPlayFileInfo returns once the dialog has closed; null means there is nothing to play.
 * Setting the year or month rebuilds the day list, and the chosen time is saved in AppConfig in
 * the format the constructor parses back. Network steps run inside a modal
 * ProgressWindowViewModel; exceptions from its work delegate are captured into locals and turned
 * into messages after ShowDialog returns. FileTimeInfo pairs each file's parsed start time with
 * its name, recording flag and size.
 */
namespace DTPlusCamera.View
{
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Linq;
    using Caliburn.Micro;
    using System.IO;
    using System.Collections.ObjectModel;

    using DTPlusCameraAppCommon.View;
    using DTPlusCameraCommon.Common.Exceptions;
    using DTPlusCameraCommon.Data;
    using DTPlusCameraCommon.Command;
    using DTPlusCameraCommon.Common.Config;
    using DTPlusCameraCommon.Download;
    using DTPlusCameraCommon.Common.Log;
    using DTPlusCameraCommon.VideoStream;
    using DTPlusCameraCommon.Common.Message;

    /// <summary>
    /// 時刻指定再生設定画面のViewModelクラス
    /// </summary>
    public class StartTimeSettingsViewModel : Screen, IStartTimeSettingsViewModel
    {
        /// <summary>
        /// Screen label used only in the constructor's log entry.
        /// </summary>
        const string FormName = "時刻指定再生設定画面";

        // フィールド変数
        private string _inputYYYY;
        private string _inputMM;
        private string _inputDD;
        private string _inputHour;
        private string _inputMin;
        private string _inputSec;
        /// <summary>
        /// Module list view model from the constructor, used to refresh the selected module's state
        /// before the busy checks.
        /// </summary>
        private ModuleListViewModel VMObj;

        // プロパティ変数

        public SpecifiedTimePlayTargetInfo _startPlayFileInfo { get; private set; }

        /// <summary>
        /// The year, month, hour, minute and second lists are filled once by the constructor;
        /// DayStrList is rebuilt by CreateDayList each time the year or month changes.
        /// </summary>
        public ObservableCollection<string> YearStrList { get; set; }

        public ObservableCollection<string> MonthStrList { get; set; }

        public ObservableCollection<string> DayStrList { get; set; }

        public ObservableCollection<string> HourStrList { get; set; }

        public ObservableCollection<string> MinStrList { get; set; }

        public ObservableCollection<string> SecStrList { get; set; }

        /// <summary>
        /// Setting the year or the month rebuilds the day list, so the selectable days follow the
        /// current pair; the rebuild does nothing until both are non-empty.
        /// </summary>
        public string InputYYYY
        {
            get { return _inputYYYY; }
            set
            {
                _inputYYYY = value;
                NotifyOfPropertyChange("InputYYYY");
                CreateDayList();
            }
        }
        public string InputMM
        {
            get { return _inputMM; }
            set
            {
                _inputMM = value;
                NotifyOfPropertyChange("InputMM");
                CreateDayList();
            }
        }
        /// <summary>
        /// The day setter rebuilds nothing; CreateDayList assigns it again after a rebuild.
        /// </summary>
        public string InputDD
        {
            get { return _inputDD; }
            set
            {
                _inputDD = value;
                NotifyOfPropertyChange("InputDD");
            }
        }

        public string InputHour
        {
            get { return _inputHour; }
            set
            {
                _inputHour = value;
                NotifyOfPropertyChange("InputHour");
            }
        }

        public string InputMin
        {
            get { return _inputMin; }
            set
            {
                _inputMin = value;
                NotifyOfPropertyChange("InputMin");
            }
        }

        public string InputSec
        {
            get { return _inputSec; }
            set
            {
                _inputSec = value;
                NotifyOfPropertyChange("InputSec");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StartTimeSettingsViewModel(ModuleListViewModel obj_)
        {

            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

            // The lists are created before any Input property is set, because the InputMM and
            // InputYYYY setters call CreateDayList, which clears and refills DayStrList.
            this.YearStrList = new ObservableCollection<string>();
            this.MonthStrList = new ObservableCollection<string>();
            this.DayStrList = new ObservableCollection<string>();
            this.HourStrList = new ObservableCollection<string>();
            this.MinStrList = new ObservableCollection<string>();
            this.SecStrList = new ObservableCollection<string>();

            //　設定値から表示する初期値を設定する
            DateTime selectedDateTimeToPlay = DateTime.Parse(AppConfig.Values.SelectedDateTimeToPlay);
            // The stored value is parsed with DateTime.Parse; SetStartTimeSettings writes it as
            // "yyyy/MM/dd HH:mm:ss", and text that cannot be parsed throws FormatException out of
            // the constructor.
            this.InputHour = selectedDateTimeToPlay.Hour.ToString();
            this.InputMin = selectedDateTimeToPlay.Minute.ToString();
            this.InputSec = selectedDateTimeToPlay.Second.ToString();
            // The order matters: the day is set before the month and the year, so CreateDayList
            // can keep it. Setting the month returns early because the year is still empty, and
            // setting the year then builds the list. For example, a stored 29 February of a leap
            // year builds 29 entries, and since 29 <= 29 the day is assigned again.
            this.InputDD = selectedDateTimeToPlay.Day.ToString();
            this.InputMM = selectedDateTimeToPlay.Month.ToString();
            this.InputYYYY = selectedDateTimeToPlay.Year.ToString();

            for (int i = 0; i < 24; i++)
            {
                this.HourStrList.Add(i.ToString());
            }

            for (int i = 0; i < 60; i++)
            {
                this.MinStrList.Add(i.ToString());
            }

            for (int i = 0; i < 60; i++)
            {
                this.SecStrList.Add(i.ToString());
            }

            // Years run from the current year minus 500 to plus 499, 1000 entries. All list
            // entries are unpadded numbers such as "5", matching the int.ToString values assigned
            // above.
            for (int i = -500; i < 500; i++)
            {
                this.YearStrList.Add((DateTime.Now.Year + i).ToString());
            }

            for (int i = 1; i < 13; i++)
            {
                this.MonthStrList.Add(i.ToString());
            }

            this.VMObj = obj_;
        }

        /// <summary>
        /// 入力された年、月から日の選択リストの最大値を算出します。
        /// 
        /// 補足：
        /// この算出のために年を入力必須とするように制約を加えることは想定していません。
        /// 
        /// </summary>
        private void CreateDayList()
        {

            // A missing year or month stops the rebuild; non-numeric text makes int.Parse below
            // throw FormatException out of the calling setter.
            if (string.IsNullOrEmpty(this.InputYYYY) || string.IsNullOrEmpty(this.InputMM))
            {
                LogUtil.Info("年、月が未入力状態のため、処理を中断。");
                return;
            }

            // 入力された年、月から、日の選択値を更新する。

            bool isLeap = DateTime.IsLeapYear(int.Parse(this.InputYYYY));

            // Maximum day by month: for example InputMM "4" gives 30, and "2" gives 29 in a leap
            // year and 28 otherwise.
            int maxDayValue = 0;
            // 入力された月を見て日の最大値を判定

            string nowInputDD = this.InputDD;

            int month = int.Parse(this.InputMM);

            switch (month)
            {
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12:
                    maxDayValue = 31;
                    break;

                case 4:
                case 6:
                case 9:
                case 11:
                    maxDayValue = 30;
                    break;

                case 2:
                    if (isLeap)
                    {
                        maxDayValue = 29;
                    }
                    else
                    {
                        maxDayValue = 28;
                    }
                    break;

                // A month outside 1 to 12 throws out of the setter that triggered the rebuild.
                default:
                    throw new InvalidOperationException("異常値が入力されました。");
            }


            // The list is cleared and refilled with "1" through the maximum day.
            this.DayStrList.Clear();

            for (int i = 1; i <= maxDayValue; i++)
            {
                this.DayStrList.Add(i.ToString());
            }

            // 値を設定できる場合、値を再定義する。
            if (!string.IsNullOrEmpty(nowInputDD) && int.Parse(nowInputDD) <= maxDayValue)
            {
                // The previous day is assigned again only when it still fits, which raises the
                // InputDD change once more after the list has been rebuilt. For example, "30" is
                // kept when switching to April (maximum 30) but is not assigned again when
                // switching to February.
                this.InputDD = nowInputDD;
            }

        }

        /// <summary>
        /// 指示された時刻を含むダウンロード対象とする録画ファイル情報（ファイル名、日時、サイズ）を取得します。
        /// </summary>
        /// <returns>時刻指定指定ダウンロード処理、および時刻指定再生処理にて対象とするファイル情報</returns>
        public SpecifiedTimePlayTargetInfo GetStartPlayFileInfo()
        {
            // Holds what the last SetStartTimeSettings left: null when the search found nothing,
            // when the free-space check or download failed, or when an error was caught. Early
            // returns before the search leave the earlier value in place.
            return this._startPlayFileInfo;
        }

        /// <summary>
        /// 再生開始時刻の入力値を設定する処理。
        /// 対象のファイルが端末上にある場合、処理を終了します。
        /// 対象のファイルが端末上にない場合、ダウンロードを行います。
        /// 存在確認は、対象となるローカルファイルのファイル名のみを取得し、
        /// 親クラスに指定されたファイル情報と比較することで行っています。
        /// ファイルサイズの確認は行っておりません。
        /// </summary>
        public void SetStartTimeSettings()
        {

            // Every exception here, including codes rethrown by FindTimeSpecifiedFile and
            // ExecuteFileDownload, reaches the outer catch, which shows a generic error and clears
            // the target.
            try
            {

                // IsValidInput checks only that fields are non-empty; an impossible date makes the
                // DateTime constructor below throw ArgumentOutOfRangeException, which the outer
                // catch handles.
                if (!IsValidInput())
                {

                    MsgUtil.ShowMessage("入力値が不正なものがあります。");
                    LogUtil.Info("入力値が不正なものがあります。");

                    return;

                }

                // The state update must come before the busy checks that read it; each early
                // return here leaves the dialog open with no message from this method.
                this.VMObj.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);

                if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning()) return;

                if (WipModuleManager.SelectedModule.IsFileDownloadRunning()) return;

                if (WipModuleManager.SelectedModule.IsStreaming()) return;

                // 時刻指定再生機能ではSDカードの挿抜対応を行っていないので同処理を入れておく。
                if (WipModuleManager.SelectedModule.IsSDCardMountError()) return;

                //　設定情報の保存
                AppConfig.Values.SelectedDateTimeToPlay = new DateTime(int.Parse(this.InputYYYY), int.Parse(this.InputMM), int.Parse(this.InputDD), int.Parse(this.InputHour), int.Parse(this.InputMin), int.Parse(this.InputSec)).ToString("yyyy/MM/dd HH:mm:ss");
                // The time is saved before the search, so it persists even when no file is found;
                // this format is what the constructor parses.
                AppConfig.Save(AppConfigDefines.SettingsFilePath);

                // The target is cleared so a result from an earlier attempt cannot remain; each
                // search below sets it only on a match, and the local search gets isSyncProcess
                // false, so it looks in the download folder.
                this._startPlayFileInfo = null;

                // ダウンロード対象とする再生ファイルを端末上から検索。
                FindTimeSpecifiedFileOnLocal(this.InputYYYY, this.InputMM, this.InputDD, this.InputHour, this.InputMin, this.InputSec, false);

                // 対象となるファイルがなかった場合は、リストを取得します。
                if (this._startPlayFileInfo == null)
                {
                    // 対象ファイルリストの取得。
                    FindTimeSpecifiedFile(this.InputYYYY, this.InputMM, this.InputDD, this.InputHour, this.InputMin, this.InputSec);

                    // A null target at this point means FindTimeSpecifiedFile found no usable file
                    // and has already shown its own message, or failed quietly.
                    if (this._startPlayFileInfo == null)
                    {
                        LogUtil.Info("時刻指定再生対象ファイルがないため、処理を中断します。");
                        return;
                    }

                    // ファイルダウンロードの開始前にダウンロード対象となるサイズ分の空き容量がディスク（パスのルート部分がディスク指定であることを前提）にあるかどうか確認。

                    bool isValidFreeSpaceOnDisk = Downloader.IsValidFreeSpaceOnDisk(long.Parse(this._startPlayFileInfo.fInfo.fileSize), Path.GetPathRoot(AppConfig.Values.DLRawDirectory));

                    // The size string from the module's list is parsed with long.Parse, and free
                    // space is checked on the root of DLRawDirectory; for example, a folder D:\rec
                    // is checked on D:\.
                    if (isValidFreeSpaceOnDisk == false)
                    {

                        // チェック処理でディスクの空き容量を取得できなった場合は、チェック処理を打ちきります。

                        MsgUtil.ShowMessage("ダウンロード対象ファイルの保存に必要なディスクの空き容量がありません。\n処理を中断します。");
                        LogUtil.Info("ダウンロード対象ファイルの保存に必要なディスクの空き容量がありません。処理を中断します。");
                        this._startPlayFileInfo = null;
                        return;
                    }

                    // ダウンロードを実行。
                    try
                    {
                        // This step is reached only for files that are not yet on disk;
                        // ExecuteFileDownload shows its own messages and throws DOWNLOAD_ABORTED
                        // when the download call itself failed.
                        ExecuteFileDownload(this._startPlayFileInfo.fInfo);
                    }
                    catch (DTPlusCameraCommonException dlrliotException)
                    {

                        LogUtil.Error("ファイルのダウンロード時にエラーが発生しました。", dlrliotException);

                        this._startPlayFileInfo = null;

                        // DOWNLOAD_ABORTED returns without closing the dialog; any other code is
                        // rethrown to the outer catch.
                        if (dlrliotException.id == DTPlusCameraCommonException.ExceptionCode.DOWNLOAD_ABORTED)
                        {
                            // ユーザ指示に基づく処理中断の場合は、メッセージを表示して終了します。親クラス側で表示処理を行っているので、ここでの処理は不要
                            return;
                        }
                        else
                        {
                            throw dlrliotException;
                        }
                    }

                    // ファイルを端末上から検索。ダウンロードが完了できていない場合に備えて、端末上にダウンロードされたファイルが存在しているかどうか確認。
                    if (!File.Exists(Path.Combine(AppConfig.Values.DLRawDirectory, WipModuleManager.GetDLDirMacString(), this._startPlayFileInfo.fInfo.fileName)))
                    {
                        // After a timeout or a cancel, ExecuteFileDownload deletes the partial
                        // file and returns normally, so a missing file is how those cases show up
                        // here; the dialog still closes, with a null target.
                        this._startPlayFileInfo = null;
                        LogUtil.Info("時刻指定再生対象ファイルのダウンロードが完了しなかったため、再生処理を中断します。");
                    }

                }

            }
            catch (Exception ex)
            {

                LogUtil.Error("時刻指定再生処理中にエラーが発生しました。", ex);
                MsgUtil.ShowErrorMessage("時刻指定再生処理中にエラーが発生しました。");
                this._startPlayFileInfo = null;
                return;

            }

            // Reached after a local match, after a completed download, and after a download that
            // left no file; all earlier returns keep the dialog open.
            TryClose(null);
        }

        /// <summary>
        /// 引数にて渡された条件に基づき、指定された日時を含む再生対象ファイルをローカルディレクトリ上から見つけ出します。
        /// </summary>
        /// <param name="yyyy_"></param>
        /// <param name="MM_"></param>
        /// <param name="dd_"></param>
        /// <param name="hour_"></param>
        /// <param name="min_"></param>
        /// <param name="sec_"></param>
        public void FindTimeSpecifiedFileOnLocal(String yyyy_, String MM_, String dd_, String hour_, String min_, String sec_, bool isSyncProcess)
        {

            // The hub-mode folder is used only when IsHubMode and isSyncProcess are both true; the
            // non-short-circuit & evaluates both operands.
            string fileListDirPath = "";

            if (AppConfigDefines.IsHubMode & isSyncProcess)
            {
                // ハブモード稼働時の連携処理の場合
                fileListDirPath = AppConfigDefines.RawFilePathForHubMode;
            }
            else
            {
                fileListDirPath = Path.Combine(AppConfig.Values.DLRawDirectory, WipModuleManager.GetDLDirMacString());
            }

            // A missing or empty folder returns without touching _startPlayFileInfo.
            if (!Directory.Exists(fileListDirPath))
            {
                LogUtil.Info(string.Format("対象となるファイルの保存先ディレクトリがありません。: {0}", fileListDirPath));
                return;
            }

            // Subdirectories are searched too, and each file keeps its full path, so a match in a
            // subfolder is looked up in that subfolder; the time is read from the bare name.
            var fileRawNameList = System.IO.Directory.GetFiles(fileListDirPath, "*", SearchOption.AllDirectories).ToList();

            if (fileRawNameList.Count == 0)
            {
                LogUtil.Info("対象ファイルが存在しないため、処理を中断。");
                return;
            }

            List<FileTimeInfo> ftiList = new List<FileTimeInfo>();

            for (int i = 0; i < fileRawNameList.Count; i++)
            {
                try
                {
                    // Names that fail to parse are logged and skipped, so other files in the
                    // folder do not stop the search; FileName keeps the full path.
                    ftiList.Add(new FileTimeInfo(SpecifiedTimePlayTargetInfo.CreateDateTimeFromRawName(Path.GetFileName(fileRawNameList[i])), fileRawNameList[i], false));
                }
                catch (Exception ex)
                {
                    LogUtil.Error("ファイル名の解析中にエラーが発生しました。", ex);
                    LogUtil.Error(string.Format("エラーファイル：{0}", Path.GetFileName(fileRawNameList[i])));
                }
            }

            // 日時で昇順に改めてソート
            ftiList = ftiList.OrderBy(x => x.CreateTime).ToList();

            // 入力された開始時刻を含むファイルを取得。
            FileTimeInfo includeStartTimeFileTime = FetchIncludeStartTimeFile(ftiList, yyyy_, MM_, dd_, hour_, min_, sec_);

            // 指定された日時。
            DateTime dlStartTime = new DateTime(int.Parse(yyyy_), int.Parse(MM_), int.Parse(dd_), int.Parse(hour_), int.Parse(min_), int.Parse(sec_));

            // With no candidate the target is left unchanged; dlStartTime above has already parsed
            // the same strings with int.Parse.
            if (includeStartTimeFileTime == null)
            {
                LogUtil.Info("ローカルディレクトリには、入力された日時を含む録画データがありません。");
                return;
            }
            else
            {

                // FetchIncludeStartTimeFile brackets only by start times, and the last file has no
                // upper bound, so IsContainTime decides whether the file really contains the time;
                // only then is the target set.
                if (VideoStreamer.IsContainTime(includeStartTimeFileTime.FileName, dlStartTime))
                {
                    // The directory comes from the matched path and can be a subfolder; no size is
                    // set, since the size-parsing free-space check and the download run only on
                    // the remote path.
                    this._startPlayFileInfo = new SpecifiedTimePlayTargetInfo(dlStartTime, new DLFileInfo(Path.GetFileName(includeStartTimeFileTime.FileName), Path.GetDirectoryName(includeStartTimeFileTime.FileName)));
                }
            }
        }

        /// <summary>
        /// ファイルタイムリストから、適切な開始日時を含むファイルタイムクラスを取得します。
        /// </summary>
        /// <param name="ftiList_">取得元のファイルタイムリスト</param>
        /// <param name="yyyy_"></param>
        /// <param name="MM_"></param>
        /// <param name="dd_"></param>
        /// <param name="hour_"></param>
        /// <param name="min_"></param>
        /// <param name="sec_"></param>
        /// <returns>開始時刻を含むファイルタイム情報。見つからない場合は、NULLを返却</returns>
        public FileTimeInfo FetchIncludeStartTimeFile(List<FileTimeInfo> ftiList_, String yyyy_, String MM_, String dd_, String hour_, String min_, String sec_)
        {

            FileTimeInfo includeStartTimeFileTime = null;

            // Precondition: the list is sorted ascending by CreateTime, which both callers do
            // before calling. An empty list gives null.
            if (ftiList_.Count == 0) return null;


            // 入力された開始時刻の日時オブジェクトを宣言
            DateTime startTime = new System.DateTime(int.Parse(yyyy_), int.Parse(MM_), int.Parse(dd_), int.Parse(hour_), int.Parse(min_), int.Parse(sec_));

            // A file is taken to cover the time from its own start up to, but not including, the
            // next file's start; a time equal to a file's start belongs to that file.
            for (int i = 0; i < ftiList_.Count - 1; i++)
            {
                // Example with starts at 10:00, 10:10 and 10:20: 10:15 matches index 1, because
                // 10:10 <= 10:15 < 10:20. A time of 09:55 matches nothing here and fails the
                // last-file check too, so the result is null.
                bool isInclude = ftiList_[i].CreateTime <= startTime && startTime < ftiList_[i + 1].CreateTime;
                if (isInclude)
                {
                    includeStartTimeFileTime = ftiList_[i];
                    break;
                }
            }

            // 最も最後のファイルは次の記録ファイルがないため、上記のループで一致しない。よって別判定が必要。
            if (ftiList_[ftiList_.Count - 1].CreateTime <= startTime)
            {
                // Continuing the example, 10:25 returns the 10:20 file. With a single element the
                // loop does not run, and only this check decides.
                includeStartTimeFileTime = ftiList_[ftiList_.Count - 1];
            }


            return includeStartTimeFileTime;
        }

        /// <summary>
        /// 引数にて渡された条件に基づき、指定された日時を含む再生対象ファイルをブリッジ上から見つけ出します。
        /// 時刻指定再生では、ダウンロード処理やダウロード対象のファイルリスト取得処理を兼ねています。
        /// </summary>
        /// <param name="yyyy_"></param>
        /// <param name="MM_"></param>
        /// <param name="dd_"></param>
        /// <param name="hour_"></param>
        /// <param name="min_"></param>
        /// <param name="sec_"></param>
        public void FindTimeSpecifiedFile(String yyyy_, String MM_, String dd_, String hour_, String min_, String sec_)
        {

            // These hold exceptions from the work delegate so they can be handled after ShowDialog
            // returns.
            DTPlusCameraCommonException liotException = null;
            SocketException soketException = null;
            IOException ioException = null;

            // 動作中に正常ファイルリストを取得できなかった場合は、画面表示を行う前に、
            // 対象ファイルをNULLで初期化しておく
            this._startPlayFileInfo = null;

            // 処理中画面の表示。
            WindowManager wm = new WindowManager();

            // The delegate fetches the list from the module's IP address, parses, sorts and picks
            // a file. The not-found and recording cases are thrown as coded
            // DTPlusCameraCommonException so they leave the delegate and are mapped to messages
            // below.
            ProgressWindowViewModel progressWindow = new ProgressWindowViewModel("処理中", 100,
                delegate(ProgressWindowViewModel progress)
                {
                    try
                    {

                        // ブリッジ上から。ファイルリストを取得
                        SpecifiedTimePlayFileInfoData fileInfoData = FileInfoBrowser.FetchStartTimePlayTargetFileInfos(WipModuleManager.SelectedModule.IPAddress);

                        List<FileTimeInfo> ftiList = new List<FileTimeInfo>();

                        for (int i = 0; i < fileInfoData.FileInfoList.Count; i++)
                        {
                            try
                            {
                                // Remote entries also carry the recording flag and the size
                                // string; unparsable names are logged and skipped.
                                ftiList.Add(new FileTimeInfo(
                                    SpecifiedTimePlayTargetInfo.CreateDateTimeFromRawName(fileInfoData.FileInfoList[i].fileName),
                                    fileInfoData.FileInfoList[i].fileName,
                                    fileInfoData.FileInfoList[i].IsRecording,
                                    fileInfoData.FileInfoList[i].fileSize));
                            }
                            catch (Exception e)
                            {
                                LogUtil.Error("ファイル名の解析中にエラーが発生しました。", e);
                                LogUtil.Error("エラーファイル：" + fileInfoData.FileInfoList[i].fileName);
                            }
                        }

                        // 日時で昇順に改めてソート
                        ftiList = ftiList.OrderBy(x => x.CreateTime).ToList();

                        // 入力された開始時刻を含むファイルを取得。
                        FileTimeInfo includeStartTimeFileTime = FetchIncludeStartTimeFile(ftiList, yyyy_, MM_, dd_, hour_, min_, sec_);

                        if (includeStartTimeFileTime == null)
                        {
                            LogUtil.Info("入力された日時を含む録画データがありません。");
                            throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.NOT_FOUND_SPECIFIED_TIME_DATA);
                        }
                        else
                        {

                            DateTime dlStartTime = new System.DateTime(int.Parse(yyyy_), int.Parse(MM_), int.Parse(dd_), int.Parse(hour_), int.Parse(min_), int.Parse(sec_));

                            // A file still being recorded is refused, even though its span covers
                            // the time.
                            if (includeStartTimeFileTime.IsRecording)
                            {
                                LogUtil.Info("録画中のファイルがダウンロード候補となったため、処理を中断。");
                                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.NOT_PLAIABLE_RECORDING_FILE_IS_SPECIFIED);
                            }

                            // The target carries the name, the size, the start time as "yyyyMMdd
                            // HH:mm:ss" and the local download folder. SetStartTimeSettings uses
                            // the size for the free-space check and the name for the download and
                            // the existence check.
                            this._startPlayFileInfo = new SpecifiedTimePlayTargetInfo(
                                    dlStartTime,
                                    new DLFileInfo(
                                        includeStartTimeFileTime.FileName,
                                        includeStartTimeFileTime.FileSize,
                                        includeStartTimeFileTime.CreateTime.ToString("yyyyMMdd HH:mm:ss"),
                                        Path.Combine(AppConfig.Values.DLRawDirectory, WipModuleManager.GetDLDirMacString())
                                    )
                                );
                        }

                    }
                    catch (DTPlusCameraCommonException se)
                    {

                        liotException = se;

                    }
                    catch (SocketException se)
                    {

                        soketException = se;

                    }
                    catch (IOException se)
                    {

                        ioException = se;

                    }
                }
            );

            progressWindow.Text = "しばらくお待ちください…";
            progressWindow.IsMarquee = true;
            // The delegate does not check for cancellation, so the cancel button is hidden.
            progressWindow.CancelVisibility = System.Windows.Visibility.Collapsed;

            // Blocks until the window closes, so the locals below are final.
            wm.ShowDialog(progressWindow);

            if (liotException != null)
            {
                // The not-found and recording codes show a message and return with the target
                // null; other codes are rethrown to the caller.
                if (liotException.id == DTPlusCameraCommonException.ExceptionCode.NOT_FOUND_SPECIFIED_TIME_DATA)
                {
                    MsgUtil.ShowMessage("入力された日時を含む録画データがありません。");
                    return;

                }
                else if (liotException.id == DTPlusCameraCommonException.ExceptionCode.NOT_PLAIABLE_RECORDING_FILE_IS_SPECIFIED)
                {
                    MsgUtil.ShowMessage("指定された日時から再生対象となる録画データは、録画中のため再生できません。");
                    return;
                }
                else
                {
                    throw liotException;
                }

            }
            else if (soketException != null)
            {

                // Socket and IO failures share the same log prefix and network message, and return
                // with the target null.
                LogUtil.Error("タイムアウト発生：", soketException);
                MsgUtil.ShowMessage("処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;

            }
            else if (ioException != null)
            {

                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;

            }

        }

        /// <summary>
        /// ブリッジ上から、指定されたファイルのダウンロードを実行します。
        /// </summary>
        /// <param name="dlFileInfo_"></param>
        public void ExecuteFileDownload(DLFileInfo dlFileInfo_)
        {

            // downloadingFile holds the local path while the download is unfinished and is cleared
            // only on success, so the finally block can tell whether a partial file should be
            // deleted.
            string resultMessage = null;
            string downloadingFile = null;

            WindowManager wm = new WindowManager();

            // Set only when the download call itself throws.
            Exception dlExceptionObj = null;

            try
            {
                ProgressWindowViewModel progressWindow = new ProgressWindowViewModel("ダウンロード中", 100,
                    delegate(ProgressWindowViewModel progress)
                    {

                        try
                        {
                            // DLRawDirectory, the MAC folder and the file name form the same path
                            // that SetStartTimeSettings checks afterwards.
                            downloadingFile = Path.Combine(AppConfig.Values.DLRawDirectory, WipModuleManager.GetDLDirMacString(), dlFileInfo_.fileName);

                            // ファイルのダウンロードを行う
                            Downloader.Status result = new Downloader().StartDownload(
                                Path.Combine(AppConfig.Values.DLRawDirectory, WipModuleManager.GetDLDirMacString()),
                                dlFileInfo_.fileName, WipModuleManager.SelectedModule.IPAddress, DownLoadPort, long.Parse(dlFileInfo_.fileSize),
                                delegate(int value)
                                {
                                    // プログレスバーに現在のダウンロード率をレポート
                                    progress.ReportProgress("処理中...", value);
                                },
                                delegate()
                                {
                                    // 中断指示の有無をtrue or falseで返却します。
                                    return progress.IsCanceling;
                                });

                            // Timeout and cancel both keep the path set and return with a message
                            // text; the cancel test reads progress.IsCanceling, the same value the
                            // abort callback gives StartDownload.
                            if (result == Downloader.Status.Timeout)
                            {

                                resultMessage = "ダウンロード中に接続が切断されました。";
                                return;

                            }
                            else if (progress.IsCanceling)
                            {

                                resultMessage = "ダウンロード処理を中断しました。";
                                return;

                            }

                            resultMessage = "ダウンロードが完了しました。";
                            downloadingFile = null;

                        }
                        catch (Exception e)
                        {

                            // Any exception is recorded with a network message and keeps the path
                            // set, so the partial file gets deleted.
                            resultMessage = "ファイルダウンロード中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。";
                            LogUtil.Error("ダウンロード中にエラーが発生しました。", e);
                            dlExceptionObj = e;

                        }
                    }
                );

                // ダウンロードの画面を表示
                wm.ShowDialog(progressWindow);
            }
            catch (Exception e)
            {

                LogUtil.Error("ダウンロード画面表示中にエラーが発生しました。", e);
                throw e;

            }
            finally
            {

                // ダウンロード中のファイルがディレクトリ上に残っていれば削除する。

                if ((downloadingFile != null) && File.Exists(downloadingFile))
                {
                    // The finally block also runs when ShowDialog throws; an IOException while
                    // deleting is only logged.
                    try
                    {
                        File.Delete(downloadingFile);
                    }
                    catch (IOException wioe)
                    {

                        LogUtil.Error("ダウンロード処理中のファイルの削除処理中にエラーが発生しました。", wioe);
                    }
                }
            }

            // 結果を取得し、処理を終了
            if (dlExceptionObj != null)
            {
                // The message is shown, then DOWNLOAD_ABORTED is thrown, which
                // SetStartTimeSettings treats as a quiet return.
                MsgUtil.ShowMessage(resultMessage);
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.DOWNLOAD_ABORTED);
            }

            // A timeout or cancel shows its message and returns normally; because the file is
            // gone, SetStartTimeSettings then clears its target.
            if (downloadingFile != null)
            {
                MsgUtil.ShowMessage(resultMessage);
            }

            // On success the message is only logged, not shown.
            LogUtil.Info(resultMessage);
        }

        /// <summary>
        /// モーダレスダイアログを閉じます。
        /// </summary>
        public void Cancel()
        {
            // Closing here leaves _startPlayFileInfo at its current value.
            TryClose(null);
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Port given to StartDownload as a string.
        /// </summary>
        private static readonly String DownLoadPort = "8080";

        /// <summary>
        /// 入力不備がないかどうかを確認します。
        /// </summary>
        /// <returns>true:入力に不備なし、false:入力に不備あり</returns>
        private bool IsValidInput()
        {

            // Only emptiness of the six fields is checked, not numeric format or range.
            bool result = true;

            if (string.IsNullOrEmpty(this.InputYYYY) ||
                string.IsNullOrEmpty(this.InputMM) ||
                string.IsNullOrEmpty(this.InputDD) ||
                string.IsNullOrEmpty(this.InputHour) ||
                string.IsNullOrEmpty(this.InputMin) ||
                string.IsNullOrEmpty(this.InputSec))
            {
                result = false;
            }

            return result;
        }
    }

    /// <summary>
    /// 連携処理向けのファイルタイム情報
    /// </summary>
    public class FileTimeInfo
    {

        /// <summary>
        /// CreateTime is parsed from the file name and serves as the sort key; FileName is a full
        /// path for local files and a bare name for remote entries.
        /// </summary>
        public DateTime CreateTime;
        public String FileName;
        public bool IsRecording;
        public String FileSize;

        /// <summary>
        /// The local search uses this constructor, leaving FileSize empty; the remote list uses the
        /// four-argument form with its size string.
        /// </summary>
        public FileTimeInfo(DateTime createTime_, String fileName_, bool isRecording_)
        {
            this.CreateTime = createTime_;
            this.FileName = fileName_;
            this.IsRecording = isRecording_;
            this.FileSize = "";
        }

        public FileTimeInfo(DateTime createTime_, String fileName_, bool isRecording_, String fileSize_)
        {
            this.CreateTime = createTime_;
            this.FileName = fileName_;
            this.IsRecording = isRecording_;
            this.FileSize = fileSize_;
        }
    }
}
