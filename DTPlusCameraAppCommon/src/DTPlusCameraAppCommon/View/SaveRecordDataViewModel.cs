/*
 * Lists the .raw files in a chosen folder, shows them 100 per page, lets the user tick files and
 * converts the ticked ones to MP4 in a chosen folder behind a progress dialog. AllFileList holds
 * every file; FileList is a copy of one page's slice, rebuilt whenever SelectedPageNumber is set.
 * Both lists share the same item objects, so ticks are cleared on each rebuild, and only the
 * current page's ticked files are converted. The folder chosen last is stored in SelectDir and
 * opens the next dialog there.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using DialogResult = System.Windows.Forms.DialogResult;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

#endregion

namespace DTPlusCameraAppCommon.View
{
    public class SaveRecordDataViewModel : Screen, ISaveRecordDataViewModel
    {
        #region

        private const string FormName = "録画データ保存画面";

        /// <summary>
        ///     ファイル一覧の件数。
        /// </summary>
        private readonly int FileCountParPage = 100;

        /// <summary>
        /// A free-space limit of 10 × 1024³ = 10,737,418,240 bytes on the target drive, checked
        /// however large the chosen files are.
        /// </summary>
        private readonly long MinimumSizeForMp4Conversion = 10L * 1024 * 1024 * 1024;
        private List<FileListItem> _FileList;

        /// <summary>
        ///     全件のファイル一覧。
        /// </summary>
        private List<FileListItem> AllFileList = new List<FileListItem>();

        #endregion

        #region

        /// <summary>
        ///     コンストラクタ。
        /// </summary>
        public SaveRecordDataViewModel()
        {
            DTPlusCameraCommon.Common.Log.LogUtil.Info(FormName, "コンストラクタ", "画面表示。");
            FileList = new List<FileListItem>();
            PageNumberList = new List<int>();
        }

        /// <summary>
        /// The page list is replaced, not filled in place, because a plain List raises no change
        /// notice; the setter's notice is what refreshes the view.
        /// </summary>
        public List<FileListItem> FileList
        {
            get { return _FileList; }
            set
            {
                _FileList = value;
                NotifyOfPropertyChange(() => FileList);
            }
        }

        private string _dataLocation;

        public string DataLocation
        {
            get { return _dataLocation; }
            set
            {
                _dataLocation = value;
                NotifyOfPropertyChange(() => DataLocation);
            }
        }

        private List<int> _PageNumberList;

        public List<int> PageNumberList
        {
            get { return _PageNumberList; }
            set
            {
                _PageNumberList = value;
                NotifyOfPropertyChange(() => PageNumberList);
            }
        }

        private int _SelectedPageNumber;

        /// <summary>
        /// The setter rebuilds the page every time, even when the value is unchanged, which also
        /// clears every tick on the page.
        /// </summary>
        public int SelectedPageNumber
        {
            get { return _SelectedPageNumber; }
            set
            {
                _SelectedPageNumber = value;
                NotifyOfPropertyChange(() => SelectedPageNumber);
                UpdateFileList();
            }
        }



        /// <summary>
        ///     参照ボタンクリック
        /// </summary>
        public void SelectDataFolder()
        {
            DTPlusCameraCommon.Common.Log.LogUtil.Info(FormName, "参照ボタンクリック", "録画データフォルダ選択処理開始。");
            using (var dlgDataFolder = new FolderBrowserDialog())
            {
                dlgDataFolder.Description = "フォルダを指定してください。";
                dlgDataFolder.RootFolder = Environment.SpecialFolder.Desktop;
                // The dialog opens on the SD card drive when one is present, otherwise on the last
                // folder used.
                if (DTPlusCameraCommon.Common.SDCard.SDCardUtil.IsSetSDCard())
                {
                    dlgDataFolder.SelectedPath = DTPlusCameraCommon.Common.SDCard.SDCardUtil.ReadSDCardDriveName();
                }
                else
                {
                    dlgDataFolder.SelectedPath = DTPlusCameraCommon.Common.Config.AppConfigDefines.SelectDir;
                }
                dlgDataFolder.ShowNewFolderButton = true;
                if (dlgDataFolder.ShowDialog() == DialogResult.OK)
                {
                    // The old list is cleared only when the user picks a folder; cancelling the
                    // dialog keeps the current list.
                    AllFileList.Clear();
                    PageNumberList.Clear();
                    DataLocation = dlgDataFolder.SelectedPath;
                    DTPlusCameraCommon.Common.Log.LogUtil.Info(dlgDataFolder.SelectedPath);
                    Console.WriteLine("録画データフォルダ：" + dlgDataFolder.SelectedPath);
                    DTPlusCameraCommon.Common.Config.AppConfigDefines.SelectDir = dlgDataFolder.SelectedPath;

                    // 録画データの一覧を作成
                    foreach (var filePath in Directory.GetFiles(dlgDataFolder.SelectedPath, "*.raw", SearchOption.TopDirectoryOnly))
                    {
                        var fileInfo = new FileInfo(filePath);
                        // Count is read before Add, so the numbers start at 1 and follow the scan
                        // order.
                        AllFileList.Add(new FileListItem
                        {
                            IndexNumber = AllFileList.Count + 1,
                            FileName = Path.GetFileName(filePath),
                            FilePath = filePath,
                            LastWriteTime = fileInfo.LastWriteTime,
                            FileSize = fileInfo.Length,
                            DisplayFileSize = fileInfo.Length / 1000
                        });
                    }

                    // Page count is (Count - 1) / 100 + 1, so 0 files give one empty page, 250
                    // files give pages 1 to 3, and exactly 200 files give pages 1 and 2.
                    PageNumberList = Enumerable.Range(1, (AllFileList.Count - 1) / FileCountParPage + 1).ToList();
                    // Setting page 1 rebuilds FileList even if page 1 was already selected.
                    SelectedPageNumber = 1;
                }
            }
            DTPlusCameraCommon.Common.Log.LogUtil.Info(FormName, "参照ボタンクリック", "録画データフォルダ選択処理完了。");
        }

        //MP4変換
        public void SaveRecordedData()
        {
            DTPlusCameraCommon.Common.Log.LogUtil.Info(FormName, "MP4ファイル変換ボタンクリック", "MP4ファイル変換処理開始。");
            var selectedFileList = new List<FileListItem>();

            // 初期化
            DTPlusCameraCommon.Common.Exceptions.DTPlusCameraCommonException rccException = null;
            var SavePath = "";

            // 選択したファイルを抽出
            foreach (var file in FileList)
            {
                if (file.IsSelected)
                {
                    selectedFileList.Add(file);
                }
            }

            if (selectedFileList.Count <= 0)
            {
                DTPlusCameraCommon.Common.Message.MsgUtil.ShowMessage("データを選択してください。");
                return;
            }
            // 保存先の指定
            using (var dlgSavePath = new FolderBrowserDialog())
            {
                dlgSavePath.Description = "保存先のフォルダを指定してください。";
                dlgSavePath.RootFolder = Environment.SpecialFolder.Desktop;
                dlgSavePath.SelectedPath = DTPlusCameraCommon.Common.Config.AppConfigDefines.SelectDir;
                dlgSavePath.ShowNewFolderButton = true;
                if (dlgSavePath.ShowDialog() == DialogResult.OK)
                {
                    SavePath = dlgSavePath.SelectedPath;
                    DTPlusCameraCommon.Common.Config.AppConfigDefines.SelectDir = SavePath;
                    DTPlusCameraCommon.Common.Log.LogUtil.Info(dlgSavePath.SelectedPath);
                }
                else
                {
                    return;
                }
            }

            // Catches a dialog that returns OK with an empty path.
            if (string.IsNullOrEmpty(SavePath))
            {
                DTPlusCameraCommon.Common.Message.MsgUtil.ShowMessage("保存先を選択してください。");
                return;
            }

            // GetPathRoot turns "D:\out" into "D:\", so the free space of that whole drive is
            // checked.
            if (DTPlusCameraCommon.Common.Disk.DriveInfoUtil.FetchFreeSize(Path.GetPathRoot(SavePath)) < MinimumSizeForMp4Conversion)
            {
                DTPlusCameraCommon.Common.Message.MsgUtil.ShowMessage("MP4変換に必要なディスクの空き容量がありません。\n処理を中断します。");
                return;
            }

            // The query is lazy: Any and string.Join each run File.Exists again. If "rec01.raw" is
            // ticked and "rec01.mp4" is already in the target folder, "rec01.raw" is listed.
            var existsFilePathList =
                selectedFileList.Where(file => File.Exists(GetOutputMp4FilePath(file.FilePath, SavePath))).Select(file => file.FileName);
            if (existsFilePathList.Any()
                && DTPlusCameraCommon.Common.Message.MsgUtil.ShowVerifyMessage("以下のファイルは保存先に同名のファイルが存在しています。\n上書きしますか？\n\n" + string.Join("\n", existsFilePathList), "",
                    System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation) != DialogResult.OK)
            {
                return;
            }

            if (!Directory.Exists(SavePath)
                && DTPlusCameraCommon.Common.Message.MsgUtil.ShowVerifyMessage("保存先フォルダが存在しません。\nフォルダを新規作成して保存を行います。\nよろしいですか?", "",
                    System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Exclamation) !=
                System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            var isCancelProcessSave = false;


            using (DTPlusCameraCommon.Common.Log.LogUtil.BeginTimerLog("MP4ファイル変換"))
            {
                // ShowDialog blocks until the progress window closes, so the checks below run
                // after the worker has finished.
                new WindowManager()
                    .ShowDialog(
                        new ProgressWindowViewModel("MP4 変換", 100,
                            progress =>
                            {
                                for (var i = 0; i < selectedFileList.Count; i++)
                                {
                                    var filename = selectedFileList[i].FileName;

                                    using (DTPlusCameraCommon.Common.Log.LogUtil.BeginTimerLog(filename))
                                    {
                                        // For the second of five files, the caption reads "[2/5] "
                                        // followed by the file name.
                                        var caption = $"[{i + 1}/{selectedFileList.Count}] {filename}";

                                        // A new pipeline is built for each file; bool.Parse
                                        // accepts only "true" or "false" in any case, and any
                                        // other value throws, which the catch below does not
                                        // handle.
                                        var vpp = new DTPlusCameraCommon.VideoProcessingPipeline();
                                        vpp.RawToMp4Enabled = bool.Parse(DTPlusCameraCommon.Common.Config.AppConfig.Values.RawToMp4Enabled);
                                        vpp.DrawDateTimeEnabled = bool.Parse(DTPlusCameraCommon.Common.Config.AppConfig.Values.DrawDateTimeEnabled);
                                        vpp.ConvertBitrateEnabled = bool.Parse(DTPlusCameraCommon.Common.Config.AppConfig.Values.ConvertBitrateEnabled);
                                        try
                                        {
                                            // The last argument lets the pipeline read the cancel
                                            // flag while a file is being converted.
                                            vpp.Execute(
                                                selectedFileList[i].FilePath,
                                                GetOutputMp4FilePath(selectedFileList[i].FilePath, SavePath),
                                                value => progress.ReportProgress(caption, value),
                                                () => progress.IsCanceling);
                                        }
                                        catch (DTPlusCameraCommon.Common.Exceptions.DTPlusCameraCommonException error)
                                        {
                                            // Only this exception type is caught here; any other
                                            // exception ends the worker and is thrown again when
                                            // the progress window deactivates.
                                            rccException = error;
                                            if (error.id == DTPlusCameraCommon.Common.Exceptions.DTPlusCameraCommonException.ExceptionCode.UnknownFileNameFormatError)
                                            {
                                                // ファイル名のパースに失敗した場合は発生する”パスが不正です”というエラーを出さない様にするため、
                                                // メッセージ表示してから、内部エラー発生時のメッセージをだす。
                                                DTPlusCameraCommon.Common.Message.MsgUtil.ShowMessage("以下のファイルはファイル名が適切でないため録画データが保存できません。\nファイル名を確認してください。\n\n" +
                                                                                                      Path.GetFileName(selectedFileList[i].FilePath));
                                            }

                                            // いずれにせよ処理を中断して、バックグラウンドで動いているプログレスダイアログを閉じる。
                                            break;
                                        }
                                    }

                                    // MP4変換処理がキャンセルボタンの押下で終了したかを判定
                                    if (progress.IsCanceling)
                                    {
                                        isCancelProcessSave = true;
                                        return;
                                    }
                                }
                            }));
            }

            // MP4ファイル変換時にエラーが発生した場合はメッセージ表示
            if (rccException != null)
            {
                DTPlusCameraCommon.Common.Message.MsgUtil.ShowMessage("MP4ファイル生成処理中にエラーが発生しました。");
                DTPlusCameraCommon.Common.Log.LogUtil.Error("MP4ファイル生成処理中にエラーが発生しました。", rccException);
                return;
            }

            //キャンセル処理でMP4ファイル保存を中断した場合は完了メッセージを表示しない。
            if (!isCancelProcessSave)
            {
                DTPlusCameraCommon.Common.Message.MsgUtil.ShowMessage("保存が完了しました。");
            }
            DTPlusCameraCommon.Common.Log.LogUtil.Info(FormName, "MP4ファイル変換ボタンクリック", "MP4ファイル変換処理完了。");
        }

        /// <summary>
        /// For "C:\in\rec01.raw" and "D:\out", this returns "D:\out\rec01.mp4".
        /// </summary>
        private string GetOutputMp4FilePath(string rawFile, string path)
        {
            return Path.Combine(path, Path.GetFileNameWithoutExtension(rawFile) + ".mp4");
        }



        /// <summary>
        ///     閉じるボタンクリック
        /// </summary>
        public void Close()
        {
            DTPlusCameraCommon.Common.Log.LogUtil.Info(FormName, "閉じるボタンクリック", "録画データ保存画面終了。");
            TryClose();
        }

        /// <summary>
        ///     全選択
        /// </summary>
        public void CheckAllItems()
        {
            foreach (var x in FileList)
            {
                x.IsSelected = true;
            }
        }

        /// <summary>
        ///     全解除
        /// </summary>
        public void UncheckAllItems()
        {
            foreach (var x in FileList)
            {
                x.IsSelected = false;
            }
        }

        /// <summary>
        ///     前のページへ
        /// </summary>
        public void MovePrevPage()
        {
            if (PageNumberList.Contains(SelectedPageNumber - 1))
            {
                SelectedPageNumber--;
            }
        }

        /// <summary>
        ///     次のページへ
        /// </summary>
        public void MoveNextPage()
        {
            // On the last page, the next number is not in the list, so nothing changes.
            if (PageNumberList.Contains(SelectedPageNumber + 1))
            {
                SelectedPageNumber++;
            }
        }


        /// <summary>
        ///     一覧を更新する。
        /// </summary>
        private void UpdateFileList()
        {
            FileList.ForEach(x => x.IsSelected = false);
            FileList.Clear();

            if (AllFileList.Count == 0)
            {
                // With no files, a new empty list is assigned so the setter still notifies the
                // view.
                FileList = AllFileList.GetRange(0, 0);
                return;
            }

            // Page 2 gives start 100 and count up to 100.
            var start = (SelectedPageNumber - 1) * FileCountParPage;
            // With 250 files on page 3, start is 200 and count is Min(50, 100) = 50.
            var count = Math.Min((AllFileList.Count - start), FileCountParPage);
            FileList = AllFileList.GetRange(start, count);
        }


        /// <summary>
        /// Sorts the whole file list by the named property's text, using the helper's logical
        /// string compare. Descending order swaps the two arguments. The current page is then
        /// rebuilt from the new order, which clears its ticks.
        /// </summary>
        public void SortItems(string propName, ListSortDirection direction)
        {
            if (direction == ListSortDirection.Ascending)
                AllFileList.Sort((a, b) => ListViewSortHelper.CompareLogicalString(a.GetValue(propName), b.GetValue(propName)));
            if (direction == ListSortDirection.Descending)
                AllFileList.Sort((a, b) => ListViewSortHelper.CompareLogicalString(b.GetValue(propName), a.GetValue(propName)));

            UpdateFileList();
        }

        #endregion
    }
}
