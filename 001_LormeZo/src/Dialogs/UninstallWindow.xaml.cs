/*
 * Runs a staged uninstall for one or more programs: the constructor builds five step view models,
 * the option checkboxes and a grouped leftover grid, then Start creates an optional restore point,
 * fingerprints each program, runs its uninstaller and scans for leftovers, merging everything into
 * one review list. Remove deletes the ticked items and ShowDone reports the RemovalResult, which
 * Permanent_Click can update by retrying recycle failures without the bin. The phases run Prepare,
 * Working, Review, Removing, Done, and _phase is checked after each await, by the footer refresh
 * and by the closing handler. The two footer buttons never carry fixed handlers; each Buttons call
 * swaps the actions they invoke.
 */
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
using System.Windows.Media;
using LormeZo.Core;
using LormeZo.Core.Localization;
using LormeZo.Core.Licensing;
using LormeZo.Core.Monitor;
using LormeZo.Core.Programs;
using LormeZo.Core.Removal;
using LormeZo.Core.Tools;
using LormeZo.Core.Util;
using LormeZo.Helpers;
using Pro = LormeZo.Helpers.Pro;

namespace LormeZo.Dialogs
{
    /// <summary>
    /// Guided uninstall of one or more review-selected programs: run the real
    /// uninstaller → rescan → remove the leftovers that are no longer needed,
    /// with a visual step progress. Pass several programs to clean them all up
    /// in one pass, reviewing everything together at the end.
    /// </summary>
    public partial class UninstallWindow : Window
    {
        /// <summary>
        /// _phase holds one of these values. OnClosing sets Done while Start is awaiting, and Start
        /// checks for Done after each await so it stops instead of going on.
        /// </summary>
        private enum Phase { Prepare, Working, Review, Removing, Done }

        /// <summary>
        /// Copied once with ToList, so the caller's sequence is enumerated only once. This order is
        /// the processing order and sets the "(n/total)" prefix.
        /// </summary>
        private readonly List<InstalledProgram> _programs;
        private readonly bool _forced;

        /// <summary>
        /// These five view models are bound to StepList. Their State and Note change as the flow
        /// moves forward, and the list shows them.
        /// </summary>
        private readonly StepVm _sPrep, _sRun, _sScan, _sReview, _sDone;
        /// <summary>
        /// Backs the review grid through a grouped default view. ShowReview clears and refills it
        /// in place, so the binding stays attached.
        /// </summary>
        private readonly ObservableCollection<LeftoverItem> _items = new();

        private Phase _phase;
        /// <summary>
        /// A new _skipWait is made for each uninstaller run and a new _cancelScan for each scan.
        /// OnClosing cancels both. A non-null _skipWait also shows that an uninstaller was started
        /// in this window.
        /// </summary>
        private CancellationTokenSource? _skipWait, _cancelScan;
        /// <summary>
        /// These are the actions run by the two footer buttons. Each call to Buttons replaces both,
        /// and a null action makes the click do nothing.
        /// </summary>
        private Action? _primary, _secondary;
        /// <summary>
        /// Combined with |= across every program in the batch, so one uninstaller asking for a
        /// reboot is enough to show the reboot note at the end.
        /// </summary>
        private bool _rebootRequired;
        /// <summary>
        /// Stays null when the review found nothing, and ShowDone then shows the "nothing to
        /// remove" summary. Permanent_Click replaces it with a merged result.
        /// </summary>
        private RemovalResult? _result;
        /// <summary>
        /// Captured from OptRecycle when Start begins. Ticking the box later does not change how
        /// Remove deletes or what ShowDone reports.
        /// </summary>
        private bool _recycle;

        /// <summary>
        /// Set to true when an accepted uninstaller run finishes, after any removal attempt (even
        /// one that failed), or when the window closes after an uninstaller was launched.
        /// </summary>
        public bool Changed { get; private set; }

        public UninstallWindow(IEnumerable<InstalledProgram> programs, bool forced)
        {
            InitializeComponent();
            LormeZo.Helpers.WindowFit.Attach(this);
            Chrome.Attach(this);
            // Materialised here, so Count and indexing in Start and the headers all see the same
            // fixed list.
            _programs = programs.ToList();
            _forced = forced;
            _sPrep = new StepVm { Number = 1, Title = L.T("เตรียมการ"), Note = L.T("จุดคืนค่าระบบ") };
            // In forced mode the uninstaller step is skipped from the start. Start only updates
            // _sRun inside !_forced branches, so the Skipped state and this note stay.
            _sRun = new StepVm { Number = 2, Title = L.T("รันตัวถอนของโปรแกรม"), Note = forced ? L.T("ข้าม (โหมดบังคับลบ)") : null };
            _sScan = new StepVm { Number = 3, Title = L.T("สแกนหาร่องรอยที่เหลือ") };
            _sReview = new StepVm { Number = 4, Title = L.T("เลือกรายการที่จะลบ") };
            _sDone = new StepVm { Number = 5, Title = L.T("เสร็จสิ้น") };
            StepList.ItemsSource = new[] { _sPrep, _sRun, _sScan, _sReview, _sDone };

            // With one program the header shows its icon, name and details. With several it shows
            // a count and reveals the owner column, so each leftover can be traced back to its
            // program.
            if (_programs.Count == 1)
            {
                var p = _programs[0];
                HeaderIcon.Source = p.Icon as ImageSource;
                HeaderName.Text = p.DisplayName;
                // Blank parts are left out before joining. For example, Publisher "Acme" and an
                // empty Version give just "Acme", with no trailing separator.
                HeaderSub.Text = string.Join(" · ", new[] { p.Publisher, p.Version }.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
            else
            {
                HeaderName.Text = L.F("ถอนการติดตั้ง {0} โปรแกรม", _programs.Count);
                HeaderSub.Text = L.T("ทำทีละโปรแกรม แล้วรวมร่องรอยให้ตรวจทีเดียว");
                OwnerColumn.Visibility = Visibility.Visible;
            }
            ProgramList.ItemsSource = _programs;

            // The restore point is pre-ticked only when the process is elevated and the setting is
            // on. Without elevation the box is also disabled, so it cannot be ticked.
            var restoreOk = AppEnv.IsElevated && Settings.Current.CreateRestorePoint;
            OptRestorePoint.IsChecked = restoreOk;
            OptRestorePoint.IsEnabled = AppEnv.IsElevated;
            if (!AppEnv.IsElevated)
                OptRestoreNote.Text = L.T("ต้องเปิด LormeZo แบบผู้ดูแลระบบ");
            OptRecycle.IsChecked = Settings.Current.UseRecycleBin;
            // The quiet-uninstall option appears only for non-forced batches of two or more
            // programs. Start reads it for every uninstaller run.
            OptQuiet.Visibility = !_forced && _programs.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

            if (_forced)
            {
                ForcedBanner.Visibility = Visibility.Visible;
                PrepTitle.Text = L.T("บังคับลบโปรแกรม");
                _sRun.State = StepState.Skipped;
            }

            // Grouping goes on the default view of _items, so refilling _items later keeps the
            // grouping without rebuilding the view.
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(_items);
            view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(LeftoverItem.Group)));
            ItemsGrid.ItemsSource = view;
            GridFill.Attach(ItemsGrid, FillColumn);
            // The Prepare panel is shown before Closing is hooked. In the Prepare phase OnClosing
            // lets the window close without asking anyway.
            ShowPrepare();
            Closing += OnClosing;
        }

        // ------------------------------------------------------------------ panels
        private void Panels(UIElement visible)
        {
            // Shows exactly one of the four panels. Passing any other element would collapse all
            // four.
            foreach (var p in new UIElement[] { PrepPanel, WorkPanel, ReviewPanel, DonePanel })
                p.Visibility = p == visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null label hides its button. Both buttons are re-enabled on every call, so a caller
        /// that wants a button disabled must set that after calling Buttons. The style is looked up
        /// by resource key, and FindResource throws if the key is missing.
        /// </summary>
        private void Buttons(string? primary, Action? onPrimary, string? secondary = null, Action? onSecondary = null,
                             string primaryStyle = "PrimaryButton")
        {
            _primary = onPrimary; _secondary = onSecondary;
            PrimaryButton.Visibility = primary == null ? Visibility.Collapsed : Visibility.Visible;
            PrimaryButton.Content = primary;
            PrimaryButton.IsEnabled = true;
            PrimaryButton.Style = (Style)FindResource(primaryStyle);
            SecondaryButton.Visibility = secondary == null ? Visibility.Collapsed : Visibility.Visible;
            SecondaryButton.Content = secondary;
            SecondaryButton.IsEnabled = true;
        }

        private void Primary_Click(object sender, RoutedEventArgs e) => _primary?.Invoke();
        private void Secondary_Click(object sender, RoutedEventArgs e) => _secondary?.Invoke();

        // ------------------------------------------------------------------ phase: prepare
        private void ShowPrepare()
        {
            _phase = Phase.Prepare;
            Panels(PrepPanel);
            _sPrep.State = StepState.Active;
            FooterText.Text = "";
            // Forced mode starts with the danger style. The secondary button just closes, which is
            // allowed in the Prepare phase.
            Buttons(_forced ? L.T("เริ่มบังคับลบ") : L.T("เริ่มถอนการติดตั้ง"), Start, L.T("ยกเลิก"), Close,
                _forced ? "DangerButton" : "PrimaryButton");
        }

        // ------------------------------------------------------------------ phase: working
        private void ShowWork(string title, string program, string icon, bool hint = false)
        {
            // Hides both footer buttons. Callers that need a skip or cancel button call Buttons
            // again after ShowWork, as Start does.
            _phase = Phase.Working;
            Panels(WorkPanel);
            WorkTitle.Text = title;
            WorkProgram.Text = program ?? "";
            WorkDetail.Text = "";
            WorkIcon.Text = icon;
            WorkHint.Visibility = hint ? Visibility.Visible : Visibility.Collapsed;
            FooterText.Text = "";
            Buttons(null, null);
        }

        /// <summary>
        /// Returns a new Progress on every read. Progress captures the synchronization context
        /// where it is built, so it must be read on the UI thread for WorkDetail updates to reach
        /// the UI.
        /// </summary>
        private IProgress<string> WorkProgress => new Progress<string>(s => WorkDetail.Text = s);

        // ------------------------------------------------------------------ the flow
        private async void Start()
        {
            // The comma-joined names go into the restore point description, trimmed to 60
            // characters.
            var names = string.Join(", ", _programs.Select(p => p.DisplayName));
            var recycle = OptRecycle.IsChecked == true;
            // Start is async void, so both catch blocks below are the only place its failures are
            // handled. Each ends by marking the phase Done and closing.
            try
            {
                // Restore point.
                if (OptRestorePoint.IsChecked == true)
                {
                    ShowWork(L.T("กำลังสร้างจุดคืนค่าระบบ…"), L.T("อาจใช้เวลาประมาณหนึ่งนาที"), "\uE777");
                    // The restore point runs off the UI thread. If it fails, the step becomes
                    // Warning and the flow still goes on.
                    var rp = await Task.Run(() => SystemTools.CreateRestorePoint(L.F("LormeZo: ก่อนถอน {0}", Trim(names, 60))));
                    _sPrep.Note = rp.Message;
                    _sPrep.State = rp.Created ? StepState.Done : StepState.Warning;
                }
                else
                {
                    _sPrep.Note = L.T("ไม่ได้สร้างจุดคืนค่า");
                    _sPrep.State = StepState.Done;
                }

                // Traces, once for the whole batch.
                var traces = await Task.Run(TraceStore.LoadAll);
                // Starts as null and is handed from one scanner to the next, so later programs
                // reuse the task list gathered by earlier scans.
                List<TaskInfo>? taskCache = null;
                // Keyed by Identity, and the first program to report an item keeps it. For
                // example, a folder shared by two programs shows up once, under the first one.
                var found = new Dictionary<string, LeftoverItem>();
                bool anyRun = false, anyWarning = false;

                for (int n = 0; n < _programs.Count; n++)
                {
                    var p = _programs[n];
                    // For the second of three programs this gives "(2/3) ". For a single program
                    // it is empty.
                    var prefix = _programs.Count > 1 ? $"({n + 1}/{_programs.Count}) " : "";

                    // Per program: fingerprint it together with its matching trace.
                    var fp = await Task.Run(() => ProgramFingerprint.Capture(p, TraceStore.FindFor(p, traces)));
                    // The window was closed while working: unwind instead of starting the uninstaller.
                    if (_phase == Phase.Done) throw new OperationCanceledException();

                    // 1) run the uninstaller
                    if (!_forced && p.UninstallerExists)
                    {
                        _sRun.State = StepState.Active;
                        ShowWork(prefix + L.T("กำลังถอนการติดตั้ง…"), p.DisplayName, "\uE74D", hint: true);
                        // Each program gets a fresh source, so a skip pressed for an earlier
                        // program does not cut short the next wait.
                        _skipWait = new CancellationTokenSource();
                        // The skip button only cancels the wait for the uninstaller. It does not
                        // stop the uninstaller process, and the flow goes straight on to the scan.
                        Buttons(L.T("ข้ามการรอ — สแกนต่อเลย"), () => _skipWait?.Cancel(), null, null, primaryStyle: "BaseButton");

                        // OptQuiet is read again for each program. WorkProgress is read here on
                        // the UI thread.
                        var res = await UninstallRunner.RunAsync(p, OptQuiet.IsChecked == true, WorkProgress, _skipWait.Token);
                        // The window was closed during the wait: unwind instead of scanning.
                        if (_phase == Phase.Done) throw new OperationCanceledException();
                        anyRun = true;
                        _rebootRequired |= res.RebootRequired;
                        _sRun.Note = res.Message;
                        // Brings this window back to the front after the uninstaller's own
                        // windows.
                        Activate();

                        // When the uninstaller did not start, answering No skips this program's
                        // scan, so it adds nothing to the review list. Yes goes on as a forced
                        // cleanup.
                        if (!res.Started)
                        {
                            anyWarning = true;
                            if (!Ui.Confirm(res.Message + "\n\n" + L.F("ต้องการสแกนและลบร่องรอยของ \"{0}\" แบบบังคับต่อหรือไม่?", p.DisplayName)))
                                continue;
                        }
                        else if (res.StillInstalled && !res.StoppedWaiting)
                        {
                            anyWarning = true;
                            if (!Ui.Confirm(L.F("\"{0}\" ดูเหมือนยังไม่ถูกถอนออก (ตัวถอนอาจถูกยกเลิก)\n\nต้องการบังคับลบไฟล์และร่องรอยของโปรแกรมนี้ต่อหรือไม่?\nเลือก No เพื่อข้ามโปรแกรมนี้", p.DisplayName)))
                                continue;
                        }
                        // Reached only when the uninstaller ran and the user did not decline to go
                        // on.
                        Changed = true;
                    }

                    // 2) scan what's left
                    _sScan.State = StepState.Active;
                    _cancelScan = new CancellationTokenSource();
                    ShowWork(prefix + L.T("กำลังสแกนหาร่องรอยที่เหลือ…"), p.DisplayName, "\uE721");
                    // The cancel button cancels the scan token. An OperationCanceledException from
                    // the scan is caught below and closes the window.
                    Buttons(null, null, L.T("ยกเลิก"), () => _cancelScan?.Cancel());

                    // Scan options are rebuilt from the current settings for each program. The
                    // shared task cache is passed in.
                    var scanner = new LeftoverScanner(ScanOptions.FromSettings(Settings.Current)) { TaskCache = taskCache };
                    // The token and the progress object are copied into locals on the UI thread,
                    // so the lambda running on the thread pool does not read the _cancelScan field
                    // or build a Progress there.
                    var token = _cancelScan.Token;
                    var scanProgress = WorkProgress;
                    var items = await Task.Run(() => scanner.Scan(fp, scanProgress, token));
                    // Takes back whatever cache the scanner now holds, ready for the next program.
                    taskCache = scanner.TaskCache;
                    foreach (var it in items)
                        if (!found.ContainsKey(it.Identity))
                            found[it.Identity] = it;
                }

                // The run step becomes Skipped when no uninstaller ran, Warning when any run
                // needed a confirmation, and Done otherwise. Forced mode keeps the constructor's
                // Skipped.
                if (!_forced)
                    _sRun.State = !anyRun ? StepState.Skipped : (anyWarning ? StepState.Warning : StepState.Done);
                if (!anyRun && !_forced)
                    _sRun.Note ??= L.T("ไม่มีตัวถอน — ใช้การสแกนอย่างเดียว");
                _sScan.State = StepState.Done;
                _sScan.Note = L.F("พบ {0:N0} รายการ", found.Count);

                // The merged values are copied to a list in first-found order for the review.
                ShowReview(found.Values.ToList(), recycle);
            }
            catch (OperationCanceledException)
            {
                // This covers both the window being closed during a wait and the scan being
                // cancelled. The phase is set to Done before Close, so OnClosing lets the window
                // close without asking.
                _sScan.State = StepState.Warning; _sScan.Note = L.T("ยกเลิกแล้ว");
                _phase = Phase.Done;
                Close();
            }
            catch (Exception ex)
            {
                // The full exception, with its stack, goes to the log. The user only sees its
                // message.
                AppEnv.Log("uninstall flow failed: " + ex);
                Ui.Error(L.F("เกิดข้อผิดพลาด: {0}", ex.Message));
                _phase = Phase.Done;
                Close();
            }
        }

        /// <summary>
        /// For example, a 70-character string with max 60 becomes its first 60 characters plus "…".
        /// Strings at or under max are returned unchanged.
        /// </summary>
        private static string Trim(string s, int max) => s.Length > max ? s.Substring(0, max) + "…" : s;

        // ------------------------------------------------------------------ phase: review
        private void ShowReview(List<LeftoverItem> items, bool recycle)
        {
            _phase = Phase.Review;
            _recycle = recycle;
            _sReview.State = StepState.Active;

            // Refilling the same collection lets the grouped view pick up the new items.
            _items.Clear();
            foreach (var it in items) _items.Add(it);
            // Locks are applied before the panel appears, so deep items are already unticked when
            // the grid first shows.
            ApplyPlanLocks();
            Panels(ReviewPanel);

            // A total of zero leaves out the size in parentheses.
            var total = items.Sum(i => i.SizeBytes);
            ReviewTitle.Text = L.F("พบร่องรอยที่เหลือ {0:N0} รายการ", items.Count) + (total > 0 ? " (" + Format.Bytes(total) + ")" : "");

            // With no leftovers the grid is replaced by a message. Finish clears _result so
            // ShowDone shows the "nothing to remove" summary.
            if (items.Count == 0)
            {
                ReviewTitle.Text = L.T("เรียบร้อย");
                ItemsGrid.Visibility = Visibility.Collapsed;
                NothingFound.Visibility = Visibility.Visible;
                Buttons(L.T("เสร็จสิ้น"), () => { _result = null; ShowDone(); });
                return;
            }
            UpdateReviewFooter();
        }

        /// <summary>Applies the current plan's locks: deep items stay in the list but are
        /// locked behind Pro and unchecked until it's unlocked.</summary>
        private void ApplyPlanLocks()
        {
            // Checked each time this runs, so after an unlock the same loop releases the locks.
            var pro = LormeZo.Core.Licensing.License.Has(ProFeature.DeepScan);
            int locked = 0;
            foreach (var it in _items)
            {
                // Deep items without Pro are locked and unticked. Items that were locked earlier
                // but are now allowed go back to the default selection. Items that are neither
                // keep whatever the user ticked.
                if (LeftoverScanner.IsDeep(it) && !pro)
                {
                    it.IsLocked = true;
                    it.IsSelected = false;
                    locked++;
                }
                else if (it.IsLocked)
                {
                    it.IsLocked = false;
                    it.IsSelected = it.Confidence != Confidence.Low;   // back to the default selection
                }
            }
            // The banner shows only when at least one item is locked.
            DeepBanner.Visibility = locked > 0 ? Visibility.Visible : Visibility.Collapsed;
            DeepText.Text = L.F("พบร่องรอยเชิงลึกอีก {0:N0} รายการ (บริการ งานตามกำหนดเวลา PATH ไฟร์วอลล์ การเริ่มอัตโนมัติ) — Pro ลบให้หมดจดพร้อมสำรองไว้กู้คืนได้", locked);
        }

        private void UnlockDeep_Click(object sender, RoutedEventArgs e)
        {
            // If Require returns false, nothing changes. Otherwise locks are applied again, which
            // now unlocks deep items, and the footer is rebuilt.
            if (!LormeZo.Helpers.Pro.Require(ProFeature.DeepScan, this))
                return;
            ApplyPlanLocks();
            UpdateReviewFooter();
        }

        private void UpdateReviewFooter()
        {
            // Once removal has started, a tick in the still-visible grid must not bring the
            // Remove button back.
            if (_phase != Phase.Review) return;
            // The count and size here come from the IsSelected flags only.
            var sel = _items.Where(i => i.IsSelected).ToList();
            var size = sel.Sum(i => i.SizeBytes);
            FooterText.Text = L.F("เลือก {0:N0} จาก {1:N0} รายการ", sel.Count, _items.Count) + (size > 0 ? " · " + Format.Bytes(size) : "");
            Buttons(L.F("ลบที่เลือก ({0:N0})", sel.Count), Remove, L.T("ปิด (ไม่ลบ)"), Close, "DangerButton");
            // Disabled when nothing is ticked. This is set after Buttons because Buttons
            // re-enables the button.
            PrimaryButton.IsEnabled = sel.Count > 0;
        }

        /// <summary>
        /// Every checkbox click rebuilds the footer, so the counts and the Remove label follow what
        /// is ticked.
        /// </summary>
        private void ItemCheck_Click(object sender, RoutedEventArgs e) => UpdateReviewFooter();

        /// <summary>
        /// Select all skips locked items, so deep items stay unticked without Pro.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e) { foreach (var it in _items) it.IsSelected = !it.IsLocked; UpdateReviewFooter(); }
        private void SelectNone_Click(object sender, RoutedEventArgs e) { foreach (var it in _items) it.IsSelected = false; UpdateReviewFooter(); }
        private void SelectHigh_Click(object sender, RoutedEventArgs e)
        {
            // Only unlocked high-confidence items end up ticked. All others are unticked.
            foreach (var it in _items) it.IsSelected = it.Confidence == Confidence.High && !it.IsLocked;
            UpdateReviewFooter();
        }

        private void ItemsGrid_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-click opens folders in the shell and registry entries in regedit. Other kinds
            // do nothing.
            if (ItemsGrid.SelectedItem is not LeftoverItem it) return;
            switch (it.Kind)
            {
                case LeftoverKind.Folder:
                    Ui.OpenFolder(it.Path);
                    break;
                case LeftoverKind.RegistryKey:
                case LeftoverKind.RegistryValue:
                    RegeditAt(it.Path);
                    break;
            }
        }

        private static void RegeditAt(string key)
        {
            try
            {
                // Expands the short hive names into the full path. For example, "HKLM\Software\X"
                // becomes "Computer\HKEY_LOCAL_MACHINE\Software\X", stored as regedit's LastKey so
                // it opens at that key.
                var path = @"Computer\" + key.Replace(@"HKLM\", @"HKEY_LOCAL_MACHINE\").Replace(@"HKCU\", @"HKEY_CURRENT_USER\");
                using (var k = RegUtil.Create(@"HKCU\Software\Microsoft\Windows\CurrentVersion\Applets\Regedit"))
                    k.SetValue("LastKey", path);
                System.Diagnostics.Process.Start("regedit.exe", "-m");
            }
            catch { }
        }

        private async void Remove()
        {
            // Locked items are filtered out here as well, so they are never removed.
            var sel = _items.Where(i => i.IsSelected && !i.IsLocked).ToList();
            if (sel.Count == 0) return;
            // Low-confidence items need an extra confirmation, because they may belong to another
            // program.
            if (sel.Any(i => i.Confidence == Confidence.Low) &&
                !Ui.Confirm(L.T("คุณเลือกรายการที่ระบุว่า 'ไม่แน่ใจ' ไว้ด้วย รายการเหล่านี้อาจเป็นของโปรแกรมอื่น\n\nยืนยันจะลบหรือไม่?")))
                return;

            // Folders still in use keep their handles — closing them first succeeds far more often.
            var folders = sel.Where(i => i.Kind == LeftoverKind.Folder).Select(i => i.Path).ToList();
            // Finds processes running from the folders about to be deleted, as path and pid pairs.
            var running = await Task.Run(() => ProcessUtil.ProcessesUnder(folders));
            if (running.Count > 0)
            {
                // The message lists distinct executable names only, compared without case, so
                // several instances of one program appear once.
                var names = running.Select(r => Path.GetFileName(r.path)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (!Ui.Confirm(L.F("โปรแกรมต่อไปนี้ยังเปิดอยู่จากโฟลเดอร์ที่จะลบ:\n• {0}\n\nปิดโปรแกรมเหล่านี้แล้วลบต่อหรือไม่?\n(งานที่ยังไม่ได้บันทึกในโปรแกรมนั้นอาจหาย — เลือก No เพื่อกลับไปปิดเอง)",
                                   string.Join("\n• ", names)), confirmDefault: true))
                    return;
                // Closing the processes runs off the UI thread before removal starts.
                await Task.Run(() => ProcessUtil.CloseProcesses(running.Select(r => r.pid)));
            }

            // The phase becomes Removing only after every confirmation, so up to here the window
            // can still be closed freely.
            _phase = Phase.Removing;
            _sReview.State = StepState.Done;
            _sReview.Note = L.F("เลือก {0:N0} รายการ", sel.Count);
            // Both buttons are disabled directly and no new actions are stored, so nothing can be
            // clicked while removal runs.
            PrimaryButton.IsEnabled = false;
            SecondaryButton.IsEnabled = false;

            var remover = new Remover { UseRecycleBin = _recycle };
            var desc = L.F("ถอน {0}", Trim(string.Join(", ", _programs.Select(p => p.DisplayName)), 80));
            // Built on the UI thread, so progress messages from the worker update the footer.
            var progress = new Progress<string>(s => FooterText.Text = s);
            try
            {
                _result = await Task.Run(() => remover.Remove(sel, desc, progress));
            }
            catch (Exception ex)
            {
                AppEnv.Log("remove failed: " + ex);
                Ui.Error(L.F("ลบไม่สำเร็จ: {0}", ex.Message));
                // The done panel then reports the failure rather than "nothing to remove".
                _result = new RemovalResult { Failed = sel.Count };
                _result.Errors.Add(ex.Message);
            }
            // Set even when removal threw, because some items may already have been deleted.
            Changed = true;
            ShowDone();
        }

        private void ShowDone()
        {
            _phase = Phase.Done;
            // Only an Active review step becomes Done. A Done step keeps its state and note.
            _sReview.State = _sReview.State == StepState.Active ? StepState.Done : _sReview.State;
            _sDone.State = StepState.Done;
            Panels(DonePanel);
            FooterText.Text = "";

            // A null result counts as zero failures, which gives the success title.
            var failed = _result?.Failed ?? 0;
            DoneTitle.Text = failed == 0 ? L.T("ถอนการติดตั้งเสร็จสมบูรณ์") : L.T("เสร็จแล้ว แต่มีบางรายการลบไม่ได้");
            if (failed > 0)
            {
                // Resource references follow theme changes while the window is open.
                DoneBadge.SetResourceReference(Border.BackgroundProperty, "WarningLightBrush");
                DoneIcon.Text = "\uE7BA";
                DoneIcon.SetResourceReference(TextBlock.ForegroundProperty, "WarningBrush");
            }
            // The recycle-bin reminder appears only when recycling was chosen and some bytes were
            // freed.
            DoneSummary.Text = _result == null
                ? L.T("ไม่มีร่องรอยที่ต้องลบ")
                : L.F("ลบร่องรอยแล้ว {0:N0} รายการ", _result.Removed)
                  + (_result.FreedBytes > 0 ? " · " + L.F("คืนพื้นที่ {0}", Format.Bytes(_result.FreedBytes)) : "")
                  + (_recycle && _result.FreedBytes > 0 ? "\n" + L.T("ไฟล์ถูกย้ายไปถังรีไซเคิล — ล้างถังรีไซเคิลเพื่อคืนพื้นที่จริง") : "");

            var notes = new List<string>();
            if (_rebootRequired) notes.Add(L.T("ตัวถอนการติดตั้งแจ้งว่าต้องรีสตาร์ทเครื่องเพื่อให้การถอนเสร็จสมบูรณ์"));
            if (_result != null && _result.PendingReboot > 0)
                notes.Add(L.F("มี {0:N0} รายการที่กำลังถูกใช้งาน จะถูกลบอัตโนมัติหลังรีสตาร์ทเครื่อง", _result.PendingReboot));
            RebootBanner.Visibility = notes.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            RebootText.Text = string.Join("\n", notes);

            ErrorBox.Visibility = failed > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Setting ItemsSource to null first makes the list rebind even when the same
            // collection is assigned again.
            ErrorList.ItemsSource = null; ErrorList.ItemsSource = _result?.Errors;
            var recycleFailed = _result?.RecycleFailures.Count ?? 0;
            // The permanent-delete button appears only when some items could not go to the recycle
            // bin.
            PermanentButton.Visibility = recycleFailed > 0 ? Visibility.Visible : Visibility.Collapsed;
            PermanentButton.Content = L.F("ลบถาวร {0:N0} รายการที่ย้ายไปถังรีไซเคิลไม่ได้", recycleFailed);
            OpenBackupButton.Visibility = _result?.BackupDir != null ? Visibility.Visible : Visibility.Collapsed;

            Buttons(L.T("เสร็จสิ้น"), Close);
        }

        private async void Permanent_Click(object sender, RoutedEventArgs e)
        {
            // Copied to a list so the retry works on a fixed set even though _result is replaced
            // below.
            var items = _result?.RecycleFailures.ToList();
            if (items == null || items.Count == 0) return;
            // The prompt shows at most 12 paths. For example, 15 items show 12 lines followed by
            // "…".
            if (!Ui.Confirm(L.F("ลบ {0:N0} รายการนี้อย่างถาวร? (กู้คืนจากถังรีไซเคิลไม่ได้)\n\n• {1}", items.Count,
                    string.Join("\n• ", items.Take(12).Select(i => i.Path)) + (items.Count > 12 ? "\n…" : ""))))
                return;
            PermanentButton.IsEnabled = false;
            var desc = L.F("ถอน {0} (ลบถาวร)", Trim(string.Join(", ", _programs.Select(p => p.DisplayName)), 70));
            // The retry always deletes permanently and covers only the failed recycle items.
            var second = await Task.Run(() => new Remover { UseRecycleBin = false }.Remove(items, desc));
            // Earlier errors that start with one of the retried paths are dropped, and the retry's
            // own errors are added in their place.
            var paths = new HashSet<string>(items.Select(i => i.DisplayPath));
            // For example, a first result of 10 removed and 4 failed, 3 of them recycle failures,
            // plus a retry that removes 2 and fails 1, gives 12 removed and 4 - 3 + 1 = 2 failed.
            var merged = new RemovalResult
            {
                Removed = _result!.Removed + second.Removed,
                Failed = _result.Failed - items.Count + second.Failed,
                PendingReboot = _result.PendingReboot + second.PendingReboot,
                FreedBytes = _result.FreedBytes + second.FreedBytes,
                BackupDir = _result.BackupDir
            };
            merged.Errors.AddRange(_result.Errors.Where(err => !paths.Any(p => err.StartsWith(p, StringComparison.Ordinal))));
            merged.Errors.AddRange(second.Errors);
            _result = merged;
            // Re-enabled before ShowDone, which then decides whether the button is still visible.
            PermanentButton.IsEnabled = true;
            ShowDone();
        }

        private void OpenBackup_Click(object sender, RoutedEventArgs e)
        {
            // Opens the backup folder only when the removal reported one.
            if (_result?.BackupDir != null) Ui.OpenFolder(_result.BackupDir);
        }

        /// <summary>
        /// In the Prepare, Review and Done phases the window closes without any prompt.
        /// </summary>
        private void OnClosing(object? sender, CancelEventArgs e)
        {
            // Closing while removing is always refused, because a half-finished removal can't be
            // abandoned. While working, the user may confirm, and then both waits are cancelled and
            // the phase set to Done so the async flow unwinds. An uninstaller that was started
            // counts as a change, since it keeps running.
            if (_phase == Phase.Working || _phase == Phase.Removing)
            {
                if (_phase == Phase.Removing || !Ui.Confirm(L.T("ยังทำงานไม่เสร็จ ต้องการปิดหน้าต่างหรือไม่?\n(ตัวถอนการติดตั้งที่เปิดอยู่จะยังทำงานต่อ)")))
                { e.Cancel = true; return; }
                _skipWait?.Cancel();
                _cancelScan?.Cancel();
                _phase = Phase.Done;
                Changed |= _skipWait != null;
            }
        }
    }
}
