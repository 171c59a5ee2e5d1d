using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Licensing
{
    public enum Plan { Free, Trial, Pro }

    /// <summary>
    /// This lists the features one at a time. General covers features that have no specific entry.
    /// </summary>
    public enum ProFeature
    {
        General,
        BatchUninstall,
        DeepScan,
        ForceUninstall,
        InstallMonitor,
        StoreApps,
        DeepJunk,
        AutoClean,
        SystemRepair,
        SmartCare
    }
}

namespace LormeZo.Core.Licensing
{
    /// <summary>What a licence call tells the user: whether it worked, and the message to show.</summary>
    public sealed class LicenseResult
    {
        public bool Ok { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The plan of this PC. A saved token (license.dat under AppEnv.DataDir) is checked with
    /// LicenseToken.Verify against MachineId.Value and the trusted keys; what doesn't verify is Free.
    /// Trial, activation, refresh and release ask the licence server at Settings.LicenseServer.
    /// </summary>
    public static class License
    {
        /// <summary>
        /// The maker's public signing keys, by key id. They are not part of this source, so the
        /// table is empty and no token verifies.
        /// </summary>
        private static readonly Dictionary<string, (byte[] X, byte[] Y)> TrustedKeys = new Dictionary<string, (byte[] X, byte[] Y)>();

        private static readonly object Gate = new object();
        private static LicenseStatus _status;
        private static readonly HttpClient Http = new HttpClient();
        private static readonly Regex KeyFormat = new Regex(@"^CSP-[A-Z0-9]{20}$");

        public static event EventHandler Changed;

        internal static string TokenFile => Path.Combine(AppEnv.DataDir, "license.dat");

        public static LicenseStatus Status { get { EnsureLoaded(); return _status; } }

        /// <summary>Pro, or a trial that is still running.</summary>
        public static bool IsPro => Status.Plan != Plan.Free;

        /// <summary>Every ProFeature comes with Pro (and its trial); Free has none of them.</summary>
        public static bool Has(ProFeature feature) => IsPro;

        public static void EnsureLoaded()
        {
            lock (Gate) if (_status != null) return;
            Reload();
        }

        /// <summary>Reads the saved token again and raises Changed when the plan differs.</summary>
        internal static void Reload()
        {
            string token = ReadToken();
            var st = Evaluate(token);
            bool changed;
            lock (Gate)
            {
                changed = _status != null && !_status.SameAs(st);
                _status = st;
            }
            if (changed) Changed?.Invoke(null, EventArgs.Empty);
        }

        private static string ReadToken()
        {
            try { return File.Exists(TokenFile) ? File.ReadAllText(TokenFile).Trim() : null; } catch { return null; }
        }

        private static void DropToken()
        {
            try { File.Delete(TokenFile); } catch { }
            Reload();
        }

        private static LicenseStatus Evaluate(string token)
        {
            if (string.IsNullOrEmpty(token)) return new LicenseStatus { Plan = Plan.Free };
            var p = LicenseToken.Verify(token, MachineId.Value, TrustedKeys, DateTime.UtcNow, out var error);
            // An expired trial comes back with its payload and the "expired" error.
            if (p == null || error != null)
                return new LicenseStatus { Plan = Plan.Free, TrialEnded = p != null && p.IsTrial && error == "expired" };
            if (!p.IsTrial) return new LicenseStatus { Plan = Plan.Pro, Email = p.Email };
            return new LicenseStatus
            {
                Plan = Plan.Trial,
                Email = p.Email,
                TrialDaysLeft = (int)Math.Ceiling((p.ExpiresUtc.Value - DateTime.UtcNow).TotalDays)
            };
        }

        // ---- the licence server ----

        private static string Server => (Settings.Current.LicenseServer ?? "").Trim().TrimEnd('/');

        /// <summary>The checkout page for this PC, or null while no server is set.</summary>
        public static string CheckoutUrl => Server.Length == 0 ? null : Server + "/buy?machine=" + Uri.EscapeDataString(MachineId.Value);

        /// <summary>Where a buyer gets the key sent again.</summary>
        public static string RecoverUrl => Server.Length == 0 ? null : Server + "/recover";

        private sealed class Reply
        {
            public bool Reached;
            public int Status;
            public string Error;
            public string Token;
            public string Key;
            public int Seats;
            public int Used;
        }

        /// <summary>POSTs the fields as JSON to {server}/{action}; Reached is false when no server answered.</summary>
        private static async Task<Reply> Call(string action, Dictionary<string, string> fields, TimeSpan timeout)
        {
            var r = new Reply();
            if (Server.Length == 0) return r;
            try
            {
                using (var cts = new CancellationTokenSource(timeout))
                using (var body = new StringContent(JsonSerializer.Serialize(fields), Encoding.UTF8, "application/json"))
                using (var resp = await Http.PostAsync(Server + "/" + action, body, cts.Token).ConfigureAwait(false))
                {
                    r.Reached = true;
                    r.Status = (int)resp.StatusCode;
                    var text = await resp.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
                    try
                    {
                        using (var doc = JsonDocument.Parse(text))
                        {
                            var o = doc.RootElement;
                            r.Error = Str(o, "error");
                            r.Token = Str(o, "token");
                            r.Key = Str(o, "key");
                            if (o.TryGetProperty("seats", out var s) && s.ValueKind == JsonValueKind.Number) r.Seats = s.GetInt32();
                            if (o.TryGetProperty("used", out var u) && u.ValueKind == JsonValueKind.Number) r.Used = u.GetInt32();
                        }
                    }
                    catch (JsonException) { r.Error ??= "HTTP " + r.Status; }
                    if (r.Status >= 500) r.Error = null;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is UriFormatException || ex is InvalidOperationException)
            {
                AppEnv.Log("licence server " + action + ": " + ex.Message);
                r.Reached = false;
            }
            return r;
        }

        private static string Str(JsonElement o, string name) =>
            o.ValueKind == JsonValueKind.Object && o.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        private static LicenseResult Fail(string message) => new LicenseResult { Ok = false, Message = message };

        private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(20);

        /// <summary>The message for a reply that was no success: unreachable, not ready, or a code the caller doesn't know.</summary>
        private static string Common(Reply r, string otherFormat)
        {
            if (!r.Reached) return L.T("เชื่อมต่อเซิร์ฟเวอร์ไม่ได้ — ตรวจสอบอินเทอร์เน็ตแล้วลองอีกครั้ง");
            if (r.Error == null) return L.F("เซิร์ฟเวอร์ยังไม่พร้อม ({0}) — ลองใหม่อีกครั้งภายหลัง", "HTTP " + r.Status);
            return L.F(otherFormat, r.Error);
        }

        /// <summary>Saves a token only when it verifies for this PC; returns it checked, or null.</summary>
        private static TokenPayload Accept(string token)
        {
            var p = LicenseToken.Verify(token, MachineId.Value, TrustedKeys, DateTime.UtcNow, out var error);
            if (p == null || error != null) { AppEnv.Log("licence token rejected: " + error); return null; }
            try
            {
                Directory.CreateDirectory(AppEnv.DataDir);
                File.WriteAllText(TokenFile, token);
            }
            catch (Exception ex) { AppEnv.Log("licence not saved: " + ex.Message); }
            Reload();
            return p;
        }

        public static async Task<LicenseResult> StartTrialAsync()
        {
            var r = await Call("trial", new Dictionary<string, string> { ["machine"] = MachineId.Value }, CallTimeout).ConfigureAwait(false);
            if (r.Reached && r.Token != null)
            {
                var p = Accept(r.Token);
                return p == null ? Fail(L.T("ได้รับสิทธิ์ทดลองที่ตรวจสอบไม่ผ่าน"))
                    : new LicenseResult { Ok = true, Message = L.F("เริ่มทดลอง Pro แล้ว — ใช้ได้ถึง {0:d MMM yyyy}", p.ExpiresUtc?.ToLocalTime()) };
            }
            switch (r.Error)
            {
                case "trial_used": return Fail(L.T("เครื่องนี้ใช้สิทธิ์ทดลองไปแล้ว — ซื้อ Pro เพื่อใช้งานต่อ"));
                case "rate_limited": return Fail(L.T("มีการขอทดลองจากเครือข่ายนี้มากเกินไป — ลองใหม่พรุ่งนี้"));
                default: return Fail(Common(r, "เริ่มทดลองไม่สำเร็จ ({0})"));
            }
        }

        /// <summary>The key as the server knows it (CSP- and 20 letters or digits), or null when it isn't one.</summary>
        internal static string NormalizeKey(string key)
        {
            var k = Regex.Replace(key ?? "", @"\s", "").ToUpperInvariant();
            if (k.StartsWith("CSP-")) k = "CSP-" + k.Substring(4).Replace("-", "");
            return KeyFormat.IsMatch(k) ? k : null;
        }

        public static async Task<LicenseResult> ActivateAsync(string key)
        {
            var k = NormalizeKey(key);
            if (k == null) return Fail(L.T("รูปแบบคีย์ไม่ถูกต้อง — คีย์ขึ้นต้นด้วย CSP- และมีตัวอักษร 20 ตัว"));
            var r = await Call("activate", new Dictionary<string, string> { ["machine"] = MachineId.Value, ["key"] = k }, CallTimeout).ConfigureAwait(false);
            if (r.Reached && r.Token != null)
                return Accept(r.Token) == null ? Fail(L.T("ได้รับใบอนุญาตที่ตรวจสอบไม่ผ่าน — โปรดติดต่อฝ่ายสนับสนุน"))
                    : new LicenseResult { Ok = true, Message = L.F("ปลดล็อก LormeZo Pro แล้ว (ใช้ไป {0} จาก {1} เครื่อง)", r.Used, r.Seats) };
            switch (r.Error)
            {
                case "not_found": return Fail(L.F("ไม่พบคีย์นี้ — ตรวจสอบว่าพิมพ์ถูกต้อง หรือขอคีย์ใหม่ที่ {0}", RecoverUrl ?? ""));
                case "revoked": return Fail(L.T("คีย์นี้ถูกยกเลิกแล้ว (เช่น ได้รับเงินคืน) — ติดต่อฝ่ายสนับสนุนหากคิดว่าผิดพลาด"));
                case "seats_full": return Fail(L.F("คีย์นี้ใช้ครบ {0} เครื่องแล้ว — กด \"ย้ายไปเครื่องอื่น\" บนเครื่องเดิมก่อน (เครื่องที่ไม่ได้ใช้เกิน 30 วันจะคืนสิทธิ์ให้อัตโนมัติ)", r.Seats));
                case "bad_format": return Fail(L.T("รูปแบบคีย์ไม่ถูกต้อง"));
                default: return Fail(Common(r, "เซิร์ฟเวอร์ยังไม่พร้อม ({0}) — ลองใหม่อีกครั้งภายหลัง"));
            }
        }

        /// <summary>Asks whether the checkout for this PC was paid; a paid one brings its token and key.</summary>
        public static async Task<LicenseResult> CheckCheckoutAsync()
        {
            var r = await Call("checkout", new Dictionary<string, string> { ["machine"] = MachineId.Value }, CallTimeout).ConfigureAwait(false);
            if (r.Reached && r.Token != null)
                return Accept(r.Token) == null ? Fail(L.T("ได้รับใบอนุญาตที่ตรวจสอบไม่ผ่าน — โปรดติดต่อฝ่ายสนับสนุน"))
                    : new LicenseResult { Ok = true, Message = L.F("ปลดล็อก LormeZo Pro เรียบร้อย — ขอบคุณที่สนับสนุน 🎉\nคีย์ของคุณ: {0} (ส่งไปทางอีเมลด้วย)", r.Key ?? "") };
            if (r.Error == "not_paid") return Fail(L.T("ยังไม่พบการชำระเงิน — ถ้าชำระแล้ว ใส่คีย์จากหน้าขอบคุณหรืออีเมลด้วยปุ่ม \"มีคีย์แล้ว\""));
            return Fail(Common(r, "เซิร์ฟเวอร์ยังไม่พร้อม ({0}) — ลองใหม่อีกครั้งภายหลัง"));
        }

        /// <summary>Frees this PC's seat so the key can go to another PC, then drops the saved token.</summary>
        public static async Task<LicenseResult> ReleaseAsync() => await Release(CallTimeout).ConfigureAwait(false);

        private static async Task<LicenseResult> Release(TimeSpan timeout)
        {
            string token = ReadToken();
            if (string.IsNullOrEmpty(token)) return Fail(L.T("ไม่พบคีย์ในเครื่องนี้"));
            var r = await Call("release", new Dictionary<string, string> { ["machine"] = MachineId.Value, ["token"] = token }, timeout).ConfigureAwait(false);
            if (!r.Reached) return Fail(L.T("ต้องเชื่อมต่ออินเทอร์เน็ตเพื่อคืนสิทธิ์ของเครื่องนี้"));
            if (r.Status >= 400 || r.Error != null) return Fail(L.F("คืนสิทธิ์ไม่สำเร็จ ({0})", r.Error ?? "HTTP " + r.Status));
            DropToken();
            return new LicenseResult { Ok = true, Message = L.T("คืนสิทธิ์เครื่องนี้แล้ว — นำคีย์ไปใช้กับเครื่องอื่นได้เลย") };
        }

        /// <summary>
        /// For the uninstaller: tells the server to free this PC's seat within the timeout, then
        /// drops the saved token whatever the server said.
        /// </summary>
        public static void ReleaseForUninstall(TimeSpan timeout)
        {
            try { Release(timeout).GetAwaiter().GetResult(); } catch (Exception ex) { AppEnv.Log("release: " + ex.Message); }
            DropToken();
        }

        /// <summary>
        /// When the saved token is older than maxAge, asks the server for a fresh one for this PC.
        /// A server that can't be reached leaves everything as it is.
        /// </summary>
        public static async Task RefreshAsync(TimeSpan maxAge)
        {
            EnsureLoaded();
            string token = ReadToken();
            if (token == null || DateTime.UtcNow - File.GetLastWriteTimeUtc(TokenFile) < maxAge) return;
            var r = await Call("refresh", new Dictionary<string, string> { ["machine"] = MachineId.Value, ["token"] = token }, CallTimeout).ConfigureAwait(false);
            if (!r.Reached) return;
            if (r.Token != null) Accept(r.Token);
            // A revoked key or released seat ends the licence here too.
            else if (r.Error == "revoked" || r.Error == "not_found") DropToken();
        }
    }
}
