/*
 * Removes browser cookies for every site that is not on a user-kept list of trusted domains,
 * stored as a sorted JSON array under local application data. Databases maps a rule's browser,
 * found through BrowserGuard.ForRule, to the cookie database of each profile. Scan counts
 * untrusted rows per database, estimates their bytes and lists the databases in a RuleFinding.
 * Clean reopens those files, deletes the untrusted hosts in one transaction per database, vacuums
 * the file and reports how much it actually shrank. Both read the trusted list fresh, so a list
 * saved between Scan and Clean changes what Clean removes.
 */
using System.IO;
using System.Text.Json;
using LormeZo.Core.Models;
using Microsoft.Data.Sqlite;

namespace LormeZo.Core.Engine;

/// Per-site cookie removal for Chromium-family browsers and Firefox ("Trusted Cookies"): keep the
/// sites the user trusts, remove the rest. The databases are opened read-only to scan and
/// read-write to delete.
public static class CookieCleaner
{
    /// Trusted apex domains (string[]), persisted as JSON; subdomains match their apex.
    private static readonly string StoreFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "CalviRa", "PCOptimizer", "trusted-cookies.json");

    public static readonly IReadOnlyList<string> Popular =
    [
        "google.com", "youtube.com", "gmail.com", "microsoft.com", "login.live.com", "outlook.com",
        "office.com", "facebook.com", "instagram.com", "whatsapp.com", "x.com", "twitter.com",
        "linkedin.com", "amazon.com", "amazon.in", "flipkart.com", "netflix.com", "github.com",
        "apple.com", "icloud.com", "yahoo.com", "paypal.com",
    ];

    /// <summary>
    /// A missing file, an unreadable file, bad JSON or a JSON null all yield an empty list, which
    /// means nothing is trusted and every cookie is removable.
    /// </summary>
    public static List<string> LoadTrusted()
    {
        try { return JsonSerializer.Deserialize<List<string>>(File.ReadAllText(StoreFile)) ?? []; }
        catch { return []; }
    }

    /// <summary>
    /// Entries are normalized, invalid ones (Normalize returns "") are dropped, and the rest are
    /// deduplicated and sorted before the whole file is overwritten.
    /// </summary>
    public static void SaveTrusted(IEnumerable<string> sites)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(StoreFile)!);
        File.WriteAllText(StoreFile, JsonSerializer.Serialize(
            sites.Select(Normalize).Where(s => s.Length > 0).Distinct().OrderBy(s => s).ToList()));
    }

    /// "https://www.YouTube.com/x" -> "youtube.com"; keeps IDN punycode as typed.
    public static string Normalize(string input)
    {
        var h = input.Trim().ToLowerInvariant();
        if (h.Contains("://")) h = h[(h.IndexOf("://") + 3)..];
        h = h.Split('/', '?', '#', ':')[0].TrimStart('.');
        if (h.StartsWith("www.")) h = h[4..];
        // Valid results are 3 to 253 characters long, contain a dot and use only ASCII letters,
        // digits, '-' and '.'; anything else, such as "localhost", becomes "".
        return h.Length is > 2 and < 254 && h.Contains('.')
            && h.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.') ? h : "";
    }

    /// <summary>
    /// Case-sensitive prefix test on the rule id.
    /// </summary>
    public static bool IsCookieRule(CleanRule rule) => rule.Id.StartsWith("cookie.");

    /// (database file, isFirefox) for the rule's browser; Chromium host_key, Firefox host.
    private static IEnumerable<(string Path, bool Firefox)> Databases(CleanRule rule)
    {
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Every subdirectory of the Chromium-family User Data folder is treated as a possible
        // profile and yields a database only if Network/Cookies exists in it.
        string? root = BrowserGuard.ForRule(rule)?.Key switch
        {
            "chrome" => Path.Combine(local, "Google", "Chrome", "User Data"),
            "edge" => Path.Combine(local, "Microsoft", "Edge", "User Data"),
            "brave" => Path.Combine(local, "BraveSoftware", "Brave-Browser", "User Data"),
            "chromium" => Path.Combine(local, "Chromium", "User Data"),
            _ => null,
        };
        if (root != null && Directory.Exists(root))
            foreach (var profile in SafeDirs(root))
            {
                var db = Path.Combine(profile, "Network", "Cookies");
                if (File.Exists(db)) yield return (db, false);
            }
        // Opera has a single fixed cookie database under roaming application data.
        if (BrowserGuard.ForRule(rule)?.Key == "opera")
        {
            var db = Path.Combine(roaming, "Opera Software", "Opera Stable", "Network", "Cookies");
            if (File.Exists(db)) yield return (db, false);
        }
        // Firefox databases are flagged true so that callers query moz_cookies.host instead of
        // cookies.host_key.
        if (BrowserGuard.ForRule(rule)?.Key == "firefox")
        {
            var profiles = Path.Combine(roaming, "Mozilla", "Firefox", "Profiles");
            foreach (var profile in SafeDirs(profiles))
            {
                var db = Path.Combine(profile, "cookies.sqlite");
                if (File.Exists(db)) yield return (db, true);
            }
        }
    }

    /// <summary>
    /// A missing or unreadable folder yields an empty array, so the enumeration never throws.
    /// </summary>
    private static string[] SafeDirs(string dir)
    {
        try { return Directory.Exists(dir) ? Directory.GetDirectories(dir) : []; }
        catch { return []; }
    }

    /// <summary>
    /// Example with trusted "google.com": ".mail.google.com" becomes "mail.google.com", which ends
    /// with ".google.com" and is trusted; "notgoogle.com" matches neither test. Trusted entries are
    /// compared as stored, which is lowercase after SaveTrusted.
    /// </summary>
    private static bool Trusted(string host, List<string> trusted)
    {
        var h = host.TrimStart('.').ToLowerInvariant();
        return trusted.Any(t => h == t || h.EndsWith("." + t));
    }

    /// <summary>
    /// Pooling is off, so the file handle is closed when the connection is disposed instead of
    /// being kept in a pool.
    /// </summary>
    private static SqliteConnection Open(string db, bool write) =>
        new(new SqliteConnectionStringBuilder
        {
            DataSource = db,
            Mode = write ? SqliteOpenMode.ReadWrite : SqliteOpenMode.ReadOnly,
            Pooling = false,
        }.ToString());

    /// <summary>
    /// An exception on any database counts it in SkippedInaccessible, and the scan moves on to the
    /// next one.
    /// </summary>
    public static RuleFinding Scan(CleanRule rule)
    {
        var f = new RuleFinding { RuleId = rule.Id };
        var trusted = LoadTrusted();
        foreach (var (db, firefox) in Databases(rule))
        {
            try
            {
                using var c = Open(db, write: false);
                c.Open();
                using var cmd = c.CreateCommand();
                cmd.CommandText = firefox ? "SELECT host FROM moz_cookies" : "SELECT host_key FROM cookies";
                int total = 0, remove = 0;
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) { total++; if (!Trusted(r.GetString(0), trusted)) remove++; }
                // Databases with nothing to remove are left out of Files, so Clean never opens
                // them.
                if (remove == 0) continue;
                f.Files.Add(db);
                // Estimate: the file size times the share of rows to remove. For example, a
                // 1,048,576-byte file with 400 of 1,000 rows untrusted gives 419,430 bytes.
                // Multiplying before dividing keeps the integer result from truncating to zero.
                f.TotalBytes += new FileInfo(db).Length * remove / Math.Max(total, 1);
                f.ItemCount += remove;
            }
            catch { f.SkippedInaccessible++; }
        }
        return f;
    }

    public static (int Removed, long Freed, int Skipped) Clean(RuleFinding finding)
    {
        var trusted = LoadTrusted();
        int removed = 0, skipped = 0; long freed = 0;
        foreach (var db in finding.Files)
        {
            try
            {
                // Only paths are stored in the finding, so the schema is inferred from the file
                // name; a Chromium "Cookies" file does not match.
                bool firefox = db.EndsWith("cookies.sqlite", StringComparison.OrdinalIgnoreCase);
                var host = firefox ? "host" : "host_key";
                var tbl = firefox ? "moz_cookies" : "cookies";
                long before = new FileInfo(db).Length;
                using var c = Open(db, write: true);
                c.Open();
                // All hosts are read, and the reader is closed, before any delete runs on the same
                // connection.
                var hosts = new List<string>();
                using (var cmd = c.CreateCommand())
                {
                    // The table and column names can only be the two fixed choices above, while
                    // the host value in the delete is passed as a parameter.
                    cmd.CommandText = "SELECT DISTINCT " + host + " FROM " + tbl;
                    using var r = cmd.ExecuteReader();
                    while (r.Read()) hosts.Add(r.GetString(0));
                }
                // If any delete throws, the uncommitted transaction is disposed and rolled back,
                // and the database counts as skipped.
                using var tx = c.BeginTransaction();
                foreach (var h in hosts.Where(h => !Trusted(h, trusted)))
                    using (var del = c.CreateCommand())
                    {
                        del.Transaction = tx;
                        del.CommandText = $"DELETE FROM {tbl} WHERE {host} = $h";
                        del.Parameters.AddWithValue("$h", h);
                        // ExecuteNonQuery returns rows affected, so removed counts cookies, not
                        // hosts.
                        removed += del.ExecuteNonQuery();
                    }
                tx.Commit();
                // VACUUM runs after the commit because SQLite cannot vacuum inside a transaction;
                // it rebuilds the file so that freed pages shrink it.
                using (var vac = c.CreateCommand()) { vac.CommandText = "VACUUM"; vac.ExecuteNonQuery(); }
                // Freed is the measured shrink, clamped to 0 if the file grew.
                freed += Math.Max(0, before - new FileInfo(db).Length);
            }
            catch { skipped++; }
        }
        return (removed, freed, skipped);
    }
}
