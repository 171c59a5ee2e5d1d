/*
 * Checks a license token made of a base64url JSON payload, one dot, and a base64url 64-byte
 * signature. Verify decodes and parses the payload and picks the public key by the payload's key
 * id. It then checks an ECDSA P-256/SHA-256 signature over the payload text, and finally the
 * machine, type and trial expiry. PeekUnverified only decodes and parses, and both methods share
 * Parse and FromBase64Url.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace LormeZo.Core.Licensing
{
    internal static class LicenseToken
    {
        /// <summary>
        /// Returns null with an error code on failure, but an expired trial returns the payload
        /// together with "expired", so callers must check error too. Exceptions become "invalid: "
        /// plus the exception type name.
        /// </summary>
        internal static TokenPayload Verify(string token, string machine,
            System.Collections.Generic.IReadOnlyDictionary<string, (byte[] X, byte[] Y)> keys, DateTime nowUtc,
            out string error)
        {
            error = null;
            try
            {
                if (string.IsNullOrEmpty(token) || token.Length > 4096) { error = "empty"; return null; }
                int dot = token.IndexOf('.');
                // Exactly one dot, not at position zero, is allowed, so "a.b.c" and ".b" fail as
                // "format".
                if (dot <= 0 || dot != token.LastIndexOf('.')) { error = "format"; return null; }
                string payloadB64 = token.Substring(0, dot);
                byte[] sig = FromBase64Url(token.Substring(dot + 1));
                byte[] json = FromBase64Url(payloadB64);
                var p = Parse(json);
                if (p == null || p.Version != 1) { error = "format"; return null; }

                (byte[] X, byte[] Y) key;
                if (p.KeyId == null || !keys.TryGetValue(p.KeyId, out key)) { error = "unknown-key"; return null; }

                // The 64 bytes are r and s at 32 bytes each, which is the fixed-size format
                // VerifyData expects for P-256.
                if (sig == null || sig.Length != 64) { error = "signature"; return null; }
                using (var ec = ECDsa.Create(new ECParameters
                {
                    Curve = ECCurve.NamedCurves.nistP256,
                    Q = new ECPoint { X = key.X, Y = key.Y }
                }))
                {
                    // Подпись проверяется по ASCII-строке token[0..dot) — байт-в-байт как при подписи.
                    if (!ec.VerifyData(Encoding.ASCII.GetBytes(payloadB64), sig, HashAlgorithmName.SHA256))
                    { error = "signature"; return null; }
                }

                if (!string.Equals(p.Machine, machine, StringComparison.Ordinal)) { error = "machine"; return null; }
                if (p.Type != "pro" && p.Type != "trial") { error = "type"; return null; }
                // A trial with no expiry, or one at or before nowUtc, counts as expired.
                if (p.IsTrial && (!p.ExpiresUtc.HasValue || p.ExpiresUtc.Value <= nowUtc)) { error = "expired"; return p; }
                return p;
            }
            catch (Exception ex)
            {
                error = "invalid: " + ex.GetType().Name;
                return null;
            }
        }

        /// <summary>Только для отображения (без проверки подписи/машины).</summary>
        internal static TokenPayload PeekUnverified(string token)
        {
            try
            {
                int dot = token?.IndexOf('.') ?? -1;
                // A null token gives dot -1 and returns null, and decode or parse failures also
                // yield null.
                return dot > 0 ? Parse(FromBase64Url(token.Substring(0, dot))) : null;
            }
            catch { return null; }
        }

        private static TokenPayload Parse(byte[] json)
        {
            if (json == null) return null;
            using (var ms = new MemoryStream(json))
                return (TokenPayload)new DataContractJsonSerializer(typeof(TokenPayload)).ReadObject(ms);
        }

        internal static byte[] FromBase64Url(string s)
        {
            if (s == null) return null;
            s = s.Replace('-', '+').Replace('_', '/');
            // A 64-byte signature encodes to 86 characters, and 86 % 4 = 2 adds "==". A remainder
            // of 1 cannot come from whole bytes, so it returns null.
            switch (s.Length % 4)
            {
                case 2: s += "=="; break;
                case 3: s += "="; break;
                case 1: return null;
            }
            try { return Convert.FromBase64String(s); } catch (FormatException) { return null; }
        }
    }
}
