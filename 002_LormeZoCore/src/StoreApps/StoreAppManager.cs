using System;
using System.Collections.Generic;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Util;

namespace LormeZo.Core.StoreApps
{
    /// <summary>
    /// Microsoft Store apps of the current user, read and removed through PowerShell's Appx module.
    /// </summary>
    public static class StoreAppManager
    {
        // Package name -> Thai key of the reason shown for apps suggested for removal.
        private static readonly Dictionary<string, string> Bloat = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Microsoft.BingNews"] = "ข่าว MSN",
            ["Microsoft.BingWeather"] = "สภาพอากาศ MSN",
            ["Microsoft.BingFinance"] = "การเงิน MSN",
            ["Microsoft.BingSports"] = "กีฬา MSN",
            ["Microsoft.BingTravel"] = "ท่องเที่ยว MSN",
            ["Microsoft.BingFoodAndDrink"] = "อาหาร MSN",
            ["Microsoft.BingHealthAndFitness"] = "สุขภาพ MSN",
            ["Microsoft.GetHelp"] = "แอปขอความช่วยเหลือ",
            ["Microsoft.Getstarted"] = "แอปคำแนะนำ (Tips)",
            ["Microsoft.MicrosoftSolitaireCollection"] = "เกมไพ่ที่มีโฆษณา",
            ["Microsoft.People"] = "แอปรายชื่อผู้ติดต่อเก่า",
            ["Microsoft.WindowsFeedbackHub"] = "ส่งความคิดเห็นถึง Microsoft",
            ["Microsoft.WindowsMaps"] = "แผนที่ (เลิกพัฒนาแล้ว)",
            ["Microsoft.MicrosoftOfficeHub"] = "ตัวโฆษณา Microsoft 365",
            ["Microsoft.SkypeApp"] = "Skype (ปิดบริการแล้ว)",
            ["Microsoft.ZuneVideo"] = "ภาพยนตร์และทีวี",
            ["Microsoft.549981C3F5F10"] = "Cortana (เลิกใช้แล้ว)",
            ["MicrosoftTeams"] = "Teams (Personal) รุ่นเก่า",
            ["microsoft.windowscommunicationsapps"] = "Mail และ Calendar (เลิกใช้แล้ว)",
            ["Microsoft.Windows.DevHome"] = "Dev Home (เลิกพัฒนาแล้ว)",
            ["Disney.37853FC22B2CE"] = "Disney+ ที่ติดมากับเครื่อง",
            ["AmazonVideo.PrimeVideo"] = "Prime Video ที่ติดมากับเครื่อง",
            ["BytedancePte.Ltd.TikTok"] = "TikTok ที่ติดมากับเครื่อง",
            ["Facebook.Facebook"] = "Facebook ที่ติดมากับเครื่อง",
            ["FACEBOOK.317180B0BB486"] = "Facebook ที่ติดมากับเครื่อง",
            ["5A894077.McAfeeSecurity"] = "McAfee ทดลองใช้",
            ["SpotifyAB.SpotifyMusic"] = "Spotify ที่ติดมากับเครื่อง",
            ["4DF9E0F8.Netflix"] = "Netflix ที่ติดมากับเครื่อง",
        };

        /// <summary>Installed Store apps, without framework, system and non-removable packages.</summary>
        public static List<StoreApp> List()
        {
            // The manifest's DisplayName is read per package; a failed read leaves it empty.
            // ScheduledTasks' C helper: null becomes '', CR/LF/0x1F become spaces.
            var ps = ScheduledTasks.Clean + @"
Get-AppxPackage | Where-Object { -not $_.IsFramework -and $_.SignatureKind -ne 'System' -and -not $_.NonRemovable } | ForEach-Object {
  $p = $_
  $dn = (Get-AppxPackageManifest $p -ErrorAction SilentlyContinue).Package.Properties.DisplayName
  @((C $p.Name), (C $dn), (C $p.PackageFullName), (C $p.PackageFamilyName), (C $p.Publisher), (C $p.Version), (C $p.InstallLocation)) -join $S
}";
            return Parse(PowerShell.Records(ps, timeoutMs: 120000));
        }

        // Records in the order of the join above: Name, manifest DisplayName, PackageFullName,
        // PackageFamilyName, Publisher, Version, InstallLocation.
        internal static List<StoreApp> Parse(IEnumerable<string[]> records)
        {
            var list = new List<StoreApp>();
            foreach (var rec in records)
            {
                if (rec.Length < 7) continue;
                // A resource reference (ms-resource:...) is no readable name, so the package name is used.
                var dn = rec[1].Trim();
                bool bloat = Bloat.TryGetValue(rec[0], out var reason);
                if (!bloat && rec[0].StartsWith("king.com.", StringComparison.OrdinalIgnoreCase))
                {
                    bloat = true;
                    reason = "เกม King (Candy Crush ฯลฯ) ที่ติดมากับเครื่อง";
                }
                list.Add(new StoreApp
                {
                    Name = rec[0],
                    DisplayName = dn.Length == 0 || dn.StartsWith("ms-resource:", StringComparison.OrdinalIgnoreCase) ? rec[0] : dn,
                    PackageFullName = rec[2],
                    PackageFamilyName = rec[3],
                    Publisher = rec[4],
                    Version = rec[5],
                    InstallLocation = rec[6],
                    IsBloatware = bloat,
                    BloatReason = bloat ? L.T(reason) : null,
                });
            }
            return list;
        }

        /// <summary>
        /// Removes the app for the current user; with deprovision also the provisioned copy that new
        /// accounts get (needs administrator rights).
        /// </summary>
        public static bool Remove(StoreApp app, bool deprovision, ref string error)
        {
            var script = "Remove-AppxPackage -Package " + PowerShell.Q(app.PackageFullName) + " -ErrorAction Stop; ";
            if (deprovision)
                script += "Get-AppxProvisionedPackage -Online -ErrorAction Stop | Where-Object DisplayName -eq " + PowerShell.Q(app.Name) +
                          " | Remove-AppxProvisionedPackage -Online -ErrorAction Stop | Out-Null; ";
            var r = PowerShell.Run("try { " + script + "'OK' } catch { 'ERR ' + $_.Exception.Message }", timeoutMs: 120000);
            // As in ScheduledTasks: 'OK' or 'ERR ' plus the exception text. Without either (PowerShell
            // did not start or timed out) the error output is given instead.
            var outp = r.StdOut.Trim();
            if (outp.StartsWith("OK", StringComparison.Ordinal)) return true;
            error = outp.StartsWith("ERR ", StringComparison.Ordinal) ? outp.Substring(4) : r.StdErr.Trim();
            return false;
        }
    }
}
