/*
 * Pages through a device's file list with command 43 and builds one of two results. The download
 * view leaves out the file currently being recorded; the specified-time-play data keeps it and
 * marks it with a recording flag. Each request sends the text "start-total" in UTF-8, starting
 * with "0-0". Replies are parsed by hand rather than as JSON: FetchNum reads the characters after
 * a key up to the next comma, and FetchCurrentFile reads curr_file from the second comma-separated
 * field. The Convert methods split each bracketed record into name, size and time. Results
 * accumulate in one object across pages, and paging stops at the reported total capped by
 * DownloadFileToViewMax.
 */
using System;
using System.Text;
using System.Linq;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.Common.Config;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// カメラ内ファイル情報取得クラス
    /// </summary>
    public class FileInfoBrowser
    {
        #region メンバー変数

        /// <summary>
        /// ファイルリスト取得コマンド値
        /// </summary>
        private static readonly short cmdFileInfoNum = 43;
        /// <summary>
        /// Per-page timeout in milliseconds (60 seconds), passed to every list request.
        /// </summary>
        private static readonly int timeOut = 60000;
        #endregion

        #region メソッド

        #region 外部からのアクセス向け

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">ファイル情報取得対象IP</param>
        /// <returns>ファイル情報</returns>
        public static DLFileInfoData Exec(string ip_)
        {
            // Passed by ref to the converter on every page, so entries from all pages collect in
            // this one object.
            DLFileInfoData resObj = new DLFileInfoData();

            // 送信コマンドパラメータ
            string param = string.Empty;   // 送信パラメータ
            byte[] enc_param;           // 送信バイナリ

            // 受信データ格納変数
            string resString = string.Empty;
            // ファイル全件数
            int fileNum = 0;
            // カメラから取得開始するファイル順番（0～）
            int calIndex = 0;
            while (true)
            {
                // 作成コマンドパラメータ
                param = calIndex + "-" + fileNum;
                // The first request is "0-0". Later ones carry the next start index and the capped
                // total from the previous reply, e.g. "20-50".
                enc_param = Encoding.UTF8.GetBytes(param);

                // カメラからファイル一覧情報取得
                resString = ExecuteCmd.Exec(ip_, enc_param, cmdFileInfoNum, timeOut);
                LogUtil.Debug(string.Format("コマンドへの応答 : {0}", resString));

                // 現在録画中ファイルを取得
                string currentFile = FetchCurrentFile(resString);
                // カメラからの返却情報からレスポンスボジーを作成
                ConvertWIPRetToFileInfoData(resString, ref resObj, currentFile);

                // ファイル全件数取得
                fileNum = FetchFilesCount(resString);
                LogUtil.Info(string.Format("全ファイル数:{0}", fileNum));

                // 上限値チェック
                int fileLimit = int.Parse(AppConfig.Values.DownloadFileToViewMax);
                // The cap is read from configuration and parsed on every page; a non-numeric
                // setting makes int.Parse throw FormatException.
                if (fileLimit < fileNum)
                {
                    fileNum = fileLimit;
                    LogUtil.Info(string.Format("上限を超えるため上限値を使用:{0}", fileNum));
                }

                // 取得済ファイル数取得
                int outFileNum = FetchFilesReadNum(resString);
                LogUtil.Info(string.Format("取得済ファイル数:{0}", outFileNum));

                // 全ファイルの取得が完了した場合は取得終了とする
                if (fileNum - 1 <= outFileNum)
                {
                    // Reached when the last fetched index is at least the capped total minus one.
                    // Example: a total of 50 with a cap of 100 and a last index of 19 gives 49 >
                    // 19, so the next start is 20, and a last index of 49 ends the loop. With a
                    // cap of 30, fetching stops once the last index is 29 or more.
                    break;
                }
                else
                {
                    //取得開始ファイル順を更新
                    calIndex = outFileNum + 1;
                }
            }
            // Returns everything accumulated; an exception from any page request or parse
            // propagates, and the partial list is lost.
            return resObj;

        }




        /// <summary>
        /// 時間指定再生で再生対象になりえるファイル情報を取得
        /// </summary>
        /// <param name="ip_">カメラIP</param>
        /// <returns>時間指定再生対象ファイル情報</returns>
        public static SpecifiedTimePlayFileInfoData FetchStartTimePlayTargetFileInfos(string ip_)
        {
            // Same paging as Exec. Only the converter differs: it keeps the recording file and
            // marks it with a true flag.
            SpecifiedTimePlayFileInfoData resObj = new SpecifiedTimePlayFileInfoData();

            // 送信コマンドパラメータ
            string param = string.Empty;   // 送信パラメータ
            byte[] enc_param;           // 送信バイナリ

            // 受信データ格納変数
            string resString = string.Empty;
            // ファイル全件数
            int fileNum = 0;
            // カメラから取得開始するファイル順番（0～）
            int calIndex = 0;
            while (true)
            {
                // 作成コマンドパラメータ
                param = calIndex + "-" + fileNum;
                enc_param = Encoding.UTF8.GetBytes(param);

                // カメラからファイル一覧情報取得
                resString = ExecuteCmd.Exec(ip_, enc_param, cmdFileInfoNum, timeOut);
                LogUtil.Debug(string.Format("コマンドへの応答 : {0}", resString));

                // 現在録画中ファイルを取得
                string currentFile = FetchCurrentFile(resString);
                // カメラからの返却情報からレスポンスボジーを作成
                ConvertWIPRetToStartPlayFileInfos(resString, ref resObj, currentFile);

                // ファイル全件数取得
                fileNum = FetchFilesCount(resString);
                LogUtil.Info(string.Format("全ファイル数:{0}", fileNum));

                // 上限値チェック
                int fileLimit = int.Parse(AppConfig.Values.DownloadFileToViewMax);
                if (fileLimit < fileNum)
                {
                    fileNum = fileLimit;
                    LogUtil.Info(string.Format("上限を超えるため上限値を使用:{0}", fileNum));
                }

                // 取得済ファイル数取得
                int outFileNum = FetchFilesReadNum(resString);
                LogUtil.Info(string.Format("取得済ファイル数:{0}", outFileNum));

                // 全ファイルの取得が完了した場合は取得終了とする
                if (fileNum - 1 <= outFileNum)
                {
                    break;
                }
                else
                {
                    //取得開始ファイル順を更新
                    calIndex = outFileNum + 1;
                }
            }
            return resObj;
        }
        #endregion

        #region 内部メソッド
        /// <summary>
        /// カメラからのファイル一覧情報より、対象ファイルの件数を取得
        /// </summary>
        /// <param name="str_">カメラからのファイル一覧情報</param>
        /// <returns>ファイル件数</returns>
        private static int FetchFilesCount(string str_)
        {
            // FetchNum returns the raw characters between the key and the next comma, e.g. "50"
            // from "\"total_files\": 50,". int.Parse throws if they are not a plain integer.
            return int.Parse(FetchNum(str_, "\"total_files\": "));
        }

        /// <summary>
        /// カメラからのファイル一覧情報より、カメラから取得済みの件数を取得
        /// </summary>
        /// <param name="str_">カメラからのファイル一覧情報</param>
        /// <returns>ファイル件数</returns>
        private static int FetchFilesReadNum(string str_)
        {
            // For a value such as "\"0-19\"", the substring starts after the hyphen and drops the
            // final character, giving 19. The loops treat that number as the index of the last
            // file fetched.
            string resCount = FetchNum(str_, "\"num_file\": ");
            return int.Parse(resCount.Substring(resCount.IndexOf("-") + 1, resCount.Length - resCount.IndexOf("-") - 2));
        }

        /// <summary>
        /// 対象ノードの件数を取得
        /// </summary>
        /// <param name="targetStr_">対象ノードが含まれる文字列</param>
        /// <param name="keyStr_">カメラから取得</param>
        /// <returns>件数</returns>
        private static string FetchNum(string targetStr_, string keyStr_)
        {
            // Characters are taken one at a time from just past the key until the first comma. The
            // loop has no other end, so text with no comma after the key makes Substring throw
            // ArgumentOutOfRangeException.
            int startNumCount = targetStr_.IndexOf(keyStr_) + keyStr_.Length;
            string calcedNumStr = string.Empty;
            // 件数が何桁を数えるまでループ
            for (int t = startNumCount; ; t++)
            {
                // 件数情報後のカンマを含む間抜ける
                if (targetStr_.Substring(t, 1).Equals(","))
                {
                    break;
                }
                else
                {
                    calcedNumStr += targetStr_.Substring(t, 1);
                }
            }
            return calcedNumStr;
        }



        /// <summary>
        /// ファイル情報を含むWIP取得情報より、画面表示用JSONデータを作成
        /// </summary>
        /// <param name="retData_">WIPによる取得情報</param>
        /// <param name="fiData_">画面表示用JSONデータ</param>
        /// <param name="currentFile_">現在録画中のファイル</param>
        private static void ConvertWIPRetToFileInfoData(string retData_, ref DLFileInfoData fiData_, string currentFile_)
        {
            // Scans one character at a time: "[" turns buffering on and "]" closes a record. The
            // "]" test runs before buffering and the "[" test after it, so neither bracket enters
            // the buffer. Example: ["A.MP4", "100", "T"] buffers "A.MP4", "100", "T", which splits
            // into three fields.
            bool recordFlg = false;
            string recordBuffer = string.Empty;
            // カンマ含め1文字ずつ読む
            for (int f = 0; f < retData_.Length; f++)
            {
                string stringChank = retData_.Substring(f, 1);
                if (stringChank.Equals("]"))
                {
                    recordFlg = false;

                    // Fields 0, 1 and 2 are name, size and time; a record with fewer than three
                    // fields makes the index access throw.
                    string[] splitComma = recordBuffer.Split(',');

                    // ファイル名が現在録画中ファイル名と同一の場合は、処理対象外とする
                    string targetFile = ConvertToFileNameString(splitComma[0]);
                    LogUtil.Debug(string.Format("データ：{0}", targetFile));
                    // Exact, case-sensitive comparison after quotes and spaces are stripped. A
                    // skipped recording file does not count toward the limit below.
                    if (targetFile.Equals(currentFile_))
                    {
                        LogUtil.Info(string.Format("録画中データのため表示対象とはしない：{0} --- 録画中データ：{1}",
                            targetFile, currentFile_));
                    }
                    else
                    {
                        fiData_.FileInfoList.Add(
                        new DLFileInfo(
                            ConvertToFileNameString(splitComma[0]),     // ファイル名
                            ConvertToFileSizeString(splitComma[1]),     // ファイルサイズ
                            ConvertToTimeString(splitComma[2])          // 日時
                        ));
                    }

                    // 上限値処理
                    int fileLimit = int.Parse(AppConfig.Values.DownloadFileToViewMax);
                    // The count includes entries added on earlier pages. With a limit of 100, the
                    // scan stops once the list holds 100 entries, even partway through a page.
                    if (fileLimit - 1 < fiData_.FileInfoList.Count())
                    {
                        LogUtil.Info("上限値に達したため、表示対象追加処理を終了。");
                        break;
                    }

                    // 次回用にリセット
                    recordBuffer = string.Empty;
                }
                // Runs after the "]" check, so the closing bracket is never buffered.
                if (recordFlg)
                {
                    recordBuffer += stringChank;
                }
                // Checked last, so the opening bracket itself is skipped and buffering starts with
                // the next character.
                if (stringChank.Equals("["))
                {
                    recordFlg = true;
                }
            }
        }

        /// <summary>
        /// ファイル情報を含むWIP取得情報より、画面表示用JSONデータを作成
        /// </summary>
        /// <param name="retData_">WIPによる取得情報</param>
        /// <param name="tfData_">画面表示用JSONデータ</param>
        /// <param name="currentFile_">現在録画中のファイル</param>
        private static void ConvertWIPRetToStartPlayFileInfos(string retData_, ref SpecifiedTimePlayFileInfoData tfData_, string currentFile_)
        {
            // Same scan as ConvertWIPRetToFileInfoData, but every record is added. The one whose
            // name equals the recording file gets a true flag, so it also counts toward the limit.
            bool recordFlg = false;
            string recordBuffer = string.Empty;
            // カンマ含め1文字ずつ読む
            for (int f = 0; f < retData_.Length; f++)
            {
                string stringChank = retData_.Substring(f, 1);
                if (stringChank.Equals("]"))
                {
                    recordFlg = false;

                    string[] splitComma = recordBuffer.Split(',');

                    // ファイル名が現在録画中ファイル名と同一であることを判定
                    string selectedFileName = ConvertToFileNameString(splitComma[0]);
                    LogUtil.Debug(string.Format("データ：{0}", selectedFileName));
                    if (selectedFileName.Equals(currentFile_))
                    {
                        LogUtil.Info(string.Format("録画中データ：{0} --- 録画中データ：{1}",
                            selectedFileName, currentFile_));
                        tfData_.FileInfoList.Add(
                        new SpecifiedTimePlayFileInfo(
                            ConvertToFileNameString(splitComma[0]),     // ファイル名
                            ConvertToFileSizeString(splitComma[1]),     // ファイルサイズ
                            ConvertToTimeString(splitComma[2]),          // 日時
                            true    // 録画中かどうか
                        ));
                    }
                    else
                    {
                        tfData_.FileInfoList.Add(
                        new SpecifiedTimePlayFileInfo(
                            ConvertToFileNameString(splitComma[0]),     // ファイル名
                            ConvertToFileSizeString(splitComma[1]),     // ファイルサイズ
                            ConvertToTimeString(splitComma[2]),          // 日時
                            false    // 録画中かどうか
                        ));
                    }

                    // 上限値処理
                    int fileLimit = int.Parse(AppConfig.Values.DownloadFileToViewMax);
                    // Same cumulative limit check, stopping once the list holds
                    // DownloadFileToViewMax entries.
                    if (fileLimit - 1 < tfData_.FileInfoList.Count())
                    {
                        LogUtil.Info("上限値に達したため、表示対象追加処理を終了。");
                        break;
                    }

                    // 次回用にリセット
                    recordBuffer = string.Empty;
                }
                if (recordFlg)
                {
                    recordBuffer += stringChank;
                }
                if (stringChank.Equals("["))
                {
                    recordFlg = true;
                }
            }
        }

        /// <summary>
        /// WIP用のファイル名をUI表示用へ変換
        /// </summary>
        /// <param name="baseStr_"></param>
        /// <returns></returns>
        private static string ConvertToFileNameString(string baseStr_)
        {
            // Removes every double quote, then surrounding whitespace, so a field such as  "A.MP4"
            // becomes A.MP4.
            return baseStr_.Replace("\"", "").Trim();
        }

        /// <summary>
        /// WIP用のファイルサイズをUI表示用へ変換
        /// </summary>
        /// <param name="baseStr_"></param>
        /// <returns></returns>
        private static string ConvertToFileSizeString(string baseStr_)
        {
            return baseStr_.Replace("\"", "").Trim();
        }

        /// <summary>
        /// WIP用の日時をUI表示用へ変換
        /// </summary>
        /// <param name="baseStr_"></param>
        /// <returns></returns>
        private static string ConvertToTimeString(string baseStr_)
        {
            // Also removes backslashes, so an escaped slash such as \/ becomes /.
            return baseStr_.Replace("\"", "").Replace("\\", "").Trim();
        }

        /// <summary>
        /// 現在録画中のファイル名を取得
        /// </summary>
        /// <param name="baseStr_">カメラからのファイル一覧情報</param>
        /// <returns>録画中のファイル名</returns>
        private static string FetchCurrentFile(string baseStr_)
        {
            // The key is 13 characters long, including the trailing space.
            const string keyString = "\"curr_file\": ";
            // Splits the whole reply, so the method relies on curr_file being in the second
            // comma-separated field.
            string[] splitComma = baseStr_.Split(',');

            string targetStr = splitComma[1];

            // 値の先頭の引用符を読み飛ばす
            int startCount = targetStr.IndexOf(keyString) + keyString.Length + 1;
            // The start skips the key plus one opening quote, and the length drops one final
            // character. Example: " \"curr_file\": \"B.MP4\"" is 21 characters with the key at
            // index 1, so start is 15 and length is 5, giving B.MP4.
            int transLength = targetStr.Length - startCount - 1;
            string currentFile = targetStr.Substring(startCount, transLength);
            LogUtil.Info(string.Format("録画中データ：{0}", currentFile));

            return currentFile;
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileInfoBrowser() { }

        #endregion
        #endregion
    }
}
