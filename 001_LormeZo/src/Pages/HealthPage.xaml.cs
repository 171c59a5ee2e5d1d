/*
 * Drives a three-tab system health page: finding and removing leftover items, searching a folder
 * for large files and recycling them, and running DISM component-store analysis or cleanup with
 * live output. Each long operation runs on a worker through Task.Run and reports text back to the
 * UI thread through Progress<string> or the Dispatcher, after which the grids, status texts and
 * buttons are updated. The residue scan and the DISM runner check the shared _busy flag before
 * starting, while the large-file search is tracked separately by _largeCts. Removing residue and
 * cleaning the component store both pass the Pro.Require gate and a confirmation dialog first.
 */
using LormeZo.Core;
using LormeZo.Core.Health;
using LormeZo.Core.Licensing;
using LormeZo.Core.Removal;
using LormeZo.Core.Tools;
using LormeZo.Core.Util;
using LormeZo.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using LC = LormeZo.Core.Localization.L;

namespace LormeZo.Pages
{
    public partial class HealthPage : UserControl, IPage
    {
        /// <summary>
        /// Backing list for the residue grid; the grid is bound to this list's default view instead
        /// of the list itself, so the grouping added in the constructor applies.
        /// </summary>
        private readonly ObservableCollection<LeftoverItem> _residue = new ObservableCollection<LeftoverItem>();
        private readonly ObservableCollection<LargeFile> _large = new ObservableCollection<LargeFile>();
        /// <summary>
        /// Set while a residue scan, residue removal or DISM run is in progress; ResidueScan_Click
        /// and RunDism return at once while it is set.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Non-null only while a large-file search runs, so LargeFind_Click uses it both as the
        /// running flag and as the handle that a second click cancels.
        /// </summary>
        private CancellationTokenSource _largeCts;

        public HealthPage()
        {
            InitializeComponent();
            
            // --- ยัด Group By Category เวลาแสดงข้อมูล ---
            var view = CollectionViewSource.GetDefaultView(_residue) as ListCollectionView;
            // Rows are grouped by each item's Group property, giving one section per distinct
            // value.
            view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            ResidueGrid.ItemsSource = view;
            // -----------------------------------------------
            GridFill.Attach(ResidueGrid, ResidueFill);

            LargeGrid.ItemsSource = _large;
            // The search starts at the root of the Windows directory's drive, for example C:\ when
            // Windows lives in C:\Windows.
            LargeRoot.Text = Path.GetPathRoot(AppEnv.WindowsDir);

            // Both DISM buttons start disabled when the process is not elevated, since DISM needs
            // administrator rights.
            if (!AppEnv.IsElevated)
            {
                DismClean.IsEnabled = DismAnalyze.IsEnabled = false;
            }
        }

        /// <summary>
        /// Nothing is refreshed when the page is shown; both lists change only when the user starts
        /// a scan or search.
        /// </summary>
        public void OnShown() {  }
        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            // ป้องกัน Event ยิงมารัวๆ ตอน InitializeComponent ยัง Load UI ไม่เสร็ด
            if (ResiduePanel == null || !(sender is RadioButton r)) return;

            // CommandParameter holds the tab key; one matching panel becomes visible, and a key
            // other than the three known ones collapses all of them.
            string tab = r.CommandParameter as string;
            ResiduePanel.Visibility = tab == "residue" ? Visibility.Visible : Visibility.Collapsed;
            LargePanel.Visibility = tab == "large" ? Visibility.Visible : Visibility.Collapsed;
            DismPanel.Visibility = tab == "dism" ? Visibility.Visible : Visibility.Collapsed;
        }
        // ----- สิ่งตกค้าง -----

        private async void ResidueScan_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;
            _busy = true;
            ResidueScan.IsEnabled = ResidueFix.IsEnabled = false;
            ResidueBusy.Visibility = Visibility.Visible;
            var progress = new Progress<string>(s => ResidueStatus.Text = s);
            try
            {
                // The scan cannot be cancelled; the earlier results stay in _residue until it
                // succeeds and are then replaced in full.
                List<LeftoverItem> found = await Task.Run(
                    () => HealthScanner.Scan(progress, CancellationToken.None));
                _residue.Clear();
                foreach (LeftoverItem i in found) _residue.Add(i);

                ResidueTitle.Text = found.Count == 0
                    ? LC.T("ไม่พบสิ่งตกค้าง — ระบบสะอาดดี")
                    : LC.F("พบสิ่งตกค้าง {0:N0} รายการ", found.Count);
                // Also sets the fix button's state and caption from the new selection count.
                UpdateResidueStatus();
            }
            catch (Exception ex)
            {
                AppEnv.Log("health scan failed: " + ex);
                ResidueStatus.Text = LC.F("ตรวจไม่สำเร็จ: {0}", ex.Message);
                // The earlier results stay listed, so their selection can still be removed.
                ResidueFix.IsEnabled = _residue.Any(i => i.IsSelected);
            }
            finally
            {
                ResidueBusy.Visibility = Visibility.Collapsed;
                ResidueScan.IsEnabled = true;
                _busy = false;
            }
        }

        private void UpdateResidueStatus()
        {
            // The selection count drives the status text, whether the fix button is enabled, and
            // its caption, such as a count shown in brackets when 3 items are ticked.
            int sel = _residue.Count(i => i.IsSelected);
            ResidueStatus.Text = _residue.Count == 0
                ? LC.T("ไม่มีรายการที่ต้องแก้ไข")
                : LC.F("เลือก {0:N0} รายการ — ทุกการลบรีจิสทรีถูกสำรองไว้ กู้คืนได้จากหน้า 'กู้คืน'", sel);
            ResidueFix.IsEnabled = sel > 0;
            ResidueFix.Content = sel > 0 ? LC.F("ลบที่เลือก ({0})", sel) : LC.T("ลบที่เลือก");
        }

        /// <summary>
        /// Runs on each checkbox click so the count and the fix button follow the user's ticks.
        /// </summary>
        private void ResidueCheck_Click(object sender, RoutedEventArgs e)
        {
            UpdateResidueStatus();
        }

        private async void ResidueFix_Click(object sender, RoutedEventArgs e)
        {
            if (!Pro.Require(ProFeature.SystemRepair, Window.GetWindow(this))) return;
            // Selected items are copied to a list first, so the worker and the later clean-up use
            // one fixed set even while _residue changes.
            List<LeftoverItem> sel = _residue.Where(i => i.IsSelected).ToList();
            if (sel.Count == 0 || !Ui.Confirm(
                LC.F("ลบ {0:N0} รายการที่เลือก?\n(สำรองไว้ก่อนลบ กู้คืนได้)", sel.Count), "LormeZo", false)) return;

            _busy = true;
            ResidueFix.IsEnabled = ResidueScan.IsEnabled = false;
            ResidueBusy.Visibility = Visibility.Visible;
            // The setting is read on the UI thread before Task.Run, so the worker only captures a
            // plain bool.
            bool recycle = Core.Settings.Current.UseRecycleBin;
            var progress = new Progress<string>(s => ResidueStatus.Text = s);
            RemovalResult result = await Task.Run(() => new Remover
            {
                UseRecycleBin = recycle,
                KillProcessesInFolders = false,
            }.Remove(sel, LC.T("ตรวจสุขภาพระบบ: ลบสิ่งตกค้าง"), progress, CancellationToken.None));
            ResidueBusy.Visibility = Visibility.Collapsed;
            ResidueScan.IsEnabled = true;
            _busy = false;

            // Only items whose Status text equals the localized "deleted" or "deleted after
            // restart" strings leave the grid; items that failed stay listed for another attempt.
            foreach (LeftoverItem i in sel
                .Where(i => i.Status == LC.T("ลบแล้ว") || i.Status == LC.T("จะถูกลบหลังรีสตาร์ท")).ToList())
                _residue.Remove(i);
            UpdateResidueStatus();
            // The title combines both counts, for example 5 removed and 2 failed gives the removed
            // text followed by " · " and the failed text; the failure part is left out when Failed
            // is 0.
            ResidueTitle.Text = LC.F("แก้ไขแล้ว {0:N0} รายการ", result.Removed)
                + (result.Failed > 0 ? " · " + LC.F("ไม่สำเร็จ {0:N0}", result.Failed) : "");
        }

        // ----- ไฟล์ใหญ่ -----

        private void LargeBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens on whatever path is currently typed in the root box.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog { Description = LC.T("เลือกโฟลเดอร์หรือไดรฟ์ที่จะค้นหา"), SelectedPath = LargeRoot.Text })
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    LargeRoot.Text = dlg.SelectedPath;
            }
        }

        private async void LargeFind_Click(object sender, RoutedEventArgs e)
        {
            // A click during a running search acts as Stop: it only requests cancellation, and the
            // running call clears _largeCts in its finally block.
            if (_largeCts != null) { _largeCts.Cancel(); return; }
            string root = PathUtil.Normalize(LargeRoot.Text);
            if (root == null || !Directory.Exists(root)) { Ui.Info(LC.T("เลือกโฟลเดอร์ที่มีอยู่จริงก่อน"), "LormeZo"); return; }
            // An empty, non-numeric or negative minimum falls back to 100 MB.
            if (!long.TryParse(LargeMin.Text.Trim(), out long minMb) || minMb < 0) minMb = 100;

            _largeCts = new CancellationTokenSource();
            CancellationToken ct = _largeCts.Token;
            LargeFind.Content = LC.T("หยุด");
            // The list is cleared before the search, so a stopped or failed search leaves the grid
            // empty.
            _large.Clear();
            var progress = new Progress<string>(s => LargeStatus.Text = s);
            try
            {
                List<LargeFile> found = await Task.Run(() =>
                    SystemTools.FindLargeFiles(root, 200, minMb * 1024L * 1024L, progress, ct));
                foreach (LargeFile f in found) _large.Add(f);
                LargeStatus.Text = found.Count == 0
                    ? LC.T("ไม่พบไฟล์ที่ใหญ่กว่าที่กำหนด")
                    : LC.F("ไฟล์ใหญ่ที่สุด {0} ไฟล์ รวม {1} — ดับเบิลคลิกเพื่อเปิดตำแหน่ง",
                        found.Count, Format.Bytes(found.Sum(f => f.Size)));
            }
            catch (OperationCanceledException)
            {
                LargeStatus.Text = LC.T("หยุดการค้นหาแล้ว");
            }
            catch (Exception ex)
            {
                LargeStatus.Text = LC.F("ค้นหาไม่สำเร็จ: {0}", ex.Message);
            }
            finally
            {
                _largeCts = null;
                LargeFind.Content = LC.T("ค้นหา");
            }
        }

        private void LargeOpen_Click(object sender, RoutedEventArgs e)
        {
            // Only the single current row is used, even when several rows are selected.
            if (LargeGrid.SelectedItem is LargeFile f) Ui.OpenFolder(f.Path);
        }

        private void LargeDelete_Click(object sender, RoutedEventArgs e)
        {
            List<LargeFile> sel = LargeGrid.SelectedItems.Cast<LargeFile>().ToList();
            if (sel.Count == 0) { Ui.Info(LC.T("เลือกไฟล์ที่ต้องการลบก่อน"), "LormeZo"); return; }
            // Any system file in the selection blocks the whole batch, and nothing is deleted.
            List<LargeFile> system = sel.Where(f => SafetyGuard.IsSystemFile(f.Path)).ToList();
            if (system.Count > 0)
            {
                Ui.Error(LC.F("ไฟล์ต่อไปนี้เป็นไฟล์ระบบ ลบไม่ได้:\n• {0}", string.Join("\n• ", system.Select(f => f.Path))), "LormeZo");
                return;
            }
            // The confirmation lists at most 10 paths; with 12 files it shows 10 and a trailing
            // ellipsis, while the count and total size cover all 12.
            if (!Ui.Confirm(LC.F("ย้าย {0} ไฟล์ ({1}) ไปถังรีไซเคิล?\n\n• {2}", sel.Count,
                    Format.Bytes(sel.Sum(f => f.Size)),
                    string.Join("\n• ", sel.Take(10).Select(f => f.Path)) + (sel.Count > 10 ? "\n…" : "")), "LormeZo", false)) return;

            int failed = 0;
            foreach (LargeFile f in sel)
            {
                // Files are processed one at a time on the UI thread; Recycled, Deleted and
                // PendingReboot count as success and drop the row, and any other outcome adds to
                // failed.
                DeleteOutcome o = FileDeleter.Delete(f.Path, true, false);
                if (o == DeleteOutcome.Recycled || o == DeleteOutcome.Deleted || o == DeleteOutcome.PendingReboot)
                    _large.Remove(f);
                else failed++;
            }
            AppEnv.Log($"large files: recycled {sel.Count - failed}, failed {failed}");
            if (failed > 0) Ui.Error(LC.F("ลบไม่ได้ {0} ไฟล์ (อาจกำลังถูกใช้งาน)", failed), "LormeZo");
        }

        // ----- DISM -----

        private async Task RunDism(string args, string title)
        {
            if (_busy) return;
            _busy = true;
            DismAnalyze.IsEnabled = DismClean.IsEnabled = false;
            DismBusy.Visibility = Visibility.Visible;
            DismLog.Text = title + Environment.NewLine;
            // The line callback is raised from the worker, so each non-blank line is queued to the
            // UI thread through BeginInvoke before it touches the log box.
            int code = await Task.Run(() => SystemTools.RunDism(args, line =>
            {
                if (string.IsNullOrWhiteSpace(line)) return;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    DismLog.AppendText(line.TrimEnd() + Environment.NewLine);
                    DismLog.ScrollToEnd();
                }));
            }));
            // Exit code 0 is reported as done; any other code is shown as a number.
            DismLog.AppendText(Environment.NewLine + (code == 0 ? LC.T("✓ เสร็จสิ้น") : LC.F("จบด้วยรหัส {0}", code)) + Environment.NewLine);
            DismLog.ScrollToEnd();
            DismBusy.Visibility = Visibility.Collapsed;
            DismAnalyze.IsEnabled = DismClean.IsEnabled = true;
            _busy = false;
        }

        private async void DismAnalyze_Click(object sender, RoutedEventArgs e)
        {
            // Analysis only reads the component store, so unlike cleanup it has no Pro gate or
            // confirmation.
            await RunDism("/Cleanup-Image /AnalyzeComponentStore", LC.T("กำลังวิเคราะห์ Component Store…"));
        }

        private async void DismClean_Click(object sender, RoutedEventArgs e)
        {
            if (!Pro.Require(ProFeature.SystemRepair, Window.GetWindow(this))) return;
            // The prompt warns that cleanup may take 5 to 30 minutes while the machine stays
            // usable.
            if (!Ui.Confirm(LC.T("เริ่มล้าง Component Store? อาจใช้เวลา 5–30 นาที ระหว่างนั้นใช้เครื่องได้ตามปกติ"), "LormeZo", false)) return;
            await RunDism("/Cleanup-Image /StartComponentCleanup", LC.T("กำลังล้าง Component Store…"));
        }
    }
}
