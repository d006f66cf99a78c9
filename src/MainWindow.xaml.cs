/*
 * Drives the main window of an uninstaller that finds bundled or promotional software, ranks it by
 * risk, and removes the user's picks. A scan runs off the UI thread, fills the shared `_all` list,
 * and `RefreshView` then projects that list through the search box and risk filter into the grid
 * and the summary text. Selection buttons and the detail pane read and modify the same `AppItem`
 * objects, so a check made in one place shows up everywhere. Uninstalling processes the checked
 * items one by one on a worker thread, optionally clears leftover files after each success, and
 * ends with a report and an optional rescan. `_busy` and `SetBusy` keep a scan and an uninstall
 * run from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Ralsario.RogueCleaner.Models;
using Ralsario.RogueCleaner.Services;
using Ralsario.RogueCleaner.Views;

namespace Ralsario.RogueCleaner
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fixed link opened by the profile button through `OpenUrl`.
        /// </summary>
        private const string DouyinUrl = "https://www.douyin.com/user/example-author";
        /// <summary>
        /// Fixed link opened by the blog button through `OpenUrl`.
        /// </summary>
        private const string BlogUrl = "https://blog.example";

        /// <summary>
        /// Full result of the last scan. `RefreshView` filters it only for display, while the
        /// counts, selection buttons and batch uninstall always work on the whole list. It is
        /// replaced after each scan and is never null.
        /// </summary>
        private List<AppItem> _all = new List<AppItem>();
        /// <summary>
        /// Re-entrancy guard checked by `DoScanAsync` and `RunUninstallAsync`. It is changed only
        /// through `SetBusy`.
        /// </summary>
        private bool _busy;

        public MainWindow()
        {
            InitializeComponent();
            // The first scan is deferred to `Loaded` so the named controls it writes to already
            // exist.
            Loaded += MainWindow_Loaded;
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Admin status is checked twice, once for the text and once for the brush. Both calls
            // give the same answer because `IsAdmin` has no state.
            TxtAdmin.Text = IsAdmin()
                ? "当前以管理员身份运行：可读取全部卸载登记项并直接卸载。"
                : "当前不是管理员身份：部分软件（HKLM）可能无法卸载，建议右键「以管理员身份运行」。";
            TxtAdmin.Foreground = IsAdmin()
                ? new SolidColorBrush(Color.FromRgb(0x2E, 0x7D, 0x32))
                : new SolidColorBrush(Color.FromRgb(0xD9, 0x30, 0x25));

            // Startup uses the quick scan. The deep scan only runs from its button or from
            // `RunDeepScanForCapture`.
            await DoScanAsync(deep: false);
        }

        private static bool IsAdmin()
        {
            // Any failure while querying the Windows identity is treated as not elevated, so the
            // caller only loses the advisory text.
            try
            {
                var id = System.Security.Principal.WindowsIdentity.GetCurrent();
                var principal = new System.Security.Principal.WindowsPrincipal(id);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch { return false; }
        }

        // ---------------- 扫描 ----------------

        /// <summary>deep=true 时再扫描开机启动项 / 浏览器扩展 / 服务等，认出「装不上卸载列表」的流氓软件。</summary>
        private async Task DoScanAsync(bool deep = false)
        {
            // A second click while a scan or uninstall is running is silently ignored rather than
            // queued.
            if (_busy) return;
            SetBusy(true);
            TxtStatus.Text = deep
                ? "正在深度扫描：已安装软件 + 开机启动项 + 浏览器扩展 + 系统服务…"
                : "正在扫描已安装软件（注册表卸载项 + 系统「所有应用」）…";
            TxtSummary.Text = "扫描中…";

            try
            {
                // All registry and system enumeration runs on a pool thread so the window stays
                // responsive. Only the finished list comes back to the UI thread.
                var list = await Task.Run(() =>
                {
                    var apps = InstalledAppScanner.RunSta(() => InstalledAppScanner.ScanAll());
                    // In the quick path the scanner's list is returned as is. The classification,
                    // preselection and sorting below apply only to the deep path.
                    if (!deep) return apps;

                    var extra = new List<AppItem>(apps);
                    // Deduplication set, seeded with every installed app's normalized name so that
                    // hidden components are added only when no installed entry matches. Because
                    // the comparer ignores case, normalized names "abc" and "ABC" count as one.
                    var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var a in apps) names.Add(InstalledAppScanner.NormalizePublic(a.DisplayName));

                    foreach (var s in StartupScanner.ScanStartupItems())
                    {
                        var norm = InstalledAppScanner.NormalizePublic(s.DisplayName);
                        // Entries whose name normalizes to empty are dropped. The first source to
                        // claim a name wins, in the order installed apps, startup items, browser
                        // extensions, services.
                        if (norm.Length == 0 || names.Contains(norm)) continue;
                        names.Add(norm);
                        s.IsOrphan = true;
                        s.OrphanCleanupHint = "开机自启项：删除登记并结束进程";
                        extra.Add(s);
                    }
                    foreach (var ext in StartupScanner.ScanBrowserExtensions())
                    {
                        var norm = InstalledAppScanner.NormalizePublic(ext.DisplayName);
                        if (norm.Length == 0 || names.Contains(norm)) continue;
                        names.Add(norm);
                        ext.IsOrphan = true;
                        ext.OrphanCleanupHint = "浏览器扩展：删除扩展目录，恢复主页与默认搜索";
                        extra.Add(ext);
                    }
                    foreach (var svc in StartupScanner.ScanServices())
                    {
                        var norm = InstalledAppScanner.NormalizePublic(svc.DisplayName);
                        if (norm.Length == 0 || names.Contains(norm)) continue;
                        names.Add(norm);
                        svc.IsOrphan = true;
                        svc.OrphanCleanupHint = "系统服务：停止并删除服务项";
                        extra.Add(svc);
                    }

                    foreach (var item in extra)
                    {
                        // A classification failure for one item does not abort the scan. The item
                        // is marked risk None with a fixed reason and stays in the list.
                        try { VendorRules.Classify(item); }
                        catch { item.Risk = RiskLevel.None; item.ReasonText = "判定失败"; }
                    }

                    foreach (var item in extra)
                    {
                        // Deep-scan preselection checks High and Mid items but skips system
                        // components. The "select high" button instead uses `CanUninstall`, so the
                        // two can check different sets.
                        item.Selected = (item.Risk == RiskLevel.High || item.Risk == RiskLevel.Mid)
                                        && !item.IsSystemComponent;
                    }
                    // Sorts by risk (higher enum value first), then by score (descending), then by
                    // name in the current culture. For example, two High items scoring 8 and 5 put
                    // the 8 first, and equal risk and score fall back to alphabetical order.
                    extra.Sort((a, b) =>
                    {
                        int r = ((int)b.Risk).CompareTo((int)a.Risk);
                        if (r != 0) return r;
                        int s = b.Score.CompareTo(a.Score);
                        if (s != 0) return s;
                        return string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCulture);
                    });
                    return extra;
                });
                // Assigned on the UI thread after the await, so `RefreshView` and the handlers
                // never see a list that is still being built.
                _all = list ?? new List<AppItem>();
                RefreshView();

                TxtStatus.Text = deep
                    ? "深度扫描完成。已包含开机启动项、浏览器扩展、系统服务等隐藏组件，请核对后卸载。"
                    : "扫描完成。已按风险排序，高/中风险项默认勾选，请核对后再卸载。";
            }
            catch (Exception ex)
            {
                // A failed scan keeps the previous `_all` and grid contents. Only the status texts
                // change.
                TxtStatus.Text = "扫描失败：" + ex.Message;
                TxtSummary.Text = "扫描失败：" + ex.Message;
            }
            finally
            {
                // Runs on success and on failure, so the buttons are always re-enabled.
                SetBusy(false);
            }
        }

        private async void BtnScan_Click(object sender, RoutedEventArgs e)
        {
            await DoScanAsync(deep: false);
        }

        private async void BtnScanDeep_Click(object sender, RoutedEventArgs e)
        {
            await DoScanAsync(deep: true);
        }

        /// <summary>给自动截图用：直接触发深度扫描。</summary>
        public void RunDeepScanForCapture()
        {
            // Fire-and-forget: the method returns at once, and callers read progress through
            // `StatusTextForCapture`. If a scan is already running, the call does nothing.
            _ = DoScanAsync(deep: true);
        }

        /// <summary>
        /// Returns empty before the named text block exists, so it is safe to poll early.
        /// </summary>
        public string StatusTextForCapture => TxtStatus == null ? "" : TxtStatus.Text;

        private void SetBusy(bool busy)
        {
            _busy = busy;
            BtnScan.IsEnabled = !busy;
            BtnScanDeep.IsEnabled = !busy;
            BtnUninstall.IsEnabled = !busy;
            BtnUninstallOne.IsEnabled = !busy;
            BtnSelectHigh.IsEnabled = !busy;
            BtnSelectNone.IsEnabled = !busy;
            BtnInvert.IsEnabled = !busy;
            // Setting the cursor to null restores the default cursor inherited by the window.
            Cursor = busy ? Cursors.Wait : null;
        }

        // ---------------- 列表筛选 ----------------

        private void RefreshView()
        {
            // The filters are chained lazily and run once at `ToList`, so the grid gets a fixed
            // snapshot.
            IEnumerable<AppItem> view = _all;

            string keyword = (TxtSearch.Text ?? "").Trim();
            if (keyword.Length > 0)
            {
                // Case-insensitive substring match across four fields. A null or empty field never
                // matches.
                view = view.Where(x => Contains(x.DisplayName, keyword)
                                       || Contains(x.Publisher, keyword)
                                       || Contains(x.InstallLocation, keyword)
                                       || Contains(x.FamilyName, keyword));
            }

            // Index 0 and any unlisted index mean no risk filter. Index 2 combines High and Mid,
            // and index 5 filters on `CanUninstall` instead of risk.
            switch (CmbRisk.SelectedIndex)
            {
                case 1: view = view.Where(x => x.Risk == RiskLevel.High); break;
                case 2: view = view.Where(x => x.Risk == RiskLevel.High || x.Risk == RiskLevel.Mid); break;
                case 3: view = view.Where(x => x.Risk == RiskLevel.Mid); break;
                case 4: view = view.Where(x => x.Risk == RiskLevel.Low); break;
                case 5: view = view.Where(x => x.CanUninstall); break;
            }

            var shown = view.ToList();
            GridApps.ItemsSource = shown;

            // The counts come from `_all`, not `shown`, so the summary ignores the current filter
            // except for the final "displayed" line.
            int high = _all.Count(x => x.Risk == RiskLevel.High);
            int mid = _all.Count(x => x.Risk == RiskLevel.Mid);
            int low = _all.Count(x => x.Risk == RiskLevel.Low);
            int selected = _all.Count(x => x.Selected);

            TxtSummary.Text = $"共扫描到 {_all.Count} 项软件\n" +
                              $"· 高风险（明确捆绑）：{high} 项\n" +
                              $"· 中风险（强推广）：{mid} 项\n" +
                              $"· 低风险（需人工判断）：{low} 项\n" +
                              $"· 当前勾选：{selected} 项\n" +
                              $"· 列表显示：{shown.Count} 项";

            // The button label shows how many items a batch uninstall would touch, including
            // checked items the filter hides.
            BtnUninstall.Content = selected > 0 ? $"🧹 一键卸载（{selected} 项）" : "🧹 一键卸载选中项";
        }

        /// <summary>
        /// Local helper shared by the four search fields. It treats missing text as no match
        /// instead of throwing.
        /// </summary>
        private static bool Contains(string s, string keyword)
        {
            if (string.IsNullOrEmpty(s)) return false;
            return s.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void TxtSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            RefreshView();
        }

        private void CmbRisk_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The combo box can raise this event during `InitializeComponent`, before the window
            // is loaded. The first real refresh comes from the initial scan.
            if (!IsLoaded) return;
            RefreshView();
        }

        private void BtnSelectHigh_Click(object sender, RoutedEventArgs e)
        {
            // Affects every scanned item, including rows hidden by the current filter.
            foreach (var item in _all)
                item.Selected = (item.Risk == RiskLevel.High || item.Risk == RiskLevel.Mid) && item.CanUninstall;
            RefreshView();
            TxtStatus.Text = "已重新勾选「高/中风险且可卸载」的项目。";
        }

        private void BtnSelectNone_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in _all) item.Selected = false;
            RefreshView();
            TxtStatus.Text = "已取消全部勾选。";
        }

        private void BtnInvert_Click(object sender, RoutedEventArgs e)
        {
            // Inverts hidden rows as well, so a filtered view can end up with checked items that
            // are not visible.
            foreach (var item in _all) item.Selected = !item.Selected;
            RefreshView();
            TxtStatus.Text = "已反选。";
        }

        // ---------------- 详情与单项操作 ----------------

        private void GridApps_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var item = GridApps.SelectedItem as AppItem;
            // Called with null when the grid loses its selection or gets a new `ItemsSource`, so
            // the detail pane is cleared.
            if (item == null)
            {
                TxtDetailName.Text = "（未选中）";
                TxtDetailRisk.Text = "";
                TxtDetailSnark.Text = "";
                TxtDetailInfo.Text = "";
                TxtDetailReason.Text = "";
                return;
            }

            TxtDetailName.Text = item.DisplayName;
            TxtDetailRisk.Text = $"风险等级：{item.RiskText}　｜　软件族：{item.FamilyName ?? "—"}　｜　评分：{item.Score}";
            TxtDetailSnark.Text = string.IsNullOrWhiteSpace(item.Snark) ? "" : "「" + item.Snark + "」";

            // Optional fields are added only when non-blank. Source and uninstall method are
            // always shown, with a dash as fallback.
            var info = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(item.Publisher)) info.Append("发行者：").Append(item.Publisher).Append('\n');
            if (!string.IsNullOrWhiteSpace(item.Version)) info.Append("版本：").Append(item.Version).Append('\n');
            if (!string.IsNullOrWhiteSpace(item.SizeText)) info.Append("占用：").Append(item.SizeText).Append('\n');
            if (!string.IsNullOrWhiteSpace(item.InstallDateText)) info.Append("安装日期：").Append(item.InstallDateText).Append('\n');
            info.Append("来源：").Append(item.Source ?? "—").Append('\n');
            if (!string.IsNullOrWhiteSpace(item.InstallLocation)) info.Append("安装目录：").Append(item.InstallLocation).Append('\n');
            if (item.IsUwp) info.Append("类型：应用商店应用\n");
            info.Append("卸载方式：").Append(item.UninstallPlan ?? "—");
            // `TrimEnd` removes the newline that follows the last optional field.
            TxtDetailInfo.Text = info.ToString().TrimEnd();

            TxtDetailReason.Text = "判定依据：" + (item.ReasonText ?? "—");
        }

        private void BtnOpenDir_Click(object sender, RoutedEventArgs e)
        {
            var item = GridApps.SelectedItem as AppItem;
            if (item == null) return;

            string dir = item.InstallLocation;
            // When the recorded install location is missing or gone, the directory of the
            // uninstaller executable is used instead. Parsing errors are swallowed and lead to the
            // "no directory" message.
            if (string.IsNullOrWhiteSpace(dir) || !System.IO.Directory.Exists(dir))
            {
                try
                {
                    Uninstaller.SplitCommand(item.UninstallString, out var exe, out _);
                    if (!string.IsNullOrWhiteSpace(exe) && System.IO.File.Exists(exe))
                        dir = System.IO.Path.GetDirectoryName(exe);
                }
                catch { }
            }

            if (string.IsNullOrWhiteSpace(dir) || !System.IO.Directory.Exists(dir))
            {
                MessageBox.Show("没有可打开的安装目录。", "打开目录", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // `OpenUrl` uses shell execute, so a folder path opens in the system file browser.
            OpenUrl(dir); // 用资源管理器打开文件夹
        }

        private void BtnOpenApps_Click(object sender, RoutedEventArgs e)
        {
            // The `ms-settings:` URI opens the Windows Settings page for installed apps, for
            // entries this tool cannot remove.
            OpenUrl("ms-settings:appsfeatures");
        }

        private async void BtnUninstallOne_Click(object sender, RoutedEventArgs e)
        {
            var item = GridApps.SelectedItem as AppItem;
            if (item == null)
            {
                MessageBox.Show("请先在列表里选中一项。", "卸载这一项", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Reuses the batch path, so a single uninstall gets the same confirmation, busy guard
            // and report.
            await RunUninstallAsync(new List<AppItem> { item });
        }

        // ---------------- 一键卸载 ----------------

        private async void BtnUninstall_Click(object sender, RoutedEventArgs e)
        {
            // Takes checked items from `_all`, not the filtered grid, so hidden checked items are
            // included.
            var targets = _all.Where(x => x.Selected).ToList();
            if (targets.Count == 0)
            {
                MessageBox.Show("还没有勾选任何软件。\n\n提示：扫描完成后会把「高风险 / 中风险」的软件默认勾上，你也可以自己勾选。",
                    "一键卸载", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            await RunUninstallAsync(targets);
        }

        private async Task RunUninstallAsync(List<AppItem> targets)
        {
            // Also covers a scan still running when the single-item button is pressed.
            if (_busy || targets == null || targets.Count == 0) return;

            var sb = new StringBuilder();
            sb.Append("即将卸载以下 ").Append(targets.Count).Append(" 个软件：\n\n");
            int shown = 0;
            foreach (var t in targets)
            {
                // The confirmation lists at most 20 names. With 25 targets it shows 20 lines and
                // then "5 more".
                if (shown >= 20) { sb.Append("… 还有 ").Append(targets.Count - 20).Append(" 项\n"); break; }
                sb.Append("· ").Append(t.DisplayName);
                if (t.Risk == RiskLevel.High) sb.Append("（高风险）");
                else if (t.Risk == RiskLevel.Mid) sb.Append("（中风险）");
                sb.Append('\n');
                shown++;
            }
            sb.Append("\n卸载会真实删除软件，请确认上面没有你正在使用的程序。\n");
            sb.Append("部分软件会弹出自己的卸载向导，按提示点「下一步」即可。\n\n确定继续吗？");

            if (MessageBox.Show(sb.ToString(), "确认卸载", MessageBoxButton.OKCancel, MessageBoxImage.Warning)
                != MessageBoxResult.OK)
            {
                return;
            }

            // Checkbox values are read here on the UI thread because the worker thread below
            // cannot touch WPF controls.
            bool silent = ChkSilent.IsChecked == true;
            bool deepClean = ChkDeepClean.IsChecked == true;

            SetBusy(true);
            ProgBar.Visibility = Visibility.Visible;
            ProgBar.Minimum = 0;
            ProgBar.Maximum = targets.Count;
            ProgBar.Value = 0;

            var log = new StringBuilder();
            int done = 0, success = 0, manual = 0, failed = 0;
            var manualItems = new List<AppItem>();

            // 残留统计
            int residueTotal = 0, residueCleaned = 0;
            long residueFreed = 0;
            var residueDetail = new StringBuilder();

            try
            {
                await Task.Run(() =>
                {
                    // Items are uninstalled strictly one after another, so each uninstaller's own
                    // wizard finishes before the next one starts.
                    foreach (var item in targets)
                    {
                        var current = item;
                        // `Invoke` is synchronous, so the row status and status text are updated
                        // before the uninstaller starts.
                        Dispatcher.Invoke(() =>
                        {
                            current.Status = "卸载中";
                            TxtStatus.Text = "正在卸载：" + current.DisplayName;
                        });

                        // The log callback may be called from other threads, so appends are
                        // locked.
                        var result = Uninstaller.Run(current, silent, msg =>
                        {
                            lock (log) log.AppendLine(msg);
                        });

                        // —— 彻底清理残留（只在卸载成功后；失败或待手动完成的软件还在用这些文件）——
                        if (deepClean && result.Success)
                        {
                            try
                            {
                                Dispatcher.Invoke(() => TxtStatus.Text = "正在清理残留：" + current.DisplayName);

                                // Keywords and the two known directories limit where
                                // `ResidueCleaner.Scan` looks for leftovers of this item.
                                var keywords = VendorRules.GetCleanupKeywords(current);
                                // 把卸载器所在目录也算作可能的残留位置
                                string uninstallDir = null;
                                try
                                {
                                    // `uninstallDir` stays null when the command cannot be split
                                    // or has no executable. The scan then uses the install
                                    // location and keywords alone.
                                    if (Uninstaller.SplitCommand(current.UninstallString, out var exe, out _)
                                        && !string.IsNullOrWhiteSpace(exe))
                                    {
                                        uninstallDir = System.IO.Path.GetDirectoryName(exe);
                                    }
                                }
                                catch { }

                                var found = ResidueCleaner.Scan(keywords, current.InstallLocation, uninstallDir);
                                if (found.Count > 0)
                                {
                                    var residueReport = ResidueCleaner.Clean(found, true,
                                        msg => { lock (log) log.AppendLine("  [残留] " + msg); });

                                    // These totals are touched only by this worker loop and read
                                    // after the await, so they need no lock.
                                    residueTotal += residueReport.Items.Count;
                                    residueCleaned += residueReport.CleanedCount;
                                    residueFreed += residueReport.FreedBytes;
                                    lock (residueDetail)
                                    {
                                        // The cap is checked before each append, so the detail can
                                        // end up slightly over 4000 characters but stops growing
                                        // after that.
                                        if (residueDetail.Length < 4000)
                                        {
                                            residueDetail.Append("· ").Append(current.DisplayName)
                                                .Append("：清掉 ").Append(residueReport.CleanedCount).Append(" 项残留");
                                            if (residueReport.FreedBytes > 0)
                                                residueDetail.Append("，释放 ").Append(InstalledAppScanner.FormatSize(residueReport.FreedBytes));
                                            residueDetail.Append('\n');
                                        }
                                    }
                                    Dispatcher.Invoke(() => TxtResidueLog.Text = residueDetail.ToString());
                                }
                            }
                            catch (Exception exResidue)
                            {
                                lock (log) log.AppendLine("  [残留] 清理出错：" + exResidue.Message);
                            }
                        }

                        Dispatcher.Invoke(() =>
                        {
                            // `done` is increased only after this call, so the bar shows the
                            // 1-based position of the item just handled.
                            ProgBar.Value = done + 1;
                            TxtProgress.Text = (done + 1) + " / " + targets.Count;
                        });

                        // Each result lands in exactly one bucket. `Success` wins, then
                        // `NeedManual`, and everything else counts as failed.
                        if (result.Success) success++;
                        else if (result.NeedManual) { manual++; manualItems.Add(current); }
                        else failed++;
                        done++;
                    }
                });
            }
            catch (Exception ex)
            {
                TxtStatus.Text = "卸载过程出错：" + ex.Message;
            }
            finally
            {
                // Always hides the progress UI and re-enables the buttons, even after an
                // exception.
                ProgBar.Visibility = Visibility.Collapsed;
                TxtProgress.Text = "";
                SetBusy(false);
            }

            // ---- 汇总 ----
            var report = new StringBuilder();
            report.Append("本轮卸载结束：\n\n");
            report.Append("· 成功卸载：").Append(success).Append(" 项\n");
            report.Append("· 需手动处理：").Append(manual).Append(" 项\n");
            report.Append("· 失败：").Append(failed).Append(" 项\n");

            // The residue section appears only when deep clean was requested, even if nothing was
            // found.
            if (deepClean)
            {
                report.Append("\n—— 彻底清理残留 ——\n");
                report.Append("· 发现残留：").Append(residueTotal).Append(" 项\n");
                report.Append("· 已清理：").Append(residueCleaned).Append(" 项\n");
                if (residueFreed > 0)
                    report.Append("· 释放空间：").Append(InstalledAppScanner.FormatSize(residueFreed)).Append('\n');
                if (residueDetail.Length > 0)
                    report.Append("\n明细：\n").Append(residueDetail.ToString().TrimEnd());
            }

            if (manualItems.Count > 0)
            {
                report.Append("\n以下项目需要手动完成（多为自带向导或商店应用）：\n");
                // At most 12 manual items are listed by name. Any remainder is shown as a count.
                foreach (var m in manualItems.Take(12))
                    report.Append("· ").Append(m.DisplayName).Append("　").Append(m.Status).Append('\n');
                if (manualItems.Count > 12) report.Append("… 还有 ").Append(manualItems.Count - 12).Append(" 项\n");
            }
            report.Append("\n是否重新扫描，刷新列表？");

            TxtStatus.Text = $"卸载完成：成功 {success}，需手动 {manual}，失败 {failed}。";

            var answer = MessageBox.Show(report.ToString(), "卸载结果", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (answer == MessageBoxResult.Yes)
            {
                // A quick rescan rebuilds `_all` from the system, so removed items disappear.
                await DoScanAsync(deep: false);
            }
            else
            {
                // Without a rescan, the grid and summary are refreshed to show updated statuses.
                // Removed items stay listed.
                RefreshView();
            }
        }

        // ---------------- 其他按钮 ----------------

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            // Modal dialog owned by this window, so it stays centered on top and blocks input
            // until closed.
            new AboutWindow(AboutSection.Top) { Owner = this }.ShowDialog();
        }

        private void BtnDonate_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow(AboutSection.Donate) { Owner = this }.ShowDialog();
        }

        private void BtnDouyin_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(DouyinUrl);
            TxtStatus.Text = "已打开作者抖音主页（也可在「关于作者」里扫码关注）。";
        }

        private void BtnBlog_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(BlogUrl);
            TxtStatus.Text = "已打开赵师傅博客 blog.example。";
        }

        private static void OpenUrl(string url)
        {
            try
            {
                // Shell execute lets one call open web links, settings URIs and folders. Any
                // launch failure is silently ignored.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch { }
        }
    }
}
