/*
 * Builds the sidebar from the NavItems table, with one radio button per page and optional group
 * captions, and shows the matching page in Host when a button is checked. Pages are created on
 * their first visit and cached in _pages, so each keeps its state across visits and gets OnShown
 * each time it is displayed. The plan pill mirrors License.Status and is refreshed whenever
 * License.Changed fires. After the window loads, the first button is checked and then the --page=
 * and --pro switches are applied, while Navigate lets other code jump to a page or to a view
 * inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LormeZo.Core;
using LormeZo.Core.Junk;
using LormeZo.Core.Licensing;
using LormeZo.Core.Localization;
using LormeZo.Helpers;
using LormeZo.Pages;

namespace LormeZo
{
    public partial class MainWindow : Window
    {
        // (รหัสหน้า, ชื่อบนเมนู, ไอคอน, สีพื้นไอคอน, หัวข้อกลุ่ม)
        private static readonly (string Key, string Title, string Glyph, string TileBrush, string Group)[] NavItems =
        {
            ("home",      "Smart Care",            "\uE945", "TileTeal",   null),
            ("programs",  L.N("ถอนการติดตั้ง"),   "\uE74D", "TileBlue",   L.N("ทำความสะอาด")),
            ("junk",      L.N("ล้างขยะ"),          "\uEA99", "TileGreen",  null),
            ("startup",   L.N("เริ่มพร้อม Windows"),"\uE7E8","TileOrange", null),
            ("store",     L.N("แอป Windows"),      "\uE719", "TileIndigo", null),
            ("monitor",   L.N("ติดตามการติดตั้ง"),  "\uE9D9", "TilePurple", L.N("เครื่องมือ")),
            ("health",    L.N("ตรวจสุขภาพเครื่อง"), "\uE90F", "TilePink",   null),
            ("backups",   L.N("กู้คืน"),           "\uE777", "TileGray",   null),
            ("settings",  L.N("ตั้งค่า"),         "\uE713", "TileGray",   ""),
        };

        /// <summary>
        /// Keyed by nav key. ShowPage fills it, and Navigate reads it to reach a page that is
        /// already shown.
        /// </summary>
        private readonly Dictionary<string, FrameworkElement> _pages = new();

        public MainWindow()
        {
            InitializeComponent();
            WindowFit.Attach(this);               // ความสูงหน้าต่างอิงหน้าจอ — ปุ่มบนสุดไม่ออกนอกขอบ
            Chrome.Attach(this, "SidebarBrush");
            BuildNav();
            VersionText.Text = L.F("เวอร์ชัน {0}", typeof(MainWindow).Assembly.GetName().Version!.ToString(3));
            // Only the non-elevated case changes the status area: it sets the warning icon, the
            // warning text and the elevate button, and otherwise the XAML defaults stay.
            if (!AppEnv.IsElevated)
            {
                AdminIcon.Text = "\uE7BA";
                AdminIcon.SetResourceReference(TextBlock.ForegroundProperty, "WarningBrush");
                AdminText.Text = L.T("ไม่ได้รันแบบผู้ดูแลระบบ");
                ElevateButton.Visibility = Visibility.Visible;
            }

            License.Changed += OnLicenseChanged;
            // Unsubscribing on close stops License.Changed from holding this window and calling
            // UpdatePlan on it afterwards.
            Closed += (_, _) => License.Changed -= OnLicenseChanged;
            UpdatePlan();

            Loaded += (_, _) =>
            {
                // Checking the first button (home) raises Checked, which shows the home page
                // before any --page switch moves elsewhere.
                Nav.Children.OfType<RadioButton>().First().IsChecked = true;

                var page = Environment.GetCommandLineArgs()
                    .FirstOrDefault(e => e.StartsWith("--page=", StringComparison.OrdinalIgnoreCase));
                // Substring(7) drops the seven-character "--page=" prefix, e.g.
                // "--page=programs:unused" becomes "programs:unused".
                if (page != null) Navigate(page.Substring(7));

                // BeginInvoke queues the Pro dialog so it runs after this Loaded handler has
                // returned.
                if (Environment.GetCommandLineArgs().Any(e => e.Equals("--pro", StringComparison.OrdinalIgnoreCase)))
                    Dispatcher.BeginInvoke(new Action(() => Pro.Show(this)));
            };
        }

        private void BuildNav()
        {
            foreach (var (key, title, glyph, tileBrush, group) in NavItems)
            {
                // A null group adds no caption. An empty group (settings) adds a blank caption
                // with a top margin of 10 instead of 16, acting as a spacer. Titles and groups go
                // through L.T here, when the menu is built.
                if (group != null)
                    Nav.Children.Add(new TextBlock
                    {
                        Text = L.T(group),
                        Style = (Style)FindResource("Caption"),
                        Margin = new Thickness(20, group.Length == 0 ? 10 : 16, 0, 6),
                    });

                var row = new DockPanel();
                var tile = new Border
                {
                    Style = (Style)FindResource("TileIcon"),
                    Background = (System.Windows.Media.Brush)FindResource(tileBrush),
                    Width = 26,
                    Height = 26,
                    CornerRadius = new CornerRadius(7),
                    Child = new TextBlock { Style = (Style)FindResource("TileGlyph"), Text = glyph, FontSize = 13.5 },
                };
                DockPanel.SetDock(tile, Dock.Left);
                row.Children.Add(tile);
                row.Children.Add(new TextBlock
                {
                    Text = L.T(title),
                    Margin = new Thickness(11, 0, 0, 0),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                });
                // The shared GroupName makes the buttons mutually exclusive, and CommandParameter
                // carries the key that Nav_Checked and Navigate match on.
                var btn = new RadioButton { Style = (Style)FindResource("NavButton"), GroupName = "nav", Content = row, CommandParameter = key };
                btn.Checked += Nav_Checked;
                Nav.Children.Add(btn);
            }
        }

        /// <summary>
        /// BeginInvoke runs UpdatePlan on the window's dispatcher, so a Changed raised on another
        /// thread still updates the controls on the UI thread.
        /// </summary>
        private void OnLicenseChanged(object sender, EventArgs e) => Dispatcher.BeginInvoke(new Action(UpdatePlan));

        private void UpdatePlan()
        {
            var st = License.Status;
            // The pill is hidden only for Free. The default branch also covers Free and words its
            // text by whether the trial has ended.
            PlanPill.Visibility = st.Plan == Plan.Free ? Visibility.Collapsed : Visibility.Visible;
            switch (st.Plan)
            {
                case Plan.Trial:
                    PlanTitle.Text = L.F("ทดลอง Pro · เหลือ {0} วัน", st.TrialDaysLeft);
                    PlanSub.Text = L.T("ชอบไหม? ซื้อครั้งเดียว ใช้ได้ตลอด 3 เครื่อง");
                    PlanAction.Text = L.F("ซื้อ {0}", Pricing.Price);
                    break;
                case Plan.Pro:
                    PlanTitle.Text = "LormeZo Pro";
                    PlanSub.Text = string.IsNullOrEmpty(st.Email) ? L.T("ปลดล็อกทุกฟีเจอร์แล้ว") : L.F("ลงทะเบียนกับ {0}", st.Email!);
                    PlanAction.Text = L.T("จัดการใบอนุญาต");
                    break;
                default:
                    PlanTitle.Text = "LormeZo Pro";
                    PlanSub.Text = st.TrialEnded ? L.T("ช่วงทดลองจบแล้ว — ปลดล็อกถาวรด้วยการซื้อครั้งเดียว")
                                                 : L.T("ถอนลึก ล้างลึก และผู้ช่วยอัจฉริยะ");
                    PlanAction.Text = st.TrialEnded ? L.F("ปลดล็อก {0}", Pricing.Price) : L.T("ทดลองฟรี / ปลดล็อก");
                    break;
            }
        }

        private void Plan_Click(object sender, RoutedEventArgs e) => Pro.Show(this);

        private void Nav_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton b && b.CommandParameter is string k) ShowPage(k);
        }

        /// <summary>
        /// Any unknown key falls back to a HomePage, which ShowPage then caches under that unknown
        /// key.
        /// </summary>
        private FrameworkElement Create(string key) => key switch
        {
            "home" => new HomePage(),
            "programs" => new ProgramsPage(),
            "store" => new StoreAppsPage(),
            "monitor" => new MonitorPage(),
            "junk" => new JunkPage(),
            "startup" => new StartupPage(),
            "health" => new HealthPage(),
            "backups" => new BackupsPage(),
            "settings" => new SettingsPage(),
            _ => new HomePage(),
        };

        private void ShowPage(string key)
        {
            if (!_pages.TryGetValue(key, out var page)) _pages[key] = page = Create(key);
            Host.Content = page;
            (page as IPage)?.OnShown();
        }

        /// <summary>ไปหน้าที่ระบุ — เรียกจากปุ่มบนหน้าแรก, แท็บ "พื้นที่ว่างถาวร" และข้อความแจ้งเตือน</summary>
        public void Navigate(string target)
        {
            // target อาจระบุเลือนไปข้างในหน้า เช่น "programs:unused"
            var parts = target.Split(':');
            // Only the part before the first colon selects the page. A target without a colon has
            // one part and skips the inner step.
            var key = parts[0];

            // A key with no matching button selects nothing. If the button is already checked,
            // setting IsChecked again raises no Checked, so the page is not shown again.
            var btn = Nav.Children.OfType<RadioButton>().FirstOrDefault(r => (string?)r.CommandParameter == key);
            if (btn != null) btn.IsChecked = true; // จะเรียก Show ผ่าน Checked เอง
            // The page has to be in _pages already. That holds because checking the button shows
            // the page synchronously. Only "programs:unused" is handled.
            if (parts.Length > 1 && _pages.TryGetValue(key, out var page))
            {
                if (page is ProgramsPage programs && parts[1] == "unused") programs.ShowUnused();
            }
        }

        private void Elevate_Click(object sender, RoutedEventArgs e) => Ui.RestartAsAdmin();
    }
}
