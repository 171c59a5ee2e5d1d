/*
 * Builds a machine ID from the registry MachineGuid read through the 64-bit view, falling back to
 * "host:" plus the machine name when that value is unreadable or blank. The raw text is trimmed,
 * lowercased, prefixed and hashed with SHA-256 into 64 lowercase hex characters. Value computes
 * this once and caches it.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace LormeZo.Core.Licensing
{
    /// <summary>Стабильный ID машины = SHA256(HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid) + соль.</summary>
    public static class MachineId
    {
        private static string _value;
        /// <summary>
        /// There is no lock, so concurrent first reads may each run Compute.
        /// </summary>
        public static string Value { get { return _value ?? (_value = Compute()); } }

        private static string Compute()
        {
            string raw = null;
            try
            {
                using (var hk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var ck = hk.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    raw = ck?.GetValue("MachineGuid") as string;
            }
            catch { }
            if (string.IsNullOrWhiteSpace(raw)) raw = "host:" + Environment.MachineName;
            return Of(raw);
        }

        internal static string Of(string raw)
        {
            using (var sha = SHA256.Create())
            {
                // Lowercasing makes GUID letter case irrelevant to the hash.
                var b = sha.ComputeHash(Encoding.UTF8.GetBytes("LormeZo|machine|v1|" + raw.Trim().ToLowerInvariant()));
                var sb = new StringBuilder(64);
                foreach (var x in b) sb.Append(x.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
