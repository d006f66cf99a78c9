/*
 * Builds the list of installed programs from two sources and returns it sorted and pre-marked for
 * removal. The first source is the registry uninstall keys, read from both hives and both registry
 * views. The second is the Start menu apps folder, read through the late-bound Shell COM object.
 * ScanAll fills the list and a key dictionary from the registry first, then merges folder items by
 * normalized display name and adds only those that match no registry entry. Every item is then
 * classified, given an uninstall plan, and sorted. Errors are swallowed at almost every level, so
 * a bad entry or unavailable source just yields fewer items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Ralsario.RogueCleaner.Models;

namespace Ralsario.RogueCleaner.Services
{
    /// <summary>
    /// 读取「已安装程序」：注册表卸载项与开始菜单中的应用。
    /// </summary>
    public static class InstalledAppScanner
    {
        /// <summary>
        /// 在 STA 线程上执行函数并同步取回结果或异常。
        /// </summary>
        public static T RunSta<T>(Func<T> func)
        {
            // The lambda captures result and error and writes them on the worker thread; Join
            // below guarantees those writes are visible before they are read.
            T result = default(T);
            Exception error = null;
            Thread t = new Thread(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = e; }
            });
            // The apartment state can only be set before Start; the worker runs func inside a
            // single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive on exit, but this caller
            // still blocks on Join until func returns.
            t.IsBackground = true;
            t.Start();
            t.Join();
            // An exception thrown by func is rethrown on the calling thread, so callers handle it
            // as if the call were synchronous.
            if (error != null) throw error;
            return result;
        }

        // ---------------------------------------------------------------
        //  入口
        // ---------------------------------------------------------------

        public static List<AppItem> ScanAll()
        {
            // byKey indexes items by AppItem.Key case-insensitively and is shared by the registry
            // scan and the merge, so no Key enters the list twice.
            var list = new List<AppItem>();
            var byKey = new Dictionary<string, AppItem>(StringComparer.OrdinalIgnoreCase);

            ScanRegistry(list, byKey);

            List<AppItem> folderItems;
            // If the whole apps-folder scan fails, an empty list is used so the registry results
            // are still returned.
            try { folderItems = ScanAppsFolder(); } catch { folderItems = new List<AppItem>(); }
            MergeAppsFolder(list, byKey, folderItems);

            // 先判定风险，再编排卸载计划
            foreach (AppItem it in list)
            {
                // Classification must finish before the plan loop because Selected reads Risk; an
                // item whose classification throws gets RiskLevel.None and so is never
                // preselected.
                try { VendorRules.Classify(it); }
                catch { it.Risk = RiskLevel.None; it.ReasonText = "判定失败"; }
            }
            foreach (AppItem it in list)
            {
                BuildUninstallPlan(it);
                // For example, an item with High risk, a runnable plan and no system-component
                // flag starts selected; a None-risk item or one with CanUninstall false never
                // does.
                it.Selected = (it.Risk == RiskLevel.High || it.Risk == RiskLevel.Mid)
                              && it.CanUninstall && !it.IsSystemComponent;
            }

            // Sorts by Risk descending (by enum integer value), then by Score descending, then by
            // DisplayName ascending in the current culture.
            list.Sort((a, b) =>
            {
                int c = ((int)b.Risk).CompareTo((int)a.Risk);
                if (c != 0) return c;
                c = b.Score.CompareTo(a.Score);
                if (c != 0) return c;
                return string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCulture);
            });
            return list;
        }

        // ---------------------------------------------------------------
        //  注册表扫描
        // ---------------------------------------------------------------

        static readonly string[] UninstallRoots =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
        };

        // 这些根视图分别指向真实/WOW6432 镜像，枚举时必须完整 —— 否则
        // 32 位程序会被整体漏掉。

        static void ScanRegistry(List<AppItem> list, Dictionary<string, AppItem> byKey)
        {
            // 第二道去重：同一个应用若在 64 位视图和 WOW6432 视图下各有一份且
            // 规范化键不同（大小写 / 后缀差），仍会双计 —— 用「显示名 + 卸载命令」兜底。
            HashSet<string> secSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // This gives four hive/view combinations, visited as HKLM 64, HKLM 32, HKCU 64, HKCU
            // 32; an entry seen first in this order wins deduplication.
            RegistryHive[] hives = { RegistryHive.LocalMachine, RegistryHive.CurrentUser };
            RegistryView[] views = { RegistryView.Registry64, RegistryView.Registry32 };
            foreach (RegistryHive hive in hives)
                foreach (RegistryView view in views)
                {
                    RegistryKey baseKey;
                    // A failure to open one base key skips only that combination.
                    try { baseKey = RegistryKey.OpenBaseKey(hive, view); }
                    catch { continue; }   // 某些环境下 WOW6432 视图不可用，静默跳过

                    foreach (string root in UninstallRoots)
                    {
                        try
                        {
                            using (RegistryKey rk = baseKey.OpenSubKey(root, false))
                            {
                                // A missing uninstall root in this hive/view skips just that root.
                                if (rk == null) continue;
                                string[] subNames = rk.GetSubKeyNames();
                                foreach (string subName in subNames)
                                {
                                    try
                                    {
                                        using (RegistryKey sub = rk.OpenSubKey(subName, false))
                                        {
                                            // Subkeys that fail to open or read are dropped by the
                                            // empty catch without stopping the enumeration.
                                            AppItem it = ReadUninstallEntry(sub, hive, view, root, subName);
                                            if (it == null) continue;
                                            // Key embeds hive and view, so the same subkey seen
                                            // through the other view has a different Key; the
                                            // name-plus-command fallback below catches that case.
                                            if (byKey.ContainsKey(it.Key)) continue;

                                            string fallback = Normalize(it.DisplayName) + "|" + Normalize(it.UninstallString);
                                            if (!secSeen.Add(fallback)) continue;

                                            // The first occurrence is kept and later duplicates
                                            // are skipped.
                                            byKey[it.Key] = it;
                                            list.Add(it);
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        catch { }
                    }
                    // The base key is disposed after all roots for this combination have been
                    // read.
                    try { baseKey.Dispose(); } catch { }
                }
        }

        static AppItem ReadUninstallEntry(RegistryKey sub, RegistryHive hive, RegistryView view,
                                          string root, string subName)
        {
            // A null subkey means it could not be opened, for example when it was removed after
            // the names were enumerated.
            if (sub == null) return null;

            string name = Str(sub, "DisplayName");
            if (string.IsNullOrWhiteSpace(name)) return null;
            // Entries flagged SystemComponent = 1 are excluded from the list.
            if (GetDword(sub, "SystemComponent") == 1) return null;
            // KB 补丁（如 KB5003173、KB5034123）
            if (name.StartsWith("KB", StringComparison.OrdinalIgnoreCase) && name.Length > 2 && char.IsDigit(name[2])) return null;
            // 安装器的子组件/运行时条目
            if (Str(sub, "ParentKeyName") != null) return null;
            // Any non-blank ReleaseType value excludes the entry; Str turns blank values into
            // null.
            if (Str(sub, "ReleaseType") != null) return null;

            // EstimatedSize is a size in kilobytes stored as a DWORD or QWORD; any other type
            // leaves it at 0.
            long size = 0;
            object es = sub.GetValue("EstimatedSize");
            if (es is int) size = (int)es;
            else if (es is long) size = (long)es;

            // Only LocalMachine and CurrentUser are passed in, so every other value is labelled
            // HKCU.
            string hiveName = hive == RegistryHive.LocalMachine ? "HKLM" : "HKCU";
            string viewName = view == RegistryView.Registry64 ? "64" : "32";

            AppItem it = new AppItem();
            // For example "HKLM|32|SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Foo"; Key
            // includes the view, unlike RegistryKey below.
            it.Key = hiveName + "|" + viewName + "|" + root + "\\" + subName;
            it.DisplayName = name.Trim();
            it.Publisher = Str(sub, "Publisher");
            it.Version = Str(sub, "DisplayVersion");
            it.InstallLocation = Str(sub, "InstallLocation");
            it.UninstallString = Str(sub, "UninstallString");
            it.QuietUninstallString = Str(sub, "QuietUninstallString");
            // Converts kilobytes to bytes, e.g. 2048 becomes 2,097,152.
            it.EstimatedSizeBytes = size * 1024L;
            it.InstallDate = Str(sub, "InstallDate");
            // This path has no view component, so 64- and 32-bit entries with the same subkey name
            // get the same RegistryKey text.
            it.RegistryKey = hiveName + "\\" + root + "\\" + subName;
            it.FromRegistry = true;
            it.Source = "注册表";
            return it;
        }

        /// <summary>
        /// Returns trimmed text, or null for missing, blank or unreadable values; non-string values
        /// are converted with ToString.
        /// </summary>
        static string Str(RegistryKey key, string name)
        {
            try
            {
                object v = key.GetValue(name);
                if (v == null) return null;
                string s = v as string;
                if (s != null) return s.Trim().Length == 0 ? null : s.Trim();
                return v.ToString();
            }
            catch { return null; }
        }

        /// <summary>
        /// A DWORD is returned as is and a numeric string is parsed; anything missing, unparsable
        /// or unreadable gives 0.
        /// </summary>
        static int GetDword(RegistryKey key, string name)
        {
            try
            {
                object v = key.GetValue(name);
                if (v is int) return (int)v;
                int n;
                if (v != null && Int32.TryParse(v.ToString(), out n)) return n;
            }
            catch { }
            return 0;
        }

        // ---------------------------------------------------------------
        //  开始菜单中的应用（含商店应用与免安装应用）
        // ---------------------------------------------------------------

        static readonly string[] StartMenuNoise = new string[] {
            "卸载", "uninstall", "帮助", "help", "readme", "说明", "使用说明",
            "官方网站", "website", "官网", "检查更新", "update", "修复工具",
            "用户手册", "user manual", "产品手册", "文档", "documentation",
            "许可", "设置", "settings", "诊断", "diagnostic", "手册",
            "新功能", "更新日志", "changelog", "release note", "版本说明",
            "网站", "www.", ".com", ".cn", ".net", "在线帮助", "support",
            "反馈" };

        /// <summary>
        /// A name starting with one of these words (ordinal, case-sensitive) is treated as a
        /// launcher shortcut, not an application.
        /// </summary>
        static readonly string[] LauncherPrefixes = new string[] {
            "启动", "打开", "运行", "进入", "开始" };

        /// <summary>
        /// Windows 自带应用与硬件厂商自带工具：不应算作「卸载流氓软件」的目标。
        /// 这里用静态集合而非字符串启发式，避免误判第三方工具。
        /// </summary>
        static readonly HashSet<string> WindowsBuiltinApps = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            // 中文名
            "计算器", "照片", "画图", "邮件", "日历", "天气", "时钟", "便笺", "录音机",
            "相机", "地图", "音乐", "电影和电视", "电影 & 电视", "你的手机", "手机连接",
            "获取帮助", "提示", "反馈中心", "Microsoft Store", "Microsoft 商店",
            "媒体播放器", "Windows Media Player", "截图和草图", "截图工具",
            "Windows 终端", "记事本", "写字板", "远程桌面连接", "快速助手", "Xbox",
            "Copilot", "Microsoft To Do", "Windows 备份", "Windows 安全中心", "安全中心",
            "Windows 传真和扫描", "传真和扫描", "XPS 查看器", "Windows 传真",
            "旁白", "放大镜", "讲述人", "语音访问", "入门",
            // 英文名（开始菜单快捷方式常见原文）
            "Tip", "Get Help", "Paint", "Photos", "Calculator", "Notepad",
            "Snipping Tool", "Clock", "Camera", "Maps", "Mail", "Calendar",
            "Weather", "Voice Recorder", "Sticky Notes", "Media Player",
            "Terminal", "Quick Assist", "Remote Desktop Connection", "Windows Security",
            "Mixed Reality Portal", "3D 查看器", "Print 3D", "Windows 地图",
            "Skype", "OneNote", "Solitaire Collection", "纸牌", "Groove 音乐", "电影和电视",
            "Microsoft 家庭", "Office", "Access",
            // 驱动/系统工具菜单（非卸载目标）
            "命令提示符", "命令提示符 (x86)", "屏幕键盘", "控制台",
            "Windows PowerShell", "Windows 工具", "Windows 管理工具",
            "Windows 附件", "系统配置", "事件查看器", "设备管理器",
            "磁盘管理", "任务管理器", "服务", "注册表编辑器", "资源监视器",
            "步骤记录器", "字符映射表", "磁盘清理",
            "Math Input Panel", "数学输入面板", "放大镜", "讲述人", "辅助功能",
            "远程协助", "Windows 轻松传送", "碎片整理", "系统信息", "性能监视器",
            // 硬件厂商自带工具
            "NVIDIA Control Panel", "NVIDIA 控制面板", "Lenovo Hotkeys", "Lenovo Vantage",
            "Intel 显卡控制中心", "Intel Graphics Command Center", "Realtek Audio Console",
            "MyASUS", "Dell SupportAssist", "HP Support Assistant", "AMD Software"
        };

        /// <summary>
        /// Returns true for blank names, names with a launcher prefix, or names containing any
        /// noise substring case-insensitively; e.g. "FooHelper" is dropped because it contains
        /// "help".
        /// </summary>
        static bool IsNoiseName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return true;
            string lower = name.ToLowerInvariant();
            foreach (string pre in LauncherPrefixes)
                if (name.StartsWith(pre, StringComparison.Ordinal)) return true;
            foreach (string noise in StartMenuNoise)
                if (lower.IndexOf(noise, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Requires a backslash, so bare names and parsing names yield null; e.g. C:\Foo\foo.exe
        /// gives C:\Foo, and invalid path characters also give null.
        /// </summary>
        static string SafeDirOf(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || path.IndexOf('\\') < 0) return null;
                return Path.GetDirectoryName(path);
            }
            catch { return null; }
        }

        /// <summary>
        /// Enumerates shell:AppsFolder via late-bound COM calls. Entries that are noise, built-in
        /// or published under a "Microsoft." package or AUMID are skipped, and each survivor
        /// becomes an AppItem. It does not switch threads itself, and it is called directly from
        /// ScanAll.
        /// </summary>
        static List<AppItem> ScanAppsFolder()
        {
            List<AppItem> list = new List<AppItem>();
            object shell = null;
            try
            {
                // A null type means the ProgID is not registered, and an empty list is returned.
                Type t = Type.GetTypeFromProgID("Shell.Application");
                if (t == null) return list;
                shell = Activator.CreateInstance(t);
                dynamic shellObj = shell;
                object folder = shellObj.NameSpace("shell:AppsFolder");
                if (folder == null) return list;
                object items = ((dynamic)folder).Items();
                if (items == null) return list;

                int count = 0;
                // A Count that cannot be read is treated as zero, which ends the scan with an
                // empty list.
                try { count = (int)((dynamic)items).Count; } catch { count = 0; }
                if (count <= 0) return list;

                // Each element is read in its own try, so a failing element is skipped without
                // stopping the loop.
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        dynamic el = null;
                        try { el = ((dynamic)items).Item(i); } catch { }
                        if (el == null) continue;

                        string name = null;
                        string path = null;
                        // Name and Path are read separately, so an element without a readable path
                        // is still kept as long as it has a name.
                        try { name = (string)el.Name; } catch { }
                        try { path = (string)el.Path; } catch { }
                        if (string.IsNullOrWhiteSpace(name)) continue;
                        name = name.Trim();
                        if (IsNoiseName(name)) continue;
                        if (WindowsBuiltinApps.Contains(name)) continue;

                        // 应用的 AUMID
                        string aumid = null;
                        try { aumid = el.ExtendedProperty("System.AppUserModel.ID") as string; } catch { }
                        // 商店应用包名
                        string pfn = null;
                        try { pfn = el.ExtendedProperty("System.AppUserModel.PackageFullName") as string; } catch { }
                        // Packages or AUMIDs starting with "Microsoft." are skipped as first-party
                        // apps, even if their display name is not in WindowsBuiltinApps.
                        if (!string.IsNullOrWhiteSpace(pfn) && pfn.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase)) continue;
                        if (!string.IsNullOrWhiteSpace(aumid) && aumid.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase)) continue;

                        // A path with a slash or backslash counts as a file-system location;
                        // otherwise the element is treated as a store app only when its AUMID has
                        // a '!' after the first character.
                        bool hasRealPath = !string.IsNullOrWhiteSpace(path) && (path.IndexOf('\\') >= 0 || path.IndexOf('/') >= 0);
                        bool isUwp = !hasRealPath && !string.IsNullOrWhiteSpace(aumid) && aumid.IndexOf('!') > 0;

                        AppItem it = new AppItem();
                        // Items with the same display name share this Key, so MergeAppsFolder adds
                        // only the first of them.
                        it.Key = "FOLDER|" + name;
                        it.DisplayName = name;
                        it.FromAppsFolder = true;
                        it.Source = "开始菜单";
                        // Desktop shortcuts without an AUMID keep their file path here instead.
                        it.Aumid = (!string.IsNullOrWhiteSpace(aumid)) ? aumid : path;
                        it.IsUwp = isUwp;
                        // 从快捷方式路径推断安装目录，供核对卸载器是否在安装目录内
                        it.InstallLocation = hasRealPath ? SafeDirOf(path) : null;
                        if (isUwp)
                        {
                            string a = it.Aumid;
                            int bang = a == null ? -1 : a.IndexOf('!');
                            // For example, the AUMID "Vendor.App_abc123!Main" gives the package
                            // family name "Vendor.App_abc123".
                            it.PackageFamilyName = bang > 0 ? a.Substring(0, bang) : null;
                        }
                        list.Add(it);
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                // Only the top-level Shell object is released here; release errors are ignored.
                try { if (shell != null && Marshal.IsComObject(shell)) Marshal.ReleaseComObject(shell); } catch { }
            }
            return list;
        }

        /// <summary>
        /// Matches each folder item to a registry item first by exact normalized name, then by a
        /// loose prefix match. Matched registry items are marked as also in the Start menu and the
        /// folder item is dropped. Unmatched folder items are added, after a check of their
        /// directory for a known uninstaller.
        /// </summary>
        static void MergeAppsFolder(List<AppItem> list, Dictionary<string, AppItem> byKey, List<AppItem> folderItems)
        {
            if (folderItems.Count == 0) return;

            Dictionary<string, AppItem> map = new Dictionary<string, AppItem>(StringComparer.OrdinalIgnoreCase);
            foreach (AppItem it in list)
            {
                string key = Normalize(it.DisplayName);
                if (key.Length == 0) continue;
                // When two registry items normalize to the same name, the first one in the list is
                // used for matching.
                if (!map.ContainsKey(key)) map[key] = it;
            }

            foreach (AppItem folder in folderItems)
            {
                string norm = Normalize(folder.DisplayName);
                AppItem hit;
                if (norm.Length > 0 && map.TryGetValue(norm, out hit))
                {
                    hit.FromAppsFolder = true;
                    hit.Source = "注册表 + 开始菜单";
                }
                else
                {
                    // 宽松匹配：规范化名互为前缀且各自够长（防止短名互相包含误匹配）
                    string loose = NormalizeLoose(folder.DisplayName);
                    AppItem looseHit = null;
                    // Both sides must be at least 3 characters, and either one must be a prefix of
                    // the other. The map keys use strict Normalize, so "Foo Editor (x64)" gives
                    // "fooeditor", which matches "fooeditor2023" from "Foo Editor 2023". The first
                    // match found while enumerating the dictionary is used.
                    if (loose.Length >= 3)
                    {
                        foreach (KeyValuePair<string, AppItem> e in map)
                        {
                            if (e.Key.Length >= 3 &&
                                (e.Key.StartsWith(loose, StringComparison.OrdinalIgnoreCase) || loose.StartsWith(e.Key, StringComparison.OrdinalIgnoreCase)))
                            {
                                looseHit = e.Value;
                                break;
                            }
                        }
                    }
                    if (looseHit != null)
                    {
                        looseHit.FromAppsFolder = true;
                        looseHit.Source = "注册表 + 开始菜单";
                    }
                    else
                    {
                        // 开始菜单中没有注册表卸载项的应用：尝试在其安装目录定位厂商卸载器。
                        if (!folder.IsUwp && !string.IsNullOrWhiteSpace(folder.InstallLocation))
                        {
                            // Only non-store items with a known directory are probed; a found file
                            // is wrapped in quotes so paths with spaces stay one token.
                            string fileInDir = FindUninstallerInDir(folder.InstallLocation);
                            if (fileInDir != null)
                            {
                                folder.UninstallString = "\"" + fileInDir + "\"";
                                folder.Source = "开始菜单（目录发现）";
                            }
                        }

                        // Folder items whose Key is already present, such as a second item with
                        // the same name, are not added again.
                        if (!byKey.ContainsKey(folder.Key))
                        {
                            byKey[folder.Key] = folder;
                            list.Add(folder);
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------
        //  在已知的安装目录中查找官方卸载器（低可信度兜底）
        // ---------------------------------------------------------------

        static readonly string[] UninstallerFileNames = new string[] {
            "uninst.exe", "uninstall.exe", "unins000.exe", "unins001.exe",
            "uninst000.exe", "Uninstall.exe", "卸载.exe", "Uninst.exe"
        };

        /// <summary>
        /// 仅当给出的安装目录确实存在时才返回；这里只查文件存在性，不执行任何程序，
        /// 目的是为只出现在开始菜单中的工具也能给出真卸载器。
        /// </summary>
        static string FindUninstallerInDir(string dir)
        {
            // Checks the names in array order and returns the first full path that exists; a
            // missing directory or any I/O exception gives null.
            try
            {
                if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir)) return null;
                foreach (string fn in UninstallerFileNames)
                {
                    string path = Path.Combine(dir, fn);
                    if (File.Exists(path)) return path;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Keeps only letters and digits, lowercased with the invariant culture; e.g. "Foo-Bar 2.0"
        /// becomes "foobar20", and blank input becomes "".
        /// </summary>
        static string Normalize(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (char.IsLetterOrDigit(c)) sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gives other classes the same normalization used for matching here.
        /// </summary>
        public static string NormalizePublic(string s) { return Normalize(s); }

        /// <summary>
        /// 「宽松」规范化：在 Normalize 基础上再去掉括号内容、版本号样式与常见后缀/架构词。
        /// 用于开始菜单条目与注册表条目的宽松匹配，以最大化找回卸载命令。
        /// </summary>
        static string NormalizeLoose(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "";
            // Removes bracketed text in ASCII or full-width brackets, matching non-greedily, so
            // mixed pairs such as "(...)" are also removed.
            string x = System.Text.RegularExpressions.Regex.Replace(s, @"[\(（\[【].*?[\)）\]】]", "");
            // Removes dotted version numbers such as 3.2.1; a lone number without a dot stays.
            x = System.Text.RegularExpressions.Regex.Replace(x, @"\b\d+(\.\d+)+\b", "");
            // These tokens are removed anywhere in the text, case-insensitively; e.g. "Foo Player
            // (x64) 3.2.1 v5" ends as "fooplayer".
            x = System.Text.RegularExpressions.Regex.Replace(x, @"(x64|x86|64位|32位|版|版本|v\d+)", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return Normalize(x);
        }

        // ---------------------------------------------------------------
        //  卸载方案
        // ---------------------------------------------------------------

        static void BuildUninstallPlan(AppItem item)
        {
            // Store apps are marked uninstallable and silent without looking at any uninstall
            // string.
            if (item.IsUwp)
            {
                item.CanUninstall = true;
                item.SilentAvailable = true;
                item.UninstallPlan = "应用商店应用：按应用包移除";
                return;
            }

            // The quiet uninstall string is preferred; the plain one is used only when the quiet
            // one is blank.
            string cmd = !string.IsNullOrWhiteSpace(item.QuietUninstallString)
                         ? item.QuietUninstallString : item.UninstallString;
            if (string.IsNullOrWhiteSpace(cmd))
            {
                item.CanUninstall = false;
                item.SilentAvailable = false;
                item.UninstallPlan = "未登记卸载程序，需手动处理";
                return;
            }

            // BuildPlan receives the whole item, not cmd; a null plan leaves the item non-runnable
            // and non-silent.
            UninstallPlan plan = Uninstaller.BuildPlan(item);
            item.CanUninstall = plan != null && plan.CanRun;
            item.SilentAvailable = plan != null && plan.Silent;
            item.UninstallPlan = plan == null ? "无法解析卸载命令" : plan.Description;
        }

        public static string FormatSize(long bytes)
        {
            // Non-positive sizes give an empty string. Otherwise, 5,242,880 bytes gives 5120 KB,
            // then 5.0 MB, shown as "5.0 MB". The invariant culture keeps the decimal point as
            // '.'.
            if (bytes <= 0) return "";
            double kb = bytes / 1024.0;
            if (kb < 1024) return kb.ToString("0", CultureInfo.InvariantCulture) + " KB";
            double mb = kb / 1024.0;
            if (mb < 1024) return mb.ToString("0.0", CultureInfo.InvariantCulture) + " MB";
            return (mb / 1024.0).ToString("0.00", CultureInfo.InvariantCulture) + " GB";
        }
    }
}
