/*
 * Tracks what a program installation adds to the system by comparing a snapshot taken before the
 * install with the state afterwards. Start_Click takes and saves the "before" snapshot, and
 * RunInstaller_Click launches the chosen installer. Analyze_Click loads that snapshot and diffs it
 * into _result, and Save_Click turns the result into a stored trace before discarding the pending
 * snapshot. Exactly one of four panels (idle, busy, waiting, result) is visible at a time. The
 * _busy flag guards the long-running steps.
 */
using LormeZo.Core;
using LormeZo.Core.Localization;
using LormeZo.Core.Monitor;
using LormeZo.Core.Util;
using LormeZo.Helpers;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LormeZo.Pages;

public partial class MonitorPage : UserControl, IPage
{
    /// <summary>
    /// Holds the last diff until it is saved or discarded. While it is set, OnShown leaves the
    /// result panel in place.
    /// </summary>
    private MonitorResult? _result;
    private bool _busy;

    public MonitorPage() => InitializeComponent();

    public void OnShown()
    {
        // Saved traces are reloaded on every visit. The panel choice after that is skipped if work
        // is running or a result is waiting.
        LoadTraces();
        if (_busy || _result is not null) return;

        // A pending snapshot survives leaving the page, so a returning user lands on the waiting
        // panel.
        if (InstallMonitor.HasPendingSnapshot)
            ShowWait();
        else
            Show(IdlePanel);
    }

    private void Show(UIElement panel)
    {
        foreach (var p in new UIElement[] { IdlePanel, BusyPanel, WaitPanel, ResultPanel })
            p.Visibility = ReferenceEquals(p, panel) ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ShowWait()
    {
        var t = InstallMonitor.PendingSnapshotTime;
        // Shows nothing if the snapshot has no recorded time.
        WaitSub.Text = t is null ? "" : L.F("ถ่ายภาพไว้เมื่อ {0}", Format.DateTime(t.Value));
        Show(WaitPanel);
    }

    private void LoadTraces()
    {
        var all = TraceStore.LoadAll();
        TraceList.ItemsSource = all;
        NoTraces.Visibility = all.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Progress&lt;T&gt; captures the synchronization context it is created on. So each caller
    /// reads this property on the UI thread before Task.Run, and the reports then update BusyDetail
    /// safely.
    /// </summary>
    private IProgress<string> Progress => new Progress<string>(s => BusyDetail.Text = s);

    private async void Start_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The Pro check runs before the busy check, so an unlicensed user sees the licence prompt.
        // Without elevation the user must confirm before continuing.
        if (!Pro.Require(Core.Licensing.ProFeature.InstallMonitor, Window.GetWindow(this))) return;
        if (_busy) return;
        if (!AppEnv.IsElevated && !Ui.Confirm(L.T(
                "LormeZo ไม่ได้ทำงานแบบผู้ดูแลระบบ จึงมองไม่เห็นบางส่วนของระบบ (เช่น บริการ และไฟล์ใน Program Files บางโฟลเดอร์)\n\nติดตามต่อหรือไม่?"), warning: false))
            return;

        _busy = true;
        BusyTitle.Text = L.T("กำลังถ่ายภาพระบบ…");
        Show(BusyPanel);
        try
        {
            var progress = Progress;
            // Taking the snapshot and saving it both run off the UI thread. The page moves to the
            // waiting panel only after both succeed.
            await Task.Run(() => InstallMonitor.SavePending(InstallMonitor.Take(progress)));
            ShowWait();
        }
        catch (Exception ex)
        {
            AppEnv.Log("snapshot failed: " + ex);
            Ui.Error(L.F("ถ่ายภาพระบบไม่สำเร็จ: {0}", ex.Message));
            // A failed snapshot returns to the idle panel, so the user can start over.
            Show(IdlePanel);
        }
        finally { _busy = false; }
    }

    private void RunInstaller_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title = L.T("เลือกไฟล์ติดตั้ง"),
            Filter = L.T("ตัวติดตั้ง (*.exe;*.msi)|*.exe;*.msi|ทุกไฟล์ (*.*)|*.*"),
        };
        if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;

        // UseShellExecute lets the shell open .msi files as well as .exe files.
        try { Process.Start(new ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); }
        catch (Exception ex) { Ui.Error(L.F("เปิดไฟล์ติดตั้งไม่ได้: {0}", ex.Message)); }
    }

    private async void Analyze_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_busy) return;
        _busy = true;
        BusyTitle.Text = L.T("กำลังเปรียบเทียบก่อน–หลังการติดตั้ง…");
        Show(BusyPanel);
        try
        {
            var progress = Progress;
            _result = await Task.Run(() =>
            {
                var before = InstallMonitor.LoadPending();
                // If no pending snapshot is stored, the result is null and the user is sent back
                // to idle. The diff uses a token that is never cancelled.
                return before is null ? null : InstallMonitor.Diff(before, progress, CancellationToken.None);
            });

            if (_result is null)
            {
                Ui.Error(L.T("ไม่พบภาพระบบก่อนติดตั้ง กรุณาเริ่มติดตามใหม่"));
                Show(IdlePanel);
                return;
            }

            // The count of modified values is added to the title only when it is above zero.
            ResultTitle.Text = L.F("พบสิ่งที่ถูกสร้างขึ้นใหม่ {0:N0} รายการ", _result.Items.Count)
                             + (_result.ModifiedValues > 0 ? " " +
                                L.F("(และค่าที่ถูกแก้ไข {0:N0} ค่า — ไม่ถูกบันทึก)", _result.ModifiedValues) : "");
            // The first display name found is suggested as the trace name. It is empty if the diff
            // found none.
            TraceName.Text = _result.DisplayNames.FirstOrDefault() ?? "";

            // The results are sorted by kind, then by path, so items of the same type are grouped
            // together.
            ResultGrid.ItemsSource = _result.Items.OrderBy(i => i.Kind).ThenBy(i => i.Path).ToList();
            Show(ResultPanel);
        }
        catch (Exception ex)
        {
            AppEnv.Log("diff failed: " + ex);
            Ui.Error(L.F("วิเคราะห์ไม่สำเร็จ: {0}", ex.Message));
            // After a failed analysis the page returns to the waiting panel, so the same snapshot
            // can be analysed again.
            ShowWait();
        }
        finally { _busy = false; }
    }

    private void CancelWatch_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!Ui.Confirm(L.T("ยกเลิกการติดตามและทิ้งภาพระบบที่ถ่ายไว้?"), warning: false)) return;
        InstallMonitor.DiscardPending();
        Show(IdlePanel);
    }

    private void Save_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_result is null) return;
        var name = TraceName.Text.Trim();
        // A name made only of whitespace counts as empty.
        if (name.Length == 0)
        {
            Ui.Info(L.T("ตั้งชื่อบันทึกก่อน (เช่น ชื่อโปรแกรมที่เพิ่งติดตั้ง)"));
            TraceName.Focus();
            return;
        }

        var trace = InstallMonitor.BuildTrace(name, _result);
        // A trace with no entries is saved only if the user confirms.
        if (trace.Entries.Count == 0 &&
            !Ui.Confirm(L.T("ไม่มีรายการที่เลือกไว้ บันทึกต่อหรือไม่?"), warning: false))
            return;

        TraceStore.Save(trace);
        // After saving, the snapshot and the result are both cleared, so the page goes back to a
        // fresh idle state.
        InstallMonitor.DiscardPending();
        _result = null;
        LoadTraces();
        Show(IdlePanel);
        Ui.Info(trace.UninstallKeys.Count > 0
            ? L.F("บันทึกแล้ว — เมื่อถอน \"{0}\" ในหน้า 'ถอนการติดตั้ง' จะใช้บันทึกนี้ลบให้ครบทุกชิ้นอัตโนมัติ", name)
            : L.T("บันทึกแล้ว — ไม่พบรายการถอนการติดตั้งใหม่ บันทึกจะถูกจับคู่ด้วยชื่อโปรแกรม"));
    }

    private void Discard_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!Ui.Confirm(L.T("ทิ้งผลการวิเคราะห์นี้?"), warning: false)) return;
        _result = null;
        InstallMonitor.DiscardPending();
        Show(IdlePanel);
    }

    private void DeleteTrace_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The clicked button's DataContext is the trace row it sits in. Clicks from anything else
        // are ignored.
        if ((sender as FrameworkElement)?.DataContext is not InstallTrace t) return;
        if (!Ui.Confirm(L.F("ลบบันทึก \"{0}\"?\n(ไม่กระทบโปรแกรมที่ติดตั้งอยู่)", t.Name), warning: false)) return;
        TraceStore.Delete(t);
        LoadTraces();
    }
}
