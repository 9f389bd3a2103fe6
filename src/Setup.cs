/*
 * Declares the wizard's shared vocabulary: alert, button and install-mode enums, two callback
 * signatures, and the build version string.
 */
using System;
using System.IO.Compression;
using System.Windows.Forms;

namespace LordaTor.Setup;

// ══════════════════════════════ мастер ═════════════════════════════════════

enum AlertKind { None, Warn, Err }
enum ButtonKind { Primary, Secondary, Danger }
enum InstallMode { Install, Update, Fresh }

delegate void Progress(string step, double share);
delegate bool WaitForClose(bool stillRunning);

static class BuildInfo {
    public const string Version = "0.1.10";
}
