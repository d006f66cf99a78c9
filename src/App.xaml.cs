/*
 * A WPF application entry point that either opens the main window or runs one headless job picked
 * by a command-line flag and then exits with a status code. The report writers collect text in a
 * StringBuilder, append the exception text if scanning fails, and then write the file as UTF-8
 * with a BOM. Their return value reflects only whether the file was written. Screenshot mode opens
 * the main window, polls its status text until it looks idle, renders it to PNG, starts a deep
 * scan and repeats. Clean keeps the tab-separated rows on one line each.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralsario.RogueCleaner.Models;
using Ralsario.RogueCleaner.Services;
using Ralsario.RogueCleaner.Views;

namespace Ralsario.RogueCleaner
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The handler is attached before any mode branch, so headless runs also get UI-thread
            // exceptions shown and marked handled.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            // Exceptions from other threads cannot be marked handled, so this handler only shows
            // them. The MessageBox call is wrapped so that a failure to display cannot throw from
            // inside the handler.
            AppDomain.CurrentDomain.UnhandledException += (s, args) =>
            {
                try { MessageBox.Show("程序发生未处理错误：\n" + args.ExceptionObject, "garrezo", MessageBoxButton.OK, MessageBoxImage.Error); } catch { }
            };

            // Flags are checked in a fixed order: scan, then deep, then screenshot. For example,
            // with both --scan-report a.txt and --deep-report b.txt, only a.txt is written.
            if (e != null && e.Args != null)
            {
                string scanFlag = ArgValue(e.Args, "--scan-report");
                if (!string.IsNullOrWhiteSpace(scanFlag))
                {
                    // The exit code is 0 when the file was written and 1 otherwise. A failed scan
                    // still exits 0, because its error text goes into the report. The return skips
                    // creating the window and calling base.OnStartup.
                    Shutdown(WriteScanReport(scanFlag) ? 0 : 1);
                    return;
                }
                string deepFlag = ArgValue(e.Args, "--deep-report");
                if (!string.IsNullOrWhiteSpace(deepFlag))
                {
                    Shutdown(WriteDeepReport(deepFlag) ? 0 : 1);
                    return;
                }
                string shotFlag = ArgValue(e.Args, "--screenshot");
                if (!string.IsNullOrWhiteSpace(shotFlag))
                {
                    // Exits 0 unconditionally, because CaptureScreenshots catches its own errors
                    // and records them in a text file.
                    CaptureScreenshots(shotFlag);
                    Shutdown(0);
                    return;
                }
            }

            var win = new MainWindow();
            MainWindow = win;
            win.Show();
            base.OnStartup(e);
        }

        /// <summary>命令行参数取值：--scan-report &lt;文件&gt; 或 --scan-report=文件</summary>
        private static string ArgValue(string[] args, string name)
        {
            // Both the "--x value" and "--x=value" forms match case-insensitively, and the first
            // match wins. A flag given as the last argument has no value, so it is passed over and
            // scanning continues. Example: "--SCAN-REPORT=out.txt" yields "out.txt".
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    return args[i + 1];
                if (args[i] != null && args[i].StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                    return args[i].Substring(name.Length + 1);
            }
            // Callers treat null and a blank value the same, as the flag being absent.
            return null;
        }

        private static bool WriteScanReport(string outPath)
        {
            var sb = new StringBuilder();
            try
            {
                // All counts are gathered in one pass first, so the summary line can come before
                // the per-item rows.
                var list = InstalledAppScanner.RunSta(() => InstalledAppScanner.ScanAll());
                int hi = 0, mi = 0, lo = 0, na = 0, sel = 0, can = 0;
                foreach (var it in list)
                {
                    switch (it.Risk)
                    {
                        case RiskLevel.High: hi++; break;
                        case RiskLevel.Mid: mi++; break;
                        case RiskLevel.Low: lo++; break;
                        // Every risk other than High, Mid or Low, including None, is counted as
                        // normal.
                        default: na++; break;
                    }
                    if (it.Selected) sel++;
                    if (it.CanUninstall) can++;
                }
                sb.Append("garrezo v1.1.0 —— 扫描报告\r\n");
                sb.Append("生成时间：").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append("\r\n");
                sb.Append("总条目：").Append(list.Count)
                  .Append("　高风险：").Append(hi).Append("　中风险：").Append(mi)
                  .Append("　低风险：").Append(lo).Append("　正常：").Append(na)
                  .Append("　可卸载：").Append(can).Append("　默认勾选：").Append(sel).Append("\r\n");
                sb.Append("".PadRight(100, '-')).Append("\r\n");
                sb.Append("勾选\t风险\t评分\t软件族\t软件名\t发行者\t来源\t卸载方式\r\n");
                sb.Append("".PadRight(100, '-')).Append("\r\n");
                foreach (var it in list)
                {
                    sb.Append(it.Selected ? "[x]" : "[ ]").Append('\t')
                      .Append(it.RiskText).Append('\t')
                      .Append(it.Score).Append('\t')
                      .Append(Clean(it.FamilyName)).Append('\t')
                      .Append(Clean(it.DisplayName)).Append('\t')
                      .Append(Clean(it.PublisherText)).Append('\t')
                      .Append(Clean(it.Source)).Append('\t')
                      .Append(Clean(it.UninstallPlan)).Append("\r\n");
                }
            }
            catch (Exception ex)
            {
                // Whatever was built before the failure stays in the buffer, so a partial report
                // followed by the error is still written.
                sb.Append("扫描失败：").Append(ex.ToString());
            }

            try
            {
                // For a bare file name, GetDirectoryName returns an empty string, so nothing is
                // created and the file lands in the current directory.
                string dir = Path.GetDirectoryName(outPath);
                if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                // The BOM marks the file as UTF-8 so editors decode the Chinese text correctly.
                File.WriteAllText(outPath, sb.ToString(), new UTF8Encoding(true));
                return true;
            }
            catch { return false; }
        }

        /// <summary>自测：普通扫描与深度扫描结束后分别截取主界面。</summary>
        private static void CaptureScreenshots(string outDir)
        {
            try
            {
                if (!Directory.Exists(outDir)) Directory.CreateDirectory(outDir);
                var win = new MainWindow();
                win.Show();
                // 扫描是异步的，轮询等到扫描结束（最多约 90 秒）
                WaitForScanIdle(win, timeoutSeconds: 90);

                SaveWindow(win, Path.Combine(outDir, "01_普通扫描.png"));

                // The deep scan starts only after the first capture is saved, and it gets a longer
                // timeout.
                win.RunDeepScanForCapture();
                WaitForScanIdle(win, timeoutSeconds: 120);
                SaveWindow(win, Path.Combine(outDir, "02_深度扫描.png"));

                win.Close();
            }
            catch (Exception ex)
            {
                // If outDir itself could not be created, this write fails as well and the error is
                // lost.
                try { File.WriteAllText(Path.Combine(outDir, "截图错误.txt"), ex.ToString()); } catch { }
            }
        }

        /// <summary>
        /// Each pass pumps the dispatcher at Background priority, which lets queued higher-priority
        /// UI work such as status updates run on this thread, and then sleeps 400 ms. A status
        /// containing either busy marker resets the counter. Four idle readings in a row, about 1.6
        /// s, end the wait. Hitting the deadline while still busy also falls through.
        /// </summary>
        private static void WaitForScanIdle(MainWindow win, int timeoutSeconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            int idleCount = 0;
            while (DateTime.UtcNow < deadline)
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
                System.Threading.Thread.Sleep(400);
                string st = win.StatusTextForCapture ?? "";
                if (st.IndexOf("扫描中", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    st.IndexOf("正在", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    idleCount = 0;
                }
                else
                {
                    idleCount++;
                    if (idleCount >= 4) break;
                }
            }
            // This fixed pause applies whether the loop ended on idle or on timeout. The
            // dispatcher is not pumped during it.
            System.Threading.Thread.Sleep(1200);
        }

        /// <summary>把窗口客户区渲染为 PNG（软件自检/截图，非真实桌面截屏）。</summary>
        private static void SaveWindow(Window win, string path)
        {
            try
            {
                // UpdateLayout is forced first so that ActualWidth and ActualHeight reflect the
                // current layout.
                win.UpdateLayout();
                int w = (int)Math.Ceiling(win.ActualWidth);
                int h = (int)Math.Ceiling(win.ActualHeight);
                // A window that has not been laid out has zero size, so no file is written and no
                // error is raised.
                if (w <= 0 || h <= 0) return;
                // At 96 DPI one pixel equals one device-independent unit, so the image has the
                // window's logical size. The size comes from the whole window, but only Content is
                // rendered, so the title bar and borders are not drawn.
                var bmp = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
                var visual = win.Content as Visual;
                if (visual == null) return;
                bmp.Render(visual);
                var enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bmp));
                using (var f = File.Create(path)) { enc.Save(f); }
            }
            catch { }
        }

        /// <summary>无界面写出深度扫描报告：已安装软件 + 无主组件 + 残留演练（只读，不删除）</summary>
        private static bool WriteDeepReport(string outPath)
        {
            var sb = new StringBuilder();
            try
            {
                sb.Append("garrezo v1.1.0 —— 深度扫描报告（只读）\r\n");
                sb.Append("生成时间：").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append("\r\n");
                sb.Append("".PadRight(90, '=')).Append("\r\n");

                // This list is used only for the count in section one and the candidates in
                // section three.
                var list = InstalledAppScanner.RunSta(() => InstalledAppScanner.ScanAll());
                sb.Append("【一】已安装软件扫描：共 ").Append(list.Count).Append(" 项\r\n");

                // 无主组件
                var raw = new System.Collections.Generic.List<AppItem>();
                raw.AddRange(StartupScanner.ScanStartupItems());
                raw.AddRange(StartupScanner.ScanBrowserExtensions());
                raw.AddRange(StartupScanner.ScanServices());
                int hi = 0, mi = 0, lo = 0;
                var hits = new System.Collections.Generic.List<AppItem>();
                foreach (var it in raw)
                {
                    // If Classify throws, the item keeps whatever Risk it already had. Items left
                    // at None are dropped, and any hit that is neither High nor Mid is counted as
                    // low.
                    try { VendorRules.Classify(it); } catch { }
                    if (it.Risk != RiskLevel.None)
                    {
                        if (it.Risk == RiskLevel.High) hi++;
                        else if (it.Risk == RiskLevel.Mid) mi++;
                        else lo++;
                        hits.Add(it);
                    }
                }
                sb.Append("\r\n【二】无主组件扫描（设置→应用 里看不到的）\r\n");
                sb.Append("· 开机启动项 / 浏览器扩展 / 系统服务 原始条目：").Append(raw.Count).Append("\r\n");
                sb.Append("· 命中特征库：高风险 ").Append(hi).Append("　中风险 ").Append(mi)
                  .Append("　低风险 ").Append(lo).Append("\r\n");
                sb.Append("".PadRight(90, '-')).Append("\r\n");
                sb.Append("风险\t评分\t软件族\t名称\t来源\t详情\r\n");
                sb.Append("".PadRight(90, '-')).Append("\r\n");
                foreach (var it in hits)
                {
                    sb.Append(it.RiskText).Append('\t').Append(it.Score).Append('\t')
                      .Append(Clean(it.FamilyName)).Append('\t')
                      .Append(Clean(it.DisplayName)).Append('\t')
                      .Append(Clean(it.Source)).Append('\t')
                      .Append(Clean(it.InstallLocation)).Append("\r\n");
                }

                // 残留扫描演练：取高风险项前 3 个，仅演练关键词 + 残留扫描结果，不删除
                sb.Append("\r\n【三】残留扫描演练（只读，不删除）\r\n");
                int demoCount = 0;
                foreach (var it in list)
                {
                    // Non-High items are skipped, so the first three High items in scan order are
                    // used, wherever they sit in the list.
                    if (it.Risk != RiskLevel.High) continue;
                    if (demoCount >= 3) break;
                    demoCount++;
                    string[] kws = VendorRules.GetCleanupKeywords(it);
                    string ust = null;
                    try
                    {
                        // The folder of the uninstaller executable becomes an extra place to
                        // search for residue. It stays null if splitting the command fails or
                        // throws.
                        string exe, args;
                        if (Uninstaller.SplitCommand(it.UninstallString, out exe, out args) && !string.IsNullOrWhiteSpace(exe))
                            ust = System.IO.Path.GetDirectoryName(exe);
                    }
                    catch { }
                    sb.Append("\n· ").Append(Clean(it.DisplayName)).Append("　关键词：").Append(string.Join(" / ", kws)).Append("\r\n");
                    // The results are only written into the report. Nothing in this method acts on
                    // them.
                    var rs = ResidueCleaner.Scan(kws, it.InstallLocation, ust);
                    if (rs.Count == 0)
                    {
                        sb.Append("    未发现残留\r\n");
                    }
                    else
                    {
                        foreach (var r in rs)
                            sb.Append("    [").Append(r.Category).Append("] ").Append(Clean(r.Name))
                              .Append("  →  ").Append(Clean(r.Detail)).Append("  (").Append(r.Action).Append(")\r\n");
                    }
                }

                sb.Append("\r\n");
                sb.Append("规则库族数量：").Append(VendorRules.Families.Count).Append("\r\n");
                int kwTotal = 0;
                // Adds up the pattern count of every family to give the keyword total.
                foreach (var f in VendorRules.Families) kwTotal += f.Patterns.Length;
                sb.Append("规则库关键字总数：").Append(kwTotal).Append("\r\n");
            }
            catch (Exception ex)
            {
                sb.Append("深度扫描失败：").Append(ex.ToString());
            }

            try
            {
                string dir = Path.GetDirectoryName(outPath);
                if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(outPath, sb.ToString(), new UTF8Encoding(true));
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Null or empty input becomes "". Each tab, CR and LF becomes a space, so "a\r\nb" becomes
        /// "a  b" with two spaces. This keeps one record per line and prevents extra columns.
        /// </summary>
        private static string Clean(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return s.Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// Marking the exception handled keeps the app running after the message. Only Message is
        /// shown, whereas the AppDomain handler shows the whole exception object.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try { MessageBox.Show("程序发生错误：\n" + e.Exception.Message, "garrezo", MessageBoxButton.OK, MessageBoxImage.Error); } catch { }
            e.Handled = true;
        }
    }
}
