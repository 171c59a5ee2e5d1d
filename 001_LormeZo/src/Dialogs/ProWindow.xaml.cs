using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using LormeZo.Core.Licensing;
using LormeZo.Core.Localization;
using LormeZo.Helpers;
using License = LormeZo.Core.Licensing.License;

namespace LormeZo.Dialogs
{
    /// <summary>
    /// The upgrade and licence dialog: what Pro gives and its price; on Free or Trial a trial, a
    /// key or a purchase, on Pro moving the licence to another PC. Every action goes through License.
    /// </summary>
    public partial class ProWindow : Window
    {
        private readonly ProFeature _feature;
        private bool _polling, _closed;

        public ProWindow(ProFeature feature)
        {
            InitializeComponent();
            Chrome.Attach(this);
            _feature = feature;
            PriceText.Text = Pricing.Price;
            BuyButton.Content = L.T("ซื้อ LormeZo Pro ฿299");
            // License.Changed may come from a background thread.
            EventHandler changed = (_, _) => Dispatcher.InvokeAsync(Refresh);
            License.Changed += changed;
            Closed += (_, _) => { _closed = true; License.Changed -= changed; };
            Refresh();
        }

        private void Refresh()
        {
            var st = License.Status;
            bool pro = st.Plan == Plan.Pro;
            Headline.Text = pro ? L.T("คุณใช้ LormeZo Pro อยู่ — ขอบคุณที่สนับสนุน")
                          : Pro.Title(_feature) is string t ? L.F("{0} — เป็นฟีเจอร์ของ LormeZo Pro", t)
                          : L.T("สิ่งที่ได้กับ PRO");
            StateText.Text = st.Plan == Plan.Trial ? L.F("กำลังทดลอง Pro — เหลืออีก {0} วัน", st.TrialDaysLeft)
                           : !pro && st.TrialEnded ? L.T("ช่วงทดลองจบแล้ว · ซื้อครั้งเดียว ใช้ได้ตลอด · 3 เครื่อง") : "";
            StateText.Visibility = StateText.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            BuyPanel.Visibility = pro ? Visibility.Collapsed : Visibility.Visible;
            ProPanel.Visibility = pro ? Visibility.Visible : Visibility.Collapsed;
            // A trial is offered only to a PC that never had one.
            TrialButton.Visibility = st.Plan == Plan.Free && !st.TrialEnded ? Visibility.Visible : Visibility.Collapsed;
            EmailText.Text = string.IsNullOrEmpty(st.Email) ? "" : L.F("ลงทะเบียนกับ {0}", st.Email);
        }

        /// <summary>Runs one licence call with its progress text, shows its message and refreshes.</summary>
        private async Task Run(string progress, Func<Task<LicenseResult>> call)
        {
            BusyText.Text = progress;
            BusyPanel.Visibility = Visibility.Visible;
            BuyPanel.IsEnabled = ProPanel.IsEnabled = false;
            var r = await call();
            BusyPanel.Visibility = Visibility.Collapsed;
            BuyPanel.IsEnabled = ProPanel.IsEnabled = true;
            if (r.Ok) Ui.Info(r.Message); else Ui.Error(r.Message);
            Refresh();
            // Unlocked: back to the feature that asked (Pro.Require checks again).
            if (r.Ok && License.IsPro) Close();
        }

        private async void Trial_Click(object sender, RoutedEventArgs e) =>
            await Run(L.T("กำลังเริ่มทดลองใช้…"), License.StartTrialAsync);

        private void HaveKey_Click(object sender, RoutedEventArgs e)
        {
            KeyPanel.Visibility = Visibility.Visible;
            KeyBox.Focus();
        }

        private async void Activate_Click(object sender, RoutedEventArgs e) =>
            await Run(L.T("กำลังตรวจสอบคีย์…"), () => License.ActivateAsync(KeyBox.Text));

        private void Recover_Click(object sender, RoutedEventArgs e)
        {
            var url = License.RecoverUrl;
            if (url == null) { Ui.Error(L.T("เชื่อมต่อเซิร์ฟเวอร์ไม่ได้ — ตรวจสอบอินเทอร์เน็ตแล้วลองอีกครั้ง")); return; }
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) { Ui.Error(ex.Message); }
        }

        private async void Buy_Click(object sender, RoutedEventArgs e)
        {
            var url = License.CheckoutUrl;
            if (url == null) { Ui.Error(L.T("เชื่อมต่อเซิร์ฟเวอร์ไม่ได้ — ตรวจสอบอินเทอร์เน็ตแล้วลองอีกครั้ง")); return; }
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex)
            {
                Ui.Error(L.F("เปิดเบราว์เซอร์ไม่ได้: {0}\nไปที่ {1} เพื่อซื้อ แล้วนำคีย์มาใส่ที่นี่", ex.Message, url));
                return;
            }
            CheckoutNote.Visibility = Visibility.Visible;
            if (_polling) return;
            _polling = true;
            // Asks every 5 seconds whether the checkout was paid, while this window is open.
            while (!_closed)
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                if (_closed) break;
                var r = await License.CheckCheckoutAsync();
                if (r.Ok && !_closed)
                {
                    Ui.Info(r.Message);
                    Close();
                }
            }
        }

        private async void Release_Click(object sender, RoutedEventArgs e)
        {
            if (!Ui.Confirm(L.T("คืนสิทธิ์ของเครื่องนี้แล้วนำคีย์ไปใช้กับเครื่องอื่น?\n\nเครื่องนี้จะกลับเป็นรุ่นฟรี (ข้อมูลสำรองและการตั้งค่ายังอยู่ครบ) — ใส่คีย์เดิมเพื่อเปิด Pro อีกครั้งได้ภายหลัง"), destructive: true))
                return;
            await Run(L.T("กำลังคืนสิทธิ์…"), License.ReleaseAsync);
        }
    }
}
