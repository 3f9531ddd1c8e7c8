namespace DTPlusCameraCommon.Common.License
{
    /// <summary>
    /// Caliburn.Micro の名称とライセンス名
    /// </summary>
    public static class LicenseTextCaliburnMicro
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "Caliburn.Micro\nライセンス: MIT License\n";
    }

    /// <summary>
    /// ControlzEx の名称とライセンス名
    /// </summary>
    public static class LicenseTextControlzEx
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "ControlzEx\nライセンス: MIT License\n";
    }

    /// <summary>
    /// DotNetZip の名称とライセンス名
    /// </summary>
    public static class LicenseTextDotNetZipcs
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "DotNetZip\nライセンス: Microsoft Public License (Ms-PL)\n";
    }

    /// <summary>
    /// Font Awesome の名称とライセンス名
    /// </summary>
    public static class LicenseTextFontAwesome
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "Font Awesome\nライセンス: SIL Open Font License 1.1（フォント）、MIT License（コード）\n";
    }

    /// <summary>
    /// FontAwesome.WPF の名称とライセンス名
    /// </summary>
    public static class LicenseTextFontAwesomeWPF
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "FontAwesome.WPF\nライセンス: MIT License\n";
    }

    /// <summary>
    /// MahApps.Metro の名称とライセンス名
    /// </summary>
    public static class LicenseTextMahAppsMetro
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "MahApps.Metro\nライセンス: MIT License\n";
    }

    /// <summary>
    /// MahApps.Metro.IconPacks.FontAwesome の名称とライセンス名
    /// </summary>
    public static class LicenseTextMahAppsMetroIconPacksFontAwesome
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "MahApps.Metro.IconPacks.FontAwesome\nライセンス: MIT License\n";
    }

    /// <summary>
    /// OffCrypto の名称とライセンス名
    /// </summary>
    public static class LicenseTextOffCrypto
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "OffCrypto\nライセンス: 配布元のライセンス文書による\n";
    }

    /// <summary>
    /// OpenCV の名称とライセンス名
    /// </summary>
    public static class LicenseTextOpenCV
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "OpenCV\nライセンス: 3-Clause BSD License\n";
    }

    /// <summary>
    /// QuickConverter の名称とライセンス名
    /// </summary>
    public static class LicenseTextQuickConverter
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "QuickConverter\nライセンス: 配布元のライセンス文書による\n";
    }

    /// <summary>
    /// FW の名称とライセンス名
    /// </summary>
    public static class LicenseTextFW
    {
        /// <summary>
        /// ライセンス画面に表示する文章
        /// </summary>
        public static readonly string Text = "FW\nライセンス: 配布元のライセンス文書による\n";
    }
}
