/*
 * Gives WPF windows a title bar, border and caption text color that follow the app theme, by
 * setting DWM attributes on each window's handle. Attach records a window with its caption color
 * source and an optional dark flag. The colors are applied when the window's handle is created,
 * and the entry is dropped when the window closes. After a theme switch, RefreshAll reapplies the
 * colors to every recorded window. Any DWM failure is ignored, which leaves the window with its
 * default look.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace LormeZo.Helpers
{
    // สีแถบชื่อ "จริง" ของหน้าต่าง (DWM) ตามพื้นมืด/สว่าง
    public static class Chrome
    {
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private const int DWMWA_BORDER_COLOR = 34;
        private const int DWMWA_CAPTION_COLOR = 35;
        private const int DWMWA_TEXT_COLOR = 36;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

        /// <summary>
        /// Caption is either a "#" hex color or a resource key naming a SolidColorBrush; a null
        /// Dark means dark mode is derived from that color's brightness.
        /// </summary>
        private static readonly Dictionary<Window, (string Caption, bool? Dark)> Attached = new Dictionary<Window, (string Caption, bool? Dark)>();

        public static void Attach(Window w, string caption = "SidebarBrush", bool? dark = null)
        {
            Attached[w] = (caption, dark);
            // SourceInitialized fires once, when the handle is created, so a window attached after
            // that gets its colors only from RefreshAll.
            w.SourceInitialized += (_, _) => Apply(w);
            w.Closed += (_, _) => Attached.Remove(w);
        }

        // สลับธีม: ใช้สีแถบชื่อ เส้นขอบ และมุมใหม่กับทุกหน้าต่างที่ผูกไว้
        public static void RefreshAll()
        {
            foreach (var w in new List<Window>(Attached.Keys))
                Apply(w);
        }

        /// <summary>
        /// DWM expects COLORREF order 0x00BBGGRR, e.g. R=0x11, G=0x22, B=0x33 gives 0x00332211.
        /// </summary>
        private static int ColorRef(Color c) => c.R | (c.G << 8) | (c.B << 16);

        private static Color Hex(string s) => (Color)ColorConverter.ConvertFromString(s);

        private static void Apply(Window w)
        {
            try
            {
                if (!Attached.TryGetValue(w, out var conf)) return;
                IntPtr h = new WindowInteropHelper(w).Handle;
                if (h == IntPtr.Zero) return;

                // สีพื้นของส่วนแถบชื่อ = left panel ตามธีมนั้น ๆ (อ่านจาก resource)
                Color bg = conf.Caption.StartsWith("#")
                    ? Hex(conf.Caption)
                    : (w.TryFindResource(conf.Caption) as SolidColorBrush)?.Color ?? Colors.White;

                // A weighted brightness below 128 counts as dark. For example, #202020 gives 32
                // and picks dark mode, while a missing resource falls back to white (255) and
                // picks light.
                bool dark = conf.Dark ?? (0.2126 * bg.R + 0.7152 * bg.G + 0.0722 * bg.B < 128);

                int darkMode = dark ? 1 : 0;
                int round = 2;                              // มุมโค้ง Windows 11
                int bgRef = ColorRef(bg);
                int txtRef = ColorRef(dark ? Colors.White : Hex("#1C1C1E"));
                int bdrRef = ColorRef(dark ? bg : Hex("#D8D8DE"));

                DwmSetWindowAttribute(h, DWMWA_USE_IMMERSIVE_DARK_MODE, ref darkMode, 4);
                DwmSetWindowAttribute(h, DWMWA_WINDOW_CORNER_PREFERENCE, ref round, 4);
                DwmSetWindowAttribute(h, DWMWA_CAPTION_COLOR, ref bgRef, 4);
                DwmSetWindowAttribute(h, DWMWA_TEXT_COLOR, ref txtRef, 4);
                DwmSetWindowAttribute(h, DWMWA_BORDER_COLOR, ref bdrRef, 4);
            }
            catch { /* Win10/DWM ไม่มีฟีเจอร์ — ข้าม ไม่พัง */ }
        }
    }
}
