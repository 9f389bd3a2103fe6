/*
 * Holds the fixed colour set for the setup screens as static read-only fields. Each colour is
 * built once from a 24-bit RGB hex literal through Hex.
 */
using System.Drawing;

namespace LordaTor.Setup {
    internal static class Palette {
        /// <summary>
        /// Splits a 0xRRGGBB integer into its red, green and blue bytes with shifts and masks, and
        /// fixes alpha at 255 so every colour is opaque. For 0x1F5470 that gives red 31, green 84
        /// and blue 112. The masks drop any bits above the low 24.
        /// </summary>
        private static Color Hex(int rgb) {
            return Color.FromArgb(255, (rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
        }

        public static readonly Color Bg = Hex(0xF4F7F8);
        public static readonly Color Surface = Hex(0xFFFFFF);
        public static readonly Color Line = Hex(0xDCE4E7);
        public static readonly Color Line2 = Hex(0xC9D5DA);
        public static readonly Color Ink = Hex(0x182B3A);
        public static readonly Color InkSoft = Hex(0x4B5E6B);
        public static readonly Color Dark = Hex(0x1F5470);
        public static readonly Color Dark2 = Hex(0x2B8193);
        public static readonly Color DarkDeep = Hex(0x12364A);
        public static readonly Color OnDarkSoft = Hex(0xDCEEF6);
        public static readonly Color Accent = Hex(0x46E0CC);
        public static readonly Color AccentInk = Hex(0x087266);
        public static readonly Color Mint = Hex(0xD5F7F2);
        public static readonly Color ErrInk = Hex(0xC2362B);
        public static readonly Color ErrBg = Hex(0xFDE5E2);
        public static readonly Color ErrHi = Hex(0xE5483B);
        public static readonly Color WarnInk = Hex(0xA3400A);
        public static readonly Color WarnBg = Hex(0xFFE4D2);
        public static readonly Color WarnHi = Hex(0xE8691C);
    }
}
