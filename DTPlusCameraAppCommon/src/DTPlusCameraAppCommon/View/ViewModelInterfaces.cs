namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// 機器一覧画面（ModuleListViewModel）のインターフェース
    /// </summary>
    public interface IModuleListView
    {
    }

    /// <summary>
    /// InfoMessageWindowViewModel の画面インターフェース
    /// </summary>
    public interface IInfoMessageWindowViewModel
    {
    }

    /// <summary>
    /// ProgressWindowViewModel の画面インターフェース
    /// </summary>
    public interface IProgressWindowViewModel
    {
    }

    /// <summary>
    /// SaveRecordDataViewModel の画面インターフェース
    /// </summary>
    public interface ISaveRecordDataViewModel
    {
    }
}
