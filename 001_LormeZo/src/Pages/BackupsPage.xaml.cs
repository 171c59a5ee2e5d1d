/*
 * Lists the backup sets from BackupManager in a grid and lets the user restore, open, delete one
 * or delete all of them. Each row button finds its set through its DataContext. The list is
 * reloaded on each display and after every restore or delete, so the grid, the empty notice and
 * the summary follow BackupManager.List.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LormeZo.Core;
using LormeZo.Core.Localization;
using LormeZo.Core.Removal;
using LormeZo.Core.Util;
using LormeZo.Helpers;

namespace LormeZo.Pages
{
    /// <summary>จุดเดียวที่รวม "ของทุกอย่างที่ LormeZo เคยลบ" — ถอนโปรแกรม แอปติดเครื่อง รายการเริ่มพร้อม Windows และถังขยะ</summary>
    public partial class BackupsPage : UserControl, IPage
    {
        public BackupsPage() => InitializeComponent();

        public void OnShown() => Load();

        private void Load()
        {
            // A single List call feeds the grid, the empty notice and the count. The total size
            // comes from a separate TotalSize call.
            var all = BackupManager.List();
            Grid.ItemsSource = all;
            Empty.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            Summary.Text = L.F("{0:N0} ชุด · ใช้พื้นที่ {1}", all.Count, Format.Bytes(BackupManager.TotalSize()));
        }

        private void Refresh_Click(object sender, RoutedEventArgs e) => Load();

        /// <summary>
        /// Returns null when the sender is not a FrameworkElement or its DataContext is not a
        /// BackupManifest, and the handlers then return without acting.
        /// </summary>
        private static BackupManifest? ManifestOf(object sender) => (sender as FrameworkElement)?.DataContext as BackupManifest;

        private async void Restore_Click(object sender, RoutedEventArgs e)
        {
            if (ManifestOf(sender) is not { } m) return;
            // A set with nothing restorable is refused with a pointer to the Recycle Bin. A set
            // that was already restored can be restored again, after an extra note in the prompt.
            if (m.RestorableCount == 0) { Ui.Info(L.T("ชุดนี้มีแต่ไฟล์ — กู้คืนไฟล์ได้จากถังรีไซเคิลของ Windows")); return; }
            if (!Ui.Confirm($"{L.F("กู้คืน \"{0}\"?", m.Description)}\n\n{m.Summary}" +
                            (m.Restored ? "\n\n" + L.T("(ชุดนี้เคยกู้คืนไปแล้ว)") : "")))
                return;

            // The button is disabled so the same set cannot start twice while Restore runs on a
            // worker thread. Load below rebinds the grid with a fresh list.
            if (sender is Button b) b.IsEnabled = false;
            var r = await System.Threading.Tasks.Task.Run(() => BackupManager.Restore(m));

            // For 5 restored and 1 failed, the message gives the success count, then the failure
            // count, then each message on its own line.
            Ui.Info(L.F("กู้คืนสำเร็จ {0:N0} รายการ", r.Restored) +
                    (r.Failed > 0 ? L.F(", ไม่สำเร็จ {0:N0}", r.Failed) : "") +
                    (r.Messages.Count > 0 ? "\n\n" + string.Join("\n", r.Messages) : ""));
            Load();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            if (ManifestOf(sender) is { } m) Ui.OpenFolder(m.Dir);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (ManifestOf(sender) is not { } m) return;
            if (!Ui.Confirm(L.F("ลบข้อมูลสำรอง \"{0}\"?\nหลังลบจะกู้คืนรายการชุดนี้ไม่ได้อีก", m.Description), danger: true))
                return;
            BackupManager.Delete(m);
            Load();
        }

        private void DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // Reads a fresh list instead of the grid's, and does nothing when that list is empty.
            var all = BackupManager.List();
            if (all.Count == 0) return;
            if (!Ui.Confirm(L.F("ลบข้อมูลสำรองทั้งหมด {0:N0} ชุด?\nหลังลบจะกู้คืนสิ่งที่ LormeZo เคยลบไม่ได้อีก", all.Count), danger: true))
                return;
            foreach (var m in all) BackupManager.Delete(m);
            AppEnv.Log($"deleted all {all.Count} backups");
            Load();
        }

        private void OpenRoot_Click(object sender, RoutedEventArgs e) => Ui.OpenFolder(AppEnv.BackupDir);

        private void RecycleBin_Click(object sender, RoutedEventArgs e)
        {
            try { Process.Start("explorer.exe", "shell:RecycleBinFolder"); } catch { /* ไม่สำคัญ พลาดก็ผ่าน */ }
        }
    }
}
