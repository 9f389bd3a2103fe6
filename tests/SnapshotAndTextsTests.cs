using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace LordaTor.Setup.Tests
{
    public class SnapshotAndTextsTests : Scratch
    {
        static readonly string[] Screens = { "install", "installed", "confirm", "working", "close-app", "done", "error", "uninstall", "removed", "not-installed" };

        [Fact]
        public void SnapshotPaintsEveryScreenInEveryLanguageAndInstallsNothing()
        {
            string dir = Path.Combine(Root, "snap");
            Assert.Equal(0, Run("setup.exe", "/snapshot:" + dir));

            string[] expected = (from s in Screens from l in new[] { "ru", "en", "de", "zh" } select s + "-" + l + ".png").ToArray();
            Assert.Equal(expected.OrderBy(n => n), Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            foreach (string f in expected)
            {
                using (var b = new Bitmap(Path.Combine(dir, f))) { Assert.Equal(new Size(640, 500), b.Size); }
            }
            Assert.False(Directory.Exists(Layout.InstallDir));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Layout.UninstallKey)) { Assert.Null(key); }
        }

        [Theory]
        [InlineData("DE", "de")]
        [InlineData("fr", "en")]
        public void LanguageCodeAnyCaseUnknownGivesEnglish(string code, string lang)
        {
            Assert.Equal(lang, Texts.For(code).Lang);
        }

        [Fact]
        public void NoLanguageMeansTheSystemUiLanguage()
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");
            try { Assert.Equal("de", Texts.For(null).Lang); }
            finally { Thread.CurrentThread.CurrentUICulture = before; }
        }
    }
}
