namespace LormeZo.Core.Util
{
    /// <summary>
    /// 64-bit FNV-1a over UTF-16 code units, case-folded like Windows paths, so a path hashes
    /// the same however it is spelled and can be hashed piece by piece:
    /// Path(a + "\\" + b) == Continue(Continue(Path(a), "\\"), b).
    /// </summary>
    public static class Hash
    {
        public const ulong Offset = 14695981039346656037UL;
        private const ulong Prime = 1099511628211UL;

        public static ulong Path(string s) => Continue(Offset, s);

        public static ulong Continue(ulong h, string s)
        {
            if (s == null) return h;
            foreach (char c in s)
            {
                char u = char.ToUpperInvariant(c);
                h = (h ^ (byte)u) * Prime;
                h = (h ^ (byte)(u >> 8)) * Prime;
            }
            return h;
        }

        /// <summary>Marks the end of a key path before a value name, so "key" + value "x" differs from key "key\x".</summary>
        public static ulong Separator(ulong h) => (h ^ 0xFF) * Prime;

        public static ulong Bytes(ulong seed, byte[] data, int len)
        {
            ulong h = seed;
            for (int i = 0; i < len; i++) h = (h ^ data[i]) * Prime;
            return h;
        }

        public static ulong Int(ulong seed, int v)
        {
            ulong h = seed;
            for (int i = 0; i < 4; i++) h = (h ^ (byte)(v >> (8 * i))) * Prime;
            return h;
        }
    }
}
