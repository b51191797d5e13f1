/*
 * Tests that drive WebDevMgr and MainForm against a DevServer folder tree built in a temporary
 * Common Files folder. The CommonFilesFolder fixture redirects Common Files before WebDevMgr first
 * reads its path. Before every test, the test class constructor rebuilds three original server
 * files, each holding its own name, and deletes the saved settings. Each test then clicks a form
 * button or calls WebDevMgr directly. It checks the UWS_Backup folders, which interactive host was
 * copied where, the two saved settings and which buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using UWS.Configuration;
using UWS.Framework;
using Xunit;

// WebDevMgr reads the DevServer path once, and the settings are one file: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebDevReplacer.Tests
{
    /// <summary>
    /// Points the Common Files folder at a temporary folder before WebDevMgr is first used.
    /// </summary>
    public class CommonFilesFolder
    {
        /// <summary>
        /// The process id keeps concurrent runs of the test process out of each other's folders.
        /// </summary>
        public readonly string Root =
            Path.Combine(Path.GetTempPath(), "WebDevReplacer.Tests." + Process.GetCurrentProcess().Id);

        public CommonFilesFolder()
        {
            // SystemUtilites.CommonProgramFilesPath reads this variable before CommonProgramFiles,
            // so it overrides the folder for this process whatever the machine's bitness.
            Environment.SetEnvironmentVariable("CommonProgramFiles(x86)", Root);
        }
    }

    public class WebDevReplacerTests : IClassFixture<CommonFilesFolder>
    {
        private static readonly string[][] originals =
        {
            new[] { "9.0", "WebDev.WebServer.exe" },
            new[] { "10.0", "WebDev.WebServer20.exe" },
            new[] { "10.0", "WebDev.WebServer40.exe" },
        };
        private readonly string devServer;

        /// <summary>
        /// Lays out a DevServer folder as Visual Studio installs it, and forgets saved settings.
        /// </summary>
        public WebDevReplacerTests(CommonFilesFolder commonFiles)
        {
            // The fixture has already set the variable by the time of this read.
            devServer = WebDevMgr.webDevFolderPath;
            if (Directory.Exists(commonFiles.Root))
            {
                // xUnit builds a new instance for each test, so this wipes the backups and copied
                // hosts an earlier test left behind.
                Directory.Delete(commonFiles.Root, true);
            }
            foreach (string[] original in originals)
            {
                Directory.CreateDirectory(Path.Combine(devServer, original[0]));
                // Each original's content is its own file name, so an assertion can tell an
                // original from a copied host by reading the text.
                File.WriteAllText(Path.Combine(devServer, original[0], original[1]), original[1]);
            }
            // The folder object is refreshed so it notices the folders created just above, or
            // after one test's deletion of the whole tree.
            WebDevMgr.webDevFolderDir.Refresh();
            // With the settings file gone, both settings fall back to their defaults (see the last
            // test).
            File.Delete(Path.Combine(Path.GetDirectoryName(
                typeof(AppPoolRegistrationHelper).Assembly.Location), "GlobalSettings.txt"));
        }

        private static string HostText(RuntimeVersion runtime, bool x86)
        {
            // Copies are checked by comparing their text with the host file that
            // GetInteractiveHostExePath names for that runtime and bitness.
            return File.ReadAllText(AppPoolRegistrationHelper.GetInteractiveHostExePath(runtime, x86));
        }

        private static Button FindButton(Form form, string name)
        {
            // Controls[name] matches a control's Name among the form's direct children.
            return (Button)form.Controls[name];
        }

        private static MainForm ShowMainForm()
        {
            var form = new MainForm();
            // The form is shown so that its showing code sets the buttons' state and layout, which
            // the tests then read.
            form.Show();
            return form;
        }

        [Fact]
        public void WindowEnablesReplaceUntilEveryFolderIsBackedUp()
        {
            using (MainForm form = ShowMainForm())
            {
                // A fresh tree has originals and no backups, so both replace buttons are offered
                // and restore is not.
                Assert.Equal("Replace or Restore?", form.Text);
                Assert.True(FindButton(form, "replaceWebDev32bit").Enabled);
                Assert.True(FindButton(form, "replaceWebDev64bit").Enabled);
                Assert.False(FindButton(form, "restoreWebDev").Enabled);
            }
        }

        [Fact]
        public void WindowOn32BitOsHidesThe64BitButtonAndClosesTheGap()
        {
            string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            string wow = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
            // With x86 and no PROCESSOR_ARCHITEW6432, SystemUtilites.Is64BitOperatingSystem
            // returns false.
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "x86");
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", null);
            try
            {
                using (var form = new MainForm())
                {
                    Button replace32bit = FindButton(form, "replaceWebDev32bit");
                    Button restore = FindButton(form, "restoreWebDev");
                    // Halfway to the 64-bit button: 96 to 120 and 194 to 170 at the designer's
                    // sizes, which Mono scales to its font.
                    int shift = (FindButton(form, "replaceWebDev64bit").Top - replace32bit.Top) / 2;
                    // At the designer's sizes the shift is (120 - 96) / 2 = 12, so the 32-bit
                    // button is expected at 108 and restore at 182.
                    int top32bit = replace32bit.Top + shift;
                    int topRestore = restore.Top - shift;
                    // The positions are read before Show because the move happens only once the
                    // form is shown.
                    form.Show();

                    Assert.False(FindButton(form, "replaceWebDev64bit").Visible);
                    Assert.Equal(Properties.Resources.ReplaceButtonTextFor32BitOS, replace32bit.Text);
                    Assert.Equal(top32bit, replace32bit.Top);
                    Assert.Equal(topRestore, restore.Top);
                }
            }
            finally
            {
                // Setting a saved null back removes the variable again.
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", arch);
                Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", wow);
            }
        }

        [Theory]
        [InlineData("replaceWebDev32bit", true)]
        [InlineData("replaceWebDev64bit", false)]
        public void ReplaceButtonBacksUpOriginalsAndCopiesTheChosenHosts(string buttonName, bool x86)
        {
            using (MainForm form = ShowMainForm())
            {
                FindButton(form, buttonName).PerformClick();

                foreach (string[] original in originals)
                {
                    Assert.Equal(original[1], File.ReadAllText(
                        Path.Combine(devServer, original[0], "UWS_Backup", original[1])));
                }
                foreach (string version in new[] { "9.0", "10.0" })
                {
                    string dir = Path.Combine(devServer, version);
                    // GetFiles ignores the UWS_Backup subfolder, so each version folder must now
                    // hold all three server names, including those it never had, such as the two
                    // in 9.0 beyond WebDev.WebServer.exe.
                    Assert.Equal(3, Directory.GetFiles(dir).Length);
                    string v2Host = HostText(RuntimeVersion.NetFrameWork_V2, x86);
                    Assert.Equal(v2Host, File.ReadAllText(Path.Combine(dir, "WebDev.WebServer.exe")));
                    Assert.Equal(v2Host, File.ReadAllText(Path.Combine(dir, "WebDev.WebServer20.exe")));
                    Assert.Equal(HostText(RuntimeVersion.NetFrameWork_V4, x86),
                        File.ReadAllText(Path.Combine(dir, "WebDev.WebServer40.exe")));
                }
                // The replace is expected to save both settings, with the chosen bitness.
                Assert.True(WebDevMgr.NeedReplaceWebDevAfterInstallation());
                Assert.Equal(x86, WebDevMgr.UseX86WhenReplacingWebDev());
                Assert.False(FindButton(form, buttonName).Enabled);
                Assert.True(FindButton(form, "restoreWebDev").Enabled);
            }
        }

        [Fact]
        public void ReplaceAfterANewVersionFolderKeepsTheEarlierBackup()
        {
            // The first replace backs up 9.0 and 10.0 before 11.0 exists.
            WebDevMgr.ReplaceMsWebDevWithUWS(true, true);
            Directory.CreateDirectory(Path.Combine(devServer, "11.0"));
            File.WriteAllText(Path.Combine(devServer, "11.0", "WebDev.WebServer40.exe"), "11.0");

            // The second run must back up only 11.0. The earlier 9.0 backup still holds just its
            // one original and not the hosts copied in by the first run.
            Assert.True(WebDevMgr.ReplaceMsWebDevWithUWS(false, true));
            Assert.Equal(new[] { "WebDev.WebServer.exe" },
                Array.ConvertAll(Directory.GetFiles(Path.Combine(devServer, "9.0", "UWS_Backup")), Path.GetFileName));
            Assert.Equal("11.0", File.ReadAllText(Path.Combine(devServer, "11.0", "UWS_Backup", "WebDev.WebServer40.exe")));
            Assert.Equal(HostText(RuntimeVersion.NetFrameWork_V4, false),
                File.ReadAllText(Path.Combine(devServer, "9.0", "WebDev.WebServer40.exe")));
            // The later call's false becomes the saved bitness.
            Assert.False(WebDevMgr.UseX86WhenReplacingWebDev());
        }

        [Fact]
        public void RestoreButtonPutsTheOriginalsBack()
        {
            // A replace first gives the restore button something to undo.
            WebDevMgr.ReplaceMsWebDevWithUWS(true, true);
            using (MainForm form = ShowMainForm())
            {
                FindButton(form, "restoreWebDev").PerformClick();

                foreach (string[] original in originals)
                {
                    string dir = Path.Combine(devServer, original[0]);
                    Assert.Equal(original[1], File.ReadAllText(Path.Combine(dir, original[1])));
                    Assert.False(Directory.Exists(Path.Combine(dir, "UWS_Backup")));
                }
                // Restoring also removes WebDev.WebServer.exe, which replace added to 10.0,
                // leaving its two originals.
                Assert.Equal(2, Directory.GetFiles(Path.Combine(devServer, "10.0")).Length);
                Assert.False(WebDevMgr.NeedReplaceWebDevAfterInstallation());
                Assert.True(FindButton(form, "replaceWebDev32bit").Enabled);
                Assert.False(FindButton(form, "restoreWebDev").Enabled);
            }
        }

        [Fact]
        public void ReplaceStopsRunningWebDevServersFirst()
        {
            // The copy carries the development server's name, so a running process with that name
            // exists during the replace.
            string exe = Path.Combine(Path.GetTempPath(), "WebDev.WebServer40");
            File.Copy("/bin/sleep", exe, true);
            // It would run for 60 seconds unless the replace ends it.
            using (Process webDev = Process.Start(exe, "60"))
            {
                try
                {
                    WebDevMgr.ReplaceMsWebDevWithUWS(true, true);
                    Assert.True(webDev.HasExited);
                }
                finally
                {
                    if (!webDev.HasExited)
                    {
                        webDev.Kill();
                    }
                    File.Delete(exe);
                }
            }
        }

        [Fact]
        public void FailedReplaceThrowsAndLeavesTheSettings()
        {
            // The earlier replace saves a 64-bit choice, and the restore clears the replace need.
            WebDevMgr.ReplaceMsWebDevWithUWS(false, true);
            WebDevMgr.Restore(true);
            string host = AppPoolRegistrationHelper.GetInteractiveHostExePath(
                RuntimeVersion.NetFrameWork_V4, true);
            // Moving the 32-bit Clr4 host away makes the next 32-bit replace fail while copying.
            File.Move(host, host + ".away");
            try
            {
                Assert.Throws<FileNotFoundException>(() => WebDevMgr.ReplaceMsWebDevWithUWS(true, true));
                Assert.False(WebDevMgr.NeedReplaceWebDevAfterInstallation());
                // x86 false differs from the never-saved default of true, so this shows the failed
                // call did not overwrite the earlier setting.
                Assert.False(WebDevMgr.UseX86WhenReplacingWebDev());
            }
            finally
            {
                File.Move(host + ".away", host);
            }
        }

        [Fact]
        public void WithoutDevServerFolderNothingIsFoundOrChanged()
        {
            // Refresh is needed so the cached folder object reports the deletion.
            Directory.Delete(devServer, true);
            WebDevMgr.webDevFolderDir.Refresh();

            Assert.Null(WebDevMgr.GetWebDevFolders());
            Assert.False(WebDevMgr.DoesWebDevExist(WebDevMgr.GetWebDevFolders()));
            Assert.False(WebDevMgr.ReplaceMsWebDevWithUWS(true, true));
            Assert.False(WebDevMgr.Restore(true));
            // A replace or restore with no DevServer folder must not create it.
            Assert.False(Directory.Exists(devServer));
            Assert.False(WebDevMgr.NeedReplaceWebDevAfterInstallation());
        }

        [Fact]
        public void CanReplaceAndCanRestoreFollowEachVersionFolder()
        {
            // An empty backup folder counts as not replaced.
            string backup = Path.Combine(devServer, "9.0", "UWS_Backup");
            Directory.CreateDirectory(backup);
            Assert.True(WebDevMgr.CanReplace(WebDevMgr.GetBackupDirs()));
            Assert.False(WebDevMgr.CanRestore(WebDevMgr.GetBackupDirs()));

            // One folder replaced, the other not: both are offered.
            File.WriteAllText(Path.Combine(backup, "WebDev.WebServer.exe"), "");
            Assert.True(WebDevMgr.CanReplace(WebDevMgr.GetBackupDirs()));
            Assert.True(WebDevMgr.CanRestore(WebDevMgr.GetBackupDirs()));

            // Once both version folders have a backup, nothing is left to replace.
            Directory.CreateDirectory(Path.Combine(devServer, "10.0", "UWS_Backup"));
            File.WriteAllText(Path.Combine(devServer, "10.0", "UWS_Backup", "WebDev.WebServer20.exe"), "");
            Assert.False(WebDevMgr.CanReplace(WebDevMgr.GetBackupDirs()));
            Assert.True(WebDevMgr.CanRestore(WebDevMgr.GetBackupDirs()));

            // With no version folders, neither action is offered.
            var none = new List<DirectoryInfo>();
            Assert.False(WebDevMgr.CanReplace(none));
            Assert.False(WebDevMgr.CanRestore(none));
        }

        [Fact]
        public void AttemptAfewRetriesThenThrowsTheLastException()
        {
            int tries = 0;
            // The first two tries throw and the third returns, so three tries happen and no
            // exception escapes.
            WebDevMgr.AttemptAfew(3, 1, () =>
                {
                    if (++tries < 3)
                    {
                        throw new IOException();
                    }
                });
            Assert.Equal(3, tries);

            tries = 0;
            var thrown = Assert.Throws<IOException>(() => WebDevMgr.AttemptAfew(2, 1, () =>
                {
                    // With 2 retries, the third and final try throws "3", and that last exception
                    // is the one rethrown.
                    throw new IOException((++tries).ToString());
                }));
            Assert.Equal("3", thrown.Message);

            tries = 0;
            // With 0 retries the action runs once and its exception propagates.
            Assert.Throws<IOException>(() => WebDevMgr.AttemptAfew(0, 1, () =>
                {
                    tries++;
                    throw new IOException();
                }));
            Assert.Equal(1, tries);
        }

        [Fact]
        public void SettingsNeverSavedMeanNoReplaceAndX86()
        {
            // With no settings file both values come from their defaults.
            Assert.False(WebDevMgr.NeedReplaceWebDevAfterInstallation());
            Assert.True(WebDevMgr.UseX86WhenReplacingWebDev());
        }
    }
}
