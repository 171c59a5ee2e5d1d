/*
 * Reads and writes Windows shortcuts. .lnk files go through the shell link COM object:
 * IPersistFile loads or saves it, and IShellLinkW reads or sets the path. .url files are scanned
 * as plain text. Each call creates its own COM object and releases it in finally, so no state is
 * shared between calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace LormeZo.Core.Util
{
    /// <summary>
    /// อ่าน/สร้าง .lnk ด้วย Shell COM — แม่นกว่า parse ไฟล์เอง: เป้าหมายจริงอาจเป็น network path,
    /// UWP app id (shell:AppsFolder\...), หรืออยู่หลาย hop ของ junction.
    /// </summary>
    public static partial class ShellLink
    {
        /// <summary>
        /// GetPath flag that returns the stored path as is, with environment variables left
        /// unexpanded.
        /// </summary>
        private const uint SLGP_RAWPATH = 4;

        /// <summary>คืน path เป้าหมายแบบดิบ (ไม่ resolve env) หรือ null</summary>
        public static string GetTarget(string lnkPath)
        {
            object link = null;
            try
            {
                link = new CShellLink();
                ((IPersistFile)link).Load(lnkPath, 0); // STGM_READ — ไม่ Resolve
                // The buffer's Capacity is passed as the size limit for the returned path.
                var sb = new StringBuilder(1024);
                ((IShellLinkW)link).GetPath(sb, sb.Capacity, IntPtr.Zero, SLGP_RAWPATH);
                var t = sb.ToString();
                // A blank path yields null and a non-blank one is normalized by PathUtil. Any COM
                // or load failure also yields null.
                return string.IsNullOrWhiteSpace(t) ? null : PathUtil.Normalize(t);
            }
            catch { return null; }
            finally { if (link != null) Marshal.FinalReleaseComObject(link); }
        }

        /// <summary>สร้าง/เขียนทับ .lnk</summary>
        public static void Create(string lnkPath, string target)
        {
            // Only the target path is set. Failures propagate to the caller, unlike in GetTarget,
            // but the object is still released.
            var link = (IShellLinkW)new CShellLink();
            try
            {
                link.SetPath(target);
                ((IPersistFile)link).Save(lnkPath, true);
            }
            finally { Marshal.FinalReleaseComObject(link); }
        }

        /// <summary>อ่าน URL= จาก .url (Internet Shortcut)</summary>
        public static string GetUrl(string urlFile)
        {
            try
            {
                // Returns the first line that starts with URL= in any letter case, trimmed,
                // whatever section it sits in. A read error or no such line gives null.
                foreach (var line in File.ReadAllLines(urlFile))
                    if (line.StartsWith("URL=", StringComparison.OrdinalIgnoreCase))
                        return line.Substring(4).Trim();
            }
            catch { }
            return null;
        }

        /// <summary>The ShellLink coclass; created to read and write .lnk files through IShellLinkW.</summary>
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class CShellLink { }

        /// <summary>
        /// Methods must stay in exactly this order and number, because COM calls them by vtable
        /// slot, not by name. The unused members keep the slots of GetPath and SetPath in place.
        /// </summary>
        [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int cch, IntPtr findData, uint flags);
            void GetIDList(out IntPtr pidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder dir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string dir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder args, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string args);
            void GetHotkey(out short hotkey);
            void SetHotkey(short hotkey);
            void GetShowCmd(out int showCmd);
            void SetShowCmd(int showCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder iconPath, int cch, out int index);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string iconPath, int index);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string relPath, uint reserved);
            void Resolve(IntPtr hwnd, uint flags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
        }
    }
}
