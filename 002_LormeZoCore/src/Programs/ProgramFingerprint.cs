using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LormeZo.Core.Monitor;
using LormeZo.Core.Util;

namespace LormeZo.Core.Programs
{
    /// <summary>
    /// A structural description of one installed program: where it put things
    /// and the names under which it shows up around the machine. Built once
    /// from whatever facts are at hand — a single registry entry is enough,
    /// and a recorded install trace adds the names the product was seen under.
    /// </summary>
    public sealed class ProgramFingerprint
    {
        public InstalledProgram Program { get; set; }
        public InstallTrace Trace { get; set; }

        /// <summary>Directories this program installed into.</summary>
        public List<string> InstallDirs { get; } = new List<string>();
        /// <summary>Download caches and other roots that should be treated like install dirs (Program Cache\&lt;guid&gt;).</summary>
        public List<string> CacheDirs { get; } = new List<string>();
        /// <summary>Matching keys derived from the product name.</summary>
        public HashSet<string> NameKeys { get; } = new HashSet<string>();
        /// <summary>
        /// Keys distinctive enough that a run-key or registry artifact carrying the name is almost
        /// certainly this program: the product name itself, the install-folder leaf, and the main
        /// executable's name. The publisher is deliberately NOT in here — half a dozen programs by
        /// the same vendor share it, so it proves ownership but not which of them is being removed.
        /// </summary>
        public HashSet<string> StrongNameKeys { get; } = new HashSet<string>();
        /// <summary>Matching keys derived from the publisher — weaker, used only to confirm ownership.</summary>
        public HashSet<string> PublisherKeys { get; } = new HashSet<string>();
        /// <summary>Executable file names distinctive enough to match in run keys.</summary>
        public HashSet<string> ExeNames { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Words that are too generic to anchor a match — deliberately conservative.</summary>
        public static readonly HashSet<string> GenericWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "microsoft","windows","common","commonfiles","program","programs","programfiles","programdata",
            "app","apps","application","applications","data","user","users","system","system32",
            "temp","tmp","cache","caches","log","logs","update","updater","updates","installer","install",
            "installation","setup","uninstall","uninstaller","bin","lib","libs","tool","tools","plugin",
            "plugins","runtime","runtimes","service","services","client","driver","drivers","software",
            "public","default","documents","desktop","downloads","music","pictures","videos","favorites",
            "links","packages","package","x64","x86","amd64","arm64","launcher","drive","player","studio",
            "browser","manager","assistant","center","centre","helper","agent","suite","editor","viewer",
            "reader","office","cloud","sync","connect","hub","link","pro","plus","free","lite","home","edge",
            "net","sdk","framework","redistributable","redist","components","component","shared","support",
            "resources","config","settings","profile","profiles","local","roaming","locallow","inc","llc","ltd",
            "corp","corporation","company","group","team","the","and","for","games","game","media","audio","video",
            "sound","network","security","web","online","mobile","device","devices","classes","policies",
            "wow6432node","clients","crashpad","crashreports","crashdumps","logfiles","new","version",
            "beta","preview","insider","release","stable","portable","desktopapp","64bit","32bit","steamapps",
            "steamlibrary","library","projects","work","source","repos","documentsandsettings",
        };

        /// <summary>Executables that belong to other programs' launchers and must never anchor a match.</summary>
        static readonly HashSet<string> HostExes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Launchers and store clients: present on the machine only *because* of a program, and they
            // outlive it. A run key named after one of these must never be attributed to the program
            // being removed.
            "steam.exe","EpicGamesLauncher.exe","GalaxyClient.exe","Battle.net.exe","Battle.net Launcher.exe",
            "Amazon Games.exe","Amazon Games UI.exe","EADesktop.exe","Origin.exe","UbisoftConnect.exe",
            "upc.exe",
            // Installer runtimes and scripting hosts: they run a *program's* installer, so attributing
            // one of them to a program would claim every tool that happens to be run via msiexec.
            "msiexec.exe","rundll32.exe","MsiExec.exe","dotnet.exe","javaw.exe","java.exe","python.exe",
            "pythonw.exe","wscript.exe","cscript.exe","cmd.exe","powershell.exe","pwsh.exe","explorer.exe",
            "OneDriveSetup.exe",
        };

        /// <summary>
        /// Drops parenthesised groups that name an architecture or an install scope, anywhere in
        /// the name, so "Foo (x64) Tools" becomes "Foo Tools". The replacement is a space so the
        /// words on either side stay apart.
        /// </summary>
        static readonly Regex ArchParens = new Regex(@"\s*\((?:[^)]*\b(?:x64|x86|64-bit|32-bit|64 bit|32 bit|amd64|arm64)\b[^)]*|remove only|only remove|user|machine|per-user|all users)\)\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex TrailingParen = new Regex(@"\s*\([^)]*\)\s*$", RegexOptions.Compiled);
        /// <summary>
        /// Strips a trailing version with its separators, such as " v2.1.3", "-10_0" or " version
        /// 5b". A name that is nothing but a version reduces to empty, and the empty variant is
        /// then skipped.
        /// </summary>
        static readonly Regex TrailingVersion = new Regex(@"[\s\-_,]*(?:v|version\s*)?\d+(?:[.\-_]\d+)*[a-z]?\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex TrailingArch = new Regex(@"[\s\-_]*(?:x64|x86|64-bit|32-bit|amd64|arm64|\(\s*\))\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Anchored at the end, so one replacement removes only the last suffix. "Acme Software,
        /// Inc." needs two passes, first ", Inc." and then " Software", and that is why
        /// PublisherVariants loops.
        /// </summary>
        static readonly Regex CorpSuffix = new Regex(@"[\s,.]*\b(?:inc|llc|ltd|limited|corp|corporation|co|company|gmbh|ag|sa|s\.a|srl|bv|b\.v|oy|ab|as|plc|pty|kk|software|technologies|technology)\.?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Folder names that say nothing about which program owns the folder. When an install directory is
        /// named one of these the real product is the parent ("C:\Program Files\bin" is a payload folder,
        /// not a product), so we record the parent's name instead and keep the folder as structural.
        /// </summary>
        static readonly HashSet<string> GenericLeaves = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "bin", "bin64", "bin32", "x64", "x86", "app", "application", "program", "uninstall", "uninst",
            "uninstaller", "current", "win64", "win32", "amd64",
        };

        /// <summary>
        /// Builds the fingerprint from one registry entry, with an optional install trace. Passing
        /// all avoids a fresh scan of the uninstall hives for every program in a batch.
        /// </summary>
        public static ProgramFingerprint Capture(InstalledProgram p, InstallTrace trace = null,
            IReadOnlyList<InstalledProgram> all = null)
        {
            var fp = new ProgramFingerprint { Program = p, Trace = trace };
            // Hidden entries are included on purpose: system components and updates still own
            // executables and folders that must not be claimed for this program.
            if (all == null) all = ProgramInventory.GetPrograms(includeHidden: true);

            // Other registered programs, so an install location or executable that belongs to a
            // *different* program is never taken as exclusively ours.
            var others = all.Where(q => !PathUtil.Same(q.KeyPath, p.KeyPath)
                && !string.Equals(q.DisplayName, p.DisplayName, StringComparison.OrdinalIgnoreCase)).ToList();

            // Only the first variant, the name exactly as registered, becomes a strong key.
            // Version-stripped and publisher-stripped spellings stay weak because they are more
            // likely to be shared.
            bool first = true;
            foreach (var raw in NameVariants(p.DisplayName, p.Publisher))
            {
                // The first variant is the product name as registered; every later one
                // is that name with its version, flavour and publisher suffixes removed.
                fp.AddName(raw, strong: first);
                first = false;
            }
            foreach (var raw in PublisherVariants(p.Publisher)) fp.AddPublisher(raw);

            // The executables this product registered: the display icon's and the uninstaller's.
            string mainExe = PathUtil.ExtractExecutable(p.DisplayIcon);
            string uninstExe = PathUtil.ExtractExecutable(p.UninstallString);
            // Only the arguments are used here. A "://" in them marks a URL-protocol uninstall
            // that runs through a launcher.
            PathUtil.SplitCommand(p.UninstallString, out _, out string uninstArgs);

            // A launcher and an install/update runtime are installed *by* other programs
            // and run from *other* programs' folders, so they must never be taken as an
            // anchor for the one being removed. An uninstall command that hands a URL to
            // its executable is a launcher's too.
            bool hostUninstaller = uninstExe != null
                && (IsHostExe(uninstExe, others) || (uninstArgs ?? "").Contains("://"));
            bool hostMainExe = mainExe != null && IsHostExe(mainExe, others);

            // An install location ending in a generic leaf such as "bin" is lifted to the product
            // folder first, so the checks below judge the folder that carries the product name.
            string mainDir = ClimbGenericLeaf(PathUtil.Normalize(p.InstallLocation));
            if (IsUsableDir(mainDir))
            {
                string leaf = PathUtil.NameKey(PathUtil.Leaf(mainDir));
                // This compares against the name keys gathered so far, which means the
                // display-name variants only. The folder's own leaf is added as a key only after
                // the folder is accepted.
                bool leafNamesTheProduct = fp.MatchesName(PathUtil.Leaf(mainDir), out _);

                // The registered install folder stands on its own when it is named for the product or
                // by a GUID. Otherwise it counts only when one of the product's own registered
                // executables sits right in it, its name is distinctive (neither generic nor the
                // publisher's) and it lies at least two levels deep.
                bool mainDirIsOwn = (!hostMainExe && ExeDirectlyIn(mainExe, mainDir))
                                 || (!hostUninstaller && ExeDirectlyIn(uninstExe, mainDir));
                bool guidLeaf = PathUtil.IsGuid(PathUtil.Leaf(mainDir));
                bool distinctiveLeaf = !GenericWords.Contains(leaf) && !fp.PublisherKeys.Contains(leaf)
                                    && leaf.Length >= 3;
                // The depth rule, at least two levels, keeps folders directly under a drive, such
                // as "C:\Games", out even when an exe sits in them.
                if (leafNamesTheProduct || guidLeaf ||
                    (mainDirIsOwn && distinctiveLeaf && PathUtil.Depth(mainDir) >= 2))
                    fp.AddInstallDir(mainDir);
            }

            // The folders of the registered executables are recorded only when they name the product
            // or carry a GUID.
            foreach (var (exe, hostExe) in new (string exe, bool host)[] { (mainExe, hostMainExe), (uninstExe, hostUninstaller) })
            {
                if (exe == null || hostExe) continue;
                string dir = PathUtil.Parent(exe);
                if (dir == null) continue;

                // A Windows Installer package keeps its real installer under
                // %ProgramData%\Package Cache\<guid>\ — and that folder never matches the product's
                // NAME, because its name is a guid. The folder is the package's own bookkeeping, so it
                // is recorded as a CACHE dir.
                string packageCache = Path.Combine(AppEnv.ProgramData, "Package Cache");
                // This branch ends in continue, so a Package Cache folder is never an install dir.
                // It can only become a cache dir.
                if (PathUtil.IsUnder(dir, packageCache, false))
                {
                    // The first path segment below Package Cache is the package folder. For
                    // example, ...\Package Cache\{guid}\sub\setup.exe gives {guid}.
                    string cacheGuid = dir.Substring(packageCache.Length)
                        .TrimStart('\\').Split('\\')[0];
                    string cacheDir = Path.Combine(packageCache, cacheGuid);
                    if ((PathUtil.IsGuid(cacheGuid) || fp.MatchesName(cacheGuid, out bool _))
                        && !fp.CacheDirs.Any(c => PathUtil.Same(c, cacheDir)))
                        fp.CacheDirs.Add(cacheDir);
                    continue;
                }

                dir = ClimbGenericLeaf(dir);
                // This skips an exe folder that is already covered by an accepted install dir, so
                // the parent is not re-added and no matching is repeated.
                if (!IsUsableDir(dir) || fp.InstallDirs.Any(d => PathUtil.IsUnder(dir, d))) continue;
                if (!fp.MatchesName(PathUtil.Leaf(dir), out _) && !PathUtil.IsGuid(PathUtil.Leaf(dir))) continue;
                fp.AddInstallDir(dir);
            }

            // Where OTHER registered programs put themselves, so nothing here can be
            // taken as our own.
            var otherLocations = others.Select(q => PathUtil.Normalize(q.InstallLocation))
                .Where(d => d != null).ToList();

            // Install folders that another registered program shares are not ours
            // alone — C:\Program Files\Common Files, for one, holds components for a
            // dozen different vendors.
            var exclusiveInstallDirs = fp.InstallDirs
                .Where(d => !otherLocations.Any(o => PathUtil.IsUnder(o, d))).ToList();

            // Only exclusive dirs contribute names. The leaf of a folder shared with another
            // program would make that program's files match as ours.
            foreach (var d in exclusiveInstallDirs)
            {
                // The folder's own name is a strong name key. Its parent is taken as the publisher's
                // name, unless that parent is an install root or a well-known folder.
                fp.AddName(PathUtil.Leaf(d), true);
                string parent = PathUtil.Parent(d);
                // The parent is taken as the publisher only when it sits below an install root.
                // "C:\Program Files\Vendor\Product" gives "Vendor", while "C:\Program
                // Files\Product" gives nothing.
                if (parent != null && !IsInstallRoot(parent) && !SafetyGuard.IsWellKnownFolder(parent))
                    fp.AddPublisher(PathUtil.Leaf(parent));
            }

            // The main executable's name, when it sits inside one of those folders.
            if (mainExe != null && !hostMainExe
                && mainExe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                && exclusiveInstallDirs.Any(d => PathUtil.IsUnder(mainExe, d)))
                fp.AddName(Path.GetFileNameWithoutExtension(mainExe), true);

            // Learn which executables those folders hold, two levels deep.
            foreach (var d in exclusiveInstallDirs)
            {
                try
                {
                    int seen = 0;
                    // The predicate lets the walk go into subfolders fewer than two levels below
                    // d, so exes in d and its immediate children are collected.
                    foreach (var e in FastDir.Walk(d, sub => PathUtil.Depth(sub.Path) - PathUtil.Depth(d) < 2))
                    {
                        if (!e.IsDirectory && e.Path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                            fp.ExeNames.Add(PathUtil.Leaf(e.Path));
                        // The count covers folders as well as files. Once the cap is reached, the
                        // remaining exes in that folder are not learned.
                        if (++seen > 5000) break; // a launcher folder can hold a LOT of entries; stop at 5k
                    }
                }
                catch { }
            }

            // The product's main program belongs to the product even when it ships outside the
            // install folders.
            if (mainExe != null && !hostMainExe && mainExe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                fp.ExeNames.Add(PathUtil.Leaf(mainExe));
            // Launchers and runtimes never count as the product's own executables.
            foreach (var host in HostExes) fp.ExeNames.Remove(host);

            // Anything we recorded for this exact install is our own, so it is matched strongly.
            if (trace != null)
                foreach (var name in trace.DisplayNames) fp.AddName(name, strong: true);

            return fp;
        }

        static bool IsHostExe(string exe, List<InstalledProgram> others)
        {
            // A known launcher or runtime, or an executable another registered program uses as its
            // own uninstaller or icon.
            if (HostExes.Contains(PathUtil.Leaf(exe))) return true;
            // Sharing an exe with another registered entry means the exe cannot single this
            // program out. One common case is an uninstaller that serves several products.
            foreach (var o in others)
            {
                if (PathUtil.Same(PathUtil.ExtractExecutable(o.UninstallString), exe)) return true;
                if (PathUtil.Same(PathUtil.ExtractExecutable(o.DisplayIcon), exe)) return true;
            }
            return false;
        }

        /// <summary>
        /// Some products register their uninstaller as <c>&lt;Product&gt;\uninst\uninst.exe</c>.
        /// That folder is named for neither the product nor the publisher, so a generic leaf is
        /// climbed to its parent — unless the parent is a well-known folder.
        /// </summary>
        static string ClimbGenericLeaf(string dir)
        {
            // Only one level is climbed, so "Product\bin\x64" climbs to "Product\bin" and no
            // further.
            if (dir == null || !GenericLeaves.Contains(PathUtil.Leaf(dir))) return dir;
            string parent = PathUtil.Parent(dir);
            // When the parent is a well-known folder, the generic folder itself is kept rather
            // than climbing into a location that many programs share.
            return (parent != null && !SafetyGuard.IsWellKnownFolder(parent)) ? parent : dir;
        }

        // A folder too bare to name a program — a drive root such as "C:" or a top-level folder — must never be
        // registered as one of its install folders: every path is under such a folder, so a remnant anchored
        // there is claimed by every program's sweep and gets deleted by all of them at once. Protected roots and
        // OS subtrees are unusable for the same reason.
        static bool IsUsableDir(string dir) =>
            dir != null && PathUtil.Depth(dir) >= 1 && !SafetyGuard.IsWellKnownFolder(dir)
                        && !SafetyGuard.IsProtectedPath(dir);

        // True when <exe> sits exactly in <dir>, or one generic folder below it (dir\x64\exe) — i.e. dir is
        // this product's own tree, not an incidental install location a stray uninstaller happens to name.
        static bool ExeDirectlyIn(string exe, string dir)
        {
            if (exe == null) return false;
            string e = PathUtil.Parent(exe);
            if (PathUtil.Same(e, dir)) return true;
            // Only one generic level is tolerated: dir\x64\app.exe counts, but dir\sub\app.exe
            // does not.
            return e != null && GenericLeaves.Contains(PathUtil.Leaf(e)) && PathUtil.Same(PathUtil.Parent(e), dir);
        }

        /// <summary>Well-known per-user / machine root folders a program's install location must never be reduced to.</summary>
        static bool IsInstallRoot(string dir)
        {
            string[] roots =
            {
                AppEnv.ProgramFiles, AppEnv.ProgramFilesX86, AppEnv.ProgramData,
                AppEnv.LocalAppData, System.IO.Path.Combine(AppEnv.LocalAppData, "Programs"),
                AppEnv.RoamingAppData,
            };
            foreach (var r in roots) if (PathUtil.Same(PathUtil.Normalize(r), dir)) return true;
            // Any depth-0 path, meaning a drive root, also counts as a root, so no publisher is
            // ever taken from a drive.
            return PathUtil.Depth(dir) == 0;
        }

        void AddInstallDir(string dir)
        {
            // This keeps InstallDirs free of nesting. A dir under one already listed is dropped,
            // and a new ancestor replaces the descendants it covers.
            if (InstallDirs.Any(d => PathUtil.IsUnder(dir, d))) return;
            InstallDirs.RemoveAll(d => PathUtil.IsUnder(d, dir));
            InstallDirs.Add(dir);
        }

        void AddName(string raw, bool strong)
        {
            string key = PathUtil.NameKey(raw);
            // Keys shorter than 3 characters, generic words and all-digit keys are refused,
            // because they would match unrelated folders such as "2019" or "app".
            if (key.Length < 3 || GenericWords.Contains(key) || key.All(char.IsDigit)) return;
            NameKeys.Add(key);
            if (strong) StrongNameKeys.Add(key);
        }
        void AddPublisher(string raw)
        {
            string key = PathUtil.NameKey(raw);
            if (key.Length < 3 || GenericWords.Contains(key) || key.All(char.IsDigit)) return;
            PublisherKeys.Add(key);
        }

        /// <summary>All derived name spellings, original first. "Microsoft Visual Studio Code (User)" →
        /// "Microsoft Visual Studio Code" plus the publisher-stripped "Visual Studio Code".</summary>
        public static IEnumerable<string> NameVariants(string displayName, string publisher)
        {
            if (string.IsNullOrWhiteSpace(displayName)) yield break;
            string full = displayName.Trim();
            yield return full;

            string s = ArchParens.Replace(full, " ").Trim();
            // Four passes at most. Each pass strips one trailing layer, so "Foo 2.0 (beta) x64"
            // loses "x64", then "(beta)", then "2.0". The loop stops early once a pass changes
            // nothing.
            for (int pass = 0; pass < 4; pass++)
            {
                string before = s;
                s = TrailingParen.Replace(s, "").Trim();
                s = TrailingArch.Replace(s, "").Trim();
                s = TrailingVersion.Replace(s, "").Trim();
                s = s.TrimEnd('-', '–', ',', '_', ' ');
                if (s == before) break;
            }
            if (s.Length > 0) yield return s;

            // Publisher-stripped variants. Word-boundary matters: a publisher of "Micro" must not
            // strip "Microsoft Teams", and "Go" must not strip "Goodreader".
            foreach (var pub in PublisherVariants(publisher).Concat(FirstWord(publisher)))
                foreach (var form in new[] { full, s })
                    if (form.Length > pub.Length + 1 &&
                        form.StartsWith(pub + " ", StringComparison.OrdinalIgnoreCase))
                        yield return form.Substring(pub.Length + 1).Trim();
        }

        public static IEnumerable<string> PublisherVariants(string publisher)
        {
            if (string.IsNullOrWhiteSpace(publisher)) yield break;
            string p = publisher.Trim();
            yield return p;
            string s = p;
            // Three passes handle up to three stacked suffixes, such as "Foo Software Co., Ltd.".
            for (int pass = 0; pass < 3; pass++)
            {
                s = CorpSuffix.Replace(s, "").Trim().TrimEnd(',', '.');
            }
            // The stripped form is yielded only when it differs from the original, so duplicate
            // variants are avoided.
            if (s.Length > 0 && s != p) yield return s;
        }

        static IEnumerable<string> FirstWord(string publisher)
        {
            if (string.IsNullOrWhiteSpace(publisher)) yield break;
            string w = publisher.Trim().Split(new[] { ' ', ',' })[0];
            // A first word shorter than 4 characters is skipped, because a short prefix like "The"
            // or "EA" would strip too many names.
            if (w.Length >= 4) yield return w;
        }

        // ---------- queries ----------

        public bool IsUnderInstallDir(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            foreach (var d in InstallDirs) if (PathUtil.IsUnder(path, d)) return true;
            foreach (var d in CacheDirs) if (PathUtil.IsUnder(path, d)) return true;
            return false;
        }

        /// <summary>True if a folder/name string carries any of the product's name keys.</summary>
        public bool MatchesName(string name, out bool strong)
        {
            strong = false;
            string key = PathUtil.NameKey(name);
            if (key.Length < 3) return false;
            if (StrongNameKeys.Contains(key)) { strong = true; return true; }
            if (NameKeys.Contains(key)) return true;
            // Numbered match: a key followed by nothing but digits ("keeper2" vs key "keeper"). Only when
            // the key is a genuine head (>=4 letters).
            foreach (var k in NameKeys)
                if (k.Length >= 4 && key.Length > k.Length && key.StartsWith(k, StringComparison.Ordinal) &&
                    key.Substring(k.Length).All(char.IsDigit))
                    return true;
            return false;
        }

        /// <summary>
        /// True when a path contains a component the product itself carries by NAME.
        /// </summary>
        public bool PathMentionsProduct(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            foreach (var raw in path.Split('\\'))
            {
                // The leading dot is removed so hidden config folders such as ".productname" still
                // match the strong key.
                string key = PathUtil.NameKey(raw.TrimStart('.'));
                // Must be an unambiguous product name: only the strong keys count.
                if (key.Length >= 3 && StrongNameKeys.Contains(key)) return true;
            }
            return false;
        }

        /// <summary>True when a component explicitly carries the product's publisher.</summary>
        public bool MatchesPublisher(string name) => PublisherKeys.Contains(PathUtil.NameKey(name));
    }
}
