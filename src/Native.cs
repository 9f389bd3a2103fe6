/*
 * Wraps the Win32 and COM calls the installer needs: writing and reading .lnk shortcuts through
 * the shell link object, finding a process's top-level windows and posting a registered message to
 * them, reading a process's full image path, and deleting Credential Manager entries by name
 * prefix. The class holds no state between calls. Methods that obtain a COM object, a process
 * handle or a credential buffer release it in a finally block, so a failing call in the middle
 * leaves nothing open.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LordaTor.Setup
{
    /// <summary>
    /// Thin P/Invoke over the OS pieces the installer needs. All calling
    /// conventions and struct layouts live here, next to the code that
    /// uses them.
    /// </summary>
    internal static class Native
    {
        // ---------------------------------------------------------------- shell link

        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        [ClassInterface(ClassInterfaceType.None)]
        private class CShellLink { }

        /// <summary>
        /// COM calls interface methods by their slot position, not by name, so the members below
        /// must keep exactly this order and count. Reordering or dropping one makes a call land on
        /// a different native method.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            /// <summary>
            /// The caller passes a buffer and its capacity in characters; the native side fills the
            /// buffer with the link target.
            /// </summary>
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int max, IntPtr data, int flags);
            void GetIDList(out IntPtr list);
            void SetIDList(IntPtr list);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int max);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder dir, int max);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string dir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder args, int max);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string args);
            void GetHotkey(out short key);
            void SetHotkey(short key);
            void GetShowCmd(out int cmd);
            void SetShowCmd(int cmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder path, int max, out int index);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string path, int index);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string path, int reserved);
            void Resolve(IntPtr hwnd, int flags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
        }

        /// <summary>
        /// The same COM object also serves as IPersistFile, so it is cast to that interface to
        /// write the .lnk file once the target, working directory, description and icon are set.
        /// </summary>
        public static void CreateShortcut(string lnk, string target, string workDir, string description)
        {
            var link = (IShellLinkW)new CShellLink();
            try
            {
                link.SetPath(target);
                link.SetWorkingDirectory(workDir);
                link.SetDescription(description);
                // The icon is taken from the target executable at index 0, the same icon the
                // uninstall entry's DisplayIcon names with its ",0" suffix.
                link.SetIconLocation(target, 0);
                ((System.Runtime.InteropServices.ComTypes.IPersistFile)link).Save(lnk, true);
            }
            finally
            {
                // Released in finally so the COM object is freed even when a setter or Save
                // throws.
                Marshal.ReleaseComObject(link);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the link cannot be loaded or read, so callers only
        /// need a null check.
        /// </summary>
        public static string ShortcutTarget(string lnk)
        {
            var link = (IShellLinkW)new CShellLink();
            try
            {
                ((System.Runtime.InteropServices.ComTypes.IPersistFile)link).Load(lnk, 0);
                var sb = new StringBuilder(1024);
                // The target path is read into a 1024-character buffer with no extra flags.
                link.GetPath(sb, sb.Capacity, IntPtr.Zero, 0);
                return sb.ToString();
            }
            catch (Exception) { return null; }
            finally { Marshal.ReleaseComObject(link); }
        }

        // ------------------------------------------------------------------ windows

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr param);

        /// <summary>
        /// EnumWindows visits top-level windows only, and calls the callback synchronously before
        /// it returns.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc proc, IntPtr param);

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hwnd, out int pid);

        /// <summary>
        /// Collects every top-level window owned by pid. The callback closes over found and pid,
        /// and it is needed only during the synchronous EnumWindows call, so nothing has to keep it
        /// alive afterwards.
        /// </summary>
        public static List<IntPtr> WindowsOf(int pid)
        {
            var found = new List<IntPtr>();
            EnumWindows(delegate(IntPtr hwnd, IntPtr param)
            {
                int owner;
                GetWindowThreadProcessId(hwnd, out owner);
                if (owner == pid) { found.Add(hwnd); }
                // Returning true keeps the enumeration going; false would stop it after the first
                // window.
                return true;
            }, IntPtr.Zero);
            return found;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessageW(string name);

        [DllImport("user32.dll")]
        private static extern bool PostMessageW(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Posts the quit message the app registers for itself to every window
        /// of the given process.
        /// </summary>
        public static void PostQuit(int pid, string messageName)
        {
            // Registering the same name returns the same message id system-wide, so the installer
            // and the app obtain the same number. A result of 0 means registration failed, and
            // nothing is posted.
            int msg = RegisterWindowMessageW(messageName);
            if (msg == 0) { return; }
            foreach (IntPtr hwnd in WindowsOf(pid))
            {
                // Posting does not wait for the window to handle the message; CloseRunning polls
                // the process list to see whether the app has exited.
                PostMessageW(hwnd, msg, IntPtr.Zero, IntPtr.Zero);
            }
        }

        // ---------------------------------------------------------------- processes

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(int access, bool inherit, int pid);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool QueryFullProcessImageNameW(IntPtr process, int flags, StringBuilder name, ref int size);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The limited query right is enough for QueryFullProcessImageNameW.
        /// </summary>
        private const int ProcessQueryLimitedInformation = 0x1000;

        /// <summary>Full path of a process image, or null if it cannot be read.</summary>
        public static string ImagePath(int pid)
        {
            // A process that has exited or refuses access gives no handle, so the method returns
            // null and RunningCopies skips that process.
            IntPtr p = OpenProcess(ProcessQueryLimitedInformation, false, pid);
            if (p == IntPtr.Zero) { return null; }
            try
            {
                var sb = new StringBuilder(1024);
                int size = sb.Capacity;
                // size goes in as the buffer capacity in characters and comes back as the number
                // of characters written, so ToString(0, size) yields exactly the path. A flags
                // value of 0 asks for the Win32 path form.
                return QueryFullProcessImageNameW(p, 0, sb, ref size) ? sb.ToString(0, size) : null;
            }
            finally
            {
                CloseHandle(p);
            }
        }

        // -------------------------------------------------------------- credentials

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct Credential
        {
            /// <summary>
            /// Mirrors the native credential record field by field in sequential layout. Only
            /// TargetName and Type are read from it.
            /// </summary>
            public int Flags;
            public int Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public long LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredEnumerateW(string filter, int flags, out int count, out IntPtr credentials);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDeleteW(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);

        /// <summary>
        /// Removes every credential whose name starts with prefix. Enumerated
        /// with a wildcard filter and matched again by exact prefix.
        /// </summary>
        public static int DeleteCredentials(string prefix)
        {
            int count;
            IntPtr set;
            // The trailing asterisk makes the enumeration a prefix wildcard. If the call fails,
            // the method returns 0 and frees nothing, because set holds no buffer.
            if (!CredEnumerateW(prefix + "*", 0, out count, out set)) { return 0; }

            var victims = new List<KeyValuePair<string, int>>();
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // set points to an array of count pointers, one per credential record; the
                    // i-th pointer sits at offset i * IntPtr.Size.
                    IntPtr p = Marshal.ReadIntPtr(set, i * IntPtr.Size);
                    var c = (Credential)Marshal.PtrToStructure(p, typeof(Credential));
                    string name = Marshal.PtrToStringUni(c.TargetName);
                    // Names are checked again with an ordinal, case-sensitive comparison, so only
                    // names that begin with exactly prefix are deleted.
                    if (name != null && name.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        // Name and type are copied into managed memory before CredFree releases
                        // the buffer that held them. Deletion runs only after enumeration is
                        // finished.
                        victims.Add(new KeyValuePair<string, int>(name, c.Type));
                    }
                }
            }
            finally
            {
                CredFree(set);
            }

            int removed = 0;
            foreach (KeyValuePair<string, int> v in victims)
            {
                // A delete needs both the name and the type. Failed deletes are skipped, and the
                // return value counts only the credentials actually removed.
                if (CredDeleteW(v.Key, v.Value, 0)) { removed++; }
            }
            return removed;
        }
    }
}
