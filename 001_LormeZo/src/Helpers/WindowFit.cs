using System;
using System.Windows;

namespace LormeZo.Helpers
{
    // หน้าต่างต้องไม่ใหญ่เกินพื้นที่ทำงานของจอ (ไม่รวมแถบงาน)
    public static class WindowFit
    {
        public static void Attach(Window w) => w.SourceInitialized += (_, _) =>
        {
            var area = SystemParameters.WorkArea;
            w.Width = Math.Min(w.Width, area.Width);
            w.Height = Math.Min(w.Height, area.Height);
            // NaN (not placed yet) stays NaN, so the startup location still centres the window.
            w.Left = Math.Max(area.Left, Math.Min(w.Left, area.Right - w.Width));
            w.Top = Math.Max(area.Top, Math.Min(w.Top, area.Bottom - w.Height));
        };
    }
}
