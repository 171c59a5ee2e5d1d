/*
 * Picks one of three startup paths from the command-line switches: a windowless auto-clean run, a
 * windowless license release, or the normal window with its theme, localization and a background
 * license refresh. The UI language is set before the paths split, so all three use it. The two
 * windowless paths end the process themselves and return before the unhandled-exception handlers
 * are attached.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LormeZo.Core;
using LormeZo.Core.Junk;
using LormeZo.Core.Licensing;
using LormeZo.Core.Localization;
using LormeZo.Helpers;

namespace LormeZo
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Matches a whole argument, ignoring case, so "--Auto-Clean" counts but
            // "--auto-clean=1" does not.
            bool Arg(string name) => e.Args.Any(c => c.Equals(name, StringComparison.OrdinalIgnoreCase));
            base.OnStartup(e);

            // ภาษา: เลือกที่เคยตั้งใน Settings / ค่าจำเดิม → ไม่งั้นดูจาก parameters → ภาษาของระบบ → อังกฤษ
            L.Set(L.Resolve(Settings.Current.Language, L.CommandLine(e.Args), null));

            if (Arg("--auto-clean")) // เรียกจากงานตั้งเวลา — ทำแล้วปิด ไม่เปิดหน้าต่าง
            {
                // With explicit shutdown the process ends only at the Shutdown call below, not
                // when some window closes.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                try
                {
                    // A failure here is only logged, and Shutdown still runs. TempMinAgeHours
                    // becomes a TimeSpan, e.g. 24 gives one day.
                    var s = Settings.Current;
                    JunkCleaner.AutoClean(s.AutoCleanCategories,
                        new JunkContext { TempMinAge = TimeSpan.FromHours(s.TempMinAgeHours) });
                }
                catch (Exception ex) { AppEnv.Log("auto-clean failed: " + ex); }
                Shutdown();
                return;
            }

            if (Arg("--release-license")) // ตัวถอนโปรแกรมเรียก — คืนที่นั่งแล้วปิด
            {
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                License.ReleaseForUninstall(TimeSpan.FromSeconds(8));
                Shutdown();
                return;
            }

            DispatcherUnhandledException += OnUnhandled;
            AppDomain.CurrentDomain.UnhandledException += (_, a) => AppEnv.Log("fatal: " + a.ExceptionObject);

            // The license is loaded before MainWindow is built, because the window's constructor
            // reads License.Status through UpdatePlan.
            License.EnsureLoaded();
            ThemeManager.Init();
            Localizer.Init();
            new MainWindow().Show();
            _ = Task.Run(() => License.RefreshAsync(TimeSpan.FromDays(3)));
        }

        private void OnUnhandled(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            AppEnv.Log("unhandled: " + e.Exception);
            MessageBox.Show(MainWindow,
                L.F("เกิดข้อผิดพลาดที่ไม่คาดคิด:\n\n{0}\n\nรายละเอียดถูกบันทึกไว้ใน {1}", e.Exception.Message, AppEnv.LogDir),
                "LormeZo", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled stops WPF from ending the process after the dialog
            // closes.
            e.Handled = true;
        }
    }
}
