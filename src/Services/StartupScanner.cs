/*
 * Builds lists of components from places the uninstall list does not cover: registry run values
 * and startup folders, Chrome and Edge extension folders, and service keys. Each scanner returns
 * its own list, and every item it makes has CanUninstall set and a Source string that
 * Uninstaller.RunOrphan branches on. Key and InstallLocation are chosen so that RunOrphan can tell
 * a startup-folder file (both hold the file path) from a registry run value. Most reads sit inside
 * empty catch blocks, so an unreadable key or manifest is skipped rather than reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;
using Ralsario.RogueCleaner.Models;

namespace Ralsario.RogueCleaner.Services
{
    /// <summary>
    /// 深度扫描：开机启动项、浏览器扩展、系统服务 —— 卸载列表里看不到的组件。
    /// </summary>
    public static class StartupScanner
    {
        /// <summary>
        /// Root of all service subkeys; it is also prefixed onto each service item's Key, which
        /// RunOrphan cuts back to the last segment to get the name for sc.exe.
        /// </summary>
        const string ServicesKey = @"HKLM\SYSTEM\CurrentControlSet\Services";

        public static List<AppItem> ScanStartupItems()
        {
            var list = new List<AppItem>();
            // Each run key is read twice: as given, and with "Once" appended, so a path ending in
            // "\Run" is also read as "\RunOnce"; N run keys give 2N paths.
            var keys = new List<string>(ResidueCleaner.RunKeys);
            foreach (var run in ResidueCleaner.RunKeys) keys.Add(run + "Once");
            foreach (var path in keys)
            {
                try
                {
                    using (var key = ResidueCleaner.OpenKey(path, false))
                    {
                        // A missing key is skipped; an exception from any key ends only that key's
                        // loop iteration.
                        if (key == null) continue;
                        foreach (var name in key.GetValueNames())
                        {
                            // The default value has an empty name and is not a startup entry.
                            if (string.IsNullOrWhiteSpace(name)) continue;
                            // Key holds the path plus the value name while InstallLocation holds
                            // the command, so the two differ and RunOrphan treats this as a run
                            // value.
                            list.Add(new AppItem
                            {
                                Key = path + "\\" + name,
                                DisplayName = name,
                                InstallLocation = Convert.ToString(key.GetValue(name)),
                                Source = "开机启动项",
                                RegistryKey = path,
                                CanUninstall = true
                            });
                        }
                    }
                }
                catch { }
            }

            // Per-user and all-users startup folders; GetFolderPath can return an empty string,
            // hence the check below.
            foreach (var dir in new[] { Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                                        Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) })
            {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) continue;
                foreach (var file in Directory.GetFiles(dir))
                {
                    // desktop.ini is folder metadata, not something that starts.
                    if (Path.GetFileName(file).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                    // Key and InstallLocation are the same file path, which is what makes
                    // RunOrphan delete it as a shortcut.
                    list.Add(new AppItem
                    {
                        Key = file,
                        DisplayName = Path.GetFileNameWithoutExtension(file),
                        InstallLocation = file,
                        Source = "开机启动项",
                        RegistryKey = dir,
                        CanUninstall = true
                    });
                }
            }
            return list;
        }

        /// <summary>Chrome / Edge 各配置目录下的扩展：Extensions\&lt;id&gt;\&lt;版本&gt;\manifest.json。</summary>
        public static List<AppItem> ScanBrowserExtensions()
        {
            var list = new List<AppItem>();
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            foreach (var userData in new[] { Path.Combine(local, "Google", "Chrome", "User Data"),
                                             Path.Combine(local, "Microsoft", "Edge", "User Data") })
            {
                if (!Directory.Exists(userData)) continue;
                // Every subfolder of User Data is tried as a profile; folders without an
                // Extensions folder are skipped.
                foreach (var profile in Directory.GetDirectories(userData))
                {
                    var extRoot = Path.Combine(profile, "Extensions");
                    if (!Directory.Exists(extRoot)) continue;
                    foreach (var extDir in Directory.GetDirectories(extRoot))
                    {
                        // Version folders are tried in listing order. The first whose manifest
                        // parses yields the item, and the break stops the rest, so each extension
                        // id gives at most one item. An id with no readable manifest is left out.
                        foreach (var verDir in Directory.GetDirectories(extDir))
                        {
                            try
                            {
                                var manifest = ReadJson(Path.Combine(verDir, "manifest.json"));
                                var name = Value(manifest, "name");
                                // Placeholder names are looked up in the locale files:
                                // "__MSG_appName__" has length 15, and Substring(6, 7) strips the
                                // 6-character prefix and the 2-character suffix, leaving
                                // "appName". If the lookup fails, the raw placeholder is kept.
                                if (name.StartsWith("__MSG_") && name.EndsWith("__"))
                                    name = LocalizedName(verDir, Value(manifest, "default_locale"), name.Substring(6, name.Length - 8)) ?? name;
                                list.Add(new AppItem
                                {
                                    Key = extDir,
                                    DisplayName = name,
                                    Version = Value(manifest, "version"),
                                    InstallLocation = extDir,
                                    Source = "浏览器扩展",
                                    CanUninstall = true
                                });
                                break;
                            }
                            catch { }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>从 _locales\&lt;default_locale&gt;\messages.json 取 __MSG_xxx__ 的文字。</summary>
        static string LocalizedName(string verDir, string locale, string message)
        {
            try
            {
                var entry = Member(ReadJson(Path.Combine(verDir, "_locales", locale, "messages.json")), message);
                // Returns null when the message name is absent. Any read or parse failure also
                // returns null. An empty default_locale simply drops that segment from the
                // combined path.
                return entry == null ? null : Value(entry, "message");
            }
            catch { return null; }
        }

        static XElement ReadJson(string path)
        {
            // Reads the whole file and maps the JSON onto an XElement tree whose child elements
            // are the object's members; the maximum quotas keep large files from being rejected.
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(File.ReadAllBytes(path), XmlDictionaryReaderQuotas.Max))
                return XElement.Load(reader);
        }

        /// <summary>JSON 成员按忽略大小写取（扩展的消息名不区分大小写）；特殊字符的键在 item 属性里。</summary>
        static XElement Member(XElement obj, string name)
        {
            // Searches direct children only, and the first match wins, so names that differ only
            // in case resolve to the earliest one.
            return obj.Elements().FirstOrDefault(e => string.Equals((string)e.Attribute("item") ?? e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
        }

        static string Value(XElement obj, string name)
        {
            var e = Member(obj, name);
            // A missing member gives an empty string rather than null, so callers can call
            // StartsWith directly. For an object or array, Value joins all of its descendant text.
            return e == null ? "" : e.Value;
        }

        public static List<AppItem> ScanServices()
        {
            var list = new List<AppItem>();
            // One try covers the whole loop, so an exception stops the scan but still returns the
            // services collected so far.
            try
            {
                using (var services = ResidueCleaner.OpenKey(ServicesKey, false))
                {
                    if (services == null) return list;
                    foreach (var name in services.GetSubKeyNames())
                    {
                        using (var svc = services.OpenSubKey(name, false))
                        {
                            // Services whose ImagePath is missing or not a string are skipped; the
                            // null check on svc happens here, before the later dereference.
                            var image = svc == null ? null : svc.GetValue("ImagePath") as string;
                            if (string.IsNullOrWhiteSpace(image)) continue;
                            var display = svc.GetValue("DisplayName") as string;
                            // A name starting with "@" is a resource reference rather than
                            // readable text, so the key name is shown instead.
                            if (string.IsNullOrWhiteSpace(display) || display.StartsWith("@")) display = name;
                            list.Add(new AppItem
                            {
                                Key = ServicesKey + "\\" + name,
                                DisplayName = display,
                                InstallLocation = Environment.ExpandEnvironmentVariables(image),
                                Source = "系统服务",
                                RegistryKey = ServicesKey + "\\" + name,
                                CanUninstall = true
                            });
                        }
                    }
                }
            }
            catch { }
            return list;
        }
    }
}
