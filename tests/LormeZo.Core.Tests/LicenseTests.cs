using LormeZo.Core.Licensing;
using Xunit;

namespace LormeZo.Core.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void A_token_no_trusted_key_signed_leaves_the_plan_free()
        {
            // A well-formed token whose key id is in no table of trusted keys.
            string payload = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                "{\"v\":1,\"kid\":\"k1\",\"machine\":\"" + MachineId.Value + "\",\"type\":\"pro\",\"trial\":false}"))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            System.IO.Directory.CreateDirectory(AppEnv.DataDir);
            System.IO.File.WriteAllText(License.TokenFile, payload + "." + new string('A', 86));
            License.Reload();
            Assert.Equal(Plan.Free, License.Status.Plan);
            Assert.False(License.Has(ProFeature.BatchUninstall));
            System.IO.File.Delete(License.TokenFile);
        }
    }
}
