/*
 * Scans and cleans groups of junk-file categories and shows how much space they hold. The
 * constructor loads the category list from the catalog and binds it to the list grouped by Group;
 * the first OnShown starts a scan. ScanAsync fills in each category's sizes on background threads,
 * and UpdateTotals turns those sizes into the headline and status text. Clean_Click then cleans
 * the chosen scanned categories one at a time. The _busy flag, set only through SetBusy, stops a
 * scan and a clean from overlapping.
 */
using LormeZo.Core;
using LormeZo.Core.Junk;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;
using LormeZo.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;

namespace LormeZo.Pages;

public partial class JunkPage : UserControl, IPage
{
    /// <summary>
    /// One shared list is used by the bound view, by the background scan and by cleaning, so every
    /// change appears in the list.
    /// </summary>
    private readonly List<JunkCategory> _cats;
    private bool _busy;
    /// <summary>
    /// Set at the start of the first scan, so later visits to the page do not rescan automatically.
    /// </summary>
    private bool _scannedOnce;

    public JunkPage()
    {
        InitializeComponent();
        _cats = JunkCatalog.Create();
        var view = (ListCollectionView)CollectionViewSource.GetDefaultView(_cats);
        view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
        List.ItemsSource = view;

        // Raised off the UI thread, so the update is marshalled back before touching the items.
        // Only categories that need Pro and are selected by default get auto-selected once they
        // become selectable.
        global::LormeZo.Core.Licensing.License.Changed += (_, _) =>
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var c in _cats) { c.RefreshLock(); if (c.CanSelect && c.DefaultSelected && c.RequiresPro) c.IsSelected = true; }
                UpdateTotals();
            }));
    }

    private void Unlock_Click(object sender, System.Windows.RoutedEventArgs e)
        => Pro.Require(global::LormeZo.Core.Licensing.ProFeature.DeepJunk, System.Windows.Window.GetWindow(this));

    /// <summary>
    /// Built fresh on each access, so each scan or clean reads the current setting. For example,
    /// TempMinAgeHours = 24 gives TempMinAge = 24h.
    /// </summary>
    private JunkContext Ctx => new() { TempMinAge = TimeSpan.FromHours(global::LormeZo.Core.Settings.Current.TempMinAgeHours) };

    public void OnShown()
    {
        if (!_scannedOnce)
            _ = ScanAsync();
    }

    private void SetBusy(bool busy, string? status = null)
    {
        _busy = busy;
        Busy.Visibility = busy ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        // One assignment disables both buttons together, so Scan and Clean cannot be started while
        // work is running.
        ScanButton.IsEnabled = CleanButton.IsEnabled = !busy;
        if (status is not null) StatusText.Text = status;
    }

    private async Task ScanAsync()
    {
        if (_busy) return;
        _scannedOnce = true;
        SetBusy(true, L.T("กำลังสแกน…"));
        TotalText.Text = L.T("กำลังสแกน");

        var ctx = Ctx;
        try
        {
            // Up to four categories are scanned at once on the thread pool, all sharing the same
            // context. An exception from any of them is logged, and the page still leaves the busy
            // state.
            await Task.Run(() => Parallel.ForEach(_cats, new ParallelOptions { MaxDegreeOfParallelism = 4 }, c =>
            {
                JunkCleaner.Scan(c, ctx);
            }));
        }
        catch (Exception ex) { AppEnv.Log("junk scan failed: " + ex); }

        SetBusy(false);
        UpdateTotals();
    }

    private void UpdateTotals()
    {
        // Available is the size of everything found. Selected is only what the user ticked.
        var available = _cats.Where(c => c.IsAvailable).Sum(c => c.SizeBytes);
        var selected = _cats.Where(c => c.IsSelected).Sum(c => c.SizeBytes);

        TotalText.Text = available > 0
            ? L.F("พบขยะ {0}", Format.Bytes(available))
            : L.T("เครื่องสะอาดแล้ว");

        StatusText.Text = L.F("เลือกไว้ {0} หมวด · จะคืนพื้นที่ประมาณ {1}",
            _cats.Count(c => c.IsSelected), Format.Bytes(selected));
    }

    private void Check_Click(object sender, System.Windows.RoutedEventArgs e) => UpdateTotals();
    private void Scan_Click(object sender, System.Windows.RoutedEventArgs e) => _ = ScanAsync();

    private async void Clean_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_busy) return;
        // Categories that are not scanned or not selectable are left out even if ticked.
        var selected = _cats.Where(c => c.IsSelected && c.CanSelect && c.IsScanned).ToList();
        if (selected.Count == 0)
        {
            Ui.Info(L.T("เลือกหมวดที่ต้องการล้างก่อน"));
            return;
        }

        var notes = new List<string>();
        // Each of these special category ids adds its own warning line. Any such line also makes
        // the confirmation a warning.
        if (selected.Any(c => c.Id == "recycle-bin"))
            notes.Add(L.T("• ถังรีไซเคิลจะถูกล้างถาวร (รวมถึงไฟล์สำรองที่ LormeZo ย้ายไปไว้)"));
        if (selected.Any(c => c.Id == "windows-old"))
            notes.Add(L.T("• ลบ Windows.old แล้วจะย้อนกลับไป Windows เวอร์ชันก่อนหน้าไม่ได้"));
        if (selected.Any(c => c.Id == "windows-upgrade"))
            notes.Add(L.T("• ไฟล์อัปเกรด Windows ที่ค้างอยู่จะถูกลบ"));

        var total = selected.Sum(c => c.SizeBytes);
        var msg = L.F("ล้าง {0} หมวด (ประมาณ {1})?", selected.Count, Format.Bytes(total));
        if (notes.Count > 0) msg += "\n\n" + string.Join("\n", notes);
        if (!Ui.Confirm(msg, warning: notes.Count > 0)) return;

        SetBusy(true, L.T("กำลังล้าง…"));
        var ctx = Ctx;
        long freed = 0;
        try
        {
            // Categories are cleaned one after another, and the status shows each title in turn.
            // For example, two categories freeing 100 MB each give freed = 200 MB.
            foreach (var c in selected)
            {
                StatusText.Text = L.F("กำลังล้าง: {0}", c.Title);
                freed += await Task.Run(() => JunkCleaner.Clean(c, ctx));
            }
        }
        catch (Exception ex)
        {
            AppEnv.Log("junk clean failed: " + ex);
            Ui.Error(L.F("ล้างไม่สำเร็จ: {0}", ex.Message));
        }

        SetBusy(false);
        // UpdateTotals refreshes the per-category figures. The two lines after it then replace its
        // text with the space that was freed.
        UpdateTotals();
        TotalText.Text = L.F("คืนพื้นที่แล้ว {0}", Format.Bytes(freed));
        StatusText.Text = L.T("ล้างเสร็จแล้ว — ไฟล์ที่โปรแกรมกำลังใช้อยู่จะถูกข้ามไว้ (กด 'สแกนใหม่' เพื่อตรวจอีกครั้ง)");
    }
}
