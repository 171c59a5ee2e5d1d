/*
 * Lists the programs that start automatically, with a search filter, on/off toggles, advisor hints
 * and deletion of entries. The list is loaded in the background into an observable collection. Its
 * default collection view filters on the search text and feeds the grid. After each load, and
 * whenever the licence changes, ApplyAdvice attaches the advisor's verdict to every item and
 * UpdateSummary recounts the status line. Toggling or deleting runs on the thread pool: a failed
 * toggle restores the checkbox to the item's state, and a delete reloads the whole list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LormeZo.Core;
using LormeZo.Core.Licensing;
using LormeZo.Core.Localization;
using LormeZo.Core.Removal;
using LormeZo.Core.Smart;
using LormeZo.Core.Startup;
using LormeZo.Helpers;
using License = LormeZo.Core.Licensing.License;

namespace LormeZo.Pages
{
    public partial class StartupPage : UserControl, IPage
    {
        /// <summary>
        /// Owned by this page and changed only on the UI thread; the grid sees it through _view.
        /// </summary>
        private readonly ObservableCollection<StartupItem> _items = new();
        private readonly ICollectionView _view;
        /// <summary>
        /// _loaded records one successful load; _busy stops overlapping refreshes.
        /// </summary>
        private bool _loaded, _busy;

        public StartupPage()
        {
            InitializeComponent();
            _view = CollectionViewSource.GetDefaultView(_items);
            // Case-insensitive substring match against name, publisher or command, with null
            // fields treated as empty; an empty query shows every item.
            _view.Filter = o =>
            {
                string q = Search.Text.Trim();
                var i = (StartupItem)o;
                return q.Length == 0 || (i.Name ?? "").IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || (i.Publisher ?? "").IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || (i.Command ?? "").IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0;
            };
            Grid.ItemsSource = _view;
            // Marshals onto the UI dispatcher so that advice locks and the summary are
            // re-evaluated after the licence changes.
            License.Changed += (_, _) => Dispatcher.BeginInvoke(() => { ApplyAdvice(); UpdateSummary(); });
        }

        private void ApplyAdvice()
        {
            bool isPro = License.Has(ProFeature.SmartCare);
            foreach (var i in _items)
            {
                var a = Advisor.ForStartup(i);
                i.AdviceKind = a.Kind.ToString();
                i.AdviceLabel = a.Label;
                i.AdviceText = a.Text;
                // a neutral "Keep" carries no actionable advice → never lock it, even in Free
                i.AdviceLocked = !isPro && a.Kind != AdviceKind.Keep && !i.IsBroken;
            }
        }

        /// <summary>
        /// Loads only on first display, or after a failed load; later reloads come from the refresh
        /// button or a delete.
        /// </summary>
        public void OnShown() { if (!_loaded) _ = RefreshAsync(); }

        private async Task RefreshAsync()
        {
            // A call made while a load is in progress returns at once without reloading.
            if (_busy) return;
            _busy = true;
            Loading.Visibility = Visibility.Visible;
            try
            {
                var list = await Task.Run(() => StartupManager.List(true));
                _items.Clear();
                foreach (var i in list) _items.Add(i);
                ApplyAdvice();
                // Set only after success, so a failed load is retried the next time the page is
                // shown.
                _loaded = true;
                UpdateSummary();
            }
            catch (Exception ex) { Ui.Error(L.F("อ่านรายการไม่สำเร็จ: {0}", ex.Message), "LormeZo"); }
            finally { Loading.Visibility = Visibility.Collapsed; _busy = false; }
        }

        private void UpdateSummary()
        {
            int on = _items.Count(i => i.Enabled && !i.IsBroken);
            int broken = _items.Count(i => i.IsBroken);
            // Compares against the string stored by ApplyAdvice from the AdviceKind name. For
            // example, with 10 items of which 6 are enabled and working, 3 of those marked
            // CanDisable and 2 broken, the summary reads 6 of 10, then 3 that can be disabled,
            // then 2 broken.
            int advisable = _items.Count(i => i.Enabled && !i.IsBroken && i.AdviceKind == "CanDisable");
            Summary.Text = L.F("เปิดอยู่ {0:N0} จาก {1:N0} รายการ", on, _items.Count)
                         + (advisable > 0 ? "  ·  " + L.F("ผู้ช่วยอัจฉริยะ: ปิดได้อีก {0:N0} รายการ", advisable) + (License.IsPro ? "" : " (Pro)") : "")
                         + (broken > 0 ? "  ·  " + L.F("{0:N0} รายการชี้ไปยังไฟล์ที่ไม่มีแล้ว (ลบได้อย่างปลอดภัย)", broken) : "")
                         + (AppEnv.IsElevated ? "" : "  ·  " + L.T("รายการของ 'ทุกผู้ใช้' ต้องใช้สิทธิ์ผู้ดูแลระบบ"));
        }

        /// <summary>
        /// The null check covers events raised before the constructor assigns _view.
        /// </summary>
        private void Search_TextChanged(object sender, TextChangedEventArgs e) => _view?.Refresh();
        private void Refresh_Click(object sender, RoutedEventArgs e) => _ = RefreshAsync();

        private async void Toggle_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox cb || cb.DataContext is not StartupItem item) return;
            bool want = cb.IsChecked == true;
            cb.IsEnabled = false;
            string? error = null;
            bool ok = await Task.Run(() => StartupManager.SetEnabled(item, want, out error));
            cb.IsEnabled = true;
            if (!ok)
            {
                // SetCurrentValue reverts the box to the item's real state without replacing any
                // binding on IsChecked.
                cb.SetCurrentValue(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, item.Enabled);
                Ui.Error(L.F("เปลี่ยนสถานะไม่สำเร็จ: {0}", error!)
                         + (AppEnv.IsElevated ? "" : "\n\n" + L.T("(รายการนี้อาจต้องใช้สิทธิ์ผู้ดูแลระบบ)")), "LormeZo");
            }
            // Runs whether or not the toggle succeeded, so the counts follow item.Enabled.
            UpdateSummary();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            if (Grid.SelectedItem is StartupItem i && i.TargetPath != null) Ui.OpenFolder(i.TargetPath);
        }

        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            var sel = Grid.SelectedItems.Cast<StartupItem>().ToList();
            if (sel.Count == 0) { Ui.Info(L.T("เลือกรายการที่ต้องการลบก่อน"), "LormeZo"); return; }
            if (!Ui.Confirm(L.F("ลบรายการต่อไปนี้ออกจากการเริ่มอัตโนมัติ?\n\n• {0}\n\n(ตัวโปรแกรมจะไม่ถูกลบ และกู้คืนได้จากหน้า 'กู้คืน')",
                    string.Join("\n• ", sel.Select(s => s.Name))), "LormeZo")) return;

            // Read on the UI thread before the work is handed to the thread pool.
            bool recycle = Settings.Current.UseRecycleBin;
            RemovalResult res = await Task.Run(() => StartupManager.Delete(sel, recycle));
            if (res.Failed > 0) Ui.Error(L.F("ลบไม่สำเร็จบางรายการ:\n{0}", string.Join("\n", res.Errors)), "LormeZo");
            // Reloads from the system so that removed entries disappear, even when some deletions
            // failed.
            await RefreshAsync();
        }
    }
}
