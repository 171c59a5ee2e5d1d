/*
 * Gates Pro features behind the license. Callers ask Require before running a feature, which opens
 * a modal ProWindow when License.Has reports no access. Title supplies the translated feature
 * names shown to users.
 */
using System.Windows;
using System.Windows.Controls;
using LormeZo.Core.Licensing;
using LormeZo.Core.Localization;
using LormeZo.Dialogs;

namespace LormeZo.Helpers
{
    public static class Pro
    {
        // ใช้ก่อนเรียกฟีเจอร์ Pro — ถ้ายังไม่มีสิทธิ์จะเปิดหน้าอัปเกรดให้
        public static bool Require(ProFeature feature, Window owner = null)
        {
            if (License.Has(feature)) return true;
            var dlg = new ProWindow(feature) { Owner = owner ?? ActiveWindow() };
            dlg.ShowDialog();
            // The license is checked again after the dialog closes, so access gained in the dialog
            // lets the caller continue; closing without it returns false.
            return License.Has(feature);
        }

        public static void Show(Window owner = null)
        {
            // Opens the general upgrade page without checking the license first.
            var dlg = new ProWindow(ProFeature.General) { Owner = owner ?? ActiveWindow() };
            dlg.ShowDialog();
        }

        // ชื่อภาษาไทยของฟีเจอร์ — ใช้ในการแจ้งเตือน/การ์ด
        public static string Title(ProFeature f)
        {
            switch (f)
            {
                case ProFeature.BatchUninstall: return L.T("ถอนการติดตั้งหลายโปรแกรมพร้อมกัน");
                case ProFeature.DeepScan:      return L.T("ลบร่องรอยเชิงลึก (บริการ งานตามกำหนดเวลา PATH ไฟร์วอลล์ COM)");
                case ProFeature.ForceUninstall: return L.T("บังคับลบโปรแกรมที่ถอนไม่ได้");
                case ProFeature.InstallMonitor: return L.T("ติดตามการติดตั้ง เพื่อถอนได้ครบ 100%");
                case ProFeature.StoreApps:     return L.T("ลบแอป Windows และ bloatware");
                case ProFeature.DeepJunk:      return L.T("ล้างแคชเบราว์เซอร์ แอป และร่องรอยความเป็นส่วนตัว");
                case ProFeature.AutoClean:     return L.T("ล้างขยะอัตโนมัติทุกสัปดาห์");
                case ProFeature.SystemRepair:  return L.T("ซ่อมสิ่งตกค้างทั้งระบบ และลดขนาด WinSxS");
                case ProFeature.SmartCare:     return L.T("ผู้ช่วยอัจฉริยะ (โปรแกรมที่ไม่ได้ใช้ · คำแนะนำ startup · Smart Clean)");
                // Features with no listed title, including General, return null, so callers must
                // handle a missing title.
                default: return null;
            }
        }

        /// <summary>
        /// Returns the first window with IsActive set, and falls back to MainWindow when none is
        /// active, such as while the app is in the background.
        /// </summary>
        private static Window ActiveWindow()
        {
            foreach (Window w in Application.Current.Windows)
                if (w.IsActive) return w;
            return Application.Current.MainWindow;
        }
    }
}
