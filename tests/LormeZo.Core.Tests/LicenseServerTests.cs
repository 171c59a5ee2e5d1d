using System.Threading.Tasks;
using LormeZo.Core.Licensing;
using LormeZo.Core.Localization;
using Xunit;

namespace LormeZo.Core.Tests
{
    public class LicenseServerTests
    {
        [Fact]
        public async Task Trial_and_activation_report_an_unreachable_server_and_a_bad_key_is_refused_first()
        {
            L.Set("th");
            // Settings.Current is shared by every test, so the server address is put back in
            // finally even when an assertion fails.
            var saved = Settings.Current.LicenseServer;
            Settings.Current.LicenseServer = "http://127.0.0.1:1";   // nothing listens there
            try
            {
                // Expected texts go through L.T after L.Set, so the comparison holds in whichever
                // language is active.
                string unreachable = L.T("เชื่อมต่อเซิร์ฟเวอร์ไม่ได้ — ตรวจสอบอินเทอร์เน็ตแล้วลองอีกครั้ง");
                var trial = await License.StartTrialAsync();
                Assert.False(trial.Ok);
                Assert.Equal(unreachable, trial.Message);
                var key = await License.ActivateAsync("CSP-ABCDE-FGHIJ-KLMNO-PQRST");
                Assert.Equal(unreachable, key.Message);
                // The format is checked before anything is sent, so the message is the format's.
                var bad = await License.ActivateAsync("CSP-123");
                Assert.Equal(L.T("รูปแบบคีย์ไม่ถูกต้อง — คีย์ขึ้นต้นด้วย CSP- และมีตัวอักษร 20 ตัว"), bad.Message);
                // Neither the failed trial nor either failed activation may change the plan.
                Assert.Equal(Plan.Free, License.Status.Plan);
            }
            finally { Settings.Current.LicenseServer = saved; }
        }
    }
}
