namespace DTPlusCameraAppCommon
{
    /// <summary>
    /// 起動モード
    /// </summary>
    public enum AppMode
    {
        /// <summary>
        /// チャレンジャー版
        /// </summary>
        Normal,

        /// <summary>
        /// レッドドット版
        /// </summary>
        MultiChannel,

        /// <summary>
        /// Hub版
        /// </summary>
        Hub
    }

    /// <summary>
    /// FENLAVIA+Caemraで共通的に使用するロジック
    /// </summary>
    public class AppCommon
    {
        /// <summary>
        /// アプリケーションの起動モード
        /// </summary>
        public static AppMode AppMode;
    }
}
