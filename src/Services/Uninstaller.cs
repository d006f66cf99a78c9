/*
 * Turns an AppItem into a running uninstall and records the outcome. Run dispatches by kind:
 * orphans go to RunOrphan, store apps to a PowerShell Remove-AppxPackage pipeline, and the rest to
 * BuildPlan, which splits the registry command and rewrites MSI ones. Commands are launched
 * through Finish, which runs the process synchronously via Execute and tests the exit code with a
 * caller-supplied predicate. For registry-sourced items, Finish then rechecks the uninstall key to
 * catch uninstallers that exit before finishing. Each path writes item.Status, and UninstallResult
 * tells the caller whether the result was success, failure or manual follow-up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Ralsario.RogueCleaner.Models;

namespace Ralsario.RogueCleaner.Services
{
    /// <summary>
    /// 卸载方案：交互（向导）命令与静默命令。
    /// </summary>
    public class UninstallPlan
    {
        public string Exe { get; set; }
        public string Args { get; set; }
        public string SilentExe { get; set; }
        public string SilentArgs { get; set; }
        public bool IsMsi { get; set; }
        /// <summary>
        /// MSI plans always set this; other plans set it only when the interactive program file
        /// exists.
        /// </summary>
        public bool CanRun { get; set; }
        public bool Silent { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Both flags false means a plain failure.
    /// </summary>
    public class UninstallResult
    {
        public bool Success { get; set; }
        public bool NeedManual { get; set; }
    }

    /// <summary>
    /// 执行卸载：官方卸载程序 / MSI / 应用商店应用，以及深度扫描发现的无主组件。
    /// </summary>
    public static class Uninstaller
    {
        /// <summary>
        /// Matches a brace-wrapped 36-character GUID; the first occurrence in the arguments is
        /// used.
        /// </summary>
        static readonly Regex ProductCode = new Regex(@"\{[0-9A-Fa-f\-]{36}\}");
        /// <summary>
        /// The lazy group stops at the first ".exe" followed by whitespace or the end of the
        /// string.
        /// </summary>
        static readonly Regex UnquotedExe = new Regex(@"^(.*?\.exe)(\s|$)", RegexOptions.IgnoreCase);

        /// <summary>
        /// 拆分卸载命令：带引号的程序到右引号为止；不带引号且含空格的到 .exe 为止；否则到第一个空格为止。
        /// </summary>
        public static bool SplitCommand(string command, out string exe, out string args)
        {
            exe = null;
            args = "";
            if (string.IsNullOrWhiteSpace(command)) return false;
            string s = command.Trim();
            int end;
            if (s[0] == '"')
            {
                end = s.IndexOf('"', 1);
                if (end < 0) end = s.Length;
                exe = s.Substring(1, end - 1);
                args = end < s.Length ? s.Substring(end + 1).Trim() : "";
                return true;
            }
            Match m = UnquotedExe.Match(s);
            end = m.Success ? m.Groups[1].Length : s.IndexOf(' ');
            if (end < 0) end = s.Length;
            exe = s.Substring(0, end);
            args = s.Substring(end).Trim();
            return true;
        }

        public static UninstallPlan BuildPlan(AppItem item)
        {
            // The interactive command is preferred, with the quiet one as fallback; if both are
            // blank, SplitCommand fails and no plan is returned.
            string cmd = !string.IsNullOrWhiteSpace(item.UninstallString) ? item.UninstallString : item.QuietUninstallString;
            string exe, args;
            if (!SplitCommand(cmd, out exe, out args)) return null;
            UninstallPlan plan = new UninstallPlan { Exe = exe, Args = args };

            string file = Path.GetFileName(exe);
            // Only the file name is compared, so both a bare msiexec and a full path to it count
            // as MSI.
            if (file.Equals("msiexec.exe", StringComparison.OrdinalIgnoreCase) || file.Equals("msiexec", StringComparison.OrdinalIgnoreCase))
            {
                // MSI：统一改成 /x {产品码}，静默加 /qn
                plan.IsMsi = true;
                plan.CanRun = true;
                // Any product-code command, including an install-style one, is rewritten to /x.
                // Without a code, the original arguments stay and no silent variant is offered.
                Match code = ProductCode.Match(args);
                if (code.Success)
                {
                    plan.Exe = plan.SilentExe = "msiexec.exe";
                    plan.Args = "/x " + code.Value;
                    // /qn suppresses all UI and /norestart stops an automatic reboot; the
                    // reboot-required exit code 3010 is then accepted as success in Run.
                    plan.SilentArgs = plan.Args + " /qn /norestart";
                    plan.Silent = true;
                }
                plan.Description = plan.Silent ? "MSI 卸载（支持静默）" : "MSI 卸载（向导）";
                return plan;
            }

            string qexe, qargs;
            // The silent parts always come from QuietUninstallString, even when cmd itself fell
            // back to it.
            if (SplitCommand(item.QuietUninstallString, out qexe, out qargs))
            {
                plan.SilentExe = qexe;
                plan.SilentArgs = qargs;
                plan.Silent = true;
            }
            // Only the interactive program is checked for existence.
            plan.CanRun = File.Exists(exe);
            if (!plan.CanRun) plan.Description = "卸载程序不存在：" + exe;
            else plan.Description = plan.Silent ? "官方卸载程序（支持静默）" : "官方卸载程序（向导）";
            return plan;
        }

        public static UninstallResult Run(AppItem item, bool silent, Action<string> log)
        {
            // Tested first, so an orphan is never treated as a store app or given a plan.
            if (item.IsOrphan) return RunOrphan(item, log);

            if (item.IsUwp)
            {
                string ps = "-NoProfile -Command \"Get-AppxPackage | Where-Object PackageFamilyName -eq '"
                            + item.PackageFamilyName + "' | Remove-AppxPackage\"";
                // Store removals succeed on exit code 0 alone, with no registry recheck.
                return Finish(item, log, "powershell.exe", ps, code => code == 0, null);
            }

            // When CanUninstall is false, no plan is built and the prepared UninstallPlan text
            // goes into the manual status.
            UninstallPlan plan = item.CanUninstall ? BuildPlan(item) : null;
            if (plan == null)
            {
                item.Status = "需手动：" + item.UninstallPlan;
                log(item.DisplayName + "：" + item.Status);
                return new UninstallResult { NeedManual = true };
            }

            // A silent request falls back to the interactive command when the plan has no silent
            // one.
            bool useSilent = silent && plan.Silent;
            return Finish(item, log,
                useSilent ? plan.SilentExe : plan.Exe,
                useSilent ? plan.SilentArgs : plan.Args,
                code => code == 0 || (plan.IsMsi && code == 3010),
                item.FromRegistry ? item.Key : null);
        }

        /// <summary>
        /// 运行命令并判定结果；registryKey（"HKLM|64|路径"）不为空时，卸载项仍在即为需手动。
        /// </summary>
        static UninstallResult Finish(AppItem item, Action<string> log, string exe, string args,
                                      Func<int, bool> exitOk, string registryKey)
        {
            log(item.DisplayName + "：" + exe + " " + args);
            int code;
            // A launch failure, such as a missing program, becomes a failed result without
            // NeedManual.
            try { code = Execute(exe, args); }
            catch (Exception ex)
            {
                item.Status = "失败：" + ex.Message;
                log(item.DisplayName + "：" + item.Status);
                return new UninstallResult();
            }
            log(item.DisplayName + "：退出码 " + code);

            // The exit code is judged before the registry check, so a bad code reports failure
            // even if the entry is gone.
            if (!exitOk(code))
            {
                item.Status = "失败：退出码 " + code;
                return new UninstallResult();
            }
            // Catches uninstallers that hand off to another process and exit 0 at once, leaving
            // the uninstall entry behind.
            if (registryKey != null && UninstallEntryExists(registryKey))
            {
                item.Status = "需手动：卸载项仍在（向导未完成或已转交）";
                return new UninstallResult { NeedManual = true };
            }
            item.Status = "已卸载";
            return new UninstallResult { Success = true };
        }

        static int Execute(string exe, string args)
        {
            // Blocks without a timeout until the process exits, so an interactive wizard left open
            // holds the caller.
            using (Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        static bool UninstallEntryExists(string key)
        {
            // Expects three parts; any hive other than "HKLM" is read as the current user, and any
            // view other than "64" as the 32-bit view.
            string[] parts = key.Split('|');
            RegistryHive hive = parts[0] == "HKLM" ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
            RegistryView view = parts[1] == "64" ? RegistryView.Registry64 : RegistryView.Registry32;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey sub = baseKey.OpenSubKey(parts[2], false))
            {
                // Only the subkey's existence is tested; its values are not read.
                return sub != null;
            }
        }

        // ---------------------------------------------------------------
        //  无主组件：开机启动项 / 浏览器扩展 / 系统服务
        // ---------------------------------------------------------------

        static UninstallResult RunOrphan(AppItem item, Action<string> log)
        {
            log(item.DisplayName + "：" + item.OrphanCleanupHint);

            if (item.Source == "系统服务")
            {
                // The service name is the segment after the last backslash of the key path built
                // by ScanServices.
                string name = item.Key.Substring(item.Key.LastIndexOf('\\') + 1);
                // Stopping is best effort: its exit code and exceptions are ignored, and deletion
                // is attempted anyway.
                try { Execute("sc.exe", "stop \"" + name + "\""); } catch { }
                return Finish(item, log, "sc.exe", "delete \"" + name + "\"", code => code == 0, null);
            }

            ResidueItem target;
            // The target is chosen by source and key shape: an extension removes its folder, a
            // startup-folder file (Key equal to InstallLocation) is deleted as a shortcut, and
            // anything else is removed as a registry run value by name.
            if (item.Source == "浏览器扩展")
                target = new ResidueItem { Action = "删除目录", Detail = item.InstallLocation };
            else if (item.Key == item.InstallLocation)
                target = new ResidueItem { Action = "删除快捷方式", Detail = item.Key };
            else
                target = new ResidueItem { Action = "删除启动项", Detail = item.Key, Name = item.DisplayName };
            target.Confident = true;
            // Passed as a one-item list; the outcome is read back from target.Cleaned and
            // target.Result.
            ResidueCleaner.Clean(new List<ResidueItem> { target }, true, log);

            // Runs after the entry is removed and only for startup items; InstallLocation holds
            // the run command or the file path.
            if (item.Source == "开机启动项") KillProcessesOf(item.InstallLocation, log);
            item.Status = target.Cleaned ? "已" + target.Action : "失败：" + target.Result;
            return new UninstallResult { Success = target.Cleaned };
        }

        /// <summary>结束路径与启动命令中的程序一致的进程。</summary>
        static void KillProcessesOf(string command, Action<string> log)
        {
            string exe, args;
            // Unparsable or relative commands are skipped, so same-named processes elsewhere are
            // never matched by name alone.
            if (!SplitCommand(command, out exe, out args) || !Path.IsPathRooted(exe)) return;
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)))
            {
                try
                {
                    // The full path must match exactly. Reading MainModule can throw for processes
                    // this one cannot inspect, and the catch skips those.
                    if (!string.Equals(p.MainModule.FileName, exe, StringComparison.OrdinalIgnoreCase)) continue;
                    p.Kill();
                    log("结束进程：" + exe + "（" + p.Id + "）");
                }
                catch { }
                finally { p.Dispose(); }
            }
        }
    }
}
