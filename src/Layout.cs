using System;
using System.IO;

namespace LordaTor.Setup
{
    /// <summary>
    /// Where everything lives. Resolved once per process so the installer and
    /// the uninstaller always agree.
    /// </summary>
    internal sealed class Layout
    {
        /// <summary>
        /// Also the data folder name and the Run value name checked on removal. Changing it leaves
        /// existing data and autostart entries behind.
        /// </summary>
        public const string ProductName = "[Normetor]Mail";
        public const string Publisher = "Normetor";
        public const string AppExe = "lordator.exe";
        public const string UninstallExe = "uninstall.exe";
        public const string ShortcutName = "[Normetor]Mail.lnk";
        /// <summary>
        /// Must equal the name the app registers for its quit message. Otherwise closing waits out
        /// the whole deadline.
        /// </summary>
        public const string QuitMessage = "LordaTor.Quit";
        public const string TestVariable = "LORDATOR_SETUP_TEST";

        /// <summary>Install root: <c>%LOCALAPPDATA%\Programs\LordaTor</c>.</summary>
        public string InstallDir;

        /// <summary>Per-user data: <c>%APPDATA%\ru.normetor\[Normetor]Mail</c>.</summary>
        public string DataDir;

        public string StartMenuDir;
        public string DesktopDir;

        /// <summary>Uninstall entry name under HKCU.</summary>
        public string UninstallKey;

        /// <summary>Prefix the app gives its credentials (plain ASCII).</summary>
        public string CredentialPrefix;

        /// <summary>True when the test variable is in effect.</summary>
        public bool Test;

        public string AppPath { get { return Path.Combine(InstallDir, AppExe); } }
        public string UninstallPath { get { return Path.Combine(InstallDir, UninstallExe); } }
        /// <summary>
        /// Staging and old folders sit beside InstallDir on the same volume, so Directory.Move
        /// between them is a rename.
        /// </summary>
        public string StagingDir { get { return InstallDir + ".new"; } }
        public string OldDir { get { return InstallDir + ".old"; } }

        /// <summary>
        /// Resolves the layout for the real user, unless the test variable is
        /// set, in which case every path is derived from it and nothing outside
        /// that directory is touched.
        /// </summary>
        public static Layout Detect()
        {
            Layout l = new Layout();
            string test = Environment.GetEnvironmentVariable(TestVariable);
            if (!string.IsNullOrEmpty(test))
            {
                // In test mode every folder lies under the variable's root, and the registry key
                // and credential prefix differ from the real ones.
                string root = Path.GetFullPath(test);
                l.Test = true;
                l.InstallDir = Path.Combine(root, "app", "LordaTor");
                l.DataDir = Path.Combine(root, "data", "ru.normetor", ProductName);
                l.StartMenuDir = Path.Combine(root, "start");
                l.DesktopDir = Path.Combine(root, "desktop");
                l.UninstallKey = @"Software\Normetor\SetupTest\Uninstall\LordaTor";
                l.CredentialPrefix = "lordator_setuptest_";
                return l;
            }

            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            l.InstallDir = Path.Combine(local, "Programs", "LordaTor");
            l.DataDir = Path.Combine(roaming, "ru.normetor", ProductName);
            l.StartMenuDir = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            l.DesktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            l.UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\LordaTor";
            // Must equal the prefix the app gives its credentials. WipeData deletes every
            // credential starting with it, or with "key_" plus it.
            l.CredentialPrefix = "lonrkozq_IZpupdErekC4oUOrnGPwYop3WYEh_";
            return l;
        }
    }
}
