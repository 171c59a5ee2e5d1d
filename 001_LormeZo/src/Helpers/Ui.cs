using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using LormeZo.Core;
using LormeZo.Core.Localization;

namespace LormeZo.Helpers
{
    // กล่องข้อความ เปิดโฟลเดอร์ และเปิดโปรแกรมใหม่
    public static class Ui
    {
        /// <summary>
        /// Yes/No question. A destructive one (danger or destructive) defaults to No unless
        /// confirmDefault is set.
        /// </summary>
        public static bool Confirm(string message, string title = "LormeZo", bool warning = true,
                                   bool danger = false, bool destructive = false, bool confirmDefault = false)
        {
            bool harmful = danger || destructive;
            var icon = warning || harmful ? MessageBoxImage.Warning : MessageBoxImage.Question;
            var def = harmful && !confirmDefault ? MessageBoxResult.No : MessageBoxResult.Yes;
            return Show(message, title, MessageBoxButton.YesNo, icon, def) == MessageBoxResult.Yes;
        }

        public static void Info(string message, string title = "LormeZo") =>
            Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

        public static void Error(string message, string title = "LormeZo") =>
            Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);

        /// <summary>Owned by the active window, so the box stays in front of it.</summary>
        private static MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult def)
        {
            Window? owner = Application.Current.MainWindow;
            foreach (Window w in Application.Current.Windows)
                if (w.IsActive) owner = w;
            return owner == null
                ? MessageBox.Show(message, title, buttons, icon, def)
                : MessageBox.Show(owner, message, title, buttons, icon, def);
        }

        /// <summary>A folder opens in Explorer; a file is shown selected in its folder.</summary>
        public static void OpenFolder(string path)
        {
            try
            {
                Process.Start("explorer.exe", Directory.Exists(path) ? "\"" + path + "\"" : "/select,\"" + path + "\"");
            }
            catch (System.Exception ex) { Error(L.F("เปิดโฟลเดอร์ไม่ได้: {0}", ex.Message)); }
        }

        /// <summary>Starts LormeZo again with just these arguments and closes this one.</summary>
        public static void Restart(string args) => Relaunch(new ProcessStartInfo(AppEnv.ExePath, args));

        public static void RestartAsAdmin() =>
            Relaunch(new ProcessStartInfo(AppEnv.ExePath) { UseShellExecute = true, Verb = "runas" });

        private static void Relaunch(ProcessStartInfo psi)
        {
            // 1223 = the UAC prompt was cancelled: this instance keeps running.
            try { Process.Start(psi); }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 1223) { return; }
            Application.Current.Shutdown();
        }
    }
}
