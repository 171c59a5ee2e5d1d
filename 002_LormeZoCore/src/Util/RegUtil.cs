/*
 * Converts between "hive\subkey" text paths and RegistryKey objects. Split and NormalizeHive
 * reduce long or short hive names to HKLM, HKCU, HKU or HKCR, and OpenBase maps those to base keys
 * in the 64-bit view. Open, Create, the existence checks and the delete helpers all go through
 * Split, so a path with an unknown hive fails at that step. Keys returned by Open and Create
 * belong to the caller and must be disposed; Parent, Leaf, Combine and IsUnder work on the text
 * alone.
 */
using System;
using Microsoft.Win32;

namespace LormeZo.Core.Util
{
    // Registry access with full-path fidelity. Keys are canonicalised as HKLM\..., HKCU\..., HKU\..., HKCR\... upfront
    // so planning, snapshots, and the report can talk in one vocabulary regardless of hive access APIs.
    public static class RegUtil
    {
        /// <summary>
        /// Relative path with neither hive nor SOFTWARE segment; callers supply that prefix.
        /// </summary>
        public const string UninstallSubKey = @"Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Matching ignores case; any other spelling, including an empty string, gives null.
        /// </summary>
        public static string NormalizeHive(string hive)
        {
            switch (hive.ToUpperInvariant())
            {
                case "HKLM": case "HKEY_LOCAL_MACHINE": return "HKLM";
                case "HKCU": case "HKEY_CURRENT_USER":  return "HKCU";
                case "HKU":  case "HKEY_USERS":         return "HKU";
                case "HKCR": case "HKEY_CLASSES_ROOT":  return "HKCR";
            }
            return null;
        }

        /// <summary>
        /// Splits at the first backslash and trims backslashes from the rest:
        /// "HKEY_CURRENT_USER\Software\X\" gives HKCU and "Software\X", and "HKLM" alone gives HKLM
        /// and an empty subkey. An unknown hive returns false with hive null.
        /// </summary>
        public static bool Split(string path, out string hive, out string subKey)
        {
            hive = null; subKey = null;
            if (string.IsNullOrWhiteSpace(path)) return false;
            int i = path.IndexOf('\\');
            hive = NormalizeHive(i < 0 ? path : path.Substring(0, i));
            subKey = i < 0 ? "" : path.Substring(i + 1).Trim('\\');
            return hive != null;
        }

        /// <summary>
        /// A path with an unrecognised hive comes back unchanged rather than null, so the result
        /// alone does not show whether it was canonicalised.
        /// </summary>
        public static string Canonical(string path)
        {
            if (!Split(path, out var h, out var sk)) return path;
            return h + (sk.Length > 0 ? "\\" + sk : "");
        }

        public static RegistryKey OpenBase(string hive)
        {
            // On a 64-bit system the 64-bit view is opened even from a 32-bit process, so
            // HKLM\SOFTWARE is not redirected; the 32-bit branch is reached only by naming
            // WOW6432Node in the path.
            var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default;
            switch (hive)
            {
                case "HKLM": return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                case "HKCU": return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view);
                case "HKU":  return RegistryKey.OpenBaseKey(RegistryHive.Users, view);
                case "HKCR": return RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view);
                default: return null;
            }
        }

        public static RegistryKey Open(string path, bool writable = false)
        {
            if (!Split(path, out var h, out var sk)) return null;
            try
            {
                // The base key is disposed when the using block ends, so an empty subkey opens a
                // second base key to return, whatever writable says. Any exception, such as denied
                // access, becomes null, the same as a missing key.
                using (var baseKey = OpenBase(h))
                    return sk.Length == 0 ? OpenBase(h) : baseKey.OpenSubKey(sk, writable);
            }
            catch { return null; }
        }

        public static RegistryKey Create(string path)
        {
            if (!Split(path, out var h, out var sk)) return null;
            // Unlike Open, exceptions here reach the caller; the created or existing key comes
            // back writable.
            using (var baseKey = OpenBase(h))
                return baseKey.CreateSubKey(sk, true);
        }

        public static bool KeyExists(string path)
        {
            // A key that exists but cannot be opened reads as absent.
            using (var k = Open(path, false)) return k != null;
        }

        public static bool ValueExists(string path, string name)
        {
            using (var k = Open(path, false))
            {
                if (k == null) return false;
                // Names are enumerated instead of reading the data, so a value is found whatever
                // its type or contents; a null name means the unnamed default value.
                try { foreach (var n in k.GetValueNames()) if (string.Equals(n, name ?? "", StringComparison.OrdinalIgnoreCase)) return true; }
                catch { }
                return false;
            }
        }

        public static string[] SubKeyNames(RegistryKey k)
        {
            try { return k?.GetSubKeyNames() ?? Array.Empty<string>(); } catch { return Array.Empty<string>(); }
        }

        public static string[] ValueNames(RegistryKey k)
        {
            try { return k?.GetValueNames() ?? Array.Empty<string>(); } catch { return Array.Empty<string>(); }
        }

        public static string GetString(RegistryKey k, string name)
        {
            try
            {
                // DoNotExpandEnvironmentNames keeps expandable strings in their raw %VAR% form;
                // multi-string values are joined with single spaces, and other types go through
                // ToString.
                var o = k?.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (o == null) return null;
                if (o is string s) return s;
                if (o is string[] a) return string.Join(" ", a);
                return o.ToString();
            }
            catch { return null; }
        }

        public static string GetString(string path, string name)
        {
            using (var k = Open(path, false))
            {
                return GetString(k, name);
            }
        }

        public static int? GetInt(RegistryKey k, string name)
        {
            try
            {
                var o = k?.GetValue(name);
                if (o is int i) return i;
                // A QWORD outside the int range wraps in the cast; string data is parsed, and any
                // other type gives null.
                if (o is long l) return (int)l;
                if (o is string s && int.TryParse(s, out var p)) return p;
                return null;
            }
            catch { return null; }
        }

        /// <summary>
        /// An empty first part returns the second part unchanged.
        /// </summary>
        public static string Combine(string a, string b) => string.IsNullOrEmpty(a) ? b : a.TrimEnd('\\') + "\\" + b;

        public static string Parent(string path)
        {
            // "HKLM\Software" gives "HKLM"; a bare hive, or a path with no backslash, gives null.
            int i = path?.LastIndexOf('\\') ?? -1;
            return i <= 0 ? null : path.Substring(0, i);
        }

        public static string Leaf(string path)
        {
            int i = path?.LastIndexOf('\\') ?? -1;
            return i < 0 ? path : path.Substring(i + 1);
        }

        public static bool IsUnder(string key, string parent, bool allowEqual = true)
        {
            if (key == null || parent == null) return false;
            if (key.Equals(parent, StringComparison.OrdinalIgnoreCase)) return allowEqual;
            // The appended backslash keeps "HKLM\SoftwareX" from counting as under
            // "HKLM\Software".
            return key.StartsWith(parent.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase);
        }

        public static bool DeleteTree(string path)
        {
            var parent = Parent(path);
            // A bare hive has no parent, so this method never deletes a hive root.
            if (parent == null) return false;
            using (var p = Open(parent, true))
            {
                if (p == null) return false;
                // A missing subtree is not an error, so true means the parent opened, not that
                // anything was removed; access errors from the delete itself reach the caller.
                p.DeleteSubKeyTree(Leaf(path), false);
                return true;
            }
        }

        public static bool DeleteValue(string path, string name)
        {
            using (var k = Open(path, true))
            {
                if (k == null) return false;
                // A missing value is ignored, and a null name targets the default value.
                k.DeleteValue(name ?? "", false);
                return true;
            }
        }

        /// <summary>
        /// Replace is ordinal and case-sensitive, so only the exact spelling
        /// HKLM\SOFTWARE\WOW6432Node is relabelled.
        /// </summary>
        public static string Pretty(string path)
        {
            // Display form: shows the WOW6432Node branch as the 32-bit view of HKLM\SOFTWARE.
            return path?.Replace(@"HKLM\SOFTWARE\WOW6432Node", @"HKLM\SOFTWARE (32-bit)");
        }
    }
}
