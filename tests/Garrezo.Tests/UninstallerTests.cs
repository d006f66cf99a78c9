using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsario.RogueCleaner.Models;
using Ralsario.RogueCleaner.Services;
using Xunit;

namespace Ralsario.RogueCleaner.Tests
{
    public class UninstallerTests
    {
        static AppItem Scanned(Sandbox box, string suffix)
        {
            // EndsWith selects one suffix, and Single fails if the scan lists it twice or not at
            // all.
            return InstalledAppScanner.ScanAll().Single(x => x.Key.EndsWith(box.Id + suffix));
        }

        [Fact]
        public void Run_SilentUninstallerThatRemovesItsEntry_Succeeds()
        {
            using (var box = new Sandbox())
            {
                string wizard = box.Script("wizard.exe", "exit 0");
                // This script succeeds only when called with /S, and it deletes its own uninstall
                // entry, which is how success is detected.
                string quiet = box.Script("quiet.exe", "[ \"$1\" = /S ] && rm -rf " + box.EntryDir("app"));
                box.Entry("app", "DisplayName", "2345好压 " + box.Id,
                          "UninstallString", "\"" + wizard + "\"", "QuietUninstallString", "\"" + quiet + "\" /S");
                var item = Scanned(box, "app");
                var log = new List<string>();

                var result = Uninstaller.Run(item, true, log.Add);

                Assert.True(result.Success);
                Assert.Equal("已卸载", item.Status);
                // The log must show that the quiet command ran rather than the wizard.
                Assert.Contains(log, l => l.Contains(quiet));
            }
        }

        [Fact]
        public void Run_EntryLeftBehindOrNoUninstaller_NeedsManualWork()
        {
            using (var box = new Sandbox())
            {
                // This exits 0 but leaves its entry behind, so the run must count as needing
                // manual work.
                string wizard = box.Script("wizard.exe", "exit 0");
                box.Entry("app", "DisplayName", "2345好压 " + box.Id, "UninstallString", "\"" + wizard + "\"");
                // This entry has no UninstallString at all.
                box.Entry("bare", "DisplayName", "2345看图王 " + box.Id);
                var left = Scanned(box, "app");
                var bare = Scanned(box, "bare");

                var leftResult = Uninstaller.Run(left, true, s => { });
                var bareResult = Uninstaller.Run(bare, true, s => { });

                Assert.True(leftResult.NeedManual && !leftResult.Success);
                Assert.StartsWith("需手动", left.Status);
                Assert.True(bareResult.NeedManual && !bareResult.Success);
                Assert.Equal("需手动：未登记卸载程序，需手动处理", bare.Status);
            }
        }

        [Fact]
        public void Run_FailingOrMissingUninstaller_Fails()
        {
            using (var box = new Sandbox())
            {
                string failing = box.Script("fail.exe", "exit 5");
                string gone = box.Script("gone.exe", "exit 0");
                box.Entry("fail", "DisplayName", "2345好压 " + box.Id, "UninstallString", "\"" + failing + "\"");
                box.Entry("gone", "DisplayName", "2345看图王 " + box.Id, "UninstallString", "\"" + gone + "\"");
                var fail = Scanned(box, "fail");
                var missing = Scanned(box, "gone");
                // The file is deleted after scanning, so at run time the plan points to a missing
                // file.
                File.Delete(gone);

                var failResult = Uninstaller.Run(fail, true, s => { });
                var missingResult = Uninstaller.Run(missing, true, s => { });

                // Neither a non-zero exit nor a missing file counts as manual work.
                Assert.False(failResult.Success || failResult.NeedManual);
                Assert.Equal("失败：退出码 5", fail.Status);
                Assert.False(missingResult.Success || missingResult.NeedManual);
                Assert.StartsWith("失败：", missing.Status);
            }
        }

        [Fact]
        public void BuildPlan_PrefersQuietCommandAndRewritesMsi()
        {
            using (var box = new Sandbox())
            {
                string uninst = box.Script("uninst.exe", "exit 0");
                // The quiet command wins: it is split into SilentExe and SilentArgs, and Args
                // stays empty because UninstallString has none.
                var quiet = Uninstaller.BuildPlan(new AppItem { UninstallString = "\"" + uninst + "\"", QuietUninstallString = "\"" + uninst + "\" /S" });
                // MsiExec /I becomes /x, and the silent form appends /qn /norestart.
                var msi = Uninstaller.BuildPlan(new AppItem { UninstallString = "MsiExec.exe /I{23170F69-40C1-2702-1900-000001000000}" });
                var missing = Uninstaller.BuildPlan(new AppItem { UninstallString = "\"" + Path.Combine(box.Temp, "none.exe") + "\"" });

                Assert.True(quiet.CanRun && quiet.Silent);
                Assert.Equal(uninst, quiet.SilentExe);
                Assert.Equal("/S", quiet.SilentArgs);
                Assert.Equal("", quiet.Args);
                Assert.True(msi.CanRun && msi.Silent);
                Assert.Equal("/x {23170F69-40C1-2702-1900-000001000000}", msi.Args);
                Assert.Equal("/x {23170F69-40C1-2702-1900-000001000000} /qn /norestart", msi.SilentArgs);
                Assert.Equal("MSI 卸载（支持静默）", msi.Description);
                Assert.False(missing.CanRun);
                Assert.Contains("不存在", missing.Description);
                // A whitespace-only command yields no plan at all.
                Assert.Null(Uninstaller.BuildPlan(new AppItem { QuietUninstallString = " " }));
            }
        }

        [Fact]
        public void SplitCommand_HandlesQuotesSpacesAndBlank()
        {
            string exe, args;
            Assert.True(Uninstaller.SplitCommand("\"C:\\Program Files\\X\\uninst.exe\" /S", out exe, out args));
            Assert.Equal(@"C:\Program Files\X\uninst.exe", exe);
            Assert.Equal("/S", args);
            // For an unquoted path with spaces, the split falls after .exe, not at the first
            // space.
            Assert.True(Uninstaller.SplitCommand(@"C:\Program Files\X\uninst.exe /S /D=1", out exe, out args));
            Assert.Equal(@"C:\Program Files\X\uninst.exe", exe);
            Assert.Equal("/S /D=1", args);
            // With no .exe in the command, the split falls at the first space.
            Assert.True(Uninstaller.SplitCommand("rundll32 setupapi,InstallHinfSection", out exe, out args));
            Assert.Equal("rundll32", exe);
            // Blank input returns false.
            Assert.False(Uninstaller.SplitCommand("  ", out exe, out args));
        }
    }
}
