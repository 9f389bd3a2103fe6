/*
 * Builds the five wizard fonts for a given layout scale. Load first reads the embedded font files
 * into private collections. For Chinese it uses a system family that has the needed glyphs; for
 * any other language it pairs each embedded family with a system fallback per role. Every font
 * goes through Make, which creates it in pixel units and steps down to another available style
 * rather than fail.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace LordaTor.Setup;

// ══════════════════════════════ шрифты ═════════════════════════════════════-
// Onest и Commissioner лежат в exe ресурсами, иначе на компьютере
// пользователя встала бы совсем другая гарнитура. Ресурса нет => системный
// шрифт, установка всё равно работает.

sealed class Fonts {
    // Коллекции держим до конца работы, чтобы шрифты из памяти не пропали.
    static readonly List<PrivateFontCollection> Keep = new List<PrivateFontCollection>();

    /// <summary>
    /// Load sets all five, sized in pixels: at s = 1.25 Heading is 23 × 1.25 = 28.75 px with the
    /// embedded family, or 22 × 1.25 = 27.5 px with the fallback.
    /// </summary>
    public Font Heading, Body, Strong, Small, Button;

    // s — масштаб вёрстки. Для китайского берём системный Microsoft YaHei:
    // в Onest и Commissioner нет иероглифов.
    public static Fonts Load(float s, string lang) {
        var c = new Fonts();
        var r = Family("Onest-400.ttf");
        var m = Family("Onest-600.ttf");
        var b = Family("Commissioner-800.ttf");
        if (lang == "zh") {
            var zh = SystemFamily("Microsoft YaHei UI") ?? SystemFamily("Microsoft YaHei") ?? FontFamily.GenericSansSerif;
            c.Heading = Make(zh, 22 * s, FontStyle.Bold);
            c.Body = Make(zh, 15 * s, FontStyle.Regular);
            c.Strong = Make(zh, 15 * s, FontStyle.Bold);
            c.Small = Make(zh, 13.5f * s, FontStyle.Regular);
            c.Button = Make(zh, 15 * s, FontStyle.Bold);
            return c;
        }
        var rp = SystemFamily("Segoe UI") ?? FontFamily.GenericSansSerif;
        // The embedded heavy face already carries its weight, so it is asked for Regular; only the
        // system fallback needs Bold, and it starts one unit smaller before scaling.
        c.Heading = b != null ? Make(b, 23 * s, FontStyle.Regular) : Make(rp, 22 * s, FontStyle.Bold);
        c.Body = Make(r ?? rp, 15 * s, FontStyle.Regular);
        c.Strong = m != null ? Make(m, 15 * s, FontStyle.Regular) : Make(rp, 15 * s, FontStyle.Bold);
        c.Small = Make(r ?? rp, 13.5f * s, FontStyle.Regular);
        c.Button = m != null ? Make(m, 15 * s, FontStyle.Regular) : Make(rp, 15 * s, FontStyle.Bold);
        return c;
    }

    // Нужного начертания нет => пробуем Regular, затем Bold.
    static Font Make(FontFamily ff, float px, FontStyle style) {
        var pick = new[] { style, FontStyle.Regular, FontStyle.Bold };
        for (var i = 0; i < pick.Length; i++)
            if (ff.IsStyleAvailable(pick[i])) return new Font(ff, px, pick[i], GraphicsUnit.Pixel);
        return new Font(FontFamily.GenericSansSerif, px, style, GraphicsUnit.Pixel);
    }

    // Семейства нет => null. Имя сверяем, чтобы не принять подставленное.
    static FontFamily SystemFamily(string name) {
        try { var f = new FontFamily(name); return f.Name == name ? f : null; }
        catch (ArgumentException) { return null; }
    }

    static FontFamily Family(string resource) {
        var asm = System.Reflection.Assembly.GetExecutingAssembly();
        using (var s = asm.GetManifestResourceStream(resource)) {
            if (s == null) return null;
            var bytes = new byte[s.Length];
            // Stream.Read may return fewer bytes than asked, so the loop keeps reading at the
            // current offset until the buffer is full.
            var read = 0; while (read < bytes.Length) read += s.Read(bytes, read, bytes.Length - read);
            var ptr = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            var pfc = new PrivateFontCollection();
            // AddMemoryFont takes a pointer to unmanaged memory, which is why the bytes are first
            // copied out of the managed array into a block from AllocCoTaskMem.
            pfc.AddMemoryFont(ptr, bytes.Length);
            Keep.Add(pfc); // память под шрифт не отдаётся
            return pfc.Families.Length > 0 ? pfc.Families[0] : null;
        }
    }
}
