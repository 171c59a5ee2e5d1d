using System.Diagnostics;

namespace LormeZo.Core.Engine;

/// Deep Clean's "can't touch a browser's user data while it runs" rule.
public static class BrowserGuard
{
    /// <summary>
    /// Process names are given without the ".exe" suffix, as Process.GetProcessesByName expects;
    /// Key is matched against the dot-separated parts of a rule id.
    /// </summary>
    public static readonly IReadOnlyList<BrowserInfo> Known =
    [
        new("chrome",   "Google Chrome",   "chrome"),
        new("edge",     "Microsoft Edge",  "msedge"),
        new("firefox",  "Mozilla Firefox", "firefox"),
        new("brave",    "Brave",           "brave"),
        new("opera",    "Opera",           "opera"),
        new("chromium", "Chromium",        "chromium"),
    ];

    /// The browser a deep-clean rule writes into (rule ids are browser-scoped, e.g. deep.chrome.cache).
    public static BrowserInfo? ForRule(Models.CleanRule rule) => Known
        .FirstOrDefault(b => rule.Id.Split('.').Contains(b.Key));

    public static bool IsRunning(BrowserInfo b)
    {
        // Each Process holds a handle, so all are disposed; only the count is needed to answer.
        var procs = Process.GetProcessesByName(b.Process);
        foreach (var p in procs) p.Dispose();
        return procs.Length > 0;
    }

    /// Browsers from the list that are currently open.
    public static IReadOnlyList<BrowserInfo> Running(IEnumerable<BrowserInfo> among) =>
        among.Distinct().Where(IsRunning).ToList();

    /// Ask a browser to close and wait (≤8 s) until it has. False if it is still open.
    public static async Task<bool> CloseAsync(BrowserInfo b)
    {
        foreach (var p in Process.GetProcessesByName(b.Process))
        {
            // Only processes with a visible main window get the close request; background helper
            // processes of the same name are left to exit on their own, and any that stay open
            // make the result false.
            try { if (p.MainWindowHandle != nint.Zero) p.CloseMainWindow(); }
            catch { } finally { p.Dispose(); }
        }
        // Polls every 500 ms at most 16 times, so the wait is capped near 8 s before giving up.
        for (int i = 0; i < 16 && IsRunning(b); i++) await Task.Delay(500);
        return !IsRunning(b);
    }
}
