using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using LormeZo.Core.Programs;

namespace LormeZo.Helpers
{
    // โหลดไอคอนโปรแกรมเบื้องหลัง แล้วใส่ลง InstalledProgram.Icon
    public static class IconLoader
    {
        public static Task LoadAsync(IEnumerable<InstalledProgram> programs)
        {
            var list = programs.ToList();
            var ui = Application.Current.Dispatcher;
            return Task.Run(() =>
            {
                foreach (var p in list)
                {
                    var file = p.IconSource;
                    if (p.Icon != null || file == null) continue;
                    try
                    {
                        using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(file))
                        {
                            if (icon == null) continue;
                            var img = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            // Frozen so the UI thread may use an image made on this one.
                            img.Freeze();
                            ui.InvokeAsync(() => p.Icon = img);
                        }
                    }
                    catch { /* no icon for this one */ }
                }
            });
        }
    }
}
