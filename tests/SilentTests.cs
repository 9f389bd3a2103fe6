using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace LordaTor.Setup.Tests
{
    /// <summary>The silent jobs: setup and uninstall with /S, as a script runs them.</summary>
    public class SilentTests : Scratch
    {
        [Fact]
        public void FirstInstallPutsFilesShortcutsAndEntryAndRunStartsTheApp()
        {
            Assert.Equal(0, Run("setup.exe", "/S", "/run"));

            Installed("0.1.10");
            Assert.Equal(Layout.AppPath, Native.ShortcutTarget(Path.Combine(Layout.StartMenuDir, Layout.ShortcutName)));
            Assert.Equal(Layout.AppPath, Native.ShortcutTarget(Path.Combine(Layout.DesktopDir, Layout.ShortcutName)));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Layout.UninstallKey))
            {
                Assert.Equal("\"" + Layout.UninstallPath + "\" /S", key.GetValue("QuietUninstallString"));
            }
            Assert.True(Running(Layout.AppPath));
        }

        [Fact]
        public void UpdateKeepsDataAndFreshWipesOnlyItsOwnCredentials()
        {
            Assert.Equal(0, Run("setup.exe", "/S"));
            string[] creds = AddData();

            Assert.Equal(0, Run("setup.exe", "/S"));
            DataWiped(creds, false);

            Assert.Equal(0, Run("setup.exe", "/S", "/fresh"));
            DataWiped(creds, true);
            Installed("0.1.10");
        }

        [Fact]
        public void RemovalTakesOnlyItsOwnRunValueAndDeleteDataWipes()
        {
            Assert.Equal(0, Run("setup.exe", "/S"));
            string[] creds = AddData();
            SetRun("\"" + Layout.AppPath + "\" --autostart");

            Assert.Equal(0, Run("uninstall.exe", "/S"));
            Removed();
            DataWiped(creds, false);
            Assert.Null(SetRun(null));

            Assert.Equal(0, Run("setup.exe", "/S"));
            string elsewhere = "\"" + Path.Combine(Root, "other", Layout.AppExe) + "\"";
            SetRun(elsewhere);

            Assert.Equal(0, Run("setup.exe", "/uninstall", "/S", "/deletedata"));
            Removed();
            DataWiped(creds, true);
            Assert.Equal(elsewhere, SetRun(null));
        }

        /// <summary>Returns the Run value of the app, then sets it, or deletes it for null.</summary>
        static object SetRun(string value)
        {
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                object old = run.GetValue(Layout.ProductName);
                if (value == null) { run.DeleteValue(Layout.ProductName, false); }
                else { run.SetValue(Layout.ProductName, value); }
                return old;
            }
        }

        [Fact]
        public void InstalledUninstallRunsFromTempAndReturnsTheCopysExitCode()
        {
            Assert.Equal(0, Run("setup.exe", "/S"));
            string stale = Path.Combine(Temp, "LordaTor-uninstall-1.exe");
            File.WriteAllText(stale, "");
            // A file where the install folder is moved aside makes the copy fail with ErrBusy.
            File.WriteAllText(Layout.OldDir, "");

            Assert.Equal(1, Run(Layout.UninstallPath, "/S"));
            Assert.False(File.Exists(stale));
            Assert.True(File.Exists(Layout.AppPath));

            File.Delete(Layout.OldDir);
            Assert.Equal(0, Run(Layout.UninstallPath, "/S"));
            Removed();
            Assert.NotEmpty(Directory.GetFiles(Temp, "LordaTor-uninstall-*.exe"));
        }

        [Fact]
        public void RunningAppIsAskedToQuitAndInstallGoesOn()
        {
            Assert.Equal(0, Run("setup.exe", "/S"));
            StartNativeApp(false);
            Assert.True(Running(Layout.AppPath));

            Assert.Equal(0, Run("setup.exe", "/S"));
            Assert.False(Running(Layout.AppPath));
            Installed("0.1.10");
        }

        [Fact]
        public void AppIgnoringQuitMakesSilentInstallExit3AfterDeadline()
        {
            Assert.Equal(0, Run("setup.exe", "/S"));
            StartNativeApp(true);
            var clock = Stopwatch.StartNew();

            Assert.Equal(3, Run("setup.exe", "/S"));
            Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(60));
            Assert.True(Running(Layout.AppPath));
        }
    }
}
