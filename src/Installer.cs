using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace LordaTor.Setup
{
    internal sealed class InstalledInfo
    {
        public bool Installed;
        public string Version;
    }

    internal sealed class SetupException : Exception
    {
        public SetupException(string message) : base(message) { }
        public SetupException(string message, Exception inner) : base(message, inner) { }
    }

    internal sealed class Installer
    {
        public const string ImageResource = "image.zip";

        private readonly Layout layout;
        private readonly Texts texts;

        public Installer(Layout layout, Texts texts)
        {
            this.layout = layout;
            this.texts = texts;
        }

        public Layout Layout { get { return layout; } }

        public static bool HasImage()
        {
            foreach (string n in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                // Exact, case-sensitive match on the resource name.
                if (n == ImageResource) { return true; }
            }
            return false;
        }

        /// <summary>What is already on this account, read from HKCU.</summary>
        public InstalledInfo Installed()
        {
            InstalledInfo i = new InstalledInfo();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(layout.UninstallKey))
            {
                if (key != null)
                {
                    i.Installed = true;
                    i.Version = key.GetValue("DisplayVersion") as string;
                }
            }
            // The app file alone counts as installed even without the registry entry, so a partial
            // earlier install is upgraded. Version is null then.
            if (File.Exists(layout.AppPath)) { i.Installed = true; }
            return i;
        }

        /// <summary>
        /// Installs into a sibling directory, closes the running copy and swaps
        /// the two, so the install root is either the previous complete install
        /// or the new one, never a half-written mixture.
        /// </summary>
        public void Install(InstallMode mode, Progress progress, WaitForClose wait)
        {
            // Runs before extraction so a crashed earlier swap is resolved before a new staging
            // folder appears.
            CleanLeftovers();

            try
            {
                progress(texts.StepExtract, 0.02);
                string staging = layout.StagingDir;
                Extract(staging, delegate(double share)
                {
                    // Progress bands: extraction 0.02–0.62, close 0.65, wipe 0.75, swap 0.85,
                    // shortcuts 0.93–1.0. Halfway through extraction gives 0.02 + 0.5 × 0.6 =
                    // 0.32.
                    progress(texts.StepExtract, 0.02 + share * 0.6);
                });

                progress(texts.StepClose, 0.65);
                CloseRunning(wait);

                // Wiping waits until the app is closed, so it no longer holds the data files.
                if (mode == InstallMode.Fresh)
                {
                    progress(texts.StepWipe, 0.75);
                    WipeData();
                }

                progress(texts.StepReplace, 0.85);
                Swap();
            }
            catch (Exception)
            {
                // Only staging is dropped here; Swap restores the old install itself. Data already
                // wiped in Fresh mode stays wiped.
                TryDelete(layout.StagingDir);
                throw;
            }

            // Outside the try: the new install is already in place, so a failure from here on
            // propagates without undoing it.
            progress(texts.StepShortcuts, 0.93);
            CreateShortcuts();
            WriteUninstallEntry();

            // Best effort. A leftover .old folder is removed by the next CleanLeftovers or Swap.
            TryDelete(layout.OldDir);
            progress(texts.StepShortcuts, 1.0);
        }

        private void Extract(string target, Action<double> share)
        {
            // Staging is recreated empty so files from an earlier extraction cannot mix in.
            if (Directory.Exists(target)) { Directory.Delete(target, true); }
            Directory.CreateDirectory(target);
            string root = Path.GetFullPath(target).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(ImageResource))
            {
                if (s == null) { throw new SetupException(texts.ErrNoImage); }
                using (var zip = new ZipArchive(s, ZipArchiveMode.Read))
                {
                    int total = zip.Entries.Count;
                    int done = 0;
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        // The archive is ours and fixed, but refuse to write
                        // outside the staging directory all the same.
                        string dest = Path.GetFullPath(Path.Combine(target, e.FullName.Replace('/', '\\')));
                        // Because root ends in a separator, both "..\" entries and sibling paths
                        // sharing the prefix fail this check.
                        if (!dest.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new SetupException("bad path in image: " + e.FullName);
                        }
                        // Entries ending in "/" are directory records with no data.
                        if (e.FullName.EndsWith("/"))
                        {
                            Directory.CreateDirectory(dest);
                        }
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(dest));
                            using (Stream inp = e.Open())
                            using (FileStream outp = File.Create(dest))
                            {
                                inp.CopyTo(outp);
                            }
                        }
                        done++;
                        // Progress fires every 8 entries and on the last. With 20 entries that is
                        // at 8, 16 and 20.
                        if ((done & 7) == 0 || done == total)
                        {
                            share((double)done / Math.Max(1, total));
                        }
                    }
                }
            }

            // A build that packed the wrong tree must not be installed.
            if (!File.Exists(Path.Combine(target, Layout.AppExe))
                || !File.Exists(Path.Combine(target, Layout.UninstallExe)))
            {
                throw new SetupException(texts.ErrNoImage);
            }
        }

        /// <summary>
        /// Puts the staged directory in place. The old one goes aside first so
        /// the new one is never mixed with it; if moving the new one in fails
        /// the old install is restored.
        /// </summary>
        private void Swap()
        {
            // The parent of the install root may not exist on a first install.
            Directory.CreateDirectory(Path.GetDirectoryName(layout.InstallDir));
            bool hadOld = false;
            if (Directory.Exists(layout.InstallDir))
            {
                // If .old cannot be cleared, the rename below would fail. Aborting here leaves the
                // current install untouched.
                TryDelete(layout.OldDir);
                if (Directory.Exists(layout.OldDir))
                {
                    // Couldn't clear the previous copy's leftover. Abort before
                    // touching anything else.
                    throw new SetupException(texts.ErrBusy);
                }
                MoveWithRetry(layout.InstallDir, layout.OldDir);
                hadOld = true;
            }

            try
            {
                MoveWithRetry(layout.StagingDir, layout.InstallDir);
            }
            catch (Exception)
            {
                if (hadOld)
                {
                    // A single plain attempt. If it fails, InstallDir is missing and .old remains,
                    // which the next CleanLeftovers moves back.
                    try { Directory.Move(layout.OldDir, layout.InstallDir); }
                    catch (Exception) { }
                }
                throw;
            }
        }

        /// <summary>
        /// The move is retried because antivirus scanners may hold freshly
        /// written executables for a second or two after closing them.
        /// </summary>
        private void MoveWithRetry(string from, string to)
        {
            // Five attempts with a 1-second sleep after each of the first four, so about 4 seconds
            // before ErrBusy.
            int attempts = 0;
            while (true)
            {
                try
                {
                    Directory.Move(from, to);
                    return;
                }
                catch (IOException e)
                {
                    if (++attempts >= 5) { throw new SetupException(texts.ErrBusy, e); }
                }
                catch (UnauthorizedAccessException e)
                {
                    if (++attempts >= 5) { throw new SetupException(texts.ErrBusy, e); }
                }
                Thread.Sleep(1000);
            }
        }

        private void CreateShortcuts()
        {
            // The test label keeps test shortcuts apart from real ones.
            string desc = layout.Test ? Layout.ProductName + " (test)" : Layout.ProductName;
            foreach (string dir in new string[] { layout.StartMenuDir, layout.DesktopDir })
            {
                Directory.CreateDirectory(dir);
                Native.CreateShortcut(
                    Path.Combine(dir, Layout.ShortcutName),
                    layout.AppPath, layout.InstallDir, desc);
            }
        }

        private void WriteUninstallEntry()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(layout.UninstallKey))
            {
                key.SetValue("DisplayName", Layout.ProductName);
                key.SetValue("DisplayVersion", Program.Version);
                key.SetValue("Publisher", Layout.Publisher);
                key.SetValue("DisplayIcon", layout.AppPath + ",0");
                key.SetValue("InstallLocation", layout.InstallDir);
                // Quoting keeps a path with spaces one argument. The quiet form appends /S, which
                // Parse reads as silent.
                key.SetValue("UninstallString", "\"" + layout.UninstallPath + "\"");
                key.SetValue("QuietUninstallString", "\"" + layout.UninstallPath + "\" /S");
                // Local date in yyyyMMdd form.
                key.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd"));
                key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                // EstimatedSize is in kilobytes: 52,428,800 bytes gives 51200.
                key.SetValue("EstimatedSize", (int)(FolderSize(layout.InstallDir) / 1024), RegistryValueKind.DWord);
            }
        }

        private static long FolderSize(string dir)
        {
            long total = 0;
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                total += new FileInfo(f).Length;
            }
            return total;
        }

        /// <summary>
        /// Clears what a failed earlier attempt may have left. The staging
        /// directory is always safe to drop. The previous install, by contrast,
        /// is the only working copy if the swap half-finished, so it is moved
        /// back into place rather than deleted.
        /// </summary>
        private void CleanLeftovers()
        {
            // A missing install root beside an existing .old means a swap stopped between its two
            // moves.
            if (!Directory.Exists(layout.InstallDir) && Directory.Exists(layout.OldDir))
            {
                try { Directory.Move(layout.OldDir, layout.InstallDir); }
                catch (Exception) { }
            }
            TryDelete(layout.StagingDir);
            // If .old was moved back it is gone by now; otherwise a complete install exists and
            // .old is stale. With no install root, .old is the only working copy and stays.
            if (Directory.Exists(layout.InstallDir)) { TryDelete(layout.OldDir); }
        }

        /// <summary>
        /// Ids of the running copies of the app that were started from the
        /// install directory.
        /// </summary>
        public List<int> RunningCopies()
        {
            var pids = new List<int>();
            string dir = Path.GetFullPath(layout.InstallDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Name alone would match copies run from elsewhere. Only images under this install
            // folder are kept, and unreadable paths are left out.
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Layout.AppExe)))
            {
                // Each Process holds a handle and is disposed on every turn.
                using (p)
                {
                    string path = Native.ImagePath(p.Id);
                    if (path != null
                        && path.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
                    {
                        pids.Add(p.Id);
                    }
                }
            }
            return pids;
        }

        /// <summary>
        /// Asks the running copy to go through its own close path by posting
        /// the quit message registered by the app, and waits for it to exit.
        /// Once the polite wait is over, the caller decides whether to keep
        /// waiting. Deadlines are absolute, not counted in loop turns.
        /// </summary>
        private void CloseRunning(WaitForClose wait)
        {
            List<int> pids = RunningCopies();
            if (pids.Count == 0) { return; }

            DateTime deadline = DateTime.UtcNow + PoliteWait;
            DateTime postedQuit = DateTime.MinValue;

            while (true)
            {
                // Re-read each turn so exited copies drop out and newly started ones are included.
                pids = RunningCopies();
                if (pids.Count == 0) { return; }

                // Re-post every two seconds for the whole wait, not once.
                if (DateTime.UtcNow >= postedQuit)
                {
                    foreach (int pid in pids)
                    {
                        Native.PostQuit(pid, Layout.QuitMessage);
                    }
                    postedQuit = DateTime.UtcNow.AddSeconds(2);
                }

                // wait is consulted only after the polite wait, then on every 500 ms turn. While
                // it returns true, nothing here ends the loop.
                if (DateTime.UtcNow >= deadline && !wait(true))
                {
                    throw new SetupException(texts.ErrCanceled);
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Removes the user's data directory and the credentials the app
        /// stored under its prefixes.
        /// </summary>
        public void WipeData()
        {
            if (Directory.Exists(layout.DataDir))
            {
                try
                {
                    // A locked file aborts the wipe before any credential is touched.
                    Directory.Delete(layout.DataDir, true);
                }
                catch (Exception e)
                {
                    throw new SetupException(texts.ErrBusy, e);
                }
            }
            Native.DeleteCredentials(layout.CredentialPrefix);
            Native.DeleteCredentials("key_" + layout.CredentialPrefix);

            // The parent directory (%APPDATA%\ru.normetor) may hold other
            // products. Remove it only when nothing is left.
            string parent = Path.GetDirectoryName(layout.DataDir);
            try
            {
                if (Directory.Exists(parent) && Directory.GetFileSystemEntries(parent).Length == 0)
                {
                    // Non-recursive delete; it fails if something appeared meanwhile, and that
                    // failure is ignored.
                    Directory.Delete(parent);
                }
            }
            catch (Exception) { }
        }

        public void Uninstall(bool deleteData, Progress progress, WaitForClose wait)
        {
            progress(texts.StepClose, 0.1);
            CloseRunning(wait);

            progress(texts.StepRemove, 0.4);
            // Shortcuts go first, so none is left pointing at removed files if a later step fails.
            foreach (string dir in new string[] { layout.StartMenuDir, layout.DesktopDir })
            {
                string lnk = Path.Combine(dir, Layout.ShortcutName);
                if (File.Exists(lnk)) { File.Delete(lnk); }
            }

            if (Directory.Exists(layout.InstallDir))
            {
                TryDelete(layout.OldDir);
                // Renaming first fails as a whole while any file is open, instead of deleting part
                // of the tree. The delete after it is best effort.
                MoveWithRetry(layout.InstallDir, layout.OldDir);
                TryDelete(layout.OldDir);
            }
            TryDelete(layout.StagingDir);

            RemoveAutostart();
            if (deleteData)
            {
                progress(texts.StepWipe, 0.7);
                WipeData();
                if (!layout.Test) { RemoveNotificationRegistration(); }
            }
            // The entry goes last, so an earlier failure leaves it listed and removal can be run
            // again. false means a missing key does not throw.
            Registry.CurrentUser.DeleteSubKeyTree(layout.UninstallKey, false);
            progress(texts.StepRemove, 1.0);
        }

        private void RemoveAutostart()
        {
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Run", true))
            {
                if (run == null) { return; }
                string v = run.GetValue(Layout.ProductName) as string;
                // Only remove an entry that points at this directory: it may
                // belong to another copy the user still keeps.
                if (v != null
                    && v.Trim('"', ' ').StartsWith(layout.InstallDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
                        StringComparison.OrdinalIgnoreCase))
                {
                    run.DeleteValue(Layout.ProductName, false);
                }
            }
        }

        private static void RemoveNotificationRegistration()
        {
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(
                    @"Software\Classes\AppUserModelId\LordaTor", false);
                Registry.CurrentUser.DeleteSubKeyTree(
                    @"Software\Classes\CLSID\{6f3b0f8e-2c4a-4f57-9b1e-7a3d5c2e9a41}", false);
            }
            catch (Exception) { }
        }

        public void StartApp()
        {
            Process.Start(new ProcessStartInfo(layout.AppPath)
            {
                WorkingDirectory = layout.InstallDir,
                UseShellExecute = false,
            }).Dispose();
        }

        /// <summary>Best effort; a copy we cannot delete must not fail the run.</summary>
        public static void TryDelete(string dir)
        {
            // Recursive. A swallowed failure leaves the folder in place; callers that depend on it
            // check Directory.Exists afterwards.
            try { if (Directory.Exists(dir)) { Directory.Delete(dir, true); } }
            catch (Exception) { }
        }

        /// <summary>
        /// Time given to the app to close on its own before the caller is asked.
        /// </summary>
        private static readonly TimeSpan PoliteWait = TimeSpan.FromSeconds(10);
    }
}
