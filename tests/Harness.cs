using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using LordaTor.Setup;
using Microsoft.Win32;
using Xunit;

// Every test runs the programs of out/ against the one test registry key and credential store.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LordaTor.Setup.Tests
{
    /// <summary>
    /// A scratch folder that LORDATOR_SETUP_TEST points at, so every path of Layout.Detect lies
    /// inside it; TEMP is inside it too. The test key and credentials start empty.
    /// </summary>
    public abstract class Scratch : IDisposable
    {
        internal readonly Layout Layout;
        protected readonly string Root, Temp, Credentials;
        static readonly string Out = FindOut();

        protected Scratch()
        {
            Root = Path.Combine(Path.GetTempPath(), "lordator-test-" + Guid.NewGuid().ToString("N"));
            Temp = Path.Combine(Root, "tmp");
            Directory.CreateDirectory(Temp);
            Environment.SetEnvironmentVariable(Layout.TestVariable, Root);
            Layout = Layout.Detect();
            Registry.CurrentUser.DeleteSubKeyTree(Layout.UninstallKey, false);
            Credentials = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".credentials");
            Directory.CreateDirectory(Credentials);
            foreach (string f in Directory.GetFiles(Credentials, "*" + Layout.CredentialPrefix + "*")) { File.Delete(f); }
        }

        public void Dispose()
        {
            Shell("pkill", "-KILL -f " + Root);
            Registry.CurrentUser.DeleteSubKeyTree(Layout.UninstallKey, false);
            Installer.TryDelete(Root);
        }

        static string FindOut()
        {
            for (string d = AppDomain.CurrentDomain.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
            {
                if (File.Exists(Path.Combine(d, "out", "setup.exe"))) { return Path.Combine(d, "out"); }
            }
            throw new InvalidOperationException("out/setup.exe is not built");
        }

        /// <summary>A program of out/, or a full path, started by mono as a user starts it.</summary>
        protected Process Start(string exe, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Out, exe) + "\" " + string.Join(" ", args));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["TMPDIR"] = Temp;
            return Process.Start(psi);
        }

        protected int Run(string exe, params string[] args)
        {
            using (Process p = Start(exe, args))
            {
                Assert.True(p.WaitForExit(120000), exe + " did not end");
                return p.ExitCode;
            }
        }

        protected static string Shell(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>True while a process whose command line holds text is running.</summary>
        protected static bool Running(string text)
        {
            return Shell("pgrep", "-f \"" + text + "\"") != "";
        }

        protected void Installed(string version)
        {
            Assert.True(File.Exists(Layout.AppPath));
            Assert.True(File.Exists(Layout.UninstallPath));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Layout.UninstallKey))
            {
                Assert.Equal(version, key.GetValue("DisplayVersion"));
            }
        }

        protected void Removed()
        {
            Assert.False(Directory.Exists(Layout.InstallDir));
            Assert.False(File.Exists(Path.Combine(Layout.StartMenuDir, Layout.ShortcutName)));
            Assert.False(File.Exists(Path.Combine(Layout.DesktopDir, Layout.ShortcutName)));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Layout.UninstallKey)) { Assert.Null(key); }
        }

        /// <summary>A data file and credentials under both of WipeData's prefixes and under another name.</summary>
        protected string[] AddData()
        {
            Directory.CreateDirectory(Layout.DataDir);
            File.WriteAllText(Path.Combine(Layout.DataDir, "mail.db"), "mail");
            string[] creds = { Layout.CredentialPrefix + "imap", "key_" + Layout.CredentialPrefix + "db", "other_" + Layout.CredentialPrefix };
            foreach (string c in creds) { File.WriteAllText(Path.Combine(Credentials, c), "secret"); }
            return creds;
        }

        protected void DataWiped(string[] creds, bool wiped)
        {
            Assert.Equal(!wiped, File.Exists(Path.Combine(Layout.DataDir, "mail.db")));
            Assert.Equal(!wiped, File.Exists(Path.Combine(Credentials, creds[0])));
            Assert.Equal(!wiped, File.Exists(Path.Combine(Credentials, creds[1])));
            Assert.True(File.Exists(Path.Combine(Credentials, creds[2])));
        }

        /// <summary>
        /// Puts a native program in the app's place and starts it, as a running copy of the app;
        /// ignoring SIGTERM, it stays through the quit message.
        /// </summary>
        protected void StartNativeApp(bool ignoreQuit)
        {
            File.Copy("/bin/sleep", Layout.AppPath, true);
            Shell("chmod", "+x \"" + Layout.AppPath + "\"");
            string trap = ignoreQuit ? "trap '' TERM; " : "";
            Process.Start(new ProcessStartInfo("sh", "-c \"" + trap + "exec '" + Layout.AppPath + "' 600\"") { UseShellExecute = false });
            Thread.Sleep(300);
        }

        /// <summary>
        /// The wizard of a program of out/ in its window under Xvfb, driven by clicks and keys
        /// through xdotool and read from screenshots.
        /// </summary>
        protected sealed class Wizard : IDisposable
        {
            // Spots of the 640 × 500 layout of SetupWindow: the first button (right), the second
            // (left), the alert, the check box, and the second choice.
            public static readonly Point First = new Point(588, 448), Second = new Point(52, 448),
                Alert = new Point(70, 247), Check = new Point(36, 236), SecondChoice = new Point(320, 350);

            readonly Process process;
            readonly string window, shot;

            public Wizard(Scratch s, string exe, params string[] args)
            {
                process = s.Start(exe, args);
                window = Shell("timeout", "30 xdotool search --sync --onlyvisible --name Normetor").Split('\n')[0];
                Assert.NotEqual("", window);
                shot = Path.Combine(s.Root, "shot.png");
            }

            public void Click(Point p)
            {
                Shell("xdotool", "mousemove --window " + window + " " + p.X + " " + p.Y + " click 1");
            }

            public void Escape()
            {
                Shell("xdotool", "windowfocus --sync " + window + " key Escape");
            }

            Color Pixel(Point p)
            {
                Shell("import", "-window " + window + " " + shot);
                using (var b = new Bitmap(shot)) { return b.GetPixel(p.X, p.Y); }
            }

            /// <summary>Waits until the spot shows the colour, that is, until a screen is up.</summary>
            public void Shows(Point p, Color c)
            {
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                Color now;
                while ((now = Pixel(p)).ToArgb() != c.ToArgb())
                {
                    Assert.True(DateTime.UtcNow < end, "at " + p + " " + now + " instead of " + c);
                    Thread.Sleep(200);
                }
                Thread.Sleep(200);
            }

            public int Exit()
            {
                Assert.True(process.WaitForExit(30000), "the window did not close");
                return process.ExitCode;
            }

            public void Dispose()
            {
                if (!process.HasExited) { process.Kill(); }
                process.Dispose();
            }
        }
    }
}
