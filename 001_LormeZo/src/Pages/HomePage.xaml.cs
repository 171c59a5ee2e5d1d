/*
 * Runs the home dashboard: a score ring, system drive usage, stat tiles and the findings of a
 * smart scan, plus a one-step clean of selected junk categories. OnShown refreshes the drive and
 * the tiles, and starts one scan per page instance when the process was launched with --scan.
 * ScanAsync runs SmartScanner off the UI thread and stores the result in _report, which Render
 * then pushes into the controls. CleanAsync builds a plan from _report.Junk, asks for
 * confirmation, cleans each category in turn and then rescans. Scan and clean share the _busy
 * flag, so only one of them runs at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LormeZo.Core;
using LormeZo.Core.Junk;
using LormeZo.Core.Localization;
using LormeZo.Core.Licensing;
using LormeZo.Core.Programs;
using LormeZo.Core.Removal;
using LormeZo.Core.Smart;
using LormeZo.Core.Startup;
using LormeZo.Core.Tools;
using LormeZo.Core.Util;
using LormeZo.Helpers;

namespace LormeZo.Pages
{
    public partial class HomePage : UserControl, IPage
    {
        /// <summary>
        /// Latest scan result, null until a scan succeeds; a failed scan leaves the previous report
        /// in place.
        /// </summary>
        SmartReport _report;
        /// <summary>
        /// _busy keeps scan and clean from overlapping; _statsLoading keeps stat refreshes from
        /// overlapping.
        /// </summary>
        bool _busy, _statsLoading;
        System.Windows.Threading.DispatcherTimer _anim;
        /// <summary>
        /// Ensures --scan triggers one scan only, even though OnShown runs every time the page is
        /// shown.
        /// </summary>
        bool _autoScanned;

        public HomePage()
        {
            InitializeComponent();
            AdminBanner.Visibility = AppEnv.IsElevated ? Visibility.Collapsed : Visibility.Visible;
            // Queues the handler on the page's dispatcher, so OnPlanChanged updates controls on
            // the UI thread whichever thread raises the event.
            License.Changed += (_, __) => Dispatcher.BeginInvoke((Action)OnPlanChanged);
            // A zero score collapses the arc, so the ring starts empty until a scan completes.
            DrawArc(0);
        }

        /// <summary>Called by the window each time the page is shown.</summary>
        public void OnShown()
        {
            UpdateDrive();
            LoadStatsAsync();

            if (!_autoScanned && Environment.GetCommandLineArgs().Any(x =>
                x.Equals("--scan", StringComparison.OrdinalIgnoreCase)))
            {
                _autoScanned = true;
                _ = ScanAsync();
            }
        }

        void OnPlanChanged()
        {
            if (_report == null) return;
            // A finding is locked only when it needs Pro and the current license is not Pro.
            foreach (var f in _report.Findings) f.IsLocked = f.RequiresPro && !License.IsPro;
            UpdateCleanButton();
        }

        // ── score arc ────────────────────────────────────────────────
        void DrawArc(double score)
        {
            const double r = 79, cx = 86, cy = 86;
            // Clamps the sweep because an arc whose start and end points coincide renders nothing.
            // For example, score 50 gives a 180° sweep and an end point of (86, 165), the bottom
            // of the ring.
            double sweep = Math.Max(0.01, Math.Min(359.99, score / 100 * 360));
            double rad = sweep * Math.PI / 180;
            var start = new Point(cx, cy - r);
            var end = new Point(cx + r * Math.Sin(rad), cy - r * Math.Cos(rad));
            var fig = new PathFigure { StartPoint = start, IsClosed = false };
            // The large-arc flag is set only above 180°, so longer sweeps take the long way round.
            fig.Segments.Add(new ArcSegment(end, new Size(r, r), 0, sweep > 180, SweepDirection.Clockwise, true));
            var geo = new PathGeometry(); geo.Figures.Add(fig);
            ScoreArc.Data = geo;
            // Hiding the arc at zero keeps the 0.01° minimum sliver from showing.
            ScoreArc.Visibility = score <= 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        void AnimateScore(int target)
        {
            _anim?.Stop();
            var t0 = DateTime.Now;
            _anim = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _anim.Tick += (_, __) =>
            {
                // Progress runs from 0 to 1 over 900 ms, which is about 56 ticks at 16 ms each.
                double p = Math.Min(1, (DateTime.Now - t0).TotalMilliseconds / 900);
                // ease-out cubic
                double e = 1 - Math.Pow(1 - p, 3);
                // At half time, p = 0.5 gives e = 0.875, so a target of 80 shows 70.
                double v = target * e;
                DrawArc(v);
                ScoreText.Text = ((int)Math.Round(v)).ToString();
                if (p >= 1) _anim.Stop();
            };
            _anim.Start();
            // The colour comes from the final target, not the animated value: 75 and up is
            // success, 55–74 is warning, and below 55 is danger.
            string key = target >= 75 ? "SuccessBrush" : target >= 55 ? "WarningBrush" : "DangerBrush";
            GradeText.SetResourceReference(TextBlock.ForegroundProperty, key);
        }

        // ── scan / clean ─────────────────────────────────────────────
        async void Scan_Click(object sender, RoutedEventArgs e) => await ScanAsync();

        async Task ScanAsync()
        {
            // A second request while a scan or clean is running is dropped without notice.
            if (_busy) return;
            _busy = true;
            ScanButton.IsEnabled = CleanButton.IsEnabled = false;
            BusyPanel.Visibility = Visibility.Visible;
            HeroTitle.Text = L.T("กำลังตรวจเครื่อง…");
            // The Progress is created on the UI thread, so its reports from inside Task.Run are
            // posted back there before BusyText is set.
            var progress = new Progress<string>(s => BusyText.Text = s);
            var ctx = new JunkContext { TempMinAge = TimeSpan.FromHours(Settings.Current.TempMinAgeHours) };
            try
            {
                // The scan cannot be cancelled. If it throws, Render is skipped and the old report
                // stays.
                _report = await Task.Run(() => SmartScanner.Run(ctx, progress, CancellationToken.None));
                Render();
            }
            catch (Exception ex)
            {
                AppEnv.Log("smart scan failed: " + ex);
                HeroTitle.Text = L.T("ตรวจไม่สำเร็จ");
                HeroSub.Text = ex.Message;
            }
            finally
            {
                BusyPanel.Visibility = Visibility.Collapsed;
                ScanButton.IsEnabled = CleanButton.IsEnabled = true;
                _busy = false;
                // This call is not awaited and is skipped if a refresh is already running.
                LoadStatsAsync(); // refresh the stat tiles
            }
        }

        void Render()
        {
            AnimateScore(_report.Score);
            GradeText.Text = _report.Grade;
            HeroTitle.Text = _report.Summary;
            HeroSub.Text = L.F("ตรวจเมื่อ {0:HH:mm} น. · กดแต่ละรายการเพื่อจัดการ — ไม่มีอะไรถูกลบจนกว่าคุณจะยืนยัน", _report.ScannedAt);
            ScanButton.Content = L.T("สแกนอีกครั้ง");

            // Problems first by severity; Pro-only items after the others of the same level.
            Findings.ItemsSource = _report.Findings
                .OrderByDescending(f => f.Level)
                .ThenBy(f => f.RequiresPro)
                .ToList();
            FindingsPanel.Visibility = _report.Findings.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            UpdateCleanButton();
            UpdateDrive();
        }

        /// <summary>
        /// Totals the selected, selectable and scanned categories. Pro-only categories count only
        /// when includePro is set, and a missing report gives 0.
        /// </summary>
        long CleanableBytes(bool includePro)
        {
            var r = _report;
            if (r == null) return 0;
            return r.Junk
                .Where(c => c.IsSelected && c.CanSelect && c.IsScanned && (includePro || !c.RequiresPro))
                .Sum(c => c.SizeBytes);
        }

        void UpdateCleanButton()
        {
            if (_report == null) return;
            // Each category's lock is refreshed before CanSelect is read below.
            foreach (var c in _report.Junk) c.RefreshLock();

            bool pro = License.IsPro;
            // Pro reveals what it would add on top; it doesn't decide the default.
            if (pro)
            {
                // On Pro, Pro-only categories marked DefaultSelected are switched on. Nothing is
                // switched off here.
                foreach (var c in _report.Junk.Where(c => c.RequiresPro && c.DefaultSelected && c.CanSelect))
                    c.IsSelected = true;
            }

            long b = CleanableBytes(pro);
            // The button hides when nothing would be freed.
            CleanButton.Visibility = b > 0 ? Visibility.Visible : Visibility.Collapsed;
            CleanButton.Content = pro
                ? "Smart Clean · " + Format.Bytes(b)
                : L.F("ล้างขยะระบบ · {0}", Format.Bytes(b));
        }

        async void Clean_Click(object sender, RoutedEventArgs e) => await CleanAsync();

        async Task CleanAsync()
        {
            if (_busy || _report == null) return;

            bool pro = License.IsPro;
            // Uses the same filter as CleanableBytes plus SizeBytes > 0, so empty categories are
            // neither listed in the confirmation nor cleaned.
            var plan = _report.Junk
                .Where(c => c.IsSelected && c.CanSelect && c.IsScanned && c.SizeBytes > 0 && (pro || !c.RequiresPro))
                .ToList();
            if (plan.Count == 0) return;
            long expect = plan.Sum(c => c.SizeBytes);
            // The recycle-bin category adds an extra warning line to the confirmation.
            bool bin = plan.Any(c => c.Id == "recycle-bin");
            if (!Ui.Confirm(
                    L.F("ล้างขยะ {0} หมวด ประมาณ {1}?", plan.Count, Format.Bytes(expect)) + "\n\n• " +
                    string.Join("\n• ", plan.Select(c => c.Title)) +
                    (bin ? "\n\n" + L.T("ถังรีไซเคิลจะถูกล้างถาวร") : "") +
                    "\n\n" + L.T("ไม่แตะเอกสาร รหัสผ่าน คุกกี้ หรือการตั้งค่าของคุณ — ไฟล์ที่กำลังใช้งานจะถูกข้าม")))
                return;

            _busy = true; ScanButton.IsEnabled = CleanButton.IsEnabled = false;
            BusyPanel.Visibility = Visibility.Visible;
            var ctx = new JunkContext { TempMinAge = TimeSpan.FromHours(Settings.Current.TempMinAgeHours) };
            long freed = 0;
            try
            {
                foreach (var c in plan)
                {
                    BusyText.Text = L.F("กำลังล้าง: {0}", c.Title);
                    // Categories are cleaned one at a time. An exception ends the loop, but bytes
                    // freed by earlier categories stay counted.
                    freed += await Task.Run(() => JunkCleaner.Clean(c, ctx));
                }
            }
            catch (Exception ex)
            {
                AppEnv.Log("smart clean failed: " + ex);
                Ui.Error(L.F("ล้างไม่สำเร็จ: {0}", ex.Message));
            }
            // These resets sit before ScanAsync because ScanAsync returns immediately while _busy
            // is true.
            _busy = false;
            BusyPanel.Visibility = Visibility.Collapsed;
            ScanButton.IsEnabled = CleanButton.IsEnabled = true;
            await ScanAsync();
            // Render rewrites HeroSub during the rescan, so the freed amount is prefixed
            // afterwards.
            HeroSub.Text = L.F("คืนพื้นที่แล้ว {0}", Format.Bytes(freed)) + " · " + HeroSub.Text;
        }

        // ── actions / shortcuts ──────────────────────────────────────
        async void Finding_Click(object sender, RoutedEventArgs e)
        {
            // Ignores senders whose DataContext is not a SmartFinding.
            if (!((sender as FrameworkElement)?.DataContext is SmartFinding f)) return;
            if (f.IsLocked)
            {
                // Any locked id starting with "junk" maps to SmartCare, and "residue" maps to
                // SystemRepair. Every other locked id falls through to DeepJunk.
                var feat = f.Id.StartsWith("junk") ? ProFeature.SmartCare
                         : f.Id == "residue" ? ProFeature.SystemRepair
                         : ProFeature.DeepJunk;
                // Stops when Pro.Require returns false.
                if (!Pro.Require(feat)) return;
            }
            // Junk findings clean straight away. UpdateCleanButton runs first so Pro default
            // selections are in place before the plan is built.
            if (f.Id == "junk" || f.Id == "junk-deep") { UpdateCleanButton(); await CleanAsync(); return; }
            if (Window.GetWindow(this) is MainWindow mw) mw.Navigate(f.Page);
        }

        void UpdateDrive()
        {
            // A non-positive total leaves the previous drive display unchanged.
            var (total, free) = SystemTools.SystemDrive();
            if (total <= 0) return;
            // For example, total 500 GB and free 60 GB gives 88% used, which selects WarningBrush
            // below.
            double used = (total - free) * 100.0 / total;
            DriveFree.Text = L.F("ว่าง {0}", Format.Bytes(free));
            DriveBar.Value = used;
            // The Windows directory's root, for example "C:\", is shown without its trailing
            // backslash.
            DriveUsed.Text = L.F("ไดรฟ์ {0} ใช้ไป {1:0}%", Path.GetPathRoot(AppEnv.WindowsDir).TrimEnd('\\'), used);
            DriveBar.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty,
                used > 90 ? "DangerBrush" : used > 80 ? "WarningBrush" : "AccentBrush");
        }

        /// <summary>
        /// Counts for the stat tiles are gathered off the UI thread; a refresh that
        /// arrives while one is still running is skipped.
        /// </summary>
        async Task LoadStatsAsync()
        {
            if (_statsLoading) return;
            _statsLoading = true;
            try
            {
                // Both counts come from a single background task and return as a tuple.
                var (progs, backups) = await Task.Run(() =>
                    (ProgramInventory.GetPrograms(false).Count, BackupManager.List().Count));
                StatPrograms.Text = progs.ToString("N0");
                StatBackups.Text = backups.ToString("N0");

                var autos = await Task.Run(() => StartupManager.List(true));
                // Counts only startup entries that are enabled and not broken.
                StatStartup.Text = autos.Count(s => s.Enabled && !s.IsBroken).ToString("N0");
            }
            catch (Exception ex) { AppEnv.Log("home stats failed: " + ex.Message); }
            finally { _statsLoading = false; }
        }

        void Go_Click(object sender, RoutedEventArgs e)
        {
            // Navigates to the page named by the button's CommandParameter string.
            if (sender is Button b && b.CommandParameter is string s && Window.GetWindow(this) is MainWindow mw) mw.Navigate(s);
        }

        /// <summary>
        /// The admin banner offering this action shows only when the process is not elevated.
        /// </summary>
        void Elevate_Click(object sender, RoutedEventArgs e) => Ui.RestartAsAdmin();
    }
}
