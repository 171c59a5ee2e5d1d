using LormeZo.Core.Localization;

namespace LormeZo.Core.Util
{
    /// <summary>Sizes and dates as the views show them, in the interface's culture.</summary>
    public static class Format
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public static string Bytes(long bytes)
        {
            double v = bytes;
            int u = 0;
            while (System.Math.Abs(v) >= 1024 && u < Units.Length - 1) { v /= 1024; u++; }
            return u == 0 ? bytes.ToString("N0", L.Culture) + " B" : v.ToString(v < 10 ? "0.#" : "0", L.Culture) + " " + Units[u];
        }

        public static string Date(System.DateTime? d) => d.HasValue ? d.Value.ToString("d", L.Culture) : "";

        public static string DateTime(System.DateTime d) => d.ToString("g", L.Culture);
    }
}
