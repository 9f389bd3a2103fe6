/*
 * Drives setup.exe and uninstall.exe through the Wizard helper by alternating Shows checks (a
 * Wizard spot with a Palette value) and Clicks, then reads each run's exit code. After the window
 * closes, the results are checked with Installed, Running, DataWiped and Removed. Silent "/S" runs
 * set up an existing install first, and AddData returns the credentials that DataWiped checks
 * later.
 */
using System.IO;
using Xunit;

namespace LordaTor.Setup.Tests
{
    /// <summary>The wizard in its window under Xvfb, driven through its own clicks.</summary>
    public class WizardTests : Scratch
    {
        [Fact]
        public void FirstInstallEndsDoneAndStartsTheApp()
        {
            using (var w = new Wizard(this, "setup.exe"))
            {
                w.Shows(Wizard.First, Palette.Dark);
                // On a fresh install, a click at First, then another at First once Check shows
                // Dark, is enough to reach exit code 0.
                w.Click(Wizard.First);
                w.Shows(Wizard.Check, Palette.Dark);
                w.Click(Wizard.First);
                Assert.Equal(0, w.Exit());
            }
            Installed("0.1.10");
            Assert.True(Running(Layout.AppPath));
        }

        [Fact]
        public void UpdateKeepsDataAndFreshGoesThroughConfirmAndBack()
        {
            // The silent install and AddData put the wizard in update mode with user data present.
            Assert.Equal(0, Run("setup.exe", "/S"));
            string[] creds = AddData();
            using (var w = new Wizard(this, "setup.exe"))
            {
                w.Shows(Wizard.First, Palette.Dark);
                w.Click(Wizard.First);
                w.Shows(Wizard.Check, Palette.Dark);
                // Clicking Check changes that spot from Dark to Surface, and this plain update
                // keeps the data and leaves the app stopped.
                w.Click(Wizard.Check);
                w.Shows(Wizard.Check, Palette.Surface);
                w.Click(Wizard.First);
                Assert.Equal(0, w.Exit());
            }
            DataWiped(creds, false);
            Assert.False(Running(Layout.AppPath));

            using (var w = new Wizard(this, "setup.exe"))
            {
                w.Shows(Wizard.First, Palette.Dark);
                // The second choice leads to a confirm state (ErrHi at First), and Second returns
                // from it to the Dark start.
                w.Click(Wizard.SecondChoice);
                w.Click(Wizard.First);
                w.Shows(Wizard.First, Palette.ErrHi);
                w.Click(Wizard.Second);
                w.Shows(Wizard.First, Palette.Dark);
                w.Click(Wizard.First);
                w.Shows(Wizard.First, Palette.ErrHi);
                // Data is still present while the confirm state shows, so the wipe happens only
                // after the next click at First.
                DataWiped(creds, false);
                w.Click(Wizard.First);
                w.Shows(Wizard.Check, Palette.Dark);
                // Escape at the final screen still exits with 0, and by then the data is wiped.
                w.Escape();
                Assert.Equal(0, w.Exit());
            }
            DataWiped(creds, true);
            Installed("0.1.10");
        }

        [Fact]
        public void FailedStepEndsOnErrorScreenWithExitCode1()
        {
            // A file in the install folder's place makes the move into it fail.
            Directory.CreateDirectory(Path.GetDirectoryName(Layout.InstallDir));
            File.WriteAllText(Layout.InstallDir, "");
            using (var w = new Wizard(this, "setup.exe"))
            {
                w.Shows(Wizard.First, Palette.Dark);
                w.Click(Wizard.First);
                // The failed move shows Alert on ErrBg, and dismissing it exits with 1.
                w.Shows(Wizard.Alert, Palette.ErrBg);
                w.Click(Wizard.First);
                Assert.Equal(1, w.Exit());
            }
        }

        [Fact]
        public void AppThatStaysShowsCloseAppScreenWhoseCancelEndsOnError()
        {
            Assert.Equal(0, Run("setup.exe", "/S"));
            StartNativeApp(true);
            using (var w = new Wizard(this, "setup.exe"))
            {
                w.Shows(Wizard.First, Palette.Dark);
                w.Click(Wizard.First);
                // An app that keeps running brings up a WarnBg alert first, and clicking First
                // there leads to the ErrBg alert and exit code 1.
                w.Shows(Wizard.Alert, Palette.WarnBg);
                w.Click(Wizard.First);
                w.Shows(Wizard.Alert, Palette.ErrBg);
                w.Click(Wizard.First);
                Assert.Equal(1, w.Exit());
            }
            // The running app is left alone after that path.
            Assert.True(Running(Layout.AppPath));
        }

        [Fact]
        public void UninstallWizardWithAndWithoutDeleteDataThenNotInstalled()
        {
            Assert.Equal(0, Run("setup.exe", "/S"));
            string[] creds = AddData();
            using (var w = new Wizard(this, "uninstall.exe"))
            {
                // The uninstaller opens with ErrHi at First, and clicking straight through removes
                // the app but keeps the data.
                w.Shows(Wizard.First, Palette.ErrHi);
                w.Click(Wizard.First);
                w.Shows(Wizard.First, Palette.Dark);
                w.Click(Wizard.First);
                Assert.Equal(0, w.Exit());
            }
            Removed();
            DataWiped(creds, false);

            Assert.Equal(0, Run("setup.exe", "/S"));
            using (var w = new Wizard(this, "uninstall.exe"))
            {
                w.Shows(Wizard.First, Palette.ErrHi);
                // Ticking Check first makes the second uninstall wipe the data as well.
                w.Click(Wizard.Check);
                w.Shows(Wizard.Check, Palette.Dark);
                w.Click(Wizard.First);
                w.Shows(Wizard.First, Palette.Dark);
                w.Click(Wizard.First);
                Assert.Equal(0, w.Exit());
            }
            Removed();
            DataWiped(creds, true);

            using (var w = new Wizard(this, "uninstall.exe"))
            {
                // With nothing installed, the uninstaller shows Dark and exits with 1.
                w.Shows(Wizard.First, Palette.Dark);
                w.Click(Wizard.First);
                Assert.Equal(1, w.Exit());
            }
        }
    }
}
