using LormeZo.Core.Programs;
using LormeZo.Core.Smart;
using LormeZo.Core.Startup;
using Xunit;

namespace LormeZo.Core.Tests
{
    public class AdvisorTests
    {
        [Theory]
        [InlineData("Windows Security notification icon", @"C:\Windows\System32\SecurityHealthSystray.exe", false, AdviceKind.Keep)]
        [InlineData("Spotify", @"C:\Users\u\AppData\Roaming\Spotify\Spotify.exe", false, AdviceKind.CanDisable)]
        [InlineData("OneDrive", @"C:\Program Files\Microsoft OneDrive\OneDrive.exe", false, AdviceKind.Optional)]
        [InlineData("Spotify", @"C:\Program Files\Avast Software\Avast\avastui.exe", false, AdviceKind.Keep)]   // Keep rules come first
        [InlineData("Avast", @"C:\Program Files\Avast Software\Avast\avastui.exe", true, AdviceKind.CanDisable)] // broken wins over Keep
        [InlineData("Foo Tool", @"C:\Tools\foo.exe", false, AdviceKind.None)]
        public void ForStartup_picks_the_first_rule_and_broken_items_can_go(string name, string target, bool broken, AdviceKind kind)
        {
            var a = Advisor.ForStartup(new StartupItem { Name = name, TargetPath = target, Command = "\"" + target + "\"", IsBroken = broken });
            Assert.Equal(kind, a.Kind);
            Assert.Equal(kind == AdviceKind.None, a.Text == null);
        }

        [Fact]
        public void BundlewareNote_flags_bundled_and_crack_tools_only()
        {
            string Note(string name) => Advisor.BundlewareNote(new InstalledProgram { DisplayName = name });
            Assert.NotNull(Note("Wave Browser"));
            Assert.NotNull(Note("KMSpico 10.2"));
            Assert.NotEqual(Note("Wave Browser"), Note("KMSpico 10.2"));
            Assert.Null(Note("Notepad++"));
            Assert.Null(Note(null));
            Assert.Null(Advisor.BundlewareNote(null));
        }
    }
}
