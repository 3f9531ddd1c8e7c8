/*
 * Drives a window that lists the recording files on one camera module, shows them 100 per page,
 * and downloads the checked ones into a per-device folder under the configured download directory.
 * On activation and on reload, ShowFileInfo fetches the file list behind a marquee progress dialog
 * and rebuilds the full list. The SelectedPageNumber setter then slices the current page out of
 * that list through UpdateFileList. Sorting reorders the full list and re-slices the current page.
 * A download runs file by file inside a progress dialog whose view model stays in a field while it
 * is shown, so CancelDownload can reach it. FileListItem holds one row and returns its property
 * values as strings for sorting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using DTPlusCameraAppCommon.View;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.Download;

namespace DTPlusCamera.View
{
    /// <summary>
    /// A Caliburn.Micro Screen, so OnActivate runs when the window opens and TryClose closes it.
    /// </summary>
    public class WirelessDownloadViewModel : Screen, IWirelessDownloadViewModel
    {
        //ダウンロードポート
        private static readonly string DownLoadPort = "8080";
        // ダウンロード対象のDB+C
        private WipModule _targetModule = null;
        // 画面名
        private const string FormName = "録画データダウンロード画面";


        // ファイル表示最大登録数
        private readonly int FileCountParPage = 100;

        /// <summary>
        /// Set only while the download progress dialog is open; CancelDownload forwards to it and
        /// does nothing when it is null.
        /// </summary>
        private ProgressWindowViewModel _progressViewObj = null;
        /// <summary>
        /// The current page's rows, a list copied out of AllFileList by GetRange; the items in it
        /// are the same objects as those in AllFileList.
        /// </summary>
        private List<FileListItem> _FileList = null;

        public List<FileListItem> FileList
        {
            get
            {
                return _FileList;
            }
            set
            {
                _FileList = value;
                NotifyOfPropertyChange("FileList");
            }
        }

        private FileListItem _SelectedFile = null;

        public FileListItem SelectedFile
        {
            get
            {
                return _SelectedFile;
            }
            set
            {
                this._SelectedFile = value;
                this.NotifyOfPropertyChange("SelectedFile");
            }
        }

        private string _selectedDevice = string.Empty;

        public string SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                this._selectedDevice = value;
                this.NotifyOfPropertyChange("SelectedDevice");
            }
        }

        private List<int> _PageNumberList = new List<int>();

        public List<int> PageNumberList
        {
            get
            {
                return _PageNumberList;
            }
            set
            {
                _PageNumberList = value;
                this.NotifyOfPropertyChange("PageNumberList");
            }
        }

        private int _SelectedPageNumber = 0;

        public int SelectedPageNumber
        {
            get
            {
                return _SelectedPageNumber;
            }
            set
            {
                this._SelectedPageNumber = value;
                this.NotifyOfPropertyChange("SelectedPageNumber");

                // Every assignment re-slices the page, even when the number does not change, so
                // ShowFileInfo's reset to 1 always refreshes the view.
                UpdateFileList();
            }
        }

        private string _SelectedDir = string.Empty;

        public string SelectedDir
        {
            get
            {
                return _SelectedDir;
            }
            set
            {
                this._SelectedDir = value;
                this.NotifyOfPropertyChange("SelectedDir");
            }
        }

        public bool DiskUtil { get; private set; }

        /// <summary>
        /// All files reported by the module, in display order; sorting and paging both work on this
        /// list, and ShowFileInfo clears and refills it.
        /// </summary>
        private List<FileListItem> AllFileList = new List<FileListItem>();

        private ModuleListViewModel VMObj { get; set; }
        
        /// <summary>
        /// obj is kept only to refresh the module state before a download. FileList starts as an
        /// empty list so that UpdateFileList can clear it before the first fetch.
        /// </summary>
        public WirelessDownloadViewModel(WipModule targetModule, ModuleListViewModel obj)
        {
            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

            _targetModule = targetModule;
            SelectedDevice = targetModule.DeveiceName;
            FileList = new List<FileListItem>();
            //選択中ディレクトリの表示
            SelectedDir = Path.Combine(AppConfig.Values.DLRawDirectory, WipModuleManager.GetDLDirMacString());
            VMObj = obj;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // The file list is fetched each time the screen is activated, not in the constructor.
            ShowFileInfo();
        }

        /// <summary>
        /// ダウンロードクリック
        /// </summary>
        public void ExecuteFileDownload()
        {
            LogUtil.Info(FormName, "ダウンロードボタンクリック", "ダウンロード処理開始。");

            // The module state is refreshed first so the checks below see current values; while a
            // firmware update, another download or streaming is running, the click is ignored
            // without a message.
            VMObj.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning() == true)
            {
                return;
            }

            if (WipModuleManager.SelectedModule.IsFileDownloadRunning() == true)
            {
                return;
            }

            if (WipModuleManager.SelectedModule.IsStreaming() == true)
            {
                return;
            }
            // An SD mount error closes the whole window, not just this attempt.
            if (WipModuleManager.SelectedModule.Status == WipModule.WipStatusDef.SDMountError)
            {
                LogUtil.Error("SDマウントエラーのため、処理を中断します。");
                MsgUtil.ShowMessage("選択されたDBOX+CameraのステータスがSDマウントエラーのため、処理を中断します。");
                TryClose();
                return;
            }
            
            

            // Only rows on the current page count, since FileList holds one page and checks are
            // cleared on every page change.
            List<FileListItem> selectedFiles = FileList.Where(f => f.IsSelected).ToList();

            // 対象ファイル選択チェック
            if (selectedFiles.Count == 0)
            {
                MsgUtil.ShowMessage("対象ファイルが選択されていません。");
                return;
            }

            // ファイルサイズ集計
            long totalSize = 0;
            // FileSize is a decimal string, and long.Parse throws on any other text. For example,
            // sizes 1000 and 2500 give a total of 3500 bytes, which is checked against the free
            // space on the download directory's drive root.
            for (int i = 0; i < selectedFiles.Count; i++)
            {
                totalSize += long.Parse(selectedFiles[i].FileSize);
            }
            // 対象ディスクのドライブ文字からディスクの空き容量確認
            if (!(Downloader.IsValidFreeSpaceOnDisk(totalSize, Path.GetPathRoot(AppConfig.Values.DLRawDirectory))))
            {
                MsgUtil.ShowMessage("ダウンロード対象ファイルの保存に必要なディスクの空き容量がありません。\n処理を中断します。");
                return;
            }

            //ダウンロード実行
            string resultMessage = null;
            bool isDownloadingError = false;
            string downloadingFile = null;

            // This is the same path that SelectedDir shows: the configured directory plus a
            // per-device subfolder.
            string targetDir = Path.Combine(AppConfig.Values.DLRawDirectory, WipModuleManager.GetDLDirMacString());

            List<string> exists =
                selectedFiles.Where(f => File.Exists(Path.Combine(targetDir, f.FileName))).Select(f => f.FileName).ToList();
            
            // All clashing names are listed in one confirmation; any answer but OK cancels the
            // whole download, not just the clashing files.
            if (exists.Any() &&
                MsgUtil.ShowVerifyMessage($"以下のファイルは保存先に同名のファイルが存在しています。\n上書きしますか？\n\n{string.Join("\n", exists)}",
                    string.Empty,
                    System.Windows.Forms.MessageBoxButtons.OKCancel,
                    System.Windows.Forms.MessageBoxIcon.Exclamation) !=
                System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            
            var wm = new WindowManager();

            try
            {
                // The work runs inside the progress dialog's callback, and its results come out
                // through the captured locals resultMessage, isDownloadingError and
                // downloadingFile, which are read after ShowDialog returns.
                _progressViewObj = new ProgressWindowViewModel("ダウンロード中", 100, progress =>
                {
                    try
                    {
                        for (int i = 0; i < selectedFiles.Count; i++)
                        {
                            // For example, the second of five files named a.mp4 gets the caption
                            // "[2/5] a.mp4".
                            string caption = string.Format("[{0}/{1}] {2}", i + 1, selectedFiles.Count, selectedFiles[i].FileName);
                            // downloadingFile tracks the file being written, so that if the loop
                            // stops early the file can be deleted after the dialog closes.
                            downloadingFile = Path.Combine(targetDir, selectedFiles[i].FileName);

                            Downloader downloader = new Downloader(); // Not use static method!

                            // Progress values reach the dialog together with the caption, and the
                            // last lambda lets the downloader poll for cancellation.
                            Downloader.Status ret = downloader.StartDownload(
                                    targetDir, selectedFiles[i].FileName, _targetModule.IPAddress
                                    , DownLoadPort, long.Parse(selectedFiles[i].FileSize)
                                    , value => progress.ReportProgress(caption, value)
                                    , () => progress.IsCanceling);
                            // ダウンロードの間に指定のDB+Cネットワーク接続が切断されていないかをチェック
                            if (ret == Downloader.Status.Timeout)
                            {
                                // A timeout skips the remaining files and marks an error, which
                                // later closes the window.
                                resultMessage = "ダウンロード中に接続が切断されました。";
                                // 失敗画面へ遷移
                                isDownloadingError = true;
                                return;

                            }

                            // Cancellation is checked after each file returns; downloadingFile
                            // stays set, so the file just handled is deleted after the dialog,
                            // even if it finished.
                            if (progress.IsCanceling == true)
                            {
                                resultMessage = "ダウンロード処理を中断しました。";
                                return;
                            }
                        }
                        // downloadingFile is cleared only after every file succeeds, so completed
                        // files are kept; any early exit leaves it set.
                        resultMessage = "ダウンロードが完了しました。";
                        downloadingFile = null;
                    }
                    catch (Exception e)
                    {
                        // Any exception is treated like a lost connection, so the window closes
                        // later and the current file stays marked for deletion.
                        resultMessage = "ファイルダウンロード中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。";
                        LogUtil.Error("ダウンロード中にエラーが発生しました。", e);
                        isDownloadingError = true;
                    }
                });

                // Blocks until the progress dialog closes.
                wm.ShowDialog(_progressViewObj);
            }
            catch (Exception e)
            {
                LogUtil.Error("ダウンロード画面表示中にエラーが発生しました。", e);
                // Errors from showing the dialog are logged and rethrown, which skips the file
                // deletion and result message below; the finally block still clears the field.
                throw e;
            }
            finally
            {
                // Clearing the field makes CancelDownload do nothing once the dialog is gone.
                _progressViewObj = null;
            }

            // ダウンロード中だった場合はそのファイルを削除
            if (string.IsNullOrEmpty(downloadingFile) == false && File.Exists(downloadingFile))
            {
                // A failed deletion is only logged, and the result message is still shown.
                try
                {
                    File.Delete(downloadingFile);
                }
                catch (IOException e)
                {
                    LogUtil.Error("ダウンロード処理中のファイルの削除処理中にエラーが発生しました。", e);
                }
            }

            // 結果メッセージ表示
            MsgUtil.ShowMessage(resultMessage);
            // ダウンロードの間に指定のDB+Cネットワーク接続が切断されていた場合
            // ウィンドウを閉じる
            if (isDownloadingError == true)
            {
                // Close logs and then calls TryClose, the same as the close button.
                Close();
            }
        }

        /// <summary>
        /// リロードクリック
        /// </summary>
        public void Reload()
        {
            LogUtil.Info(FormName, "更新ボタンクリック", "更新処理実行。");

            // Refetches the list and resets to page 1; AllFileList is rebuilt in the order
            // received, so earlier checks and sorting are lost.
            ShowFileInfo();
        }

        /// <summary>
        /// 閉じるクリック
        /// </summary>
        public void Close()
        {
            LogUtil.Info(FormName, "閉じるボタンクリック", "録画データダウンロード画面終了。");

            TryClose();
        }


        /// <summary>
        /// Fetches the file list from _targetModule's address and rebuilds the pages. On an SD
        /// mount error of the selected module it closes the window before fetching.
        /// </summary>
        private void ShowFileInfo()
        {
            LogUtil.Info("ファイル情報取得 開始");

            // SDマウントエラー
            if (WipModuleManager.SelectedModule.Status == WipModule.WipStatusDef.SDMountError)
            {
                LogUtil.Error("SDマウントエラーのため、処理を中断します。");
                MsgUtil.ShowMessage("選択されたDBOX+CameraのステータスがSDマウントエラーのため、処理を中断します。");
                TryClose();
                return;
            }
            
            DLFileInfoData fileInfoData = null;

            WindowManager wm = new WindowManager();
            // fileInfoData is set only when the fetch succeeds; an exception is logged and leaves
            // it null.
            var p = new ProgressWindowViewModel("ファイル情報取得中", 100, progress =>
            {
                try
                {
                    fileInfoData = FileInfoBrowser.Exec(_targetModule.IPAddress);
                }
                catch (Exception e)
                {
                    LogUtil.Error("ダウンロードファイル情報取得中にエラーが発生しました。", e);
                }

            });
            // The dialog has no cancel button and shows an indeterminate bar, since the fetch
            // reports no progress.
            p.CancelVisibility = Visibility.Collapsed;
            p.IsMarquee = true;

            wm.ShowDialog(p);

            // On failure the previous list and pages stay as they were.
            if (fileInfoData == null)
            {
                MsgUtil.ShowErrorMessage("ファイル情報取得中にエラーが発生しました。");
                return;
            }

            LogUtil.Info(string.Format("  ファイル数：{0}", fileInfoData.FileInfoList.Count));

            AllFileList.Clear();
            for (int i = 0; i < fileInfoData.FileInfoList.Count; i++)
            {
                // IndexNumber is read before the add, so items are numbered 1, 2, 3 in the order
                // received and keep that number after sorting.
                AllFileList.Add(new FileListItem()
                {
                    IndexNumber = AllFileList.Count + 1,
                    FileName = fileInfoData.FileInfoList[i].fileName,
                    FileSize = fileInfoData.FileInfoList[i].fileSize,
                    CreateDate = fileInfoData.FileInfoList[i].timeInfo
                });

                LogUtil.Debug(string.Format("  {0} - {1}", fileInfoData.FileInfoList[i].fileName
                , fileInfoData.FileInfoList[i].fileSize));
            }

            // The page count is rounded up: 250 files give 250/100 = 2 with remainder 50, so pages
            // 1 to 3; 200 files give pages 1 to 2; zero files give an empty page list.
            int PageCount = AllFileList.Count / FileCountParPage;
            if (AllFileList.Count % FileCountParPage == 0)
            {
                PageNumberList = Enumerable.Range(1, PageCount).ToList();
            }
            else
            {
                PageNumberList = Enumerable.Range(1, PageCount + 1).ToList();
            }
            // Setting page 1 runs UpdateFileList; with zero files this gives an empty FileList.
            SelectedPageNumber = 1;

            LogUtil.Debug("ファイル情報取得 終了");
        }

        /// <summary>
        /// Check and uncheck affect only the rows on the current page.
        /// </summary>
        public void CheckAllItems()
        {
            foreach (FileListItem item in FileList)
            {
                item.IsSelected = true;
            }
        }

        public void UncheckAllItems()
        {
            foreach (FileListItem item in FileList)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Page bounds come from PageNumberList: on page 1 the value 0 is not in the list, so
        /// nothing happens, and the same applies past the last page.
        /// </summary>
        public void MovePrevPage()
        {
            if (PageNumberList.Contains(SelectedPageNumber - 1))
            {
                SelectedPageNumber -= 1;
            }
        }

        public void MoveNextPage()
        {
            if (PageNumberList.Contains(SelectedPageNumber + 1))
            {
                SelectedPageNumber += 1;
            }
        }

        private void UpdateFileList()
        {
            // The outgoing rows are the same objects as in AllFileList, so their checks are
            // cleared; otherwise a page would show earlier checks when it is shown again.
            FileList.ForEach(x => x.IsSelected = false);
            // Clear empties only the old page copy, not AllFileList. FileList is then replaced
            // rather than refilled, so its setter raises the change notification.
            FileList.Clear();
            if (AllFileList.Count == 0)
            {
                FileList = AllFileList.GetRange(0, 0);
                return;
            }

            // For example, page 3 of 250 files gives fromIndex 200 and itemCount min(50, 100) =
            // 50.
            int fromIndex = (SelectedPageNumber - 1) * FileCountParPage;
            int itemCount = Math.Min(AllFileList.Count - fromIndex, FileCountParPage);

            FileList = AllFileList.GetRange(fromIndex, itemCount);
        }

        /// <summary>
        /// Sorts the full list, not just the page, then re-slices the selected page, so page 2
        /// shows items 101 to 200 in the new order. Values are compared as strings from GetValue in
        /// logical digit order, so a size of 9 sorts before 10.
        /// </summary>
        public void SortItems(string propName, ListSortDirection direction)
        {
            if (ListSortDirection.Ascending == direction)
            {
                AllFileList.Sort(
                    (a, b) => ListViewSortHelper.CompareLogicalString(a.GetValue(propName), b.GetValue(propName)));
            }
            if (ListSortDirection.Descending == direction)
            {
                AllFileList.Sort(
                    (a, b) => ListViewSortHelper.CompareLogicalString(b.GetValue(propName), a.GetValue(propName)));
            }

            UpdateFileList();
        }

        /// <summary>
        /// Reaches the progress dialog only while a download is in progress.
        /// </summary>
        public void CancelDownload()
        {

            if (_progressViewObj != null)
            {
                LogUtil.Info("ダウンロード停止処理呼び出し実行。");
                _progressViewObj.CancelDownload();
            }
        }

        
        /// <summary>
        /// The chosen folder is saved to the settings file at once; downloads then go to a
        /// per-device subfolder of it, which SelectedDir shows.
        /// </summary>
        public void SelectDirectory()
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog  =
                new System.Windows.Forms.FolderBrowserDialog() ;

            // ダイアログタイトル
            folderBrowserDialog.Description = "保存先のフォルダを指定してください。";

            // ルートフォルダ
            folderBrowserDialog.RootFolder = System.Environment.SpecialFolder.Desktop ;

            // 選択フォルダ
            folderBrowserDialog.SelectedPath = AppConfig.Values.DLRawDirectory ;

            // 「新規フォルダ」ボタンの表示／非表示
            folderBrowserDialog.ShowNewFolderButton = true;
            // ダイアログ表示
            System.Windows.Forms.DialogResult dialogResult = folderBrowserDialog.ShowDialog() ;

            // 「OK」ボタンがクリックされたとき
            if ( dialogResult == System.Windows.Forms.DialogResult.OK )
            {
                AppConfig.Values.DLRawDirectory = folderBrowserDialog.SelectedPath;
                //設定ファイルに上書き
                AppConfig.Save(AppConfigDefines.SettingsFilePath);
                //選択中ディレクトリの表示
                SelectedDir = Path.Combine(AppConfig.Values.DLRawDirectory, WipModuleManager.GetDLDirMacString());

                LogUtil.Info($"選択されたダウンロード先ディレクトリ:{folderBrowserDialog.SelectedPath}");
                LogUtil.Info($"表示上のディレクトリ:{SelectedDir}");
            }

        }
    }

    /// <summary>
    /// One row of the list. FileSize is kept as a string, and ExecuteFileDownload parses it as a
    /// long.
    /// </summary>
    public class FileListItem : PropertyChangedBase
    {
        public int IndexNumber { get; set; }
        public string FileName { get; set; }
        public string FileSize { get; set; }
        public string CreateDate { get; set; }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            // The notification lets the checkboxes update when code sets the value, as in check
            // all, uncheck all or a page change.
            set { _IsSelected = value; NotifyOfPropertyChange("IsSelected"); }
        }

        /// <summary>
        /// Looks up a public property by name through reflection and returns its ToString text; for
        /// example, IndexNumber 7 gives "7". The name comes from a column's binding path.
        /// </summary>
        public string GetValue(string propName)
        {
            return GetType().GetProperty(propName).GetValue(this, null).ToString();
        }
    }
}
