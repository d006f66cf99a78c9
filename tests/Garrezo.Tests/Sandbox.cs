using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

// 各测试共用 Mono 的文件注册表，串行执行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralsario.RogueCleaner.Tests
{
    /// <summary>测试自建的目录、注册表项与脚本；Dispose 时只删除这些。</summary>
    internal sealed class Sandbox : IDisposable
    {
        public const string UninstallRoot = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// A unique 13-character prefix ("grz" plus 10 hex digits) lets scans pick out this
        /// sandbox's entries.
        /// </summary>
        public readonly string Id = "grz" + Guid.NewGuid().ToString("N").Substring(0, 10);
        public readonly string Temp;
        readonly List<string> _dirs = new List<string>();
        readonly List<KeyValuePair<RegistryKey, string>> _keys = new List<KeyValuePair<RegistryKey, string>>();
        readonly List<string> _runValues = new List<string>();

        public Sandbox()
        {
            // Temp is registered first, so the reverse-order cleanup deletes it last, after
            // anything created inside it.
            Temp = Dir(Path.Combine(Path.GetTempPath(), "garrezo-" + Guid.NewGuid().ToString("N")));
        }

        public string Dir(string path)
        {
            Directory.CreateDirectory(path);
            _dirs.Add(path);
            return path;
        }

        /// <summary>可执行的 sh 脚本，充当厂商卸载程序。</summary>
        public string Script(string name, string body)
        {
            string path = Path.Combine(Temp, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // Waiting for chmod makes sure the script is executable before a test runs it.
            using (var p = Process.Start("chmod", "+x \"" + path + "\"")) p.WaitForExit();
            return path;
        }

        public RegistryKey Key(RegistryKey hive, string path)
        {
            // The key is recorded before it is created, so Dispose removes it even if the caller
            // sets no values.
            _keys.Add(new KeyValuePair<RegistryKey, string>(hive, path));
            return hive.CreateSubKey(path);
        }

        /// <summary>HKCU 下的卸载项 &lt;Id&gt;&lt;suffix&gt;。</summary>
        public void Entry(string suffix, params string[] nameValues)
        {
            // nameValues are name/value pairs; an odd count throws at the last index.
            using (var key = Key(Registry.CurrentUser, UninstallRoot + "\\" + Id + suffix))
                for (int i = 0; i < nameValues.Length; i += 2) key.SetValue(nameValues[i], nameValues[i + 1]);
        }

        /// <summary>Mono 把 HKCU 的卸载项存为 $HOME/.mono/registry 下的全小写目录：脚本删它即删卸载项。</summary>
        public string EntryDir(string suffix)
        {
            // This returns a quoted shell path for a script's rm -rf and relies on Mono's
            // lowercase file layout.
            return "\"$HOME/.mono/registry/CurrentUser/" + (UninstallRoot + "\\" + Id + suffix).ToLowerInvariant().Replace('\\', '/') + "\"";
        }

        public void RunValue(string name, string command)
        {
            _runValues.Add(name);
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey)) key.SetValue(name, command);
        }

        public static bool RunValueExists(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey)) return key != null && key.GetValue(name) != null;
        }

        public void Dispose()
        {
            // Passing false tolerates keys that a test has already deleted.
            foreach (var k in _keys) k.Key.DeleteSubKeyTree(k.Value, false);
            // Only the recorded values are removed; the Run key itself stays.
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                foreach (var name in _runValues) if (run != null) run.DeleteValue(name, false);
            // Reverse order deletes nested folders before their parents, and the existence check
            // skips folders a test already removed.
            for (int i = _dirs.Count - 1; i >= 0; i--)
                if (Directory.Exists(_dirs[i])) Directory.Delete(_dirs[i], true);
        }
    }
}
