using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Ralsario.RogueCleaner.Services;
using Xunit;

namespace Ralsario.RogueCleaner.Tests
{
    public class StartupScannerTests
    {
        [Fact]
        public void StartupItem_IsFoundAndRemovedAsOrphan()
        {
            using (var box = new Sandbox())
            {
                // A quoted path plus an argument; the raw command must be kept as InstallLocation.
                box.RunValue(box.Id + "Tray", "\"C:\\Tools\\tray.exe\" -silent");

                var item = StartupScanner.ScanStartupItems().Single(x => x.DisplayName == box.Id + "Tray");

                Assert.Equal("\"C:\\Tools\\tray.exe\" -silent", item.InstallLocation);
                Assert.Equal("开机启动项", item.Source);
                Assert.Equal(@"HKCU\Software\Microsoft\Windows\CurrentVersion\Run", item.RegistryKey);
                Assert.True(item.CanUninstall);

                // The test sets the orphan flag and hint itself; with them set, Run must delete
                // the Run value.
                item.IsOrphan = true;
                item.OrphanCleanupHint = "开机自启项：删除登记并结束进程";
                var result = Uninstaller.Run(item, true, s => { });

                Assert.True(result.Success);
                Assert.False(Sandbox.RunValueExists(box.Id + "Tray"));
            }
        }

        [Fact]
        public void Services_TakeKeyNameForIndirectNamesAndExpandImagePath()
        {
            using (var box = new Sandbox())
            {
                const string services = @"SYSTEM\CurrentControlSet\Services\";
                Environment.SetEnvironmentVariable("GRZ_TEST_DIR", box.Temp);
                using (var key = box.Key(Registry.LocalMachine, services + box.Id + "sys"))
                {
                    key.SetValue("ImagePath", @"C:\Windows\System32\svchost.exe -k netsvcs");
                    // An indirect resource name starting with @ must be replaced by the key name.
                    key.SetValue("DisplayName", @"@%SystemRoot%\system32\svc.dll,-100");
                }
                using (var key = box.Key(Registry.LocalMachine, services + box.Id + "own"))
                {
                    key.SetValue("ImagePath", "%GRZ_TEST_DIR%\\updater.exe");
                    key.SetValue("DisplayName", "Update Service " + box.Id);
                }
                // A service key without ImagePath must be skipped, which leaves two services.
                box.Key(Registry.LocalMachine, services + box.Id + "noimage").Dispose();

                var ours = StartupScanner.ScanServices().Where(x => x.Key.Contains(box.Id)).ToList();

                Assert.Equal(2, ours.Count);
                var sys = ours.Single(x => x.DisplayName == box.Id + "sys");
                var own = ours.Single(x => x.DisplayName == "Update Service " + box.Id);
                Assert.Equal(box.Temp + "\\updater.exe", own.InstallLocation);
                Assert.Equal("系统服务", own.Source);
                // With the System32 svchost ImagePath, classification must mark this service as a
                // system component.
                VendorRules.Classify(sys);
                Assert.True(sys.IsSystemComponent);
            }
        }

        [Fact]
        public void BrowserExtension_ResolvesLocalizedNameAndIsRemovedAsOrphan()
        {
            using (var box = new Sandbox())
            {
                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string ext = box.Dir(Path.Combine(local, "Google", "Chrome", "User Data", "Default", "Extensions", box.Id));
                string version = Path.Combine(ext, "1.0_0");
                Directory.CreateDirectory(Path.Combine(version, "_locales", "en"));
                File.WriteAllText(Path.Combine(version, "manifest.json"),
                    "{ \"name\": \"__MSG_appName__\", \"version\": \"1.0\", \"default_locale\": \"en\", \"icons\": { \"name\": \"x\" } }");
                File.WriteAllText(Path.Combine(version, "_locales", "en", "messages.json"),
                    "{ \"appname\": { \"message\": \"Coupon Helper " + box.Id + "\" } }");

                // Items are matched by the extension folder, not by the versioned subfolder.
                var item = StartupScanner.ScanBrowserExtensions().Single(x => x.InstallLocation == ext);

                Assert.Equal("Coupon Helper " + box.Id, item.DisplayName);
                Assert.Equal("1.0", item.Version);
                Assert.Equal("浏览器扩展", item.Source);

                item.IsOrphan = true;
                var result = Uninstaller.Run(item, true, s => { });

                Assert.True(result.Success);
                // Removal must delete the whole extension folder, including its version
                // subfolders.
                Assert.False(Directory.Exists(ext));
            }
        }
    }
}
