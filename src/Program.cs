/*
 * Entry point of the setup executable. It parses switches, picks texts and the path layout, and
 * chooses uninstall when asked or when no image is embedded. It then renders snapshots, relaunches
 * itself from %TEMP% when uninstalling from inside the install directory, runs silently, or shows
 * the wizard. Silent runs give up on closing the app 60 seconds after they start and return 0 on
 * success, 1 on failure, and 3 when the failure came at or after that deadline.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LordaTor.Setup
{
    internal static class Program
    {
        public static string Version
        {
            get { return BuildInfo.Version; }
        }

        [STAThread]
        private static int Main(string[] args)
        {
            Options o = Parse(args);
            Texts t = Texts.For(o.Lang);
            Layout layout = Layout.Detect();
            Installer installer = new Installer(layout, t);

            // An executable without the embedded image always runs as an uninstaller, even without
            // the /uninstall switch.
            bool uninstall = o.Uninstall || !Installer.HasImage();

            // The snapshot switch returns 0 before any relaunch, silent run or wizard.
            if (o.Snapshot != null)
            {
                Application.EnableVisualStyles();
                SetupWindow.Snapshots(o.Snapshot, layout);
                return 0;
            }

            // Running from the install folder would keep an open file inside
            // the directory being deleted. Hand the wizard a copy in %TEMP% so
            // the whole folder — including ourselves — comes off in one step.
            if (uninstall && !o.FromTemp && RunningFromInstallDir(layout))
            {
                return RelaunchFromTemp(args);
            }
            // Only the relaunched copy cleans up earlier temp copies, and it skips its own file.
            if (o.FromTemp)
            {
                CleanOldTempCopies();
            }

            if (o.Silent)
            {
                return uninstall ? SilentUninstall(installer, o) : SilentInstall(installer, o);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SetupWindow window = new SetupWindow(installer, t, uninstall);
            Application.Run(window);
            return window.ExitCode;
        }

        private sealed class Options
        {
            public bool Silent;
            public bool Fresh;
            public bool Run;
            public bool Uninstall;
            public bool DeleteData;
            public bool FromTemp;
            public string Lang;
            public string Snapshot;
        }

        /// <summary>
        /// Switches may start with any mix of '/' and '-' and are matched case-insensitively.
        /// Unknown arguments are ignored, and repeats are harmless. The lang and snapshot values
        /// are cut from the untouched text, so "-Lang:RU" sets Lang to "RU", and the last one given
        /// wins.
        /// </summary>
        private static Options Parse(string[] args)
        {
            Options o = new Options();
            foreach (string raw in args)
            {
                string a = raw.TrimStart('/', '-');
                string low = a.ToLowerInvariant();
                if (low == "s" || low == "silent" || low == "quiet") { o.Silent = true; }
                else if (low == "fresh") { o.Fresh = true; }
                else if (low == "run") { o.Run = true; }
                else if (low == "uninstall") { o.Uninstall = true; }
                else if (low == "deletedata") { o.DeleteData = true; }
                else if (low == "fromtemp") { o.FromTemp = true; }
                else if (low.StartsWith("lang:")) { o.Lang = a.Substring(5); }
                else if (low.StartsWith("snapshot:")) { o.Snapshot = a.Substring(9); }
            }
            return o;
        }

        private static int SilentInstall(Installer installer, Options o)
        {
            InstalledInfo before = installer.Installed();
            // When nothing is installed the mode is Install even if /fresh is given; otherwise
            // /fresh selects Fresh and its absence selects Update.
            InstallMode mode = !before.Installed
                ? InstallMode.Install
                : (o.Fresh ? InstallMode.Fresh : InstallMode.Update);
            // CloseRunning calls this delegate after its own polite wait. It answers true until 60
            // seconds after this point, which includes the time spent extracting, and then false,
            // which makes CloseRunning throw.
            DateTime giveUp = DateTime.UtcNow.AddSeconds(60);
            WaitForClose beforeDeadline = delegate(bool running) { return DateTime.UtcNow < giveUp; };
            try
            {
                installer.Install(mode, delegate(string s, double d) { }, beforeDeadline);
                if (o.Run)
                {
                    installer.StartApp();
                }
                return 0;
            }
            catch (SetupException e)
            {
                Console.Error.WriteLine(e.Message);
                // Any setup failure surfacing at or after the deadline maps to 3, so callers can
                // tell a timeout apart from other failures (1).
                return DateTime.UtcNow >= giveUp ? 3 : 1;
            }
            catch (Exception e)
            {
                // Unexpected exceptions print the full stack trace, not just the message.
                Console.Error.WriteLine(e.ToString());
                return 1;
            }
        }

        private static int SilentUninstall(Installer installer, Options o)
        {
            DateTime giveUp = DateTime.UtcNow.AddSeconds(60);
            WaitForClose beforeDeadline = delegate(bool running) { return DateTime.UtcNow < giveUp; };
            try
            {
                installer.Uninstall(o.DeleteData, delegate(string s, double d) { }, beforeDeadline);
                return 0;
            }
            catch (Exception e)
            {
                // Here every exception, expected or not, prints only its message.
                Console.Error.WriteLine(e.Message);
                return DateTime.UtcNow >= giveUp ? 3 : 1;
            }
        }

        /// <summary>
        /// True when this copy of Uninstall.exe lives in the app's own install
        /// directory rather than in %TEMP%.
        /// </summary>
        private static bool RunningFromInstallDir(Layout layout)
        {
            string self = Path.GetFullPath(Application.ExecutablePath);
            string dir = Path.GetFullPath(layout.InstallDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return self.StartsWith(dir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies this executable to %TEMP% and runs that copy instead, so the
        /// directory containing it can be deleted without an open handle.
        /// Returns the copy's exit code (or 0 for a non-silent run, where the
        /// copy is detached and this process simply ends).
        /// </summary>
        private static int RelaunchFromTemp(string[] args)
        {
            // The current process id goes into the name so concurrent relaunches do not collide;
            // an existing file with that name is overwritten.
            string copy = Path.Combine(Path.GetTempPath(),
                "LordaTor-uninstall-" + Process.GetCurrentProcess().Id + ".exe");
            File.Copy(Application.ExecutablePath, copy, true);

            // /uninstall forces the copy to uninstall, and /fromtemp stops it from relaunching
            // again. The original arguments follow, each quoted with its inner quotes stripped; a
            // duplicate /uninstall is harmless because Parse only sets flags.
            string passThrough = "/uninstall /fromtemp";
            foreach (string a in args)
            {
                passThrough += " \"" + a.Replace("\"", "") + "\"";
            }

            var psi = new ProcessStartInfo(copy, passThrough);
            psi.UseShellExecute = false;
            // The temp directory is the working directory so the child does not keep the install
            // directory open as its current directory.
            psi.WorkingDirectory = Path.GetTempPath();
            using (var child = Process.Start(psi))
            {
                // A silent caller waits for the copy and gets its real exit code. An interactive
                // run returns 0 at once and leaves the copy running. The switch match is the same
                // one Parse uses.
                bool silent = false;
                foreach (string a in args)
                {
                    string low = a.TrimStart('/', '-').ToLowerInvariant();
                    if (low == "s" || low == "silent" || low == "quiet") { silent = true; }
                }
                if (!silent) { return 0; }
                child.WaitForExit();
                return child.ExitCode;
            }
        }

        /// <summary>
        /// Each relaunch leaves a copy in %TEMP% that cannot delete itself
        /// while running: clean up stale ones.
        /// </summary>
        private static void CleanOldTempCopies()
        {
            try
            {
                string self = Path.GetFullPath(Application.ExecutablePath);
                foreach (string f in Directory.GetFiles(Path.GetTempPath(), "LordaTor-uninstall-*.exe"))
                {
                    if (string.Equals(Path.GetFullPath(f), self, StringComparison.OrdinalIgnoreCase)) { continue; }
                    // A copy that is still running cannot be deleted; that failure is ignored, and
                    // the whole cleanup is wrapped so it never stops the uninstall.
                    try { File.Delete(f); } catch (Exception) { }
                }
            }
            catch (Exception) { }
        }
    }
}
