/*
 * Feeds StoreAppManager.Parse the per-package string arrays from the listing script and checks the
 * resulting records. A record with too few fields is dropped. An ms-resource: display name is
 * replaced by the package name. Listed packages get a bloat reason, compared through L.T.
 */
using LormeZo.Core.Localization;
using LormeZo.Core.StoreApps;
using Xunit;

namespace LormeZo.Core.Tests
{
    public class StoreAppManagerTests
    {
        // Fields in the order List's script joins them: Name, manifest DisplayName, PackageFullName,
        // PackageFamilyName, Publisher, Version, InstallLocation.
        private static string[] Rec(string name, string displayName) => new[]
        {
            name, displayName, name + "_1.0.0.0_x64__8wekyb3d8bbwe", name + "_8wekyb3d8bbwe",
            "CN=Microsoft Corporation, O=Microsoft Corporation", "1.0.0.0", @"C:\Program Files\WindowsApps\" + name
        };

        [Fact]
        public void Parse_fills_the_fields_and_takes_the_display_name_only_when_it_is_plain_text()
        {
            // Three records go in; the two-field one is dropped, which is why the count is 2.
            var apps = StoreAppManager.Parse(new[]
            {
                Rec("Microsoft.WindowsCalculator", "Windows Calculator"),
                Rec("Microsoft.WindowsStore", "ms-resource:StoreTitle"),
                new[] { "Broken", "record" },
            });

            Assert.Equal(2, apps.Count);
            var calc = apps[0];
            Assert.Equal("Microsoft.WindowsCalculator", calc.Name);
            Assert.Equal("Windows Calculator", calc.DisplayName);
            Assert.Equal("Microsoft.WindowsCalculator_1.0.0.0_x64__8wekyb3d8bbwe", calc.PackageFullName);
            Assert.Equal("Microsoft.WindowsCalculator_8wekyb3d8bbwe", calc.PackageFamilyName);
            Assert.Equal("CN=Microsoft Corporation, O=Microsoft Corporation", calc.Publisher);
            Assert.Equal("1.0.0.0", calc.Version);
            Assert.Equal(@"C:\Program Files\WindowsApps\Microsoft.WindowsCalculator", calc.InstallLocation);
            // The calculator package is not flagged.
            Assert.False(calc.IsBloatware);
            // The ms-resource: reference is not plain text, so the package name stands in as the
            // display name.
            Assert.Equal("Microsoft.WindowsStore", apps[1].DisplayName);
        }

        [Fact]
        public void Parse_flags_listed_packages_and_King_games_with_their_reason()
        {
            var apps = StoreAppManager.Parse(new[]
            {
                Rec("Microsoft.BingNews", "ms-resource:AppTitle"),
                Rec("microsoft.windowscommunicationsapps", "Mail and Calendar"),
                Rec("king.com.CandyCrushSaga", "Candy Crush Saga"),
                Rec("Microsoft.BingNewsWidget", "Widget"),
            });

            // Reasons are compared through L.T, so the test holds whatever language L is set to.
            Assert.Equal(L.T("ข่าว MSN"), apps[0].BloatReason);
            // The lowercase package name is still flagged, so matching ignores case.
            Assert.Equal(L.T("Mail และ Calendar (เลิกใช้แล้ว)"), apps[1].BloatReason);
            Assert.True(apps[2].IsBloatware);
            // The third package carries a reason of its own rather than a listed one.
            Assert.Equal(L.T("เกม King (Candy Crush ฯลฯ) ที่ติดมากับเครื่อง"), apps[2].BloatReason);
            // BingNewsWidget extends a listed name but is not flagged, so a listed name must match
            // whole, not as a prefix.
            Assert.False(apps[3].IsBloatware);
            Assert.Null(apps[3].BloatReason);
        }
    }
}
