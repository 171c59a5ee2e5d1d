/*
 * Exercises the stores that persist monitor and removal data. Install traces are written to
 * AppEnv.TraceDir, read back and matched to an installed program. Binary snapshots of hashed paths
 * are checked, along with the hash rules those snapshots rely on. Backup manifests are listed back
 * from AppEnv.BackupDir. Each test writes real files under the data folder that TestEnv redirects
 * to a temp directory. The last test shows a removal cancelled from the start still leaves its
 * manifest behind.
 */
using LormeZo.Core.Monitor;
using LormeZo.Core.Programs;
using LormeZo.Core.Removal;
using LormeZo.Core.Util;
using Xunit;

namespace LormeZo.Core.Tests
{
    public class MonitorAndBackupTests
    {
        [Fact]
        public void Install_trace_is_saved_listed_found_for_its_program_and_deleted()
        {
            var trace = new InstallTrace { Name = "Acme: Setup", Created = DateTime.Now, UninstallKeys = { @"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Acme" },
                DisplayNames = { "Acme Writer" }, Entries = { new TraceEntry { Kind = LeftoverKind.RegistryValue, Path = @"HKCU\Software\Acme", ValueName = "v" } } };
            // Save returns the file it wrote; that path identifies this trace, since LoadAll
            // returns every stored trace and earlier ones may exist.
            var file = TraceStore.Save(trace);
            Assert.StartsWith(AppEnv.TraceDir, file);

            var back = TraceStore.LoadAll().Single(t => t.FilePath == file);
            Assert.Equal(("Acme: Setup", LeftoverKind.RegistryValue, "v"), (back.Name, back.Entries[0].Kind, back.Entries[0].ValueName));
            // A lowercased copy of the recorded uninstall key still finds the trace, so key
            // matching ignores case.
            Assert.Same(back, TraceStore.FindFor(new InstalledProgram { KeyPath = trace.UninstallKeys[0].ToLowerInvariant() }, new[] { back }));
            // With a key that matches nothing, a display name equal to a recorded one ignoring
            // case is enough.
            Assert.Same(back, TraceStore.FindFor(new InstalledProgram { KeyPath = "x", DisplayName = "ACME WRITER" }, new[] { back }));
            // Neither key nor name matches, so FindFor gives null even though only one candidate
            // is offered.
            Assert.Null(TraceStore.FindFor(new InstalledProgram { KeyPath = "x", DisplayName = "Other" }, new[] { back }));

            // Delete removes the trace's file, so the next LoadAll no longer reports it.
            TraceStore.Delete(back);
            Assert.DoesNotContain(TraceStore.LoadAll(), t => t.FilePath == file);
        }

        [Fact]
        public void Snapshot_round_trips_its_hashes_and_rejects_other_files()
        {
            ulong key = Hash.Path(@"HKLM\SOFTWARE\Acme");
            var s = new Snapshot { TakenUtc = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc) };
            s.Dirs.Add(Hash.Path(@"C:\Program Files\Acme"));
            s.Files.Add(Hash.Path(@"C:\Program Files\Acme\acme.exe"));
            s.Keys.Add(key);
            // A value's hash is its key's hash, a Separator step, then the value name added with
            // Continue; 42 is stored against it.
            s.Values[Hash.Continue(Hash.Separator(key), "Path")] = 42;
            s.Services.Add("AcmeSvc");
            var file = Path.Combine(AppEnv.MonitorDir, "t.snap");
            s.Save(file);

            var b = Snapshot.Load(file);
            Assert.Equal(s.TakenUtc, b.TakenUtc);
            // Load hands back hashes, not strings, so the lowercase path can only be found if
            // hashing folds case.
            Assert.Contains(Hash.Path(@"c:\program files\acme"), b.Dirs);     // case-insensitive, like Windows paths
            Assert.Equal(s.Files, b.Files);
            // The value name changes case too ("Path" saved, "PATH" looked up) and still resolves
            // to 42.
            Assert.Equal(42UL, b.Values[Hash.Continue(Hash.Separator(Hash.Path(@"hklm\software\acme")), "PATH")]);
            // The service added as AcmeSvc is found as acmesvc.
            Assert.Contains("acmesvc", b.Services);
            // A set never filled comes back empty rather than null.
            Assert.Empty(b.Tasks);

            // Replaces the snapshot with a gzip stream whose first string is not the snapshot's
            // own, which Load must refuse with InvalidDataException.
            using (var gz = new System.IO.Compression.GZipStream(File.Create(file), System.IO.Compression.CompressionLevel.Fastest))
                new BinaryWriter(gz).Write("OTHER1");
            Assert.Throws<InvalidDataException>(() => Snapshot.Load(file));
        }

        [Theory]
        [InlineData(@"C:\Program Files", "Acme")]
        [InlineData(@"HKLM\SOFTWARE", "Ünïcode ☃")]
        public void Hash_of_a_path_can_be_built_piece_by_piece(string a, string b)
        {
            // Continuing a parent's hash with "\" and then the leaf equals hashing the whole path,
            // so a child's hash can be derived from its parent's.
            Assert.Equal(Hash.Path(a + "\\" + b), Hash.Continue(Hash.Continue(Hash.Path(a), "\\"), b));
            Assert.Equal(Hash.Path(a + "\\" + b), Hash.Path((a + "\\" + b).ToUpperInvariant()));
            // Separator is not the same as continuing with "\", so a value b under key a never
            // collides with a subkey a\b.
            Assert.NotEqual(Hash.Path(a + "\\" + b), Hash.Continue(Hash.Separator(Hash.Path(a)), b));   // key+value ≠ subkey
        }

        [Fact]
        public void Backup_manifest_is_saved_and_listed_back()
        {
            var session = BackupManager.CreateSession("Remove Acme Writer");
            session.AddFile(@"C:\Program Files\Acme\acme.exe", recycled: true);
            // Records a change to HKCU\Environment of kind ExpandString, with C:\Acme kept as the
            // segment.
            session.AddPath(@"HKCU\Environment", Microsoft.Win32.RegistryValueKind.ExpandString, @"C:\a;C:\Acme", @"C:\Acme");
            session.Save();

            // List reads every manifest back; matching on session.Dir picks this session's.
            var m = BackupManager.List().Single(x => x.Dir == session.Dir);
            Assert.StartsWith(AppEnv.BackupDir, m.Dir);
            Assert.Equal("Remove Acme Writer", m.Description);
            Assert.True(m.Files[0].Recycled);
            Assert.Equal((Microsoft.Win32.RegistryValueKind.ExpandString, @"C:\Acme"), (m.PathEntries[0].Kind, m.PathEntries[0].Segment));
            // One file and one path entry were added, so the count of 1 comes from the path entry
            // alone.
            Assert.Equal(1, m.RestorableCount);   // files are reported, not restored
        }

        [Fact]
        public void Cancelled_removal_still_saves_its_backup_manifest()
        {
            var item = new LeftoverItem { Kind = LeftoverKind.File, Path = @"C:\Program Files\Acme\acme.exe" };
            // The token is already cancelled, so Remove throws OperationCanceledException.
            Assert.Throws<OperationCanceledException>(() => new Remover().Remove(new[] { item }, "Cancelled Acme", null, new CancellationToken(true)));
            // The manifest is found by its description even though the removal never completed.
            Assert.Contains(BackupManager.List(), m => m.Description == "Cancelled Acme");
        }
    }
}
