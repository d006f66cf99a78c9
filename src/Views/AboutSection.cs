namespace Ralsario.RogueCleaner.Views
{
    /// <summary>关于窗口打开时定位到的区段。</summary>
    public enum AboutSection
    {
        /// <summary>
        /// Top needs no case below and keeps the default title.
        /// </summary>
        Top,
        Donate,
        Disclaimer
    }
}
