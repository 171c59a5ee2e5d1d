/*
 * Lists installed Store apps and removes the selected ones. The list is read on a background task
 * into _apps and shown through a filtered collection view. The search box, checkboxes and buttons
 * all end in UpdateSummary, which refreshes the counts. _busy keeps a refresh and a removal from
 * overlapping, and _loaded makes OnShown read the list only the first time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using LormeZo.Core;
using LormeZo.Core.Localization;
using LormeZo.Core.StoreApps;
using LormeZo.Helpers;

namespace LormeZo.Pages
{
    public partial class StoreAppsPage : System.Windows.Controls.UserControl, IPage
    {
        private readonly ObservableCollection<StoreApp> _apps = new ObservableCollection<StoreApp>();
        private readonly System.ComponentModel.ICollectionView _view;
        private bool _loaded, _busy;

        public StoreAppsPage()
        {
            InitializeComponent();
            _view = System.Windows.Data.CollectionViewSource.GetDefaultView(_apps);
            // An empty query shows every app; otherwise the query matches anywhere in DisplayName
            // or Name, ignoring case, with null names treated as empty.
            _view.Filter = o =>
            {
                var q = Search.Text.Trim();
                var a = (StoreApp)o;
                if (q.Length == 0) return true;
                return (a.DisplayName ?? "").IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || (a.Name ?? "").IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0;
            };
            Grid.ItemsSource = _view;
            // Deprovisioning is offered only when the process runs elevated.
            Deprovision.IsEnabled = AppEnv.IsElevated;
        }

        public void OnShown() { if (!_loaded) RefreshAsync(); }

        private async System.Threading.Tasks.Task RefreshAsync()
        {
            if (_busy) return;
            _busy = true;
            LoadingText.Text = L.T("กำลังอ่านรายการแอป…");
            Loading.Visibility = Visibility.Visible;
            try
            {
                var list = await System.Threading.Tasks.Task.Run(StoreAppManager.List);
                _apps.Clear();
                foreach (var a in list) _apps.Add(a);
                // _loaded is set only after a successful read, so a failed read is tried again the
                // next time the page is shown.
                _loaded = true;
                UpdateSummary();
            }
            catch (Exception ex) { Ui.Error(L.F("อ่านรายการแอปไม่สำเร็จ: {0}", ex.Message), "LormeZo"); }
            finally { Loading.Visibility = Visibility.Collapsed; _busy = false; }
        }

        private void UpdateSummary()
        {
            int sel = 0; foreach (var a in _apps) if (a.IsSelected) sel++;
            // For example, 40 apps with 12 marked bloatware and 3 selected gives a summary with 40
            // and 12 plus the selected count 3, and the button text ends in (3).
            Summary.Text = L.F("{0:N0} แอป · แนะนำให้ลบ {1:N0} แอป", _apps.Count, _apps.Count(a => a.IsBloatware))
                           + (sel > 0 ? "  ·  " + L.F("เลือกไว้ {0:N0}", sel) : "");
            RemoveButton.Content = sel > 0 ? L.F("ลบแอปที่เลือก ({0})", sel) : L.T("ลบแอปที่เลือก");
        }

        /// <summary>
        /// The ?. covers a TextChanged raised before the constructor assigns _view.
        /// </summary>
        private void Search_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) { _view?.Refresh(); }
        private void Check_Click(object s, RoutedEventArgs e) { UpdateSummary(); }
        private void Refresh_Click(object s, RoutedEventArgs e) { RefreshAsync(); }

        private void SelectRecommended_Click(object s, RoutedEventArgs e)
        {
            foreach (var a in _apps) a.IsSelected = a.IsBloatware;
            UpdateSummary();
        }

        private async void Remove_Click(object s, RoutedEventArgs e)
        {
            if (!Pro.Require(Core.Licensing.ProFeature.StoreApps, Window.GetWindow(this))) return;
            if (_busy) return;

            var sel = _apps.Where(a => a.IsSelected).ToList();
            if (sel.Count == 0) { Ui.Info(L.T("ติ๊กเลือกแอปที่ต้องการลบก่อน"), "LormeZo"); return; }

            // Shows at most 25 names; with 30 selected, 25 are listed, followed by "…".
            var names = string.Join("\n• ", sel.Take(25).Select(a => a.DisplayName))
                        + (sel.Count > 25 ? "\n…" : "");
            if (!Ui.Confirm(L.F("ลบ {0} แอปต่อไปนี้?\n\n• {1}\n\nติดตั้งกลับได้จาก Microsoft Store", sel.Count, names), "LormeZo", danger: true)) return;

            _busy = true;
            Loading.Visibility = Visibility.Visible;
            bool deprov = Deprovision.IsChecked == true;
            int removed = 0;
            // Apps are removed one at a time, each awaited, so the loading text names the app in
            // progress and a failure only marks that app's status.
            foreach (var a in sel)
            {
                LoadingText.Text = L.F("กำลังลบ: {0}", a.DisplayName);
                string err = null;
                bool done = await System.Threading.Tasks.Task.Run(() => StoreAppManager.Remove(a, deprov, ref err));
                a.Status = done ? L.T("ลบแล้ว") : L.F("ไม่สำเร็จ: {0}", err);
                if (done) removed++;
            }
            Loading.Visibility = Visibility.Collapsed;
            _busy = false;

            // Removed apps are found by comparing Status with the same translated text set above.
            // The loop walks sel, so removing items from _apps does not disturb the enumeration.
            foreach (var a in sel.Where(a => a.Status == L.T("ลบแล้ว"))) _apps.Remove(a);
            UpdateSummary();
            Ui.Info(L.F("ลบสำเร็จ {0} จาก {1} แอป", removed, sel.Count), "LormeZo");
        }
    }
}
