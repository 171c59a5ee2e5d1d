/*
 * Checks that Settings survive a save and load through a JSON file. It also checks they fall back
 * to defaults when the file is absent, malformed or the literal null. The theory checks that junk
 * categories in four groups lock under the tests' licence state, and that JunkCleaner.Clean then
 * skips them, while GroupSystem stays usable.
 */
using LormeZo.Core.Junk;
using Xunit;

namespace LormeZo.Core.Tests
{
    public class SettingsAndJunkTests
    {
        [Fact]
        public void Settings_are_saved_and_read_back_and_default_when_missing_or_garbage()
        {
            var file = Path.Combine(AppEnv.DataDir, "t-settings.json");
            new Settings { Language = "en", TempMinAgeHours = 6, UseRecycleBin = false, AutoCleanCategories = { "user-temp" } }.SaveTo(file);
            var s = Settings.Load(file);
            Assert.Equal(("en", 6, false), (s.Language, s.TempMinAgeHours, s.UseRecycleBin));
            Assert.Equal(new[] { "user-temp" }, s.AutoCleanCategories);

            // A null text leaves the file deleted, so each pass covers a missing file, broken JSON
            // or a JSON null.
            foreach (var text in new[] { null, "{ not json", "null" })
            {
                File.Delete(file);
                if (text != null) File.WriteAllText(file, text);
                var d = Settings.Load(file);
                // Defaults are an empty language, 24 hours, and both the recycle bin and all
                // profiles switched on.
                Assert.Equal(("", 24, true, true), (d.Language, d.TempMinAgeHours, d.UseRecycleBin, d.ScanAllProfiles));
                Assert.NotNull(d.AutoCleanCategories);
            }
        }

        [Theory]
        [InlineData(JunkCatalog.GroupBrowsers, true)]
        [InlineData(JunkCatalog.GroupApps, true)]
        [InlineData(JunkCatalog.GroupPrivacy, true)]
        [InlineData(JunkCatalog.GroupDev, true)]
        [InlineData(JunkCatalog.GroupSystem, false)]
        public void Pro_junk_groups_are_locked_on_free_and_clean_refuses_them(string group, bool pro)
        {
            // JunkCatalog.Create needs the Windows folder, which Linux lacks: the categories are built here with its groups.
            bool ran = false;
            // CustomClean returns 7 and sets ran, so the result shows whether Clean actually
            // called it.
            var c = new JunkCategory { Id = "t", Group = group, IsSelected = true, CustomClean = () => { ran = true; return 7; } };
            // RefreshLock sets IsLocked from the group after IsSelected was already set to true.
            c.RefreshLock();
            Assert.Equal(pro, c.IsLocked);
            // For a locked group CanSelect && IsSelected is false; for GroupSystem both hold.
            Assert.Equal(!pro, c.CanSelect && c.IsSelected);
            // A locked category gives 0 without running CustomClean; an unlocked one passes
            // CustomClean's 7 through.
            Assert.Equal(pro ? 0 : 7, JunkCleaner.Clean(c, new JunkContext()));
            Assert.Equal(!pro, ran);
        }
    }
}
