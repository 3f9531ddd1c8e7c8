using System.Windows;

namespace DTPlusCameraCommon.Common.Log
{
    /// <summary>
    /// Log管理定義クラス
    /// </summary>
    public class LogDefines
    {
        /// <summary>ログファイル名</summary>
        public static string FileName = "DT+Camera";
        /// <summary>ログの出力先フォルダ名</summary>
        public static string OuputDir = "Logs";

        /// <summary>ログファイルの最大ファイルサイズ</summary>
        public static readonly int FileMaxSize = 10000000; // 10MB

        /// <summary>ログファイルの最大合計サイズ</summary>
        public static readonly int TotalFilesMaxSize = 100000000; // 100MB

        /// <summary>
        /// インスタンス生成不可
        /// </summary>
        private LogDefines()
        {
        }
    }
}
