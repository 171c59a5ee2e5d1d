/*
 * Lists installed programs in a filtered, searchable grid and starts a normal or forced uninstall
 * for the chosen ones. RefreshAsync loads the programs and install traces off the UI thread, tags
 * each program, and refills the shared _all collection that backs the grid's collection view;
 * folder sizes are then measured in the background. Matches decides which rows the view shows, and
 * UpdateSummary recounts after every change. The "unused" filter depends on a usage scan that
 * needs a loaded list. Each refresh discards the scan's result, so the next request runs it again.
 * After an uninstall window reports changes, ticks are cleared and the list reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using LormeZo.Core;
using LormeZo.Core.Localization;
using LormeZo.Core.Licensing;
using LormeZo.Core.Monitor;
using LormeZo.Core.Programs;
using LormeZo.Core.Smart;
using LormeZo.Core.Util;
using LormeZo.Dialogs;
using LormeZo.Helpers;

namespace LormeZo.Pages;

public partial class ProgramsPage : UserControl, IPage
{
    /// <summary>
    /// Rows are cleared and refilled in place rather than replaced, so the view and the grid
    /// binding stay attached to this one collection.
    /// </summary>
    private readonly ObservableCollection<InstalledProgram> _all = new();
    private readonly ICollectionView _view;
    private bool _loaded, _busy;
    private string _filter = "all";

    public ProgramsPage()
    {
        InitializeComponent();
        // The filter delegate runs per item only when the view is refreshed, so any change to
        // _filter or the search text must be followed by _view.Refresh().
        _view = CollectionViewSource.GetDefaultView(_all);
        _view.Filter = o => Matches((InstalledProgram)o);
        Grid.ItemsSource = _view;
    }

    public void OnShown()
    {
        // Only the first showing loads the list; later showings keep it until an explicit refresh.
        if (!_loaded) _ = RefreshAsync();
    }

    public async Task RefreshAsync()
    {
        // An overlapping call returns at once without waiting for the load already running.
        if (_busy) return;
        _busy = true;
        Loading.Visibility = Visibility.Visible;
        try
        {
            var showHidden = Settings.Current.ShowSystemComponents;

            // One pass reads every installed program and every finished install trace, off the
            // UI thread.
            var (programs, traces) = await Task.Run(() =>
                (ProgramInventory.GetPrograms(showHidden), TraceStore.LoadAll()));
            foreach (var p in programs)
            {
                // Traces are matched against the set loaded in the same pass, so flags and list
                // come from one snapshot.
                p.HasTrace = TraceStore.FindFor(p, traces) is not null;
                p.Advisory = Advisor.BundlewareNote(p);
            }
            // UsageNote belongs to the old objects. The new programs start with no note, so while
            // the "unused" filter is on, FindUnusedAsync runs again at the end of the load.
            _unusedReady = false; // a fresh list needs a fresh usage check

            _all.Clear();
            foreach (var p in programs) _all.Add(p);
            _loaded = true;

            IconLoader.LoadAsync(programs);
            UpdateSummary();

            // Measure install-folder sizes off the UI thread; fill them in as they arrive.
            _ = Task.Run(() =>
            {
                // Only programs with no known size are measured. Each result is posted to the UI
                // thread because the row and the summary are UI-bound. A measured size of 0 leaves
                // the row unchanged.
                foreach (var p in programs.Where(x => x.SizeBytes == 0).ToList())
                {
                    var size = ProgramInventory.MeasureInstallSize(p);
                    if (size > 0)
                        Dispatcher.BeginInvoke(() => { p.SizeBytes = size; UpdateSummary(); });
                }
            });
            // The notes were reset above, so with "unused" active the scan reruns on the new
            // objects and the view is refiltered by their fresh notes.
            if (_filter == "unused") { await FindUnusedAsync(); _view.Refresh(); UpdateSummary(); }
        }
        catch (Exception ex)
        {
            AppEnv.Log("program list failed: " + ex);
            Ui.Error(L.F("อ่านรายการโปรแกรมไม่สำเร็จ: {0}", ex.Message));
        }
        finally
        {
            Loading.Visibility = Visibility.Collapsed;
            _busy = false;
        }
    }

    /// <summary>Decide, for the current filter, which rows are shown at all.</summary>
    private bool Matches(InstalledProgram p)
    {
        // A case returns false only when the program fails that filter; passing programs and "all"
        // fall through to the search test. For "recent", a program installed 10 days ago passes,
        // while one installed exactly 30 days ago is hidden because of the <= comparison.
        switch (_filter)
        {
            case "trace" when !p.HasTrace:                    return false;
            case "broken" when !p.IsBroken:                   return false;
            case "recent" when p.InstallDate is null ||
                               p.InstallDate.Value <= DateTime.Today.AddDays(-30): return false;
            case "unused" when p.UsageNote is null:           return false;
            case "bundled" when p.Advisory is null:           return false;
        }
        // The search is a substring match on name or publisher, ignoring case under the current
        // culture; a null field counts as empty.
        var q = Search.Text.Trim();
        if (q.Length == 0) return true;
        return (p.DisplayName ?? "").IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0
            || (p.Publisher ?? "").IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }

    private void UpdateSummary()
    {
        // The count and total size follow the filtered view, but the ticked and broken counts
        // cover the whole list, so ticked rows hidden by a filter are still counted.
        var shown = _view.Cast<InstalledProgram>().ToList();
        var total = shown.Sum(p => p.SizeBytes);
        var selected = _all.Count(p => p.IsSelected);
        var broken = _all.Count(p => p.IsBroken);
        Summary.Text = L.F("{0:N0} โปรแกรม · รวมประมาณ {1}", shown.Count, Format.Bytes(total))
                     + (selected > 0 ? "  ·  " + L.F("เลือกไว้ {0:N0} โปรแกรม", selected) : "")
                     + (broken > 0 ? "  ·  " + L.F("{0:N0} รายการตัวถอนหายไป", broken) : "");
        // The count appears in the label only from two selected programs upward.
        UninstallButton.Content = selected > 1 ? L.F("ถอนการติดตั้ง ({0})", selected) : L.T("ถอนการติดตั้ง");
    }

    // ---------- filtering & search ----------

    private void Search_TextChanged(object sender, TextChangedEventArgs e) { _view?.Refresh(); UpdateSummary(); }

    private async void Filter_Checked(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton rb && rb.CommandParameter is string mode)
        {
            if (mode == "unused")
            {
                // Without the feature, the previous choice is replaced by "all", queued so the
                // radio group finishes handling the current check first.
                if (!Pro.Require(ProFeature.SmartCare, Window.GetWindow(this)))
                {
                    Dispatcher.BeginInvoke(() => SelectFilter("all"));
                    return;
                }
                await FindUnusedAsync();
                // A filter picked while the scan ran wins, and a failed scan keeps the previous one.
                if (rb.IsChecked != true) return;
                // Not ready and not busy means the scan failed; _filter still holds the earlier
                // mode, so that button is checked again.
                if (!_unusedReady && !_unusedBusy) { Dispatcher.BeginInvoke(() => SelectFilter(_filter)); return; }
            }
            // _filter is assigned only after the gate and the scan succeed, so every early return
            // leaves the previous filter in force.
            _filter = mode;
        }
        // _view is assigned after InitializeComponent, so a Checked event raised before then only
        // records the mode.
        if (_view is null) return;
        _view.Refresh();
        UpdateSummary();
    }

    private void SelectFilter(string key)
    {
        // Setting IsChecked raises Filter_Checked, so a programmatic switch goes through the same
        // gate and scan as a click.
        foreach (var rb in FindChildren<RadioButton>(this))
            if (rb.GroupName == "pf" && (string)rb.CommandParameter == key) rb.IsChecked = true;
    }

    private static IEnumerable<T> FindChildren<T>(DependencyObject d) where T : DependencyObject
    {
        // Depth-first over the visual tree, yielding each match before its descendants; controls
        // not yet in the visual tree are not found.
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
        {
            var c = VisualTreeHelper.GetChild(d, i);
            if (c is T t) yield return t;
            foreach (var x in FindChildren<T>(c)) yield return x;
        }
    }

    /// <summary>Jumps to the “not used in a while” filter, going through the same Pro gate as a click.</summary>
    public void ShowUnused()
    {
        // Queued at Loaded priority so the filter buttons exist in the visual tree when they are
        // searched.
        Dispatcher.BeginInvoke(() => SelectFilter("unused"),
            System.Windows.Threading.DispatcherPriority.Loaded);
    }

    // ---------- "not used in a while" ----------

    private bool _unusedReady, _unusedBusy;

    private async Task FindUnusedAsync()
    {
        // An early return gives no result, so callers check _unusedReady and _unusedBusy
        // themselves.
        if (_unusedReady || _unusedBusy) return;
        _unusedBusy = true;
        Loading.Visibility = Visibility.Visible;
        try
        {
            // If a refresh is already running, RefreshAsync returns at once and the scan works on
            // whatever _all holds.
            if (!_loaded) await RefreshAsync();           // the finder needs the program list first
            var list = _all.ToList();
            var unused = await Task.Run(() => UsageTracker.FindUnused(list, UsageTracker.Collect()));

            // All notes are cleared first, so programs no longer found unused lose an old reason.
            foreach (var p in _all) p.UsageNote = null;
            foreach (var u in unused) u.Program.UsageNote = u.Reason;
            _unusedReady = true;

            if (unused.Count == 0)
                Ui.Info(L.T("ไม่พบโปรแกรมที่ไม่ได้ใช้นานเกิน 60 วัน — เครื่องของคุณใช้งานทุกโปรแกรมอยู่") +
                        (AppEnv.IsElevated ? "" : "\n\n" + L.T("(เปิด LormeZo แบบผู้ดูแลระบบเพื่อให้อ่านประวัติการใช้งานได้ครบ)")));
        }
        catch (Exception ex)
        {
            // A failure is logged and shown. _unusedReady stays false, so the next request tries again.
            AppEnv.Log("unused finder failed: " + ex);
            Ui.Error(L.F("เกิดข้อผิดพลาด: {0}", ex.Message));
        }
        finally
        {
            Loading.Visibility = Visibility.Collapsed;
            _unusedBusy = false;
        }
    }

    // ---------- actions ----------

    private void Refresh_Click(object sender, RoutedEventArgs e) => _ = RefreshAsync();

    private void RowCheck_Click(object sender, RoutedEventArgs e) => UpdateSummary();

    private void CheckAll_Click(object sender, RoutedEventArgs e)
    {
        var want = CheckAll.IsChecked == true;
        // Only rows visible in the view are ticked or unticked; rows hidden by filter or search
        // keep their state.
        foreach (InstalledProgram p in _view) p.IsSelected = want;
        UpdateSummary();
    }

    private void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // clicking a row selects it, which is treated as selecting that program
    }

    /// <summary>The programs the action should apply to: ticked rows, or the highlighted one if none are ticked.</summary>
    private List<InstalledProgram> Targets()
    {
        // Ticks are taken from the whole list, so hidden ticked rows are included. Three ticked
        // rows give three targets; with none ticked, two highlighted rows give those two.
        var ticked = _all.Where(p => p.IsSelected).ToList();
        if (ticked.Count > 0) return ticked;
        return Grid.SelectedItems.Cast<InstalledProgram>().ToList();
    }

    private void Grid_DoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Acts only when the click landed inside a row, not on the header or empty space, and
        // there is a selected program.
        if (e.OriginalSource is DependencyObject d && FindParent<DataGridRow>(d) is not null
            && Grid.SelectedItem is InstalledProgram p)
            Run(new List<InstalledProgram> { p }, forced: false);
    }

    private void Uninstall_Click(object sender, RoutedEventArgs e)
    {
        var targets = Targets();
        if (targets.Count == 0)
        {
            Ui.Info(L.T("เลือกโปรแกรมที่ต้องการถอนก่อน (คลิกที่แถว หรือติ๊กหลายโปรแกรม)"));
            return;
        }
        // A single program needs no feature check; more than one requires batch uninstall.
        if (targets.Count > 1 && !Pro.Require(ProFeature.BatchUninstall, Window.GetWindow(this))) return;

        // Programs flagged as not to be removed need an extra destructive confirmation listing
        // their names.
        var noRemove = targets.Where(p => p.NoRemove).ToList();
        if (noRemove.Count > 0 && !Ui.Confirm(
              L.F("โปรแกรมต่อไปนี้ระบุว่าไม่ควรถอนออก:\n• {0}\n\nต้องการดำเนินการต่อหรือไม่?",
                   string.Join("\n• ", noRemove.Select(p => p.DisplayName))), "LormeZo", destructive: true))
            return;

        Run(targets, forced: false);
    }

    private void Force_Click(object sender, RoutedEventArgs e)
    {
        var targets = Targets();
        if (targets.Count == 0)
        {
            Ui.Info(L.T("เลือกโปรแกรมที่ต้องการบังคับลบก่อน"));
            return;
        }
        // The required feature depends on the count: batch for several programs, forced uninstall
        // for one.
        if (!Pro.Require(targets.Count > 1 ? ProFeature.BatchUninstall : ProFeature.ForceUninstall,
                         Window.GetWindow(this)))
            return;
        if (!Ui.Confirm(L.F("บังคับลบจะไม่เรียกตัวถอนการติดตั้งของโปรแกรม แต่ลบไฟล์และร่องรอยทั้งหมดโดยตรง\nเหมาะกับโปรแกรมที่ตัวถอนเสียหรือหายไป\n\nโปรแกรม:\n• {0}\n\nดำเนินการต่อหรือไม่?",
                string.Join("\n• ", targets.Select(p => p.DisplayName))), L.T("บังคับลบ"), destructive: true))
            return;

        Run(targets, forced: true);
    }

    /// <summary>Opens one uninstall window for the whole selection.</summary>
    private void Run(List<InstalledProgram> programs, bool forced)
    {
        var win = new UninstallWindow(programs, forced) { Owner = Window.GetWindow(this) };
        // ShowDialog blocks until the window closes, so Changed is read only after the work is
        // done.
        win.ShowDialog();
        if (win.Changed)
        {
            // Ticks are cleared before the reload, and the reload is skipped if a load is already
            // running.
            foreach (var p in _all) p.IsSelected = false;
            CheckAll.IsChecked = false;
            _ = RefreshAsync();      // the installed-programs list changed on disk
        }
    }

    private static T? FindParent<T>(DependencyObject d) where T : DependencyObject
    {
        while (d is not null && d is not T)
            d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        return d as T;
    }
}
