using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Ralsario.RogueCleaner.Services;
using Xunit;

namespace Ralsario.RogueCleaner.Tests
{
    public class ResidueCleanerTests
    {
        [Fact]
        public void ScanFindsResidueAndCleanDeletesOnlyConfidentItems()
        {
            using (var box = new Sandbox())
            {
                string install = box.Dir(Path.Combine(box.Temp, "app"));
                File.WriteAllText(Path.Combine(install, "main.dll"), "0123456789");
                string roaming = box.Dir(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), box.Id + "Data"));
                File.WriteAllText(Path.Combine(roaming, "cfg.ini"), "abcde");
                // This folder matches the keyword but must be reported as not confident, so Clean
                // has to leave it.
                string other = box.Dir(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Old" + box.Id));
                box.Key(Registry.CurrentUser, @"Software\" + box.Id).Dispose();
                box.RunValue(box.Id + "Tray", "\"" + Path.Combine(install, "tray.exe") + "\"");
                var keywords = new[] { box.Id };

                var items = ResidueCleaner.Scan(keywords, install, install + Path.DirectorySeparatorChar);

                // Five items are expected in this order: three folders, the HKCU Software key,
                // then the Run value.
                Assert.Equal(5, items.Count);
                Assert.Equal(new[] { "目录", "目录", "目录", "注册表", "启动项" }, items.Select(x => x.Category));
                Assert.All(items.Where(x => x.Detail != other), x => Assert.True(x.Confident));
                Assert.False(items.Single(x => x.Detail == other).Confident);
                // The size is the 10 bytes written to main.dll.
                Assert.Equal(10, items.Single(x => x.Detail == install).SizeBytes);
                Assert.True(Directory.Exists(install) && Directory.Exists(roaming) && Sandbox.RunValueExists(box.Id + "Tray"));

                var report = ResidueCleaner.Clean(items, true, s => { });

                // Only the four confident items are cleaned; the fifth is skipped rather than
                // counted as failed.
                Assert.Equal(4, report.CleanedCount);
                Assert.Equal(0, report.FailedCount);
                // 15 = 10 bytes from main.dll + 5 from cfg.ini; the unconfident folder adds
                // nothing.
                Assert.Equal(15, report.FreedBytes);
                Assert.False(Directory.Exists(install) || Directory.Exists(roaming));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\" + box.Id));
                Assert.False(Sandbox.RunValueExists(box.Id + "Tray"));
                Assert.True(Directory.Exists(other));
                Assert.False(items.Single(x => x.Detail == other).Cleaned);
            }
        }

        [Fact]
        public void Scan_KeywordThatMatchesNothing_FindsNothing()
        {
            // A fresh random keyword matches nothing, and null install paths must be accepted.
            Assert.Empty(ResidueCleaner.Scan(new[] { "grz" + Guid.NewGuid().ToString("N") }, null, null));
        }
    }
}
