using LormeZo.Core.Licensing;
using Xunit;

namespace LormeZo.Core.Tests
{
    /// <summary>
    /// Tokens here never carry a signature from a trusted key, so every one must be refused.
    /// </summary>
    public class LicenseTests
    {
        // base64url(payload) "." a 64-byte signature no key made.
        static string Token(string json) => System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_') + "." + new string('A', 86);

        [Fact]
        public void A_token_no_trusted_key_signed_leaves_the_plan_free()
        {
            // A well-formed token whose key id is in no table of trusted keys.
            Assert.StartsWith(System.IO.Path.GetTempPath(), AppEnv.DataDir);
            System.IO.Directory.CreateDirectory(AppEnv.DataDir);
            // The payload names this machine's id, so the only ground left to refuse it is key id
            // "k1".
            System.IO.File.WriteAllText(License.TokenFile,
                Token("{\"v\":1,\"kid\":\"k1\",\"machine\":\"" + MachineId.Value + "\",\"type\":\"pro\",\"trial\":false}"));
            // Status is read after Reload so it reflects the file just written.
            License.Reload();
            Assert.Equal(Plan.Free, License.Status.Plan);
            Assert.False(License.Has(ProFeature.BatchUninstall));
            System.IO.File.Delete(License.TokenFile);
        }

        /// <summary>
        /// Checks run in order: empty, then shape and version, then key lookup. A v2 payload is
        /// "format" even though it names a key.
        /// </summary>
        [Theory]
        [InlineData(null, null, "empty")]
        [InlineData("", null, "empty")]
        [InlineData("nodot", null, "format")]
        [InlineData(".AAAA", null, "format")]
        [InlineData("a.b.c", null, "format")]
        [InlineData("x.AAAA", null, "format")]                        // a payload that isn't base64
        [InlineData(null, "{\"v\":2,\"kid\":\"k1\"}", "format")]      // unknown version
        [InlineData(null, "{\"v\":1,\"kid\":\"k1\"}", "unknown-key")]
        [InlineData(null, "{\"v\":1}", "unknown-key")]
        public void Verify_rejects_bad_tokens_with_their_reason(string raw, string json, string expected)
        {
            // With an empty key table no kid can be trusted. A v1 payload is "unknown-key" whether
            // it names a kid or not.
            var keys = new System.Collections.Generic.Dictionary<string, (byte[] X, byte[] Y)>();
            // When json is given it replaces raw. The signature is the fixed 86 characters, the
            // unpadded base64url length of 64 bytes (64 × 4 / 3, rounded up).
            var p = LicenseToken.Verify(json != null ? Token(json) : raw, MachineId.Value, keys, System.DateTime.UtcNow, out var error);
            Assert.Null(p);
            Assert.Equal(expected, error);
        }
    }
}
