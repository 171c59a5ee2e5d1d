/*
 * Lets the user view and change the app's saved settings: theme, language, cleaning options, the
 * minimum age for temp files, which junk categories automatic cleaning covers, and turning
 * automatic cleaning on or off. OnShown copies Settings.Current into the controls while _loading
 * is set, so the change handlers, which write straight back to Settings.Current and save, ignore
 * those programmatic updates. Whether automatic cleaning is on is read on a background task, and
 * the checkbox is updated when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LormeZo.Core;
using LormeZo.Core.Junk;
using LormeZo.Core.Licensing;
using LormeZo.Core.Localization;
using LormeZo.Core.Tools;
using LormeZo.Helpers;

namespace LormeZo.Pages
{
    public partial class SettingsPage : UserControl, IPage
    {
        /// <summary>
        /// Junk catalog categories offered for automatic cleaning, minus four ids that are excluded
        /// here; bound to AutoCats, so each item's IsSelected is what the user ticks.
        /// </summary>
        private readonly List<JunkCategory> _autoCats;
        /// <summary>
        /// Set whenever code rather than the user changes controls, so the change handlers return
        /// early instead of saving.
        /// </summary>
        private bool _loading;

        public SettingsPage()
        {
            InitializeComponent();
            // Removes the recycle-bin, windows-old, windows-upgrade and clipboard categories from
            // the auto-clean choices.
            _autoCats = JunkCatalog.Create().Where(c => c.Id is not ("recycle-bin" or "windows-old" or "windows-upgrade" or "clipboard")).ToList();
            AutoCats.ItemsSource = _autoCats;
            DataPath.Text = AppEnv.DataDir;
            AboutText.Text = "LormeZo " + typeof(SettingsPage).Assembly.GetName().Version.ToString(3) + " · " + L.T("ถอนการติดตั้งแบบหมดจด ล้างขยะ และดูแลเครื่อง");
        }

        public void OnShown()
        {
            _loading = true;
            var s = Settings.Current;

            // theme
            {
                RadioButton rb = ThemeManager.Mode switch { "light" => ThemeLight, "dark" => ThemeDark, _ => ThemeSystem };
                rb.IsChecked = true;
            }
            // language
            {
                // A null language becomes empty, and any value other than th or en selects the
                // automatic option.
                var l = (s.Language ?? "").ToLowerInvariant();
                RadioButton rb = l switch { "th" => LangTh, "en" => LangEn, _ => LangAuto };
                rb.IsChecked = true;
            }

            RestorePoint.IsChecked = s.CreateRestorePoint;
            Recycle.IsChecked = s.UseRecycleBin;
            AllProfiles.IsChecked = s.ScanAllProfiles;
            DeepScan.IsChecked = s.DeepRegistryScan;
            ShowSystem.IsChecked = s.ShowSystemComponents;
            TempAge.Text = s.TempMinAgeHours.ToString();

            // An empty saved list means no choice has been made yet, so each category falls back
            // to its DefaultSelected; otherwise only saved ids are ticked.
            var sel = s.AutoCleanCategories.Count > 0 ? new HashSet<string>(s.AutoCleanCategories) : null;
            foreach (var c in _autoCats) c.IsSelected = sel?.Contains(c.Id) ?? c.DefaultSelected;
            // Switching automatic cleaning needs an elevated process, so the checkbox is disabled
            // otherwise and a note explains why.
            AutoClean.IsEnabled = AppEnv.IsElevated;
            if (!AppEnv.IsElevated) AutoCleanNote.Text = L.T("ต้องเปิด LormeZo แบบผู้ดูแลระบบเพื่อเปิด/ปิดการล้างอัตโนมัติ");
            _loading = false;

            // The continuation runs later on the UI thread, so it raises _loading again itself; a
            // faulted or cancelled check leaves the box unchecked.
            Task.Run(SystemTools.IsAutoCleanEnabled).ContinueWith(t =>
            {
                _loading = true;
                AutoClean.IsChecked = t.Status == TaskStatus.RanToCompletion && t.Result;
                _loading = false;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Shared by the five option checkboxes: it rewrites all five flags from the controls and
        /// saves once.
        /// </summary>
        private void Changed(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            var s = Settings.Current;
            s.CreateRestorePoint = RestorePoint.IsChecked == true;
            s.UseRecycleBin = Recycle.IsChecked == true;
            s.ScanAllProfiles = AllProfiles.IsChecked == true;
            s.DeepRegistryScan = DeepScan.IsChecked == true;
            s.ShowSystemComponents = ShowSystem.IsChecked == true;
            s.Save();
        }

        private void Theme_Checked(object sender, RoutedEventArgs e)
        {
            if (!_loading && sender is RadioButton rb && rb.CommandParameter is string mode) ThemeManager.Set(mode);
        }

        private void Lang_Checked(object sender, RoutedEventArgs e)
        {
            if (_loading || sender is not RadioButton rb || rb.CommandParameter is not string lang) return;
            Settings.Current.Language = lang;
            Settings.Current.Save();
            // No restart is offered when the chosen value resolves to the language already in use,
            // e.g. picking Auto on a system that already resolves to the current language.
            if (L.Resolve(lang, null) == L.Lang) return;
            if (Ui.Confirm(L.T("เปิด LormeZo ใหม่ตอนนี้เพื่อเปลี่ยนภาษา?"), "LormeZo"))
                Ui.Restart("--page=settings");
        }

        private void TempAge_Changed(object sender, TextChangedEventArgs e)
        {
            if (_loading) return;
            // Only whole numbers from 0 to 720 are saved; "48" stores 48, while "800", "-1" or
            // text leave the stored value unchanged.
            if (int.TryParse(TempAge.Text.Trim(), out int v) && v is >= 0 and <= 720)
            {
                Settings.Current.TempMinAgeHours = v;
                Settings.Current.Save();
            }
        }

        /// <summary>
        /// Has no _loading guard and ignores its arguments, which lets AutoClean_Click call it with
        /// nulls to save the current selection.
        /// </summary>
        private void AutoCat_Click(object sender, RoutedEventArgs e)
        {
            Settings.Current.AutoCleanCategories = _autoCats.Where(c => c.IsSelected).Select(c => c.Id).ToList();
            Settings.Current.Save();
        }

        private async void AutoClean_Click(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            var want = AutoClean.IsChecked == true;
            // If the Pro check refuses, the box is unticked under _loading so this handler does
            // not run again.
            if (want && !Pro.Require(ProFeature.AutoClean, Window.GetWindow(this))) { _loading = true; AutoClean.IsChecked = false; _loading = false; return; }
            // The box stays disabled while the task runs, and the category selection is saved
            // before enabling or disabling.
            AutoClean.IsEnabled = false; AutoCat_Click(null!, null!);
            string? error = null;
            bool ok = await Task.Run(() => want ? SystemTools.EnableAutoClean(out error) : SystemTools.DisableAutoClean(out error));
            AutoClean.IsEnabled = true;
            if (!ok)
            {
                // On failure the box goes back to its previous state so it matches what was
                // actually applied.
                _loading = true; AutoClean.IsChecked = !want; _loading = false;
                Ui.Error(L.F("ตั้งค่าการล้างอัตโนมัติไม่สำเร็จ: {0}", error!), "LormeZo");
            }
        }

        /// <summary>
        /// Creates the data folder first so there is always a folder to open.
        /// </summary>
        private void OpenData_Click(object sender, RoutedEventArgs e) { System.IO.Directory.CreateDirectory(AppEnv.DataDir); Ui.OpenFolder(AppEnv.DataDir); }
        private void OpenLog_Click(object sender, RoutedEventArgs e)
        {
            var f = AppEnv.CurrentLogFile;
            // The path is quoted so that a path containing spaces reaches Notepad as a single
            // argument; when no log file exists yet, the log folder is opened instead.
            if (System.IO.File.Exists(f)) System.Diagnostics.Process.Start("notepad.exe", "\"" + f + "\"");
            else { System.IO.Directory.CreateDirectory(AppEnv.LogDir); Ui.OpenFolder(AppEnv.LogDir); }
        }
    }
}
