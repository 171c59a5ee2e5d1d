/*
 * Pins down the string rules of PathUtil and RegUtil, the name matching of ProgramFingerprint and
 * the tree walking of FastDir. The path and registry helpers behave alike: containment ignores
 * case, respects segment boundaries and ignores trailing separators. Only the last test touches
 * the disk. It builds a small tree under AppEnv.DataDir that holds a symbolic link pointing
 * outside it.
 */
using LormeZo.Core.Programs;
using LormeZo.Core.Monitor;
using LormeZo.Core.Util;
using Xunit;

namespace LormeZo.Core.Tests
{
    public class PathTests
    {
        [Fact]
        public void PathUtil_string_rules()
        {
            // The child differs from the parent in case and still counts as under it.
            Assert.True(PathUtil.IsUnder(@"c:\app\x.dll", @"C:\App"));
            Assert.False(PathUtil.IsUnder(@"C:\AppData", @"C:\App"));          // a sibling with the same prefix
            // A drive root with its trailing separator works as a parent.
            Assert.True(PathUtil.IsUnder(@"C:\x", @"C:\"));
            // Equal paths count as under by default; allowEqual: false turns that off on the next
            // line.
            Assert.True(PathUtil.IsUnder(@"C:\App", @"c:\app"));
            Assert.False(PathUtil.IsUnder(@"C:\App", @"C:\App", allowEqual: false));
            // A trailing separator is dropped before cutting, so C:\foo\bar\ gives C:\foo, while
            // C:\foo gives the root C:\ and the root itself has no parent.
            Assert.Equal((@"C:\", @"C:\foo", (string)null), (PathUtil.Parent(@"C:\foo"), PathUtil.Parent(@"C:\foo\bar\"), PathUtil.Parent(@"C:\")));
            // Depth counts segments below the drive: C:\ is 0 and C:\foo\bar is 2.
            Assert.Equal(("bar", 0, 2), (PathUtil.Leaf(@"C:\foo\bar\"), PathUtil.Depth(@"C:\"), PathUtil.Depth(@"C:\foo\bar")));
            // Only drive-letter absolute paths pass.
            Assert.All(new[] { null, " ", "C:", @"foo\bar", @"\\server\share\x", "C:x" }, p => Assert.Null(PathUtil.Normalize(p)));
            // NameKey lowercases and drops spaces but keeps "+" and digits, turning "Microsoft
            // Visual C++ 2015" into "microsoftvisualc++2015".
            Assert.Equal("microsoftvisualc++2015", PathUtil.NameKey("Microsoft Visual C++ 2015"));
            Assert.True(PathUtil.IsGuid("{0D4C39E5-0B2F-4E8A-9A1B-7C3C7A1D2E4F}"));
            // An eight-hex-digit fragment is rejected.
            Assert.False(PathUtil.IsGuid("0D4C39E5"));
            // The quoted executable comes out without its quotes, and the rest becomes the
            // arguments without the leading space.
            PathUtil.SplitCommand("\"C:\\Program Files\\Acme\\unins000.exe\" /SILENT", out var exe, out var args);
            Assert.Equal((@"C:\Program Files\Acme\unins000.exe", "/SILENT"), (exe, args));
        }

        [Fact]
        public void RegUtil_string_rules()
        {
            // Canonical shortens the long hive name to HKLM and drops the trailing backslash.
            Assert.Equal(@"HKLM\Software\Acme", RegUtil.Canonical(@"HKEY_LOCAL_MACHINE\Software\Acme\"));
            Assert.Equal("HKCU", RegUtil.Canonical("hkey_current_user"));
            Assert.Equal(@"Foo\Bar", RegUtil.Canonical(@"Foo\Bar"));                // unknown hive: unchanged
            // A bare hive has no parent, so Parent gives null; Leaf is the last segment.
            Assert.Equal((@"HKLM\A", (string)null, "B"), (RegUtil.Parent(@"HKLM\A\B"), RegUtil.Parent("HKLM"), RegUtil.Leaf(@"HKLM\A\B")));
            // Containment ignores case and a trailing backslash on the parent.
            Assert.True(RegUtil.IsUnder(@"hklm\a\b", @"HKLM\A\"));
            // HKLM\AB only shares a prefix with HKLM\A and is not under it.
            Assert.False(RegUtil.IsUnder(@"HKLM\AB", @"HKLM\A"));
            Assert.False(RegUtil.IsUnder(@"HKLM\A", @"HKLM\A", allowEqual: false));
            // Combine adds no second backslash when the base already ends in one.
            Assert.Equal(@"HKCU\Software\x", RegUtil.Combine(@"HKCU\Software\", "x"));
        }

        [Fact]
        public void Fingerprint_matches_the_product_name_strongly_and_its_publisher_weakly()
        {
            var p = new InstalledProgram { KeyPath = @"HKLM\x\Acme", DisplayName = "Acme Writer 2.1 (x64)", Publisher = "Acme Software Inc." };
            // An empty list of other installed programs is passed.
            var fp = ProgramFingerprint.Capture(p, all: new List<InstalledProgram>());
            // The exact display name is a strong match.
            Assert.True(fp.MatchesName("Acme Writer 2.1 (x64)", out var strong) && strong);
            Assert.True(fp.MatchesName("AcmeWriter", out strong) && !strong);      // version-stripped: weak
            Assert.True(fp.MatchesName("Acme Writer2", out _));                      // a key and digits
            // The first word alone is not a name match, although MatchesPublisher accepts it
            // below.
            Assert.False(fp.MatchesName("Acme", out _));
            Assert.True(fp.MatchesPublisher("ACME"));
            // Without a trace, a folder named AcmeWriter is not taken as the product's.
            Assert.False(fp.PathMentionsProduct(@"C:\Users\u\AppData\Roaming\AcmeWriter\cfg"));
            Assert.Contains("Acme Writer", ProgramFingerprint.NameVariants("Acme Writer x64", null));   // a bare arch word goes whole

            // What the install trace recorded is the product's own name.
            var traced = ProgramFingerprint.Capture(p, new InstallTrace { DisplayNames = { "Acme Writer" } }, new List<InstalledProgram>());
            // Once the trace supplies "Acme Writer", a folder named ".acme writer" counts despite
            // the leading dot and the case.
            Assert.True(traced.PathMentionsProduct(@"C:\Users\u\AppData\Roaming\.acme writer\cfg"));
        }

        [Fact]
        public void FastDir_walks_lists_and_sizes_a_tree_without_following_links()
        {
            // Created under AppEnv.DataDir, so the tree lands in the test's temp folder.
            var root = Directory.CreateDirectory(Path.Combine(AppEnv.DataDir, "walk", "root")).FullName;
            var outside = Directory.CreateDirectory(Path.Combine(AppEnv.DataDir, "walk", "outside")).FullName;
            File.WriteAllBytes(Path.Combine(outside, "big.bin"), new byte[100]);
            File.WriteAllBytes(Path.Combine(root, "a.txt"), new byte[10]);
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllBytes(Path.Combine(root, "sub", "b.txt"), new byte[20]);
            Directory.CreateSymbolicLink(Path.Combine(root, "link"), outside);

            var walked = FastDir.Walk(root).Select(e => Path.GetRelativePath(root, e.Path)).OrderBy(x => x);
            // The link appears as an entry but is not followed: the 100-byte file outside never
            // shows up.
            Assert.Equal(new[] { "a.txt", "link", "sub", Path.Combine("sub", "b.txt") }, walked);
            Assert.True(FastDir.List(root).Single(e => e.Name == "link").IsReparsePoint);
            // The tree totals 10 + 20 = 30, leaving out the 100 bytes behind the link, and Size of
            // a single file is that file's length.
            Assert.Equal((30L, 10L), (FastDir.Size(root), FastDir.Size(Path.Combine(root, "a.txt"))));
            // A missing directory gives an empty list instead of an exception.
            Assert.Empty(FastDir.List(Path.Combine(root, "missing")));
            // The predicate decides descent: it returns false for sub, so b.txt is never reached.
            Assert.DoesNotContain(FastDir.Walk(root, e => e.Name != "sub"), e => e.Name == "b.txt");   // descend says no
        }
    }
}
