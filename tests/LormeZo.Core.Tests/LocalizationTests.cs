using System.Xml.Linq;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;
using Xunit;

namespace LormeZo.Core.Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Unknown or blank values fall through to the next source: "xx", "" and "fr" are skipped.
        /// " EN " is trimmed and case-folded.
        /// </summary>
        [Theory]
        [InlineData("en", "th", null, "th")]     // the command line wins
        [InlineData(" EN ", null, null, "en")]   // then the setting; Windows isn't asked
        [InlineData("xx", "", true, "th")]       // then Windows
        [InlineData(null, "fr", false, "en")]
        public void Resolve_takes_command_line_then_setting_then_windows(string setting, string commandLine, bool? windowsThai, string expected)
        {
            // The Windows probe throws when windowsThai is null, which proves Windows isn't asked
            // once the command line or the setting decides.
            Assert.Equal(expected, L.Resolve(setting, commandLine, () => windowsThai ?? throw new InvalidOperationException()));
        }

        [Fact]
        public void F_picks_singular_or_plural_by_the_first_number_in_english_only()
        {
            // L is process-wide. finally puts Thai back so later tests see the same language.
            try
            {
                L.Set("en");
                Assert.Equal("1 file", L.F("{0:N0} ไฟล์", 1));
                Assert.Equal("1,234 files", L.F("{0:N0} ไฟล์", 1234));
                Assert.Equal("0 files", L.F("{0:N0} ไฟล์", 0));
                Assert.Equal("Unused for 1 day", L.F("ไม่ได้เปิดมา {0:N0} วัน", 1L));
                // Only the first number picks the form. {1} is plain text and is left alone.
                Assert.Equal("1 backup · 2 GB used", L.F("{0:N0} ชุด · ใช้พื้นที่ {1}", 1, "2 GB"));
                Assert.Equal("3 backups · 2 GB used", L.F("{0:N0} ชุด · ใช้พื้นที่ {1}", 3, "2 GB"));
                // Sizes follow the interface culture.
                Assert.Equal(("1,023 B", "1.5 KB", "15 MB", "1.5 GB"),
                    (Format.Bytes(1023), Format.Bytes(1536), Format.Bytes(15L << 20), Format.Bytes(3L << 29)));
                L.Set("th");
                // Outside English the text is only formatted, and no plural form is chosen.
                Assert.Equal("1 ไฟล์", L.F("{0:N0} ไฟล์", 1));
            }
            finally { L.Set("th"); }
        }

        [Fact]
        public void Every_fixed_thai_text_in_the_xaml_translates_to_english()
        {
            // Walks up from the test output folder to the one holding 001_LormeZo.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "001_LormeZo"))) root = root.Parent;
            // Any character in the Thai Unicode block, U+0E00–U+0E7F.
            static bool Thai(string s) => s.Any(c => c >= '\u0E00' && c <= '\u0E7F');
            var left = new List<string>();
            try
            {
                L.Set("en");
                // The attributes Localizer translates; "{...}" values are bindings or markup extensions.
                // Only "ไทย", the language's own name in the language picker, stays Thai on purpose.
                foreach (var file in Directory.GetFiles(Path.Combine(root.FullName, "001_LormeZo", "src"), "*.xaml", SearchOption.AllDirectories))
                    foreach (var a in XDocument.Load(file).Descendants().Attributes())
                        if (a.Name.LocalName is "Text" or "Content" or "Header" or "ToolTip" or "Tag" or "Title"
                            && !a.Value.StartsWith('{') && Thai(a.Value)
                            && !(L.TryTranslate(a.Value, out var english) && (!Thai(english) || english == "ไทย")))
                            left.Add(Path.GetFileName(file) + ": " + a.Value);
            }
            finally { L.Set("th"); }
            // Every untranslated text is collected first, so one run lists them all.
            Assert.Empty(left);
        }
    }
}
