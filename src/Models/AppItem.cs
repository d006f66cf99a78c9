/*
 * Holds one row of the program list: an installed program or a component found by the deep scan,
 * filled in through plain settable properties by the scanners and by Uninstaller. Only Selected
 * and Status raise PropertyChanged, so only changes to those two reach a bound view once the row
 * is shown. RiskText, PublisherText, SizeText and InstallDateText are recomputed from the stored
 * fields on each read.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Ralsario.RogueCleaner.Services;

namespace Ralsario.RogueCleaner.Models
{
    /// <summary>
    /// 一个已安装软件（或深度扫描发现的无主组件）。
    /// </summary>
    public class AppItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Identity used for removal: for scanned components it is a registry path plus value name,
        /// a file path, an extension folder or a service key path. When FromRegistry is true,
        /// Uninstaller rechecks it as an uninstall key after the command runs.
        /// </summary>
        public string Key { get; set; }
        public string DisplayName { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public string InstallLocation { get; set; }
        public string UninstallString { get; set; }
        public string QuietUninstallString { get; set; }
        public long EstimatedSizeBytes { get; set; }
        public string InstallDate { get; set; }
        public string RegistryKey { get; set; }
        public bool FromRegistry { get; set; }
        public bool FromAppsFolder { get; set; }
        /// <summary>
        /// RunOrphan branches on the exact strings the deep scanners write here.
        /// </summary>
        public string Source { get; set; }
        public string Aumid { get; set; }
        public bool IsUwp { get; set; }
        /// <summary>
        /// Inserted into the PowerShell removal command when IsUwp is set.
        /// </summary>
        public string PackageFamilyName { get; set; }

        public RiskLevel Risk { get; set; }
        public int Score { get; set; }
        public string FamilyId { get; set; }
        public string FamilyName { get; set; }
        public string Snark { get; set; }
        public string ReasonText { get; set; }
        public bool IsSystemComponent { get; set; }

        /// <summary>
        /// When false, Run reports manual handling with the UninstallPlan text instead of building
        /// a command.
        /// </summary>
        public bool CanUninstall { get; set; }
        public bool SilentAvailable { get; set; }
        /// <summary>卸载方式的文字说明。</summary>
        public string UninstallPlan { get; set; }

        /// <summary>深度扫描发现、不在卸载列表里的组件。</summary>
        public bool IsOrphan { get; set; }
        public string OrphanCleanupHint { get; set; }

        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            // Notifies even when the value is unchanged.
            set { _selected = value; OnPropertyChanged(nameof(Selected)); }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        public string RiskText
        {
            get
            {
                switch (Risk)
                {
                    case RiskLevel.High: return "高风险";
                    case RiskLevel.Mid: return "中风险";
                    case RiskLevel.Low: return "低风险";
                    // Covers None and any value outside the enum.
                    default: return "正常";
                }
            }
        }

        public string PublisherText => string.IsNullOrWhiteSpace(Publisher) ? "未标注" : Publisher;

        public string SizeText => InstalledAppScanner.FormatSize(EstimatedSizeBytes);

        /// <summary>注册表里的 yyyyMMdd 显示为 yyyy-MM-dd，其它写法原样显示。</summary>
        public string InstallDateText
        {
            get
            {
                DateTime d;
                if (DateTime.TryParseExact(InstallDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // A null or differently written value fails TryParseExact and comes back
                // unchanged.
                return InstallDate;
            }
        }

        private void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null, which the null-conditional call tolerates.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
