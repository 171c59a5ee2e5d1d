/*
 * Runs a Windows Update search for uninstalled, unhidden driver updates on a thread-pool thread
 * and turns each result into a DriverUpdate. The search objects are late-bound COM objects reached
 * through dynamic. Each driver property is read through SafeString, so a property that fails to
 * read becomes an empty string instead of ending the loop.
 */
using System.Collections;

namespace LormeZo.Core.Management
{
    /// <summary>
    /// Enumerates pending driver updates through the Windows Update API. Nothing is installed here.
    /// </summary>
    public static class DriverUpdater
    {
        public static Task<IReadOnlyList<DriverUpdate>> ListAsync() => Task.Run(() =>
        {
            var list = new List<DriverUpdate>();
            dynamic session = Activator.CreateInstance(
                Type.GetTypeFromProgID("Microsoft.Update.Session") ?? throw new InvalidOperationException("Windows Update is not available."))!;
            dynamic searcher = session.CreateUpdateSearcher();
            // Online makes the searcher query the update service rather than only locally cached
            // results.
            searcher.Online = true;
            dynamic result = searcher.Search("IsInstalled=0 and Type='Driver' and IsHidden=0");
            foreach (dynamic update in (IEnumerable)result.Updates)
            {
                string title = update.Title;
                string vendor = SafeString(() => update.DriverManufacturer);
                string cls = SafeString(() => update.DriverClass);
                string version = SafeString(() => ((DateTime)update.DriverVerDate).ToString("dd MMM yyyy"));
                double sizeMb = 0;
                // MaxDownloadSize is in bytes and dividing by 1048576 gives MiB, so 5242880
                // becomes 5.0. Any failure leaves the size at 0.
                try { sizeMb = Convert.ToDouble(update.MaxDownloadSize) / 1048576; } catch { }
                list.Add(new DriverUpdate(title, vendor, cls, version, sizeMb));
            }
            return (IReadOnlyList<DriverUpdate>)list;
        });

        private static string SafeString(Func<object?> get)
        {
            // A null value and a thrown exception both come back as an empty string.
            try { return get()?.ToString() ?? ""; } catch { return ""; }
        }
    }
}
