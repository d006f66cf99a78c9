using System.Linq;
using Ralsario.RogueCleaner.Models;
using Ralsario.RogueCleaner.Services;
using Xunit;

namespace Ralsario.RogueCleaner.Tests
{
    public class ScannerTests
    {
        [Fact]
        public void ScanAll_RatesUninstallEntriesAndDropsComponents()
        {
            using (var box = new Sandbox())
            {
                string uninst = box.Script("uninst.exe", "exit 0");
                // The rogue entry has a brand name, no publisher, a /S flag in its command and a
                // yyyyMMdd install date.
                box.Entry("rogue", "DisplayName", "2345看图王 " + box.Id, "UninstallString", "\"" + uninst + "\" /S", "InstallDate", "20240131");
                box.Entry("zip", "DisplayName", "7-Zip " + box.Id, "Publisher", "Igor Pavlov", "UninstallString", "\"" + uninst + "\"");
                // The kb, sys (SystemComponent=1) and child (ParentKeyName) entries must all be
                // dropped, leaving two.
                box.Entry("kb", "DisplayName", "KB5034123");
                box.Entry("sys", "DisplayName", "Runtime " + box.Id);
                box.Entry("child", "DisplayName", "Child " + box.Id, "ParentKeyName", "Parent");
                using (var sys = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Sandbox.UninstallRoot + "\\" + box.Id + "sys", true))
                    sys.SetValue("SystemComponent", 1);

                // Filtering by Id keeps other entries in the shared registry out of the count.
                var ours = InstalledAppScanner.ScanAll().Where(x => x.Key.Contains(box.Id)).ToList();

                Assert.Equal(2, ours.Count);
                // Indexing assumes the scan returns rogue before zip.
                AppItem rogue = ours[0], zip = ours[1];
                Assert.Equal(RiskLevel.High, rogue.Risk);
                Assert.Equal("2345", rogue.FamilyId);
                Assert.True(rogue.CanUninstall);
                Assert.True(rogue.Selected);
                Assert.Equal("高风险", rogue.RiskText);
                // A missing Publisher is shown as placeholder text, not left empty.
                Assert.Equal("未标注", rogue.PublisherText);
                Assert.Equal("2024-01-31", rogue.InstallDateText);
                Assert.Equal(RiskLevel.None, zip.Risk);
                Assert.False(zip.Selected);
                Assert.Equal("正常", zip.RiskText);
            }
        }

        [Fact]
        public void Classify_FamilyHitAddsStrongEvidenceBonus()
        {
            var strong = new AppItem { DisplayName = "2345Explorer", Publisher = "Example Ltd", Version = "1.0" };
            var plain = new AppItem { DisplayName = "2345看图王", Publisher = "Example Ltd", Version = "1.0" };
            VendorRules.Classify(strong);
            VendorRules.Classify(plain);

            // Both share a family and a publisher; the explorer name earns 13 extra points, giving
            // 95 against 82.
            Assert.Equal(95, strong.Score);
            Assert.Equal(82, plain.Score);
            Assert.Equal(RiskLevel.High, plain.Risk);
        }

        [Fact]
        public void Classify_TrustedPublisherAndSystemComponentStayClean()
        {
            var trusted = new AppItem { DisplayName = "2345看图王", Publisher = "2345.com" };
            var system = new AppItem { DisplayName = "Microsoft Visual C++ 2015 Redistributable" };
            var optimizer = new AppItem { DisplayName = "Windows优化大师" };
            var activator = new AppItem { DisplayName = "Windows 激活工具" };
            VendorRules.Classify(trusted);
            VendorRules.Classify(system);
            VendorRules.Classify(optimizer);
            VendorRules.Classify(activator);

            // A trusted publisher overrides the family name match and sets the family name to the
            // trusted label.
            Assert.Equal(RiskLevel.None, trusted.Risk);
            Assert.Equal("可信软件", trusted.FamilyName);
            Assert.False(trusted.IsSystemComponent);
            Assert.Equal(RiskLevel.None, system.Risk);
            Assert.True(system.IsSystemComponent);
            // The optimizer name is rated high risk even though it contains "Windows".
            Assert.Equal(RiskLevel.High, optimizer.Risk);
            Assert.Equal("crack-tool", activator.FamilyId);
        }

        [Fact]
        public void Classify_GenericAndBackgroundNamesNeedAHumanLook()
        {
            var generic = new AppItem { DisplayName = "PDF转换器" };
            var helper = new AppItem { DisplayName = "SyncHelper" };
            VendorRules.Classify(generic);
            VendorRules.Classify(helper);

            // Generic tool names and helper-style names both land in the low band (34 and 42) for
            // a manual look.
            Assert.Equal(34, generic.Score);
            Assert.Equal(RiskLevel.Low, generic.Risk);
            Assert.Null(helper.FamilyId);
            Assert.Equal(42, helper.Score);
            Assert.Equal(RiskLevel.Low, helper.Risk);
        }

        [Fact]
        public void GetCleanupKeywords_TakesFamilyPatternsBrandAndFolder()
        {
            var item = new AppItem { DisplayName = "2345看图王", InstallLocation = @"C:\Program Files\2345Soft\2345Pic" };
            VendorRules.Classify(item);
            var keys = VendorRules.GetCleanupKeywords(item);

            // Keywords combine the family label, the display name, the install folder and its
            // parent, and the family pattern.
            Assert.Contains("2345 系列", keys);
            Assert.Contains("2345看图王", keys);
            Assert.Contains("2345Soft", keys);
            Assert.Contains("2345", keys);
            Assert.Contains("2345Pic", keys);
            // An unclassified name with a Setup folder yields no keywords at all.
            Assert.Empty(VendorRules.GetCleanupKeywords(new AppItem { DisplayName = "QQ", InstallLocation = @"C:\Tools\Setup" }));
        }
    }
}
