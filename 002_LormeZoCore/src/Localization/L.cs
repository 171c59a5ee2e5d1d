using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace LormeZo.Core.Localization
{
    /// <summary>
    /// Picks the interface language and translates Thai source texts into English through one fixed
    /// dictionary. Thai is the source language, so in Thai mode every lookup returns its input
    /// unchanged.
    /// </summary>
    public static class L
    {
        /// <summary>ภาษาที่ใช้อยู่ตอนนี้ — "th" หรือ "en"</summary>
        public static string Lang { get; private set; } = "th";

        /// <summary>จริงเมื่อใช้ภาษาอังกฤษ</summary>
        public static bool IsEnglish => Lang == "en";

        /// <summary>
        /// A read-only, cached en-US culture. It is shared across threads and never recreated per
        /// call.
        /// </summary>
        static readonly CultureInfo EnCulture = CultureInfo.GetCultureInfo("en-US");

        /// <summary>วัฒนธรรมที่ ToString() วันที่/ตัวเลข ต้องใช้ — ไม่งั้นภาษาอังกฤษจะเพี้ยนเป็น
        /// วันที่แบบไทย (พ.ศ.) และตัวเลขตัวอักษรไทย ทั้งที่ตัวข้อความแปลแล้ว</summary>
        public static CultureInfo Culture => IsEnglish ? EnCulture : CultureInfo.CurrentCulture;

        /// <summary>
        /// Only the exact, case-sensitive "en" selects English. Every other value, including null,
        /// "EN" and " en", selects Thai. Resolve trims and lowercases its result, so its output can
        /// be passed straight in.
        /// </summary>
        public static void Set(string lang) => Lang = lang == "en" ? "en" : "th";

        /// <summary>ข้อความคงที่ (ไม่มี {0}) — ภาษาไทย = ภาษาต้นทาง</summary>
        public static string T(string thai)
        {
            // Null comes back as null. In Thai mode the input is returned unchanged without a
            // lookup. In English mode a text missing from the dictionary also falls back to the
            // Thai input.
            if (thai == null || !IsEnglish) return thai;
            // T never calls Pick, so an English value containing '|' is returned whole, bars
            // included. Singular/plural values only resolve when looked up through F.
            return En.TryGetValue(thai, out var english) ? english : thai;
        }

        /// <summary>
        /// ข้อความที่มี {0} — <c>F("กำลังลบ: {0}", path)</c>.
        /// </summary>
        /// <remarks>
        /// ส่งทั้งประโยคเป็นคีย์เดียว: พจนานุกรมรู้จัก
        /// "ล้าง {0} หมวด (ประมาณ {1})?" ทั้งประโยคเพียงประโยคเดียว — ถ้าแยกเป็น
        /// "ล้าง " กับ " หมวด (ประมาณ " จะไม่มีทางแปลได้อีกเลย
        /// </remarks>
        public static string F(string thaiFormat, params object[] args)
        {
            // A null format gives null rather than an empty string, matching T.
            if (thaiFormat == null) return null;
            string format = thaiFormat;
            // Pick runs only on a translated English text. A Thai format is never split on '|',
            // and in Thai mode the format text is used exactly as passed in.
            if (IsEnglish && En.TryGetValue(thaiFormat, out var english))
                format = Pick(english, args);
            // Formatting uses Culture rather than the thread culture. In English mode, "{0:N0}"
            // and "{0:d MMM yyyy}" therefore render with en-US separators and the Gregorian
            // calendar, even on a Thai system.
            try { return string.Format(Culture, format, args); }
            catch (FormatException)
            {
                // รูปประโยคภาษาอังกฤษพัง → ใช้ต้นฉบับไปเลย ดีกว่าเป็นช่องว่าง
                try { return string.Format(Culture, thaiFormat, args); }
                catch (FormatException) { return thaiFormat; }
            }
        }

        /// <summary>
        /// Returns its argument unchanged, with no dictionary lookup and no dependence on Lang.
        /// </summary>
        public static string N(string thai) => thai;

        /// <summary>
        /// "เอกพจน์|พหูพจน์" เช่น "{0} file|{0} files" — เลือกรูปตามอาร์กิวเมนต์ตัวเลขตัวแรก
        /// (ไม่งั้นจำนวนรายการจะเป็น "1 files")
        /// </summary>
        static string Pick(string en, object[] args)
        {
            // A value without '|' is used as-is for every count.
            int bar = en.IndexOf('|');
            if (bar < 0) return en;

            // ตัดสินจากอาร์กิวเมนต์ตัวเลขตัวแรก: ถ้าเป็น 1 ใช้รูปเอกพจน์ ถ้าไม่ใช้รูปพหูพจน์. 0 และเศษส่วนนับเป็นพหูพจน์
            bool singular = false;
            // Only the first argument whose boxed type is one of the listed numeric types decides
            // the form. Strings, dates and other types are skipped, even when they come first. The
            // deciding number does not have to be {0}: in "Removed {0} of {1} apps." the first
            // numeric argument decides, whichever placeholder it fills. A null args array, or one
            // with no numeric argument, gives the plural form.
            if (args != null)
                foreach (var a in args)
                    if (a is int or long or short or byte or uint or ulong or ushort or decimal or double or float)
                    { singular = Convert.ToDecimal(a, CultureInfo.InvariantCulture) == 1m; break; }

            // The singular form is everything before the first '|' and the plural form everything
            // after it, so only the first bar splits the text. For example, "{0} file|{0} files"
            // with args (1) gives "{0} file", and with (3) gives "{0} files". Any later bar stays
            // inside the plural form.
            return singular ? en.Substring(0, bar) : en.Substring(bar + 1);
        }

        /// <summary>คืน true พร้อมข้อความภาษาอังกฤษเมื่อ <paramref name="thai"/> (หรือตัวข้อความที่ตัด
        /// ช่องว่างหัวท้ายแล้ว) มีอยู่ในพจนานุกรม มิฉะนั้นคืน false</summary>
        public static bool TryTranslate(string thai, out string english)
        {
            english = null;
            // Null or empty input returns false, with english left null.
            if (string.IsNullOrEmpty(thai)) return false;
            // This lookup ignores Lang, so it translates even when Thai is the current language.
            // The value is returned as stored, with any '|' singular/plural pair left unsplit.
            if (En.TryGetValue(thai, out english)) return true;

            // ข้อความที่มีช่องว่างหัวท้าย — แปลเฉพาะแกนกลาง แล้วคงช่องว่างเดิมไว้
            string core = thai.Trim();
            // Retry only when trimming actually removed something and left a non-empty core. An
            // all-whitespace text, or one that already failed the exact lookup, returns false.
            if (core.Length != thai.Length && core.Length != 0 && En.TryGetValue(core, out english))
            {
                // Trim removed only leading whitespace before the core, so the first ordinal match
                // of the core is at the first non-whitespace character. For "  ลบ \n", at is 2,
                // and the result is "  Delete \n".
                int at = thai.IndexOf(core, StringComparison.Ordinal);
                english = thai.Substring(0, at) + english + thai.Substring(at + core.Length);
                return true;
            }
            return false;
        }

        /// <summary>ทุกข้อความภาษาไทยที่มีคำแปล</summary>
        public static IReadOnlyDictionary<string, string> English => En;

        /// <summary>ลำดับการเลือกภาษา: บรรทัดคำสั่ง → ค่าที่บันทึกไว้ → ภาษาของ Windows</summary>
        public static string Resolve(string setting, string commandLine, Func<bool> systemIsThai = null)
        {
            // The command line wins over the saved setting, and the setting wins over the system
            // check. Each value is trimmed and lowercased, so "EN " counts as "en". Null or any
            // other value falls through to the next source.
            string fromCommandLine = (commandLine ?? "").Trim().ToLowerInvariant();
            if (fromCommandLine == "th" || fromCommandLine == "en") return fromCommandLine;

            string fromSetting = (setting ?? "").Trim().ToLowerInvariant();
            if (fromSetting == "th" || fromSetting == "en") return fromSetting;

            // A caller-supplied check replaces SystemIsThai, and it is called only when neither
            // the command line nor the setting names a language. Anything that is not detected as
            // Thai resolves to English.
            var isThai = systemIsThai ?? new Func<bool>(SystemIsThai);
            return isThai() ? "th" : "en";
        }

        /// <summary>
        /// Returns true when any of the three sources names Thai as its language.
        /// </summary>
        public static bool SystemIsThai()
        {
            try
            {
                // The UI language is checked first, then the formatting culture, then the per-user
                // LocaleName registry value. The first source that reports Thai wins.
                if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "th") return true;
                if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "th") return true;
                // OpenSubKey returns null when the key is absent. The null-conditional operator
                // then makes locale null, so the method returns false without throwing.
                using (var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\International"))
                {
                    var locale = key?.GetValue("LocaleName") as string;
                    // The test is a case-insensitive prefix match, so "th-TH" and "TH" both count
                    // as Thai.
                    return locale != null && locale.StartsWith("th", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>ค่า --lang=xx จากบรรทัดคำสั่ง หรือ null ถ้าไม่มี</summary>
        public static string CommandLine(string[] args) =>
            Array.Find(args ?? Array.Empty<string>(),
                x => x.StartsWith("--lang=", StringComparison.OrdinalIgnoreCase))?.Substring(7);

        /// <summary>
        /// The dictionary is keyed by the exact Thai text under ordinal comparison, so whitespace,
        /// newlines, "…" and punctuation must match the calling code character for character. The
        /// initializer uses indexer assignment, so a repeated key overwrites the earlier entry
        /// instead of throwing. An English value of the form "singular|plural" is only split when
        /// it is looked up through F. "toggle|เปิด" is its own key, separate from "เปิด", so the
        /// same Thai word can map to two different English texts.
        /// </summary>
        static readonly Dictionary<string, string> En = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["ถอนหมดจด · ล้างสะอาด"] = "Clean uninstalls · Junk-free PC",
            ["ทำความสะอาด"] = "Clean Up",
            ["เครื่องมือ"] = "Tools",
            ["ถอนการติดตั้ง"] = "Uninstall",
            ["ล้างขยะ"] = "Junk Cleanup",
            ["เริ่มพร้อม Windows"] = "Startup Apps",
            ["แอป Windows"] = "Windows Apps",
            ["ติดตามการติดตั้ง"] = "Install Monitor",
            ["ตรวจสุขภาพเครื่อง"] = "PC Health",
            ["กู้คืน"] = "Restore",
            ["ตั้งค่า"] = "Settings",
            ["เวอร์ชัน {0}"] = "Version {0}",
            ["สิทธิ์ผู้ดูแลระบบ"] = "Running as administrator",
            ["ไม่ได้รันแบบผู้ดูแลระบบ"] = "Not running as administrator",
            ["เปิดใหม่แบบผู้ดูแล"] = "Restart as administrator",
            ["ถอนลึก ล้างลึก และผู้ช่วยอัจฉริยะ"] = "Deep uninstall, deep clean and Smart Care",
            ["ปลดล็อก ฿299"] = "Unlock for US$14.99",
            ["ปลดล็อก {0}"] = "Unlock for {0}",
            ["ซื้อ {0}"] = "Buy for {0}",
            ["ทดลองฟรี / ปลดล็อก"] = "Try free / Unlock",
            ["ปลดล็อกทุกฟีเจอร์แล้ว"] = "All features unlocked",
            ["ลงทะเบียนกับ {0}"] = "Licensed to {0}",
            ["จัดการใบอนุญาต"] = "Manage license",
            ["ทดลอง Pro · เหลือ {0} วัน"] = "Pro trial · {0} day left|Pro trial · {0} days left",
            ["ชอบไหม? ซื้อครั้งเดียว ใช้ได้ตลอด 3 เครื่อง"] = "Enjoying it? Pay once, use it for life on 3 PCs.",
            ["ช่วงทดลองจบแล้ว — ปลดล็อกถาวรด้วยการซื้อครั้งเดียว"] = "Your trial has ended — unlock for good with a one-time purchase.",
            ["เกิดข้อผิดพลาดที่ไม่คาดคิด:\n\n{0}\n\nรายละเอียดถูกบันทึกไว้ใน {1}"] = "Something went wrong:\n\n{0}\n\nDetails were saved to {1}",
            ["เปิดโฟลเดอร์ไม่ได้: {0}"] = "Couldn't open the folder: {0}",
            ["รีเฟรช"] = "Refresh",
            ["ยกเลิก"] = "Cancel",
            ["เสร็จสิ้น"] = "Done",
            ["เปิด"] = "Open",
            ["toggle|เปิด"] = "On",
            ["ลบ"] = "Delete",
            ["ชื่อ"] = "Name",
            ["ชนิด"] = "Type",
            ["ขนาด"] = "Size",
            ["เวอร์ชัน"] = "Version",
            ["สถานะ"] = "Status",
            ["รายการ"] = "Item",
            ["โปรแกรม"] = "Program",
            ["ตำแหน่ง"] = "Location",
            ["วันที่"] = "Date",
            ["ค้นหา…"] = "Search…",
            ["ผู้ดูแลระบบ"] = "Admin",
            ["เปิดตำแหน่งไฟล์"] = "Show in Folder",
            ["ถอนการติดตั้งหลายโปรแกรมพร้อมกัน"] = "Uninstalling several programs at once",
            ["ลบร่องรอยเชิงลึก (บริการ งานตามกำหนดเวลา PATH ไฟร์วอลล์ COM)"] = "Deep leftover removal (services, scheduled tasks, PATH, firewall, COM)",
            ["บังคับลบโปรแกรมที่ถอนไม่ได้"] = "Force-removing programs that won't uninstall",
            ["ติดตามการติดตั้ง เพื่อถอนได้ครบ 100%"] = "Install Monitor, for 100% complete removal",
            ["ลบแอป Windows และ bloatware"] = "Removing Windows apps and bloatware",
            ["ล้างแคชเบราว์เซอร์ แอป และร่องรอยความเป็นส่วนตัว"] = "Cleaning browser caches, app caches and privacy traces",
            ["ล้างขยะอัตโนมัติทุกสัปดาห์"] = "Automatic weekly cleanup",
            ["ซ่อมสิ่งตกค้างทั้งระบบ และลดขนาด WinSxS"] = "System-wide leftover repair and WinSxS cleanup",
            ["ผู้ช่วยอัจฉริยะ (โปรแกรมที่ไม่ได้ใช้ · คำแนะนำ startup · Smart Clean)"] = "Smart Care (unused programs · startup advice · Smart Clean)",
            ["{0} — เป็นฟีเจอร์ของ LormeZo Pro"] = "{0} — part of LormeZo Pro",
            ["ซื้อครั้งเดียว ใช้ได้ตลอด · 3 เครื่อง · อัปเดตฟรี"] = "Pay once, keep it for life · 3 PCs · Free updates",
            ["คุณใช้ LormeZo Pro อยู่"] = "You're using LormeZo Pro",
            ["คุณใช้ LormeZo Pro อยู่ — ขอบคุณที่สนับสนุน"] = "You're using LormeZo Pro — thanks for your support",
            ["ย้ายไปเครื่องอื่น (คืนสิทธิ์เครื่องนี้)"] = "Move to Another PC (release this one)",
            ["ขอคีย์ใหม่ทางอีเมล"] = "Email Me My Key",
            ["สิ่งที่ได้กับ PRO"] = "What you get with Pro",
            ["ถอนทีละหลายโปรแกรม"] = "Batch uninstall",
            ["ติ๊กแล้วถอนรวดเดียว"] = "Tick several, remove in one go",
            ["สแกนร่องรอยเชิงลึก"] = "Deep leftover scan",
            ["บริการ งานตามเวลา PATH ไฟร์วอลล์"] = "Services, tasks, PATH, firewall",
            ["บังคับลบโปรแกรมดื้อ"] = "Force uninstall",
            ["เมื่อตัวถอนเสียหรือหายไป"] = "For broken uninstallers",
            ["จดทุกไฟล์ ถอนได้ครบ 100%"] = "Tracks every file it installs",
            ["ล้างลึก + อัตโนมัติ"] = "Deep clean + auto clean",
            ["แคชเบราว์เซอร์ แอป ทุกสัปดาห์"] = "Browser & app caches, weekly",
            ["ผู้ช่วยอัจฉริยะ"] = "Smart Care",
            ["รู้ว่าอะไรไม่ได้ใช้ อะไรปิดได้"] = "Finds what you don't use",
            ["ลบ bloatware"] = "Remove bloatware",
            ["แอปที่ติดมากับ Windows"] = "Apps that came with Windows",
            ["ซ่อมสิ่งตกค้างทั้งระบบ"] = "System-wide repair",
            ["ทางลัดเสีย รีจิสทรีค้าง WinSxS"] = "Shortcuts, registry, WinSxS",
            ["฿299"] = "US$14.99",
            ["ครั้งเดียว"] = "one-time",
            ["PromptPay · บัตร · Apple Pay · Google Pay — รับประกันคืนเงิน 14 วัน"] = "Card · Apple Pay · Google Pay — 14-day money-back guarantee",
            ["ซื้อ LormeZo Pro ฿299"] = "Buy LormeZo Pro — US$14.99",
            ["ทดลองฟรี 7 วัน"] = "Free 7-Day Trial",
            ["มีคีย์แล้ว"] = "I Have a Key",
            ["ใส่คีย์ใบอนุญาต"] = "Enter your license key",
            ["คีย์อยู่ในหน้าขอบคุณหลังชำระเงิน และในอีเมลยืนยัน"] = "You'll find it on the thank-you page after payment and in your confirmation email.",
            ["เปิดใช้งาน"] = "Activate",
            ["ลืมคีย์?"] = "Forgot your key?",
            ["·  ฟีเจอร์ฟรีทั้งหมดยังใช้ได้ตามปกติ และกู้คืนได้เสมอ"] = "·  Free features keep working, and Restore is always available",
            ["ใช้ได้ {0} เครื่อง"] = "{0} PC|{0} PCs",
            ["ปลดล็อกทุกฟีเจอร์แล้ว · อัปเดตฟรี"] = "All features unlocked · Free updates",
            ["กำลังทดลอง Pro — เหลืออีก {0} วัน"] = "Pro trial — {0} day left|Pro trial — {0} days left",
            ["ซื้อวันนี้เพื่อใช้งานต่อเนื่อง ฟีเจอร์และการตั้งค่าทั้งหมดอยู่ครบ"] = "Buy now to keep going — all your features and settings stay as they are.",
            ["ทดลองใช้อยู่ · ซื้อครั้งเดียว ใช้ได้ตลอด · 3 เครื่อง"] = "Trial active · Pay once, keep it for life · 3 PCs",
            ["ช่วงทดลองจบแล้ว · ซื้อครั้งเดียว ใช้ได้ตลอด · 3 เครื่อง"] = "Trial ended · Pay once, keep it for life · 3 PCs",
            ["เปิดเบราว์เซอร์ไม่ได้: {0}\nไปที่ {1} เพื่อซื้อ แล้วนำคีย์มาใส่ที่นี่"] = "Couldn't open your browser: {0}\nGo to {1} to buy, then enter your key here.",
            ["เปิดหน้าชำระเงินในเบราว์เซอร์แล้ว — ชำระเสร็จเมื่อไร LormeZo จะปลดล็อก Pro ให้เองโดยอัตโนมัติ (เปิดหน้าต่างนี้ค้างไว้ได้เลย)"] = "The checkout page is open in your browser. As soon as payment goes through, LormeZo unlocks Pro automatically — just leave this window open.",
            ["ได้รับการชำระเงินแล้ว กำลังเปิดใช้งาน…"] = "Payment received. Activating…",
            ["ปลดล็อก LormeZo Pro เรียบร้อย — ขอบคุณที่สนับสนุน 🎉\nคีย์ของคุณ: {0} (ส่งไปทางอีเมลด้วย)"] = "LormeZo Pro is unlocked — thanks for your support 🎉\nYour key: {0} (also sent by email)",
            ["คีย์ของคุณ: {0}"] = "Your key: {0}",
            ["ยังไม่พบการชำระเงิน — ถ้าชำระแล้ว ใส่คีย์จากหน้าขอบคุณหรืออีเมลด้วยปุ่ม \"มีคีย์แล้ว\""] = "No payment yet. If you've already paid, enter the key from the thank-you page or email with \"I Have a Key\".",
            ["กำลังเริ่มทดลองใช้…"] = "Starting your trial…",
            ["กำลังตรวจสอบคีย์…"] = "Checking your key…",
            ["คืนสิทธิ์ของเครื่องนี้แล้วนำคีย์ไปใช้กับเครื่องอื่น?\n\nเครื่องนี้จะกลับเป็นรุ่นฟรี (ข้อมูลสำรองและการตั้งค่ายังอยู่ครบ) — ใส่คีย์เดิมเพื่อเปิด Pro อีกครั้งได้ภายหลัง"] = "Release this PC so you can use your key on another one?\n\nThis PC goes back to the free version (your backups and settings stay). Enter the same key again any time to turn Pro back on.",
            ["กำลังคืนสิทธิ์…"] = "Releasing this PC…",
            ["รูปแบบคีย์ไม่ถูกต้อง — คีย์ขึ้นต้นด้วย CSP- และมีตัวอักษร 20 ตัว"] = "That doesn't look like a license key — keys start with CSP- followed by 20 characters.",
            ["เชื่อมต่อเซิร์ฟเวอร์ไม่ได้ — ตรวจสอบอินเทอร์เน็ตแล้วลองอีกครั้ง"] = "Couldn't reach the server. Check your internet connection and try again.",
            ["ได้รับใบอนุญาตที่ตรวจสอบไม่ผ่าน — โปรดติดต่อฝ่ายสนับสนุน"] = "The license received couldn't be verified. Please contact support.",
            ["ปลดล็อก LormeZo Pro แล้ว (ใช้ไป {0} จาก {1} เครื่อง)"] = "LormeZo Pro is unlocked ({0} of {1} PCs in use).",
            ["ไม่พบคีย์นี้ — ตรวจสอบว่าพิมพ์ถูกต้อง หรือขอคีย์ใหม่ที่ {0}"] = "Key not found. Check that it's typed correctly, or get your key again at {0}",
            ["คีย์นี้ถูกยกเลิกแล้ว (เช่น ได้รับเงินคืน) — ติดต่อฝ่ายสนับสนุนหากคิดว่าผิดพลาด"] = "This key has been revoked (for example, after a refund). Contact support if you think this is a mistake.",
            ["คีย์นี้ใช้ครบ {0} เครื่องแล้ว — กด \"ย้ายไปเครื่องอื่น\" บนเครื่องเดิมก่อน (เครื่องที่ไม่ได้ใช้เกิน 30 วันจะคืนสิทธิ์ให้อัตโนมัติ)"] = "This key is already in use on {0} PCs. Choose \"Move to Another PC\" on one of them first (PCs unused for 30 days are released automatically).",
            ["รูปแบบคีย์ไม่ถูกต้อง"] = "Invalid key format.",
            ["เซิร์ฟเวอร์ยังไม่พร้อม ({0}) — ลองใหม่อีกครั้งภายหลัง"] = "The server isn't available right now ({0}). Please try again later.",
            ["เครื่องนี้ใช้สิทธิ์ทดลองไปแล้ว — ซื้อ Pro เพื่อใช้งานต่อ"] = "This PC has already used its trial. Buy Pro to keep using it.",
            ["มีการขอทดลองจากเครือข่ายนี้มากเกินไป — ลองใหม่พรุ่งนี้"] = "Too many trial requests from this network. Please try again tomorrow.",
            ["เริ่มทดลองไม่สำเร็จ ({0})"] = "Couldn't start the trial ({0}).",
            ["ได้รับสิทธิ์ทดลองที่ตรวจสอบไม่ผ่าน"] = "The trial license received couldn't be verified.",
            ["เริ่มทดลอง Pro แล้ว — ใช้ได้ถึง {0:d MMM yyyy}"] = "Your Pro trial has started — it runs until {0:d MMM yyyy}.",
            ["ไม่พบคีย์ในเครื่องนี้"] = "No key found on this PC.",
            ["ต้องเชื่อมต่ออินเทอร์เน็ตเพื่อคืนสิทธิ์ของเครื่องนี้"] = "Releasing this PC needs an internet connection.",
            ["คืนสิทธิ์ไม่สำเร็จ ({0})"] = "Couldn't release this PC ({0}).",
            ["คืนสิทธิ์เครื่องนี้แล้ว — นำคีย์ไปใช้กับเครื่องอื่นได้เลย"] = "This PC has been released — you can now use your key on another PC.",
            ["ตรวจเครื่องทั้งหมดในคลิกเดียว — ขยะ โปรแกรมที่ไม่ได้ใช้ สิ่งที่เปิดพร้อม Windows และสิ่งตกค้าง แล้วบอกว่าควรทำอะไรก่อน"] = "Check your whole PC in one click — junk, unused programs, startup apps and leftovers — and see what to do first.",
            ["LormeZo ไม่ได้ทำงานแบบผู้ดูแลระบบ — ถอนโปรแกรมที่ติดตั้งให้ทุกผู้ใช้ และล้างไฟล์ระบบบางส่วนไม่ได้"] = "LormeZo isn't running as administrator, so it can't uninstall programs installed for all users or clean some system files.",
            ["ยังไม่ได้ตรวจ"] = "Not checked yet",
            ["พร้อมตรวจเครื่องของคุณ"] = "Ready to check your PC",
            ["อ่านอย่างเดียว ไม่ลบอะไรจนกว่าคุณจะกดยืนยัน — ใช้เวลาประมาณครึ่งนาที"] = "Read-only — nothing is removed until you confirm. Takes about 30 seconds.",
            ["สแกนอัจฉริยะ"] = "Smart Scan",
            ["สแกนอีกครั้ง"] = "Scan Again",
            ["สิ่งที่พบ"] = "Findings",
            ["ภาพรวมเครื่อง"] = "Overview",
            ["โปรแกรมที่ติดตั้ง"] = "Installed programs",
            ["เปิดพร้อม Windows"] = "Start with Windows",
            ["ชุดสำรอง (กู้คืนได้)"] = "Backups (restorable)",
            ["ทำให้เครื่องสะอาดที่สุด"] = "Keep your PC spotless",
            ["ติดตามการติดตั้งโปรแกรมใหม่"] = "Monitor a new installation",
            ["จดทุกไฟล์และรีจิสทรีที่ตัวติดตั้งสร้าง เพื่อถอนได้ครบ 100%"] = "Records every file and registry entry an installer creates, for a 100% clean uninstall",
            ["ตรวจหาสิ่งตกค้างทั้งระบบ"] = "Find leftovers system-wide",
            ["ทางลัดเสีย รายการถอนที่ค้าง รีจิสทรีของโปรแกรมที่ไม่มีแล้ว"] = "Broken shortcuts, stale uninstall entries, registry of removed programs",
            ["ลบแอปที่ติดมากับ Windows"] = "Remove apps that came with Windows",
            ["แอปข่าว เกม และแอปโฆษณาที่ไม่ได้ใช้ (bloatware)"] = "News, games and promotional apps you don't use (bloatware)",
            ["กู้คืนสิ่งที่ลบไป"] = "Restore what was removed",
            ["ทุกการลบรีจิสทรี บริการ และงานตามกำหนดเวลาถูกสำรองไว้"] = "Every registry, service and scheduled-task removal is backed up",
            ["กำลังตรวจเครื่อง…"] = "Checking your PC…",
            ["ตรวจไม่สำเร็จ"] = "The check didn't finish",
            ["ตรวจเมื่อ {0:HH:mm} น. · กดแต่ละรายการเพื่อจัดการ — ไม่มีอะไรถูกลบจนกว่าคุณจะยืนยัน"] = "Checked at {0:HH:mm} · Click an item to take care of it — nothing is removed until you confirm.",
            ["ล้างขยะระบบ · {0}"] = "Clean System Junk · {0}",
            ["ล้างขยะ {0} หมวด ประมาณ {1}?"] = "Clean {0} category (about {1})?|Clean {0} categories (about {1})?",
            ["ถังรีไซเคิลจะถูกล้างถาวร"] = "The Recycle Bin will be emptied permanently.",
            ["ไม่แตะเอกสาร รหัสผ่าน คุกกี้ หรือการตั้งค่าของคุณ — ไฟล์ที่กำลังใช้งานจะถูกข้าม"] = "Your documents, passwords, cookies and settings aren't touched — files in use are skipped.",
            ["กำลังล้าง: {0}"] = "Cleaning: {0}",
            ["ล้างไม่สำเร็จ: {0}"] = "Couldn't clean: {0}",
            ["คืนพื้นที่แล้ว {0}"] = "Freed {0}",
            ["ว่าง {0}"] = "{0} free",
            ["ไดรฟ์ {0} ใช้ไป {1:0}%"] = "Drive {0} · {1:0}% used",
            ["ยอดเยี่ยม"] = "Excellent",
            ["ดี"] = "Good",
            ["ควรดูแล"] = "Fair",
            ["ต้องจัดการ"] = "Needs attention",
            ["กำลังตรวจไฟล์ขยะ…"] = "Checking junk files…",
            ["ไฟล์ขยะของระบบ {0}"] = "{0} of system junk",
            ["ไฟล์ชั่วคราว แคชอัปเดต รายงานข้อผิดพลาด และ log — ลบได้อย่างปลอดภัย"] = "Temporary files, update cache, error reports and logs — safe to remove",
            ["ล้างเลย"] = "Clean Now",
            ["แคชเบราว์เซอร์และแอป {0}"] = "{0} of browser and app caches",
            ["Chrome, Edge, Discord, Spotify, Steam และอื่น ๆ — ไม่แตะรหัสผ่าน คุกกี้ หรือประวัติ"] = "Chrome, Edge, Discord, Spotify, Steam and more — passwords, cookies and history stay untouched",
            ["ล้างลึก"] = "Deep Clean",
            ["กำลังวิเคราะห์โปรแกรมที่เปิดพร้อม Windows…"] = "Analyzing startup apps…",
            ["{0} โปรแกรมเปิดพร้อม Windows โดยไม่จำเป็น"] = "{0} program starts with Windows for no reason|{0} programs start with Windows for no reason",
            ["{0} — ปิดแล้วบูตเร็วขึ้น"] = "{0} — turn them off for a faster startup",
            ["ผู้ช่วยอัจฉริยะบอกได้ว่าอันไหนปิดได้อย่างปลอดภัย และเพราะอะไร"] = "Smart Care tells you which ones are safe to turn off, and why",
            ["ดูคำแนะนำ"] = "See Advice",
            ["รายการเริ่มอัตโนมัติเสีย {0} รายการ"] = "{0} broken startup entry|{0} broken startup entries",
            ["ชี้ไปยังไฟล์ที่ไม่มีแล้ว — ลบออกได้"] = "They point to files that no longer exist — safe to remove",
            ["จัดการ"] = "Manage",
            ["กำลังดูว่าโปรแกรมไหนไม่ได้ใช้แล้ว…"] = "Looking for programs you no longer use…",
            ["{0} โปรแกรมไม่ได้ใช้มานาน"] = "{0} program hasn't been used in a long time|{0} programs haven't been used in a long time",
            ["ไม่ได้เปิดมากกว่า 60 วัน — ถอนออกเพื่อคืนพื้นที่"] = "Not opened in over 60 days — uninstall to free up space",
            ["ดูรายการ"] = "View List",
            ["พบโปรแกรมที่มักติดมาโดยไม่ตั้งใจ {0} รายการ"] = "{0} program that often gets installed by accident|{0} programs that often get installed by accident",
            ["ตรวจสอบ"] = "Review",
            ["กำลังหาสิ่งตกค้างของโปรแกรมที่ถอนไปแล้ว…"] = "Looking for leftovers of removed programs…",
            ["สิ่งตกค้างในระบบ {0:N0} รายการ"] = "{0:N0} leftover in the system|{0:N0} leftovers in the system",
            ["ทางลัดเสีย รายการถอนที่ค้าง และรีจิสทรีที่ชี้ไปยังไฟล์ที่ไม่มีแล้ว"] = "Broken shortcuts, stale uninstall entries and registry entries pointing to missing files",
            ["ซ่อมแซม"] = "Repair",
            ["ไดรฟ์ระบบใช้ไปแล้ว {0:0}%"] = "System drive is {0:0}% full",
            ["เหลือ {0} — พื้นที่น้อยทำให้ Windows ช้าและอัปเดตไม่ได้"] = "{0} left — low space slows Windows down and blocks updates",
            ["หาไฟล์ใหญ่"] = "Find Large Files",
            ["เครื่องสะอาดดีมาก ไม่พบสิ่งที่ต้องจัดการ"] = "Your PC is in great shape — nothing needs attention",
            ["พบ {0} เรื่องที่ทำให้เครื่องสะอาดขึ้นได้"] = "{0} thing can make your PC cleaner|{0} things can make your PC cleaner",
            ["ไม่ได้เปิดมา {0:N0} วัน"] = "Unused for {0:N0} day|Unused for {0:N0} days",
            ["ไม่พบการเปิดใช้งานในช่วง {0:N0} วันที่ Windows บันทึกไว้"] = "Not opened in the {0:N0} day Windows has on record|Not opened in the {0:N0} days Windows has on record",
            ["ปิดได้"] = "Can turn off",
            ["แล้วแต่การใช้งาน"] = "Your call",
            ["ควรเปิดไว้"] = "Keep on",
            ["ระบบความปลอดภัยของ Windows — ไม่ควรปิด"] = "Windows Security — don't turn this off",
            ["โปรแกรมป้องกันไวรัส — ควรเปิดไว้เพื่อป้องกันแบบเรียลไทม์"] = "Antivirus — keep it on for real-time protection",
            ["ตัวจัดการเสียงของเครื่อง — ปิดแล้วอาจเสียงผิดปกติ"] = "Audio manager — sound may misbehave without it",
            ["ไดรเวอร์ทัชแพด — ปิดแล้วท่าทางทัชแพดอาจใช้ไม่ได้"] = "Touchpad driver — gestures may stop working without it",
            ["ตัวช่วยของการ์ดจอ — แนะนำให้เปิดไว้"] = "Graphics driver helper — best left on",
            ["ระบบกันโกงของเกม (Riot Vanguard) — ปิดแล้วจะเล่นเกมนั้นไม่ได้"] = "Game anti-cheat (Riot Vanguard) — the game won't run without it",
            ["ซิงก์ไฟล์ขึ้นคลาวด์ — ถ้าใช้ซิงก์อัตโนมัติให้เปิดไว้"] = "Cloud file sync — keep it on if you rely on automatic sync",
            ["ซอฟต์แวร์เมาส์/คีย์บอร์ด — ปิดได้ถ้าไม่ได้ใช้ปุ่มลัดหรือไฟ RGB"] = "Mouse/keyboard software — fine to turn off if you don't use shortcuts or RGB lighting",
            ["รีโมตเข้าเครื่อง — ถ้าไม่ได้ให้ใครเข้าเครื่องเป็นประจำ ปิดไว้ปลอดภัยกว่า"] = "Remote access — safer off unless someone connects to this PC regularly",
            ["ซอฟต์แวร์ของผู้ผลิตเครื่อง — ปิดได้ เปิดเองเมื่อต้องการอัปเดตไดรเวอร์"] = "PC maker's utility — fine to turn off; open it yourself when you want driver updates",
            ["เครื่องมือนักพัฒนา — ปิดได้ถ้าไม่ได้ใช้ทุกวัน"] = "Developer tool — fine to turn off if you don't use it every day",
            ["แอปแชต — ปิดได้ถ้าไม่ต้องรับข้อความทันทีที่เปิดเครื่อง"] = "Chat app — fine to turn off if you don't need messages the moment you sign in",
            ["LINE เปิดเองได้เมื่อต้องใช้ — ปิดแล้วบูตเร็วขึ้น"] = "Open LINE when you need it — startup gets faster",
            ["Spotify ไม่จำเป็นต้องเปิดพร้อม Windows"] = "Spotify doesn't need to start with Windows",
            ["Discord เปิดเองได้เมื่อต้องใช้"] = "Open Discord when you need it",
            ["Steam เปิดเองได้ตอนจะเล่นเกม"] = "Open Steam when you want to play",
            ["Epic Games Launcher เปิดเองได้ตอนจะเล่นเกม"] = "Open the Epic Games Launcher when you want to play",
            ["EA app เปิดเองได้ตอนจะเล่นเกม"] = "Open the EA app when you want to play",
            ["ตัวเปิดเกม — เปิดเองได้ตอนจะเล่น"] = "Game launcher — open it when you want to play",
            ["แอปแชต — เปิดเองได้เมื่อต้องใช้"] = "Chat app — open it when you need it",
            ["แอปประชุม — ถ้าไม่ต้องรอรับสายงานทันที เปิดเองก่อนเข้าประชุมได้"] = "Meeting app — unless you need to take calls right away, open it before a meeting",
            ["ตัวตรวจอัปเดต Java — ปิดได้"] = "Java update checker — fine to turn off",
            ["ส่วนเสริม/ตัวอัปเดตของ Adobe — ปิดได้ โปรแกรมหลักยังใช้ได้ตามปกติ"] = "Adobe helper/updater — fine to turn off; the apps still work normally",
            ["ตัวช่วยของ iTunes — ปิดได้ (เปิด iTunes เองเมื่อเสียบ iPhone)"] = "iTunes helper — fine to turn off (open iTunes when you connect an iPhone)",
            ["โปรแกรมโหลดบิต — ปิดได้ ช่วยลดการใช้เน็ตตอนเปิดเครื่อง"] = "Torrent client — turn it off to save bandwidth at startup",
            ["ตัวช่วยของเบราว์เซอร์ Opera — ปิดได้"] = "Opera browser assistant — fine to turn off",
            ["ตัวเฝ้าระบบของโปรแกรมทำความสะอาด — ปิดได้ เปิดใช้เองเมื่อต้องการ"] = "Cleaner's background monitor — fine to turn off; run the app when you need it",
            ["วอลเปเปอร์เคลื่อนไหว — ปิดได้ถ้าอยากให้เครื่องลื่นขึ้น"] = "Animated wallpaper — turn it off for a snappier PC",
            ["แอปเพิ่มประสิทธิภาพ — เปิดเองได้เมื่อต้องใช้"] = "Productivity app — open it when you need it",
            ["Cortana — ปิดได้"] = "Cortana — fine to turn off",
            ["ไฟล์ของรายการนี้หายไปแล้ว — ลบรายการนี้ได้อย่างปลอดภัย"] = "This entry's file is gone — it's safe to delete",
            ["เครื่องมือแครกที่มักแฝงมัลแวร์ — แนะนำให้ถอนออกและสแกนไวรัส"] = "A cracking tool that often carries malware — uninstall it and run a virus scan",
            ["มักติดมากับตัวติดตั้งของโปรแกรมอื่น (bundleware) — ถ้าไม่ได้ตั้งใจติดตั้ง แนะนำให้ถอนออก"] = "Often bundled with other installers (bundleware) — if you didn't mean to install it, uninstall it",
            ["ถอนการติดตั้งโปรแกรม"] = "Uninstall Programs",
            ["ถอนด้วยตัวถอนของโปรแกรมเองก่อน แล้วกวาดไฟล์ โฟลเดอร์ รีจิสทรี บริการ และร่องรอยที่เหลือออกให้หมด — ติ๊กหลายโปรแกรมเพื่อถอนพร้อมกัน"] = "Runs each program's own uninstaller, then sweeps away leftover files, folders, registry entries and services. Tick several programs to remove them together.",
            ["รีเฟรชรายการ"] = "Refresh list",
            ["บังคับลบ"] = "Force Remove",
            ["สำหรับโปรแกรมที่ตัวถอนเสียหรือหายไป — ข้ามตัวถอนแล้วลบร่องรอยทั้งหมดโดยตรง"] = "For programs whose uninstaller is broken or missing — skips it and removes every trace directly",
            ["ค้นหาชื่อโปรแกรมหรือผู้ผลิต…"] = "Search programs or publishers…",
            ["ทั้งหมด"] = "All",
            ["มีบันทึกการติดตั้ง"] = "Tracked",
            ["ตัวถอนหายไป"] = "No uninstaller",
            ["ติดตั้งใน 30 วัน"] = "Last 30 days",
            ["ไม่ได้ใช้นาน"] = "Unused",
            ["ผู้ช่วยอัจฉริยะหาโปรแกรมที่ไม่ได้เปิดเกิน 60 วัน จากข้อมูลที่ Windows บันทึกไว้ (Pro)"] = "Smart Care finds programs not opened in over 60 days, from what Windows already records (Pro)",
            ["อาจไม่ต้องการ"] = "Possibly unwanted",
            ["โปรแกรมที่มักติดมากับตัวติดตั้งของโปรแกรมอื่น (bundleware)"] = "Programs that often come bundled with other installers (bundleware)",
            ["เลือก/ไม่เลือกทั้งหมดที่แสดงอยู่"] = "Select or clear everything shown",
            ["บันทึกการติดตั้งจากหน้า 'ติดตามการติดตั้ง' จะถูกใช้ลบให้หมดจด 100%"] = "Its install record from Install Monitor is used for a 100% clean removal",
            ["ตัวถอนการติดตั้งหายไป — ใช้ 'บังคับลบ'"] = "The uninstaller is missing — use Force Remove",
            ["ติดตั้งเมื่อ"] = "Installed",
            ["กำลังอ่านรายการโปรแกรม…"] = "Reading installed programs…",
            ["อ่านรายการโปรแกรมไม่สำเร็จ: {0}"] = "Couldn't read the program list: {0}",
            ["{0:N0} โปรแกรม · รวมประมาณ {1}"] = "{0:N0} program · about {1}|{0:N0} programs · about {1} in total",
            ["เลือกไว้ {0:N0} โปรแกรม"] = "{0:N0} selected",
            ["{0:N0} รายการตัวถอนหายไป"] = "{0:N0} with a missing uninstaller",
            ["ถอนการติดตั้ง ({0})"] = "Uninstall ({0})",
            ["ไม่พบโปรแกรมที่ไม่ได้ใช้นานเกิน 60 วัน — เครื่องของคุณใช้งานทุกโปรแกรมอยู่"] = "No programs have gone unused for more than 60 days — you're using everything you have installed.",
            ["(เปิด LormeZo แบบผู้ดูแลระบบเพื่อให้อ่านประวัติการใช้งานได้ครบ)"] = "(Run LormeZo as administrator to read the full usage history.)",
            ["เลือกโปรแกรมที่ต้องการถอนก่อน (คลิกที่แถว หรือติ๊กหลายโปรแกรม)"] = "Select a program to uninstall first (click a row, or tick several).",
            ["โปรแกรมต่อไปนี้ระบุว่าไม่ควรถอนออก:\n• {0}\n\nต้องการดำเนินการต่อหรือไม่?"] = "These programs say they shouldn't be removed:\n• {0}\n\nContinue anyway?",
            ["เลือกโปรแกรมที่ต้องการบังคับลบก่อน"] = "Select a program to force-remove first.",
            ["บังคับลบจะไม่เรียกตัวถอนการติดตั้งของโปรแกรม แต่ลบไฟล์และร่องรอยทั้งหมดโดยตรง\nเหมาะกับโปรแกรมที่ตัวถอนเสียหรือหายไป\n\nโปรแกรม:\n• {0}\n\nดำเนินการต่อหรือไม่?"] = "Force Remove skips the program's uninstaller and deletes its files and traces directly.\nUse it for programs whose uninstaller is broken or missing.\n\nPrograms:\n• {0}\n\nContinue?",
            ["ผู้ใช้นี้"] = "This user",
            ["ทุกผู้ใช้ (32-bit)"] = "All users (32-bit)",
            ["ทุกผู้ใช้"] = "All users",
            ["ถอนการติดตั้ง — LormeZo"] = "Uninstall — LormeZo",
            ["พร้อมถอนการติดตั้ง"] = "Ready to uninstall",
            ["LormeZo จะเรียกตัวถอนการติดตั้งของโปรแกรมก่อน แล้วสแกนหาไฟล์ โฟลเดอร์ รีจิสทรี และร่องรอยอื่นที่ยังเหลือให้คุณเลือกลบ"] = "LormeZo runs the program's own uninstaller first, then scans for leftover files, folders, registry entries and other traces for you to review.",
            ["โหมดบังคับลบ: จะไม่เรียกตัวถอนของโปรแกรม แต่จะสแกนและลบทุกอย่างที่เกี่ยวข้องโดยตรง ใช้กับโปรแกรมที่เสียหรือถอนตามปกติไม่ได้"] = "Force Remove: the program's uninstaller isn't run — everything related is found and removed directly. Use it for broken programs that won't uninstall normally.",
            ["สร้างจุดคืนค่าระบบ (System Restore) ก่อนเริ่ม"] = "Create a System Restore point first",
            ["ถ้ามีปัญหา ย้อนเครื่องกลับไปก่อนถอนได้ทั้งระบบ"] = "If anything goes wrong, you can roll the whole system back",
            ["ย้ายไฟล์ที่ลบไปไว้ในถังรีไซเคิล"] = "Move deleted files to the Recycle Bin",
            ["กู้คืนไฟล์ได้ถ้าลบผิด (ปิดไว้ = ลบถาวรทันที) — รีจิสทรีถูกสำรองไว้เสมอ"] = "Recover files deleted by mistake (off = delete permanently). The registry is always backed up.",
            ["ถอนแบบเงียบ (ถ้าโปรแกรมรองรับ)"] = "Uninstall silently (when supported)",
            ["ข้ามหน้าต่างถามตอบของตัวถอน เหมาะกับการถอนหลายโปรแกรมพร้อมกัน"] = "Skips the uninstallers' prompts — handy when removing several programs",
            ["ตัวถอนการติดตั้งของโปรแกรมเปิดขึ้นมาแล้ว ทำตามขั้นตอนในหน้าต่างนั้นให้เสร็จ — LormeZo จะรอแล้วสแกนร่องรอยต่อให้อัตโนมัติ (ถ้าหน้าต่างอยู่ข้างหลัง ให้ดูที่แถบงาน)"] = "The program's uninstaller is open. Follow its steps to the end — LormeZo waits, then scans for leftovers automatically. (If you can't see its window, check the taskbar.)",
            ["ตรวจรายการแล้วกดลบ — ทุกรายการในรีจิสทรีถูกสำรองไว้ กู้คืนได้จากหน้า 'กู้คืน' · ดับเบิลคลิกเพื่อเปิดตำแหน่งไฟล์"] = "Review the list, then remove. Every registry item is backed up and can be restored from Restore · Double-click to show an item's location.",
            ["ปลดล็อก Pro"] = "Unlock Pro",
            ["เลือกทั้งหมด"] = "Select All",
            ["เฉพาะที่แน่นอน"] = "Certain Only",
            ["ไม่เลือก"] = "Clear",
            ["แน่นอน = อ้างถึงโปรแกรมนี้โดยตรง"] = "Certain = direct match",
            ["น่าจะใช่ = ชื่อตรงกัน"] = "Likely = name match",
            ["ไม่แน่ใจ = ตรวจก่อน"] = "Unsure = check first",
            ["ลบรายการเชิงลึกได้ใน LormeZo Pro"] = "Deep items can be removed with LormeZo Pro",
            ["ความมั่นใจ"] = "Confidence",
            ["ตำแหน่ง / เหตุผล"] = "Location / reason",
            ["ไม่พบร่องรอยที่เหลือ"] = "No leftovers found",
            ["โปรแกรมถูกถอนออกหมดจดแล้ว"] = "The program was removed completely.",
            ["รายการที่ลบไม่สำเร็จ"] = "Items that couldn't be removed",
            ["เปิดโฟลเดอร์ข้อมูลสำรอง"] = "Open Backup Folder",
            ["เตรียมการ"] = "Prepare",
            ["จุดคืนค่าระบบ"] = "Restore point",
            ["รันตัวถอนของโปรแกรม"] = "Run the uninstaller",
            ["ข้าม (โหมดบังคับลบ)"] = "Skipped (Force Remove)",
            ["สแกนหาร่องรอยที่เหลือ"] = "Scan for leftovers",
            ["เลือกรายการที่จะลบ"] = "Choose what to remove",
            ["ถอนการติดตั้ง {0} โปรแกรม"] = "Uninstall {0} program|Uninstall {0} programs",
            ["ทำทีละโปรแกรม แล้วรวมร่องรอยให้ตรวจทีเดียว"] = "One by one, reviewed together",
            ["ต้องเปิด LormeZo แบบผู้ดูแลระบบ"] = "Requires running LormeZo as administrator",
            ["บังคับลบโปรแกรม"] = "Force remove program",
            ["เริ่มบังคับลบ"] = "Start Force Remove",
            ["เริ่มถอนการติดตั้ง"] = "Start Uninstall",
            ["กำลังสร้างจุดคืนค่าระบบ…"] = "Creating a restore point…",
            ["อาจใช้เวลาประมาณหนึ่งนาที"] = "This can take about a minute",
            ["LormeZo: ก่อนถอน {0}"] = "LormeZo: before uninstalling {0}",
            ["ไม่ได้สร้างจุดคืนค่า"] = "No restore point created",
            ["กำลังถอนการติดตั้ง…"] = "Uninstalling…",
            ["ข้ามการรอ — สแกนต่อเลย"] = "Stop Waiting — Scan Now",
            ["ต้องการสแกนและลบร่องรอยของ \"{0}\" แบบบังคับต่อหรือไม่?"] = "Scan for and force-remove the traces of \"{0}\" anyway?",
            ["\"{0}\" ดูเหมือนยังไม่ถูกถอนออก (ตัวถอนอาจถูกยกเลิก)\n\nต้องการบังคับลบไฟล์และร่องรอยของโปรแกรมนี้ต่อหรือไม่?\nเลือก No เพื่อข้ามโปรแกรมนี้"] = "\"{0}\" still seems to be installed (the uninstaller may have been cancelled).\n\nForce-remove its files and traces anyway?\nChoose No to skip this program.",
            ["กำลังสแกนหาร่องรอยที่เหลือ…"] = "Scanning for leftovers…",
            ["ไม่มีตัวถอน — ใช้การสแกนอย่างเดียว"] = "No uninstaller — scan only",
            ["พบ {0:N0} รายการ"] = "{0:N0} item found|{0:N0} items found",
            ["ยกเลิกแล้ว"] = "Cancelled",
            ["เกิดข้อผิดพลาด: {0}"] = "Something went wrong: {0}",
            ["พบร่องรอยที่เหลือ {0:N0} รายการ"] = "{0:N0} leftover found|{0:N0} leftovers found",
            ["เรียบร้อย"] = "All clean",
            ["พบร่องรอยเชิงลึกอีก {0:N0} รายการ (บริการ งานตามกำหนดเวลา PATH ไฟร์วอลล์ การเริ่มอัตโนมัติ) — Pro ลบให้หมดจดพร้อมสำรองไว้กู้คืนได้"] = "{0:N0} more deep leftover (services, scheduled tasks, PATH, firewall, startup) — Pro removes it cleanly, with a backup you can restore.|{0:N0} more deep leftovers (services, scheduled tasks, PATH, firewall, startup) — Pro removes them cleanly, with a backup you can restore.",
            ["เลือก {0:N0} จาก {1:N0} รายการ"] = "{0:N0} of {1:N0} selected",
            ["ลบที่เลือก ({0:N0})"] = "Remove Selected ({0:N0})",
            ["ปิด (ไม่ลบ)"] = "Close Without Removing",
            ["คุณเลือกรายการที่ระบุว่า 'ไม่แน่ใจ' ไว้ด้วย รายการเหล่านี้อาจเป็นของโปรแกรมอื่น\n\nยืนยันจะลบหรือไม่?"] = "Your selection includes items marked 'Unsure' — they may belong to another program.\n\nRemove them anyway?",
            ["โปรแกรมต่อไปนี้ยังเปิดอยู่จากโฟลเดอร์ที่จะลบ:\n• {0}\n\nปิดโปรแกรมเหล่านี้แล้วลบต่อหรือไม่?\n(งานที่ยังไม่ได้บันทึกในโปรแกรมนั้นอาจหาย — เลือก No เพื่อกลับไปปิดเอง)"] = "These programs are still running from folders about to be removed:\n• {0}\n\nClose them and continue?\n(Unsaved work in them may be lost — choose No to close them yourself.)",
            ["เลือก {0:N0} รายการ"] = "{0:N0} selected",
            ["ถอน {0}"] = "Uninstall {0}",
            ["ถอน {0} (ลบถาวร)"] = "Uninstall {0} (permanent delete)",
            ["ลบไม่สำเร็จ: {0}"] = "Couldn't remove: {0}",
            ["ถอนการติดตั้งเสร็จสมบูรณ์"] = "Uninstall complete",
            ["เสร็จแล้ว แต่มีบางรายการลบไม่ได้"] = "Done, but some items couldn't be removed",
            ["ไม่มีร่องรอยที่ต้องลบ"] = "Nothing left to remove",
            ["ลบร่องรอยแล้ว {0:N0} รายการ"] = "Removed {0:N0} leftover|Removed {0:N0} leftovers",
            ["คืนพื้นที่ {0}"] = "{0} freed",
            ["ไฟล์ถูกย้ายไปถังรีไซเคิล — ล้างถังรีไซเคิลเพื่อคืนพื้นที่จริง"] = "Files went to the Recycle Bin — empty it to actually free the space.",
            ["ตัวถอนการติดตั้งแจ้งว่าต้องรีสตาร์ทเครื่องเพื่อให้การถอนเสร็จสมบูรณ์"] = "The uninstaller says a restart is needed to finish the uninstall.",
            ["มี {0:N0} รายการที่กำลังถูกใช้งาน จะถูกลบอัตโนมัติหลังรีสตาร์ทเครื่อง"] = "{0:N0} item is in use and will be removed automatically after a restart.|{0:N0} items are in use and will be removed automatically after a restart.",
            ["ลบถาวร {0:N0} รายการที่ย้ายไปถังรีไซเคิลไม่ได้"] = "Delete {0:N0} Item Permanently|Delete {0:N0} Items Permanently",
            ["ลบ {0:N0} รายการนี้อย่างถาวร? (กู้คืนจากถังรีไซเคิลไม่ได้)\n\n• {1}"] = "Permanently delete this item? (It can't be recovered from the Recycle Bin.)\n\n• {1}|Permanently delete these {0:N0} items? (They can't be recovered from the Recycle Bin.)\n\n• {1}",
            ["ยังทำงานไม่เสร็จ ต้องการปิดหน้าต่างหรือไม่?\n(ตัวถอนการติดตั้งที่เปิดอยู่จะยังทำงานต่อ)"] = "Still working. Close this window anyway?\n(An open uninstaller keeps running.)",
            ["ไฟล์และโฟลเดอร์"] = "Files and folders",
            ["ทางลัด"] = "Shortcuts",
            ["รีจิสทรี"] = "Registry",
            ["บริการและงานตามกำหนดเวลา"] = "Services and scheduled tasks",
            ["การตั้งค่าระบบ (เริ่มอัตโนมัติ · PATH · ไฟร์วอลล์)"] = "System settings (startup · PATH · firewall)",
            ["โฟลเดอร์"] = "Folder",
            ["ไฟล์"] = "File",
            ["คีย์รีจิสทรี"] = "Registry key",
            ["ค่ารีจิสทรี"] = "Registry value",
            ["บริการ (Service)"] = "Service",
            ["งานตามกำหนดเวลา"] = "Scheduled task",
            ["ตัวแปร PATH"] = "PATH entry",
            ["แน่นอน"] = "Certain",
            ["น่าจะใช่"] = "Likely",
            ["ไม่แน่ใจ"] = "Unsure",
            ["ตรวจรายการถอนการติดตั้ง…"] = "Checking the uninstall entry…",
            ["ตรวจโฟลเดอร์ที่ติดตั้ง…"] = "Checking the install folder…",
            ["ค้นหาโฟลเดอร์ข้อมูลของโปรแกรม…"] = "Looking for program data folders…",
            ["ค้นหาทางลัด…"] = "Looking for shortcuts…",
            ["ค้นหาคีย์รีจิสทรี…"] = "Looking for registry keys…",
            ["ค้นหาบริการ (Services)…"] = "Looking for services…",
            ["ค้นหากฎไฟร์วอลล์…"] = "Looking for firewall rules…",
            ["ตรวจคลาส COM และชนิดไฟล์ (สแกนละเอียด)…"] = "Checking COM classes and file types (deep scan)…",
            ["ตรวจงานตามกำหนดเวลา…"] = "Checking scheduled tasks…",
            ["เทียบกับบันทึกการติดตั้ง…"] = "Comparing with the install record…",
            ["สรุปผล…"] = "Wrapping up…",
            ["รายการของโปรแกรมในหน้า 'ถอนการติดตั้ง' ยังค้างอยู่"] = "The program's entry is still listed under Uninstall",
            ["โฟลเดอร์ที่โปรแกรมติดตั้งไว้"] = "The program's install folder",
            ["โฟลเดอร์ใน Program Files ที่ชื่อตรงกับโปรแกรม"] = "Folder in Program Files matching the program's name",
            ["โฟลเดอร์ใน Program Files (x86) ที่ชื่อตรงกับโปรแกรม"] = "Folder in Program Files (x86) matching the program's name",
            ["ข้อมูลของโปรแกรมใน ProgramData"] = "Program data in ProgramData",
            ["โฟลเดอร์ของโปรแกรมในเมนู Start"] = "The program's Start menu folder",
            ["การตั้งค่า/ข้อมูลผู้ใช้ของโปรแกรม (AppData\\Roaming)"] = "The program's settings and user data (AppData\\Roaming)",
            ["ข้อมูล/แคชของโปรแกรม (AppData\\Local)"] = "The program's data and cache (AppData\\Local)",
            ["ข้อมูลของโปรแกรม (AppData\\LocalLow)"] = "The program's data (AppData\\LocalLow)",
            ["โปรแกรมที่ติดตั้งแบบรายผู้ใช้"] = "Per-user program installation",
            ["โฟลเดอร์ในโปรไฟล์ผู้ใช้ที่ชื่อตรงกับโปรแกรม"] = "Folder in a user profile matching the program's name",
            ["ไฟล์ชั่วคราวของโปรแกรม"] = "The program's temporary files",
            ["โฟลเดอร์ที่ชื่อตรงกับโปรแกรม"] = "Folder matching the program's name",
            ["{0} (ชื่อใกล้เคียง — ตรวจก่อนลบ)"] = "{0} (similar name — check before removing)",
            ["โฟลเดอร์ผู้ผลิต (มีแค่ข้อมูลของโปรแกรมนี้)"] = "Publisher folder (holds only this program's data)",
            ["โฟลเดอร์ผู้ผลิตที่ว่างเปล่า"] = "Empty publisher folder",
            ["ทางลัดที่ชี้ไปยังโปรแกรมนี้"] = "Shortcut to this program",
            ["ทางลัดเสีย ชี้ไปยังไฟล์ของโปรแกรมที่ถูกลบแล้ว"] = "Broken shortcut to a file of this removed program",
            ["ทางลัดชื่อเดียวกับโปรแกรม (ปลายทางไม่มีแล้ว)"] = "Shortcut with the program's name (its target no longer exists)",
            ["สถานะเปิด/ปิดของรายการเริ่มอัตโนมัติ"] = "On/off state of a startup entry",
            ["ลิงก์เว็บที่ชื่อตรงกับโปรแกรม"] = "Web link matching the program's name",
            ["คีย์การตั้งค่าของโปรแกรม"] = "The program's settings key",
            ["คีย์ผู้ผลิต (มีแค่ของโปรแกรมนี้)"] = "Publisher key (holds only this program)",
            ["คีย์ผู้ผลิตที่ว่างเปล่า"] = "Empty publisher key",
            ["ทางลัดคำสั่ง (App Paths) ของโปรแกรม"] = "The program's command alias (App Paths)",
            ["โปรแกรมที่ตั้งให้เริ่มพร้อม Windows"] = "Set to start with Windows",
            ["ตัวแปร PATH ที่ชี้ไปยังโฟลเดอร์ของโปรแกรม"] = "PATH entry pointing to the program's folder",
            ["ประวัติชื่อโปรแกรมของ Windows (MuiCache)"] = "Windows' program name history (MuiCache)",
            ["ประวัติการเปิดโปรแกรม (Compatibility Assistant)"] = "Program launch history (Compatibility Assistant)",
            ["การตั้งค่าโหมดความเข้ากันได้"] = "Compatibility mode setting",
            ["ตัวนับไฟล์ที่ใช้ร่วมกัน (SharedDLLs)"] = "Shared file counter (SharedDLLs)",
            ["โฟลเดอร์ที่ Windows Installer จดจำไว้"] = "Folder remembered by Windows Installer",
            ["รายการถอนการติดตั้งที่ค้าง (ตัวถอนหายไปแล้ว)"] = "Stale uninstall entry (the uninstaller is gone)",
            ["บริการ (Service) ของโปรแกรม"] = "The program's service",
            ["บริการชื่อเดียวกับโปรแกรม (ไฟล์หายไปแล้ว)"] = "Service with the program's name (its file is gone)",
            ["แหล่งบันทึกเหตุการณ์ (Event Log) ของโปรแกรม"] = "The program's Event Log source",
            ["แหล่งบันทึกเหตุการณ์ชื่อเดียวกับโปรแกรม"] = "Event Log source with the program's name",
            ["กฎไฟร์วอลล์ของโปรแกรม"] = "The program's firewall rule",
            ["คลาส COM ของโปรแกรม"] = "The program's COM class",
            ["Type Library ของโปรแกรม"] = "The program's type library",
            ["การลงทะเบียน 'เปิดด้วย' ของโปรแกรม"] = "The program's 'Open with' registration",
            ["ชนิดไฟล์/โปรโตคอลที่โปรแกรมลงทะเบียนไว้"] = "File type or protocol registered by the program",
            ["การเชื่อมโยงนามสกุลไฟล์กับโปรแกรม"] = "File extension associated with the program",
            ["การลงทะเบียนโปรแกรมกับ Windows (Default apps)"] = "The program's registration with Windows (Default apps)",
            ["การลงทะเบียนเป็นโปรแกรมเริ่มต้น (Clients)"] = "Default-program registration (Clients)",
            ["งานตามกำหนดเวลาของโปรแกรม"] = "The program's scheduled task",
            ["งานตามกำหนดเวลาชื่อตรงกับโปรแกรม (ไฟล์หายไปแล้ว)"] = "Scheduled task with the program's name (its file is gone)",
            ["บันทึกการติดตั้ง: สร้างโดยตัวติดตั้งของโปรแกรมนี้"] = "Install record: created by this program's installer",
            ["บันทึกการติดตั้ง: เกิดขึ้นระหว่างติดตั้ง แต่อาจเป็นของโปรแกรมอื่น (ตรวจก่อนลบ)"] = "Install record: appeared during the install but may belong to another program (check before removing)",
            ["บันทึกการติดตั้ง: ไฟล์ในโฟลเดอร์ Windows (ตรวจก่อนลบ)"] = "Install record: a file in the Windows folder (check before removing)",
            ["{0} — มีโปรแกรมอื่นติดตั้งอยู่ภายใน ตรวจสอบก่อนลบ"] = "{0} — another program is installed inside; check before removing",
            ["{0} — มีข้อมูลจำนวนมากหรือฐานข้อมูล อาจเป็นข้อมูลของคุณ ตรวจก่อนลบ"] = "{0} — holds a lot of data or a database that may be yours; check before removing",
            ["โปรแกรมนี้ไม่มีตัวถอนการติดตั้ง"] = "This program has no uninstaller.",
            ["อ่านคำสั่งถอนการติดตั้งไม่ได้: {0}"] = "Couldn't read the uninstall command: {0}",
            ["กำลังเปิดตัวถอนการติดตั้งของโปรแกรม…"] = "Starting the program's uninstaller…",
            ["เปิดตัวถอนการติดตั้งไม่สำเร็จ: {0}"] = "Couldn't start the uninstaller: {0}",
            ["เปิดตัวถอนการติดตั้งไม่สำเร็จ"] = "Couldn't start the uninstaller.",
            ["กำลังรอให้ตัวถอนการติดตั้งทำงานเสร็จ…"] = "Waiting for the uninstaller to finish…",
            ["ผู้ใช้ยกเลิกการถอนการติดตั้ง"] = "The uninstall was cancelled.",
            ["Windows Installer แจ้งว่าโปรแกรมนี้ไม่ได้ติดตั้งอยู่แล้ว"] = "Windows Installer reports that this program is no longer installed.",
            ["ถอนการติดตั้งแล้ว ต้องรีสตาร์ทเครื่องเพื่อให้เสร็จสมบูรณ์"] = "Uninstalled — restart your PC to finish.",
            ["ดูเหมือนโปรแกรมยังไม่ถูกถอนออก (อาจถูกยกเลิก) — สแกนร่องรอยต่อได้ แต่ควรตรวจรายการให้ดี"] = "The program still seems to be installed (maybe cancelled). You can still scan for leftovers — review the list carefully.",
            ["ตัวถอนการติดตั้งของโปรแกรมทำงานเสร็จแล้ว"] = "The program's uninstaller has finished.",
            ["กำลังลบ: {0}"] = "Removing: {0}",
            ["จะถูกลบหลังรีสตาร์ท"] = "Removed after restart",
            ["ลบแล้ว"] = "Removed",
            ["ไม่สำเร็จ: {0}"] = "Failed: {0}",
            ["ตำแหน่งนี้ถูกป้องกันไว้"] = "This location is protected",
            ["ย้ายไปถังรีไซเคิลไม่ได้ (ไฟล์ใหญ่เกินถัง ถูกใช้งานอยู่ หรือ path ยาวเกิน) — ยังไม่ได้ลบ"] = "Couldn't move it to the Recycle Bin (too large, in use, or the path is too long) — not deleted",
            ["ไฟล์ถูกใช้งานหรือไม่มีสิทธิ์"] = "File in use or access denied",
            ["คีย์นี้ถูกป้องกันไว้"] = "This key is protected",
            ["สำรองคีย์ไม่ได้ (ไม่มีสิทธิ์?)"] = "Couldn't back up the key (access denied?)",
            ["ลบคีย์ไม่ได้"] = "Couldn't delete the key",
            ["ค่านี้ถูกป้องกันไว้"] = "This value is protected",
            ["สำรองค่าไม่ได้"] = "Couldn't back up the value",
            ["ลบค่าไม่ได้"] = "Couldn't delete the value",
            ["งานของ Windows ถูกป้องกันไว้"] = "Windows tasks are protected",
            ["สำรองงานตามกำหนดเวลาไม่ได้ จึงไม่ลบ"] = "Couldn't back up the scheduled task, so it wasn't deleted",
            ["ไม่รู้จักชนิดรายการ"] = "Unknown item type",
            ["เปิดคีย์ Environment ไม่ได้"] = "Couldn't open the Environment key",
            ["ไดรเวอร์ระบบถูกป้องกันไว้"] = "System drivers are protected",
            ["ระบุไฟล์ของบริการไม่ได้ จึงไม่ลบ"] = "Couldn't identify the service's file, so it wasn't deleted",
            ["บริการของ Windows ถูกป้องกันไว้"] = "Windows services are protected",
            ["สำรองบริการไม่ได้ จึงไม่ลบ"] = "Couldn't back up the service, so it wasn't deleted",
            ["{0} ไฟล์/โฟลเดอร์"] = "{0} file/folder|{0} files/folders",
            ["{0} รายการรีจิสทรี"] = "{0} registry item|{0} registry items",
            ["{0} บริการ"] = "{0} service|{0} services",
            ["{0} งานตามกำหนดเวลา"] = "{0} scheduled task|{0} scheduled tasks",
            ["ไม่มีรายการ"] = "Empty",
            ["รีจิสทรี {0}"] = "Registry {0}",
            ["บริการ {0} (มีผลหลังรีสตาร์ท)"] = "Service {0} (takes effect after a restart)",
            ["ค่า {0}"] = "Value {0}",
            ["งาน {0}"] = "Task {0}",
            ["ไฟล์/โฟลเดอร์ {0} รายการอยู่ในถังรีไซเคิล — กู้คืนได้จากถังรีไซเคิลของ Windows"] = "{0} file or folder is in the Recycle Bin — restore it from the Windows Recycle Bin.|{0} files and folders are in the Recycle Bin — restore them from the Windows Recycle Bin.",
            ["ไฟล์ {0} รายการถูกลบถาวร กู้คืนไม่ได้"] = "{0} file was deleted permanently and can't be restored.|{0} files were deleted permanently and can't be restored.",
            ["กู้คืนไม่สำเร็จ: {0}"] = "Couldn't restore: {0}",
            ["ทุกครั้งที่ LormeZo ลบคีย์รีจิสทรี บริการ งานตามกำหนดเวลา หรือแก้ PATH จะสำรองไว้ที่นี่ กดกู้คืนเพื่อใส่กลับ — ไฟล์ที่ลบอยู่ในถังรีไซเคิลของ Windows"] = "Whenever LormeZo removes a registry key, service or scheduled task, or edits PATH, a backup lands here — click Restore to put it back. Deleted files are in the Windows Recycle Bin.",
            ["เปิดถังรีไซเคิล"] = "Open Recycle Bin",
            ["เปิดโฟลเดอร์สำรอง"] = "Open Backup Folder",
            ["ลบข้อมูลสำรองทั้งหมด"] = "Delete All Backups",
            ["กู้คืนแล้ว"] = "Restored",
            ["ยังไม่มีข้อมูลสำรอง"] = "No backups yet",
            ["{0:N0} ชุด · ใช้พื้นที่ {1}"] = "{0:N0} backup · {1} used|{0:N0} backups · {1} used",
            ["ชุดนี้มีแต่ไฟล์ — กู้คืนไฟล์ได้จากถังรีไซเคิลของ Windows"] = "This backup only has files — restore them from the Windows Recycle Bin.",
            ["กู้คืน \"{0}\"?"] = "Restore \"{0}\"?",
            ["(ชุดนี้เคยกู้คืนไปแล้ว)"] = "(This backup has been restored before.)",
            ["กู้คืนสำเร็จ {0:N0} รายการ"] = "Restored {0:N0} item|Restored {0:N0} items",
            [", ไม่สำเร็จ {0:N0}"] = ", {0:N0} failed",
            ["ลบข้อมูลสำรอง \"{0}\"?\nหลังลบจะกู้คืนรายการชุดนี้ไม่ได้อีก"] = "Delete the backup \"{0}\"?\nIts items can't be restored afterwards.",
            ["ลบข้อมูลสำรองทั้งหมด {0:N0} ชุด?\nหลังลบจะกู้คืนสิ่งที่ LormeZo เคยลบไม่ได้อีก"] = "Delete the {0:N0} backup?\nAnything LormeZo removed can't be restored afterwards.|Delete all {0:N0} backups?\nAnything LormeZo removed can't be restored afterwards.",
            ["ไฟล์ชั่วคราว แคช และไฟล์ที่ระบบสร้างใหม่ได้เอง — ไม่แตะเอกสาร รหัสผ่าน คุกกี้ หรือการตั้งค่าของคุณ · หมวดที่มีป้าย PRO ล้างได้ใน LormeZo Pro"] = "Temporary files, caches and anything Windows can rebuild on its own — your documents, passwords, cookies and settings are never touched · Categories marked PRO are cleaned with LormeZo Pro.",
            ["สแกนใหม่"] = "Rescan",
            ["ล้างที่เลือก"] = "Clean Selected",
            ["ล้างหมวดนี้ได้ใน LormeZo Pro — กดเพื่อดูรายละเอียด"] = "This category is cleaned with LormeZo Pro — click for details",
            ["กำลังสแกน…"] = "Scanning…",
            ["กำลังสแกน"] = "Scanning",
            ["พบขยะ {0}"] = "{0} of junk found",
            ["เครื่องสะอาดแล้ว"] = "Your PC is clean",
            ["เลือกไว้ {0} หมวด · จะคืนพื้นที่ประมาณ {1}"] = "{0} category selected · frees about {1}|{0} categories selected · frees about {1}",
            ["เลือกหมวดที่ต้องการล้างก่อน"] = "Select the categories to clean first.",
            ["• ถังรีไซเคิลจะถูกล้างถาวร (รวมถึงไฟล์สำรองที่ LormeZo ย้ายไปไว้)"] = "• The Recycle Bin will be emptied permanently (including files LormeZo moved there as backups)",
            ["• ลบ Windows.old แล้วจะย้อนกลับไป Windows เวอร์ชันก่อนหน้าไม่ได้"] = "• Without Windows.old you can't go back to your previous version of Windows",
            ["• ไฟล์อัปเกรด Windows ที่ค้างอยู่จะถูกลบ"] = "• Leftover Windows upgrade files will be deleted",
            ["ล้าง {0} หมวด (ประมาณ {1})?"] = "Clean {0} category (about {1})?|Clean {0} categories (about {1})?",
            ["กำลังล้าง…"] = "Cleaning…",
            ["ล้างเสร็จแล้ว — ไฟล์ที่โปรแกรมกำลังใช้อยู่จะถูกข้ามไว้ (กด 'สแกนใหม่' เพื่อตรวจอีกครั้ง)"] = "Done — files in use by programs were skipped (click Rescan to check again).",
            ["ระบบ Windows"] = "Windows",
            ["เบราว์เซอร์"] = "Browsers",
            ["แอปพลิเคชัน"] = "Apps",
            ["ความเป็นส่วนตัว"] = "Privacy",
            ["นักพัฒนา"] = "Developer",
            ["{0:N0} รายการ"] = "{0:N0} item|{0:N0} items",
            ["{0:N0} ไฟล์"] = "{0:N0} file|{0:N0} files",
            ["ต้องใช้สิทธิ์ผู้ดูแล"] = "Needs admin",
            ["พร้อมล้าง"] = "Ready",
            ["สะอาดแล้ว"] = "Clean",
            ["เปิดโปรแกรมแบบผู้ดูแลระบบเพื่อล้างรายการนี้"] = "Run LormeZo as administrator to clean this.",
            ["ข้ามตำแหน่งที่ไม่ปลอดภัย: {0}"] = "Skipped an unsafe location: {0}",
            ["สแกนไม่สำเร็จ: {0}"] = "Scan failed: {0}",
            ["ล้างแล้ว {0} · ข้าม {1:N0} ไฟล์ที่กำลังถูกใช้งาน"] = "Cleaned {0} · skipped {1:N0} file in use|Cleaned {0} · skipped {1:N0} files in use",
            ["ล้างแล้ว {0}"] = "Cleaned {0}",
            ["ไฟล์ชั่วคราวของผู้ใช้ (Temp)"] = "User temporary files (Temp)",
            ["ไฟล์ที่โปรแกรมและตัวติดตั้งทิ้งไว้ใน %TEMP% (ข้ามไฟล์ที่ใหม่กว่าที่ตั้งไว้และไฟล์ที่กำลังใช้งาน)"] = "Files programs and installers left in %TEMP% (newer files and files in use are skipped)",
            ["ไฟล์ชั่วคราวของ Windows"] = "Windows temporary files",
            ["ไฟล์ดาวน์โหลดของ Windows Update"] = "Windows Update downloads",
            ["อัปเดตที่ติดตั้งเสร็จแล้ว (SoftwareDistribution\\Download) — Windows จะดาวน์โหลดใหม่เองถ้าจำเป็น"] = "Updates that are already installed (SoftwareDistribution\\Download) — Windows downloads them again if needed",
            ["รายงานข้อผิดพลาดของ Windows"] = "Windows error reports",
            ["Windows Error Reporting ที่ส่งแล้วหรือค้างอยู่"] = "Windows Error Reporting files, sent or queued",
            ["ไฟล์ Crash Dump"] = "Crash dumps",
            ["ไฟล์ .dmp ที่เกิดตอนโปรแกรมหรือ Windows แครช (ใช้วิเคราะห์ปัญหาเท่านั้น)"] = ".dmp files written when a program or Windows crashed (only used for troubleshooting)",
            ["ไฟล์ Log เก่าของ Windows"] = "Old Windows log files",
            ["ไฟล์ .log / .etl / .cab ใน C:\\Windows\\Logs ที่เก่ากว่า 7 วัน"] = ".log / .etl / .cab files in C:\\Windows\\Logs older than 7 days",
            ["แคชภาพย่อและไอคอน"] = "Thumbnail and icon cache",
            ["thumbcache / iconcache ของ Explorer — Windows สร้างใหม่ได้ (ไฟล์ที่ Explorer ใช้อยู่จะถูกข้าม)"] = "Explorer's thumbcache / iconcache — Windows rebuilds them (files Explorer is using are skipped)",
            ["แคช Shader ของการ์ดจอ"] = "Graphics shader cache",
            ["DirectX / NVIDIA / AMD / Intel shader cache — เกมอาจกระตุกช่วงแรกหลังล้างขณะสร้างใหม่"] = "DirectX / NVIDIA / AMD / Intel shader cache — games may stutter briefly while it rebuilds",
            ["ไฟล์ค้างจากการอัปเกรด Windows"] = "Leftover Windows upgrade files",
            ["$Windows.~BT / $Windows.~WS / $GetCurrent — ลบเมื่ออัปเกรดเสร็จแล้วเท่านั้น"] = "$Windows.~BT / $Windows.~WS / $GetCurrent — only remove once an upgrade has finished",
            ["รายการไฟล์ที่เปิดล่าสุด"] = "Recent files list",
            ["Recent items และ Jump List ของแถบงาน (ไม่ลบไฟล์จริง ลบแค่ประวัติ)"] = "Recent items and taskbar Jump Lists (only the history is cleared, not the files)",
            ["แคช DNS"] = "DNS cache",
            ["ล้างรายชื่อเว็บไซต์ที่เครื่องจำไว้ (ipconfig /flushdns)"] = "Clears the website addresses Windows remembers (ipconfig /flushdns)",
            ["คลิปบอร์ด"] = "Clipboard",
            ["ล้างข้อมูลที่คัดลอกค้างไว้"] = "Clears whatever is still copied",
            ["แคชของเครื่องมือนักพัฒนา"] = "Developer tool caches",
            ["npm, pip, Yarn, NuGet (HTTP cache), Go build cache — ดาวน์โหลดใหม่ได้เมื่อจำเป็น"] = "npm, pip, Yarn, NuGet (HTTP cache), Go build cache — downloaded again when needed",
            ["แคช Delivery Optimization"] = "Delivery Optimization cache",
            ["ไฟล์อัปเดตที่ Windows เก็บไว้แชร์ให้เครื่องอื่น"] = "Update files Windows keeps to share with other PCs",
            ["Windows เวอร์ชันเก่า (Windows.old)"] = "Previous Windows installation (Windows.old)",
            ["ลบแล้วจะย้อนกลับไป Windows เวอร์ชันก่อนหน้าไม่ได้ (ใช้ Disk Cleanup ของ Windows ลบให้)"] = "Once removed, you can't go back to your previous version of Windows (removed with Windows Disk Cleanup)",
            ["ถังรีไซเคิล"] = "Recycle Bin",
            ["ลบไฟล์ในถังรีไซเคิลทุกไดรฟ์อย่างถาวร (รวมถึงสิ่งที่ LormeZo ย้ายไปไว้เพื่อสำรอง)"] = "Permanently deletes everything in the Recycle Bin on every drive (including what LormeZo moved there as a backup)",
            ["ประวัติคำสั่ง Run และแถบที่อยู่ของ Explorer"] = "Run history and Explorer address bar",
            ["สิ่งที่เคยพิมพ์ในหน้าต่าง Win+R และช่องที่อยู่ของ File Explorer"] = "What you've typed into Win+R and the File Explorer address bar",
            ["แคชของ {0}"] = "{0} cache",
            ["ไฟล์แคชหน้าเว็บ โค้ด และกราฟิก (ไม่ลบประวัติ รหัสผ่าน หรือคุกกี้)"] = "Cached pages, code and graphics (history, passwords and cookies stay)",
            ["{0} เปิดอยู่ — บางไฟล์อาจลบไม่ได้ ปิดเบราว์เซอร์ก่อนจะล้างได้หมดกว่า"] = "{0} is open — some files may be skipped. Close the browser first for a more thorough clean.",
            ["แคชของ Opera"] = "Opera cache",
            ["Opera เปิดอยู่ — บางไฟล์อาจลบไม่ได้"] = "Opera is open — some files may be skipped",
            ["แคชของ Firefox"] = "Firefox cache",
            ["ไฟล์แคชหน้าเว็บและภาพย่อ (ไม่ลบประวัติ รหัสผ่าน หรือคุกกี้)"] = "Cached pages and thumbnails (history, passwords and cookies stay)",
            ["Firefox เปิดอยู่ — บางไฟล์อาจลบไม่ได้"] = "Firefox is open — some files may be skipped",
            ["แคชของแอป (Discord, VS Code, Slack, Teams, Spotify, Steam …)"] = "App caches (Discord, VS Code, Slack, Teams, Spotify, Steam …)",
            ["แคชเว็บ/กราฟิกที่แอปสร้างขึ้นใหม่ได้เอง ไม่กระทบการตั้งค่าหรือการล็อกอิน"] = "Web and graphics caches the apps rebuild on their own — settings and sign-ins are unaffected",
            ["แอปที่เปิดอยู่ ({0}) บางไฟล์อาจลบไม่ได้"] = "Open apps ({0}) — some files may be skipped",
            ["โปรแกรมเริ่มอัตโนมัติ"] = "Startup Apps",
            ["ปิดโปรแกรมที่ไม่จำเป็นต้องเปิดพร้อม Windows ให้เครื่องบูตเร็วขึ้น — ปิดแล้วเปิดกลับได้เสมอ (ใช้กลไกเดียวกับ Task Manager)"] = "Turn off programs that don't need to start with Windows for a faster startup. You can always turn them back on (same mechanism as Task Manager).",
            ["ลบรายการ"] = "Delete Entry",
            ["ลบรายการออกจากการเริ่มอัตโนมัติถาวร (สำรองไว้ กู้คืนได้)"] = "Remove the entry from startup for good (backed up, restorable)",
            ["ผู้ช่วยอัจฉริยะบอกว่ารายการนี้ปิดได้หรือไม่ และเพราะอะไร — LormeZo Pro"] = "Smart Care tells you whether this can be turned off, and why — LormeZo Pro",
            ["คำแนะนำอัจฉริยะ"] = "Smart advice",
            ["คำสั่ง"] = "Command",
            ["ที่มา"] = "Source",
            ["กำลังอ่านรายการเริ่มอัตโนมัติ…"] = "Reading startup items…",
            ["อ่านรายการไม่สำเร็จ: {0}"] = "Couldn't read the list: {0}",
            ["เปิดอยู่ {0:N0} จาก {1:N0} รายการ"] = "{0:N0} of {1:N0} on",
            ["ผู้ช่วยอัจฉริยะ: ปิดได้อีก {0:N0} รายการ"] = "Smart Care: {0:N0} more can be turned off",
            ["{0:N0} รายการชี้ไปยังไฟล์ที่ไม่มีแล้ว (ลบได้อย่างปลอดภัย)"] = "{0:N0} points to a missing file (safe to delete)|{0:N0} point to missing files (safe to delete)",
            ["รายการของ 'ทุกผู้ใช้' ต้องใช้สิทธิ์ผู้ดูแลระบบ"] = "'All users' items need administrator rights",
            ["เปลี่ยนสถานะไม่สำเร็จ: {0}"] = "Couldn't change it: {0}",
            ["(รายการนี้อาจต้องใช้สิทธิ์ผู้ดูแลระบบ)"] = "(This item may need administrator rights.)",
            ["เลือกรายการที่ต้องการลบก่อน"] = "Select the items to delete first.",
            ["ลบรายการต่อไปนี้ออกจากการเริ่มอัตโนมัติ?\n\n• {0}\n\n(ตัวโปรแกรมจะไม่ถูกลบ และกู้คืนได้จากหน้า 'กู้คืน')"] = "Remove these from startup?\n\n• {0}\n\n(The programs themselves stay, and you can undo this from Restore.)",
            ["ลบไม่สำเร็จบางรายการ:\n{0}"] = "Some items couldn't be removed:\n{0}",
            ["ไฟล์หายไปแล้ว"] = "File missing",
            ["เปิดอยู่"] = "On",
            ["ปิดอยู่"] = "Off",
            ["รีจิสทรี (Run)"] = "Registry (Run)",
            ["รีจิสทรี (Run 32-bit)"] = "Registry (Run, 32-bit)",
            ["รีจิสทรี (RunOnce)"] = "Registry (RunOnce)",
            ["โฟลเดอร์ Startup"] = "Startup folder",
            ["งานตามกำหนดเวลา (เมื่อเข้าระบบ/เปิดเครื่อง)"] = "Scheduled task (at sign-in / startup)",
            ["รายการนี้เปิด/ปิดไม่ได้ (RunOnce)"] = "This item can't be turned on or off (RunOnce)",
            ["ลบรายการเริ่มอัตโนมัติ"] = "Remove startup items",
            ["แอป Windows (Microsoft Store)"] = "Windows Apps (Microsoft Store)",
            ["ลบแอปที่ติดมากับ Windows หรือแอปจาก Store ที่ไม่ได้ใช้ — 'แนะนำให้ลบ' คือแอปที่คนส่วนใหญ่ไม่ได้ใช้ และไม่กระทบการทำงานของระบบ"] = "Remove apps that came with Windows or Store apps you don't use. 'Suggested' marks apps most people never use — removing them doesn't affect Windows.",
            ["ค้นหาแอป…"] = "Search apps…",
            ["ลบสำเนาที่ Windows เก็บไว้ติดตั้งให้บัญชีผู้ใช้ใหม่ด้วย (ต้องใช้สิทธิ์ผู้ดูแลระบบ)"] = "Also remove the copy Windows keeps to install for new user accounts (needs administrator rights)",
            ["ไม่ให้ติดตั้งกลับสำหรับผู้ใช้ใหม่"] = "Also for new users",
            ["เลือกที่แนะนำ"] = "Select Suggested",
            ["ลบแอปที่เลือก"] = "Remove Selected",
            ["แอป"] = "App",
            ["คำแนะนำ"] = "Suggestion",
            ["แนะนำให้ลบ ·"] = "Suggested ·",
            ["ผู้พัฒนา"] = "Publisher",
            ["กำลังอ่านรายการแอป…"] = "Reading apps…",
            ["อ่านรายการแอปไม่สำเร็จ: {0}"] = "Couldn't read the app list: {0}",
            ["{0:N0} แอป · แนะนำให้ลบ {1:N0} แอป"] = "{0:N0} app · {1:N0} suggested for removal|{0:N0} apps · {1:N0} suggested for removal",
            ["เลือกไว้ {0:N0}"] = "{0:N0} selected",
            ["ลบแอปที่เลือก ({0})"] = "Remove Selected ({0})",
            ["ติ๊กเลือกแอปที่ต้องการลบก่อน"] = "Tick the apps to remove first.",
            ["ลบ {0} แอปต่อไปนี้?\n\n• {1}\n\nติดตั้งกลับได้จาก Microsoft Store"] = "Remove this app?\n\n• {1}\n\nYou can reinstall it from the Microsoft Store.|Remove these {0} apps?\n\n• {1}\n\nYou can reinstall them from the Microsoft Store.",
            ["ลบสำเร็จ {0} จาก {1} แอป"] = "Removed {0} of {1} apps.",
            ["ข่าว MSN"] = "MSN News",
            ["สภาพอากาศ MSN"] = "MSN Weather",
            ["การเงิน MSN"] = "MSN Money",
            ["กีฬา MSN"] = "MSN Sports",
            ["ท่องเที่ยว MSN"] = "MSN Travel",
            ["อาหาร MSN"] = "MSN Food & Drink",
            ["สุขภาพ MSN"] = "MSN Health & Fitness",
            ["แอปขอความช่วยเหลือ"] = "Get Help app",
            ["แอปคำแนะนำ (Tips)"] = "Tips app",
            ["เกมไพ่ที่มีโฆษณา"] = "Card games with ads",
            ["แอปรายชื่อผู้ติดต่อเก่า"] = "Old People (contacts) app",
            ["ส่งความคิดเห็นถึง Microsoft"] = "Sends feedback to Microsoft",
            ["แผนที่ (เลิกพัฒนาแล้ว)"] = "Maps (discontinued)",
            ["ตัวโฆษณา Microsoft 365"] = "Microsoft 365 promotion",
            ["Skype (ปิดบริการแล้ว)"] = "Skype (service retired)",
            ["ภาพยนตร์และทีวี"] = "Movies & TV",
            ["Cortana (เลิกใช้แล้ว)"] = "Cortana (retired)",
            ["Teams (Personal) รุ่นเก่า"] = "Old Teams (personal)",
            ["Mail และ Calendar (เลิกใช้แล้ว)"] = "Mail and Calendar (retired)",
            ["Dev Home (เลิกพัฒนาแล้ว)"] = "Dev Home (discontinued)",
            ["เกม King (Candy Crush ฯลฯ) ที่ติดมากับเครื่อง"] = "Preinstalled King games (Candy Crush etc.)",
            ["Disney+ ที่ติดมากับเครื่อง"] = "Preinstalled Disney+",
            ["Prime Video ที่ติดมากับเครื่อง"] = "Preinstalled Prime Video",
            ["TikTok ที่ติดมากับเครื่อง"] = "Preinstalled TikTok",
            ["Facebook ที่ติดมากับเครื่อง"] = "Preinstalled Facebook",
            ["McAfee ทดลองใช้"] = "McAfee trial",
            ["Spotify ที่ติดมากับเครื่อง"] = "Preinstalled Spotify",
            ["Netflix ที่ติดมากับเครื่อง"] = "Preinstalled Netflix",
            ["บันทึกทุกไฟล์ คีย์รีจิสทรี บริการ และงานตามกำหนดเวลาที่ตัวติดตั้งสร้างขึ้น — เมื่อถอนโปรแกรมนั้นภายหลัง LormeZo จะลบได้ครบทุกชิ้น"] = "Records every file, registry key, service and scheduled task an installer creates — so when you uninstall that program later, LormeZo removes every last piece.",
            ["1. ถ่ายภาพระบบ"] = "1. Take a snapshot",
            ["จดจำไฟล์และรีจิสทรีทั้งหมดก่อนติดตั้ง (ประมาณ 15–60 วินาที)"] = "Remembers all files and registry entries before you install (about 15–60 seconds)",
            ["2. ติดตั้งโปรแกรม"] = "2. Install the program",
            ["ติดตั้งตามปกติ จะปิด LormeZo หรือรีสตาร์ทเครื่องระหว่างนั้นก็ได้"] = "Install as usual — it's fine to close LormeZo or restart in between",
            ["3. วิเคราะห์และบันทึก"] = "3. Analyze and save",
            ["เทียบก่อน–หลัง แล้วเก็บรายการสิ่งที่ตัวติดตั้งสร้างไว้"] = "Compares before and after, then keeps a list of what the installer created",
            ["เริ่มติดตาม — ถ่ายภาพระบบก่อนติดตั้ง"] = "Start Monitoring — Take a Snapshot",
            ["ถ่ายภาพระบบเรียบร้อย — ติดตั้งโปรแกรมได้เลย"] = "Snapshot taken — go ahead and install",
            ["เปิดตัวติดตั้งของโปรแกรมที่ต้องการแล้วติดตั้งให้เสร็จ (ควรเปิดโปรแกรมนั้นสักครั้ง เพื่อให้บันทึกไฟล์การตั้งค่าที่สร้างตอนรันครั้งแรกด้วย) จากนั้นกด 'ติดตั้งเสร็จแล้ว'"] = "Run the program's installer and let it finish. (Open the program once too, so the settings it creates on first run are recorded.) Then click 'Installed — Analyze'.",
            ["เปิดไฟล์ติดตั้ง…"] = "Open Installer…",
            ["ติดตั้งเสร็จแล้ว — วิเคราะห์"] = "Installed — Analyze",
            ["ยกเลิกการติดตาม"] = "Cancel Monitoring",
            ["เอาเครื่องหมายออกจากรายการที่ไม่เกี่ยวกับโปรแกรมนี้ (เช่น ไฟล์ที่โปรแกรมอื่นสร้างระหว่างนั้น) แล้วตั้งชื่อและบันทึก"] = "Untick anything unrelated to this program (such as files other programs created meanwhile), then name the record and save it.",
            ["ชื่อบันทึก"] = "Record name",
            ["ทิ้ง"] = "Discard",
            ["บันทึก"] = "Save",
            ["เช่น ชื่อโปรแกรมที่เพิ่งติดตั้ง"] = "e.g. the name of the program you just installed",
            ["บันทึกการติดตั้งที่มีอยู่"] = "Saved install records",
            ["ยังไม่มีบันทึก — บันทึกจะถูกใช้อัตโนมัติเมื่อถอนโปรแกรมนั้นในหน้า 'ถอนการติดตั้ง'"] = "No records yet — a record is used automatically when you uninstall that program from Uninstall.",
            ["ลบบันทึก"] = "Delete Record",
            ["ถ่ายภาพไว้เมื่อ {0}"] = "Snapshot taken {0}",
            ["LormeZo ไม่ได้ทำงานแบบผู้ดูแลระบบ จึงมองไม่เห็นบางส่วนของระบบ (เช่น บริการ และไฟล์ใน Program Files บางโฟลเดอร์)\n\nติดตามต่อหรือไม่?"] = "LormeZo isn't running as administrator, so it can't see parts of the system (such as services and some Program Files folders).\n\nMonitor anyway?",
            ["กำลังถ่ายภาพระบบ…"] = "Taking a snapshot…",
            ["ถ่ายภาพระบบไม่สำเร็จ: {0}"] = "Couldn't take the snapshot: {0}",
            ["เลือกไฟล์ติดตั้ง"] = "Choose an installer",
            ["ตัวติดตั้ง (*.exe;*.msi)|*.exe;*.msi|ทุกไฟล์ (*.*)|*.*"] = "Installers (*.exe;*.msi)|*.exe;*.msi|All files (*.*)|*.*",
            ["เปิดไฟล์ติดตั้งไม่ได้: {0}"] = "Couldn't open the installer: {0}",
            ["กำลังเปรียบเทียบก่อน–หลังการติดตั้ง…"] = "Comparing before and after the install…",
            ["ไม่พบภาพระบบก่อนติดตั้ง กรุณาเริ่มติดตามใหม่"] = "The before-install snapshot is missing. Please start monitoring again.",
            ["พบสิ่งที่ถูกสร้างขึ้นใหม่ {0:N0} รายการ"] = "{0:N0} new item found|{0:N0} new items found",
            ["(และค่าที่ถูกแก้ไข {0:N0} ค่า — ไม่ถูกบันทึก)"] = "(plus {0:N0} changed value, not recorded)|(plus {0:N0} changed values, not recorded)",
            ["วิเคราะห์ไม่สำเร็จ: {0}"] = "Analysis failed: {0}",
            ["ยกเลิกการติดตามและทิ้งภาพระบบที่ถ่ายไว้?"] = "Stop monitoring and discard the snapshot?",
            ["ตั้งชื่อบันทึกก่อน (เช่น ชื่อโปรแกรมที่เพิ่งติดตั้ง)"] = "Name the record first (e.g. the program you just installed).",
            ["ไม่มีรายการที่เลือกไว้ บันทึกต่อหรือไม่?"] = "Nothing is selected. Save anyway?",
            ["บันทึกแล้ว — เมื่อถอน \"{0}\" ในหน้า 'ถอนการติดตั้ง' จะใช้บันทึกนี้ลบให้ครบทุกชิ้นอัตโนมัติ"] = "Saved. When you uninstall \"{0}\" from Uninstall, this record is used automatically to remove every piece.",
            ["บันทึกแล้ว — ไม่พบรายการถอนการติดตั้งใหม่ บันทึกจะถูกจับคู่ด้วยชื่อโปรแกรม"] = "Saved. No new uninstall entry was found, so the record will be matched by program name.",
            ["ทิ้งผลการวิเคราะห์นี้?"] = "Discard this analysis?",
            ["ลบบันทึก \"{0}\"?\n(ไม่กระทบโปรแกรมที่ติดตั้งอยู่)"] = "Delete the record \"{0}\"?\n(The installed program isn't affected.)",
            ["ไฟล์ snapshot ไม่ถูกต้อง"] = "Invalid snapshot file",
            ["กำลังอ่านไฟล์: {0}"] = "Reading files: {0}",
            ["กำลังอ่านรีจิสทรี: {0}"] = "Reading registry: {0}",
            ["กำลังเทียบบริการและงานตามกำหนดเวลา…"] = "Comparing services and scheduled tasks…",
            ["{0} ไฟล์/โฟลเดอร์ · {1} รีจิสทรี · {2} บริการ/งาน"] = "{0} files/folders · {1} registry · {2} services/tasks",
            ["ตรวจสุขภาพ & เครื่องมือ"] = "Health & Tools",
            ["กวาดสิ่งตกค้างของโปรแกรมที่ถูกลบไปแล้ว หาไฟล์ที่กินพื้นที่ และลดขนาดโฟลเดอร์ระบบ"] = "Sweep up leftovers of programs that are gone, find space hogs and shrink system folders.",
            ["สิ่งตกค้างทั้งระบบ"] = "System Leftovers",
            ["ไฟล์ขนาดใหญ่"] = "Large Files",
            ["ลดขนาด WinSxS"] = "Shrink WinSxS",
            ["เริ่มตรวจ"] = "Start Scan",
            ["ลบที่เลือก"] = "Remove Selected",
            ["ลบที่เลือก ({0})"] = "Remove Selected ({0})",
            ["ตรวจหาร่องรอยของโปรแกรมที่ไม่มีแล้ว"] = "Find traces of programs that are gone",
            ["ทางลัดที่เสีย รายการถอนการติดตั้งที่ค้าง รีจิสทรีที่ชี้ไปยังไฟล์ที่ไม่มีแล้ว รายการเริ่มอัตโนมัติที่เสีย กฎไฟร์วอลล์ และโฟลเดอร์ว่าง"] = "Broken shortcuts, stale uninstall entries, registry entries pointing to missing files, broken startup items, firewall rules and empty folders",
            ["ค้นหาใน"] = "Search in",
            ["ค้นหา"] = "Search",
            ["หยุด"] = "Stop",
            ["ขนาดขั้นต่ำ (MB)"] = "Min. size (MB)",
            ["เลือกโฟลเดอร์…"] = "Choose Folder…",
            ["แสดงไฟล์ใหญ่ที่สุด 200 ไฟล์ — ลบแล้วไฟล์จะไปอยู่ในถังรีไซเคิล"] = "Shows the 200 largest files — deleted files go to the Recycle Bin.",
            ["ลบไปถังรีไซเคิล"] = "Move to Recycle Bin",
            ["แก้ไขล่าสุด"] = "Modified",
            ["วิเคราะห์"] = "Analyze",
            ["ล้าง Component Store"] = "Clean Up Component Store",
            ["ลดขนาดโฟลเดอร์ WinSxS"] = "Shrink the WinSxS folder",
            ["ให้ Windows ลบอัปเดตเวอร์ชันเก่าที่ถูกแทนที่แล้วอย่างปลอดภัย (DISM /StartComponentCleanup) — อาจใช้เวลา 5–30 นาที ต้องใช้สิทธิ์ผู้ดูแลระบบ"] = "Lets Windows safely remove superseded versions of updates (DISM /StartComponentCleanup). Can take 5–30 minutes and needs administrator rights.",
            ["ผลลัพธ์จาก DISM จะแสดงที่นี่"] = "DISM output appears here",
            ["ไม่พบสิ่งตกค้าง — ระบบสะอาดดี"] = "No leftovers found — your system is clean",
            ["พบสิ่งตกค้าง {0:N0} รายการ"] = "{0:N0} leftover found|{0:N0} leftovers found",
            ["ตรวจไม่สำเร็จ: {0}"] = "Scan failed: {0}",
            ["ไม่มีรายการที่ต้องแก้ไข"] = "Nothing needs fixing",
            ["เลือก {0:N0} รายการ — ทุกการลบรีจิสทรีถูกสำรองไว้ กู้คืนได้จากหน้า 'กู้คืน'"] = "{0:N0} selected — every registry removal is backed up and can be undone from Restore",
            ["ลบ {0:N0} รายการที่เลือก?\n(สำรองไว้ก่อนลบ กู้คืนได้)"] = "Remove the selected item?\n(It's backed up first and can be restored.)|Remove the {0:N0} selected items?\n(They're backed up first and can be restored.)",
            ["ตรวจสุขภาพระบบ: ลบสิ่งตกค้าง"] = "PC Health: remove leftovers",
            ["แก้ไขแล้ว {0:N0} รายการ"] = "Fixed {0:N0} item|Fixed {0:N0} items",
            ["ไม่สำเร็จ {0:N0}"] = "{0:N0} failed",
            ["เลือกโฟลเดอร์หรือไดรฟ์ที่จะค้นหา"] = "Choose a folder or drive to search",
            ["เลือกโฟลเดอร์ที่มีอยู่จริงก่อน"] = "Choose a folder that exists first.",
            ["ไม่พบไฟล์ที่ใหญ่กว่าที่กำหนด"] = "No files larger than that were found.",
            ["ไฟล์ใหญ่ที่สุด {0} ไฟล์ รวม {1} — ดับเบิลคลิกเพื่อเปิดตำแหน่ง"] = "The largest file · {1} — double-click to show it in its folder|The {0} largest files · {1} in total — double-click to show one in its folder",
            ["หยุดการค้นหาแล้ว"] = "Search stopped",
            ["ค้นหาไม่สำเร็จ: {0}"] = "Search failed: {0}",
            ["เลือกไฟล์ที่ต้องการลบก่อน"] = "Select the files to delete first.",
            ["ไฟล์ต่อไปนี้เป็นไฟล์ระบบ ลบไม่ได้:\n• {0}"] = "These are system files and can't be deleted:\n• {0}",
            ["ย้าย {0} ไฟล์ ({1}) ไปถังรีไซเคิล?\n\n• {2}"] = "Move {0} file ({1}) to the Recycle Bin?\n\n• {2}|Move {0} files ({1}) to the Recycle Bin?\n\n• {2}",
            ["ลบไม่ได้ {0} ไฟล์ (อาจกำลังถูกใช้งาน)"] = "Couldn't delete {0} file (it may be in use).|Couldn't delete {0} files (they may be in use).",
            ["✓ เสร็จสิ้น"] = "✓ Done",
            ["จบด้วยรหัส {0}"] = "Finished with exit code {0}",
            ["กำลังวิเคราะห์ Component Store…"] = "Analyzing the component store…",
            ["เริ่มล้าง Component Store? อาจใช้เวลา 5–30 นาที ระหว่างนั้นใช้เครื่องได้ตามปกติ"] = "Clean up the component store now? It can take 5–30 minutes; you can keep using your PC meanwhile.",
            ["กำลังล้าง Component Store…"] = "Cleaning up the component store…",
            ["ตรวจรายการในหน้าถอนการติดตั้ง…"] = "Checking uninstall entries…",
            ["'{0}' — ตัวถอนการติดตั้งและไฟล์โปรแกรมไม่มีแล้ว"] = "'{0}' — its uninstaller and program files are gone",
            ["ตรวจทางลัดในเมนู Start และเดสก์ท็อป…"] = "Checking Start menu and desktop shortcuts…",
            ["ชี้ไปยัง {0} ซึ่งไม่มีแล้ว"] = "Points to {0}, which no longer exists",
            ["ตรวจรีจิสทรี…"] = "Checking the registry…",
            ["App Paths ชี้ไปยัง {0}"] = "App Paths entry pointing to {0}",
            ["{0} — ประวัติของไฟล์ที่ถูกลบไปแล้ว"] = "{0} — history of a deleted file",
            ["{0} อ้างถึงไฟล์ที่ไม่มีแล้ว"] = "{0} refers to a file that no longer exists",
            ["ตรวจรายการเริ่มอัตโนมัติ…"] = "Checking startup items…",
            ["'{0}' ชี้ไปยัง {1} ซึ่งไม่มีแล้ว"] = "'{0}' points to {1}, which no longer exists",
            ["ตรวจกฎไฟร์วอลล์…"] = "Checking firewall rules…",
            ["กฎสำหรับ {0}"] = "Rule for {0}",
            ["ค้นหาโฟลเดอร์ว่าง…"] = "Looking for empty folders…",
            ["โฟลเดอร์ว่าง (ไม่มีไฟล์อยู่ข้างใน)"] = "Empty folder (no files inside)",
            ["รายการถอนการติดตั้งที่เสีย"] = "Broken uninstall entries",
            ["ทางลัดที่เสีย"] = "Broken shortcuts",
            ["รีจิสทรีที่ชี้ไปยังไฟล์ที่ไม่มีแล้ว"] = "Registry entries pointing to missing files",
            ["รายการเริ่มอัตโนมัติที่เสีย"] = "Broken startup items",
            ["กฎไฟร์วอลล์ของโปรแกรมที่ไม่มีแล้ว"] = "Firewall rules for removed programs",
            ["โฟลเดอร์ว่างที่โปรแกรมทิ้งไว้"] = "Empty folders left behind by programs",
            ["ประวัติการเปิดโปรแกรมที่ไม่มีแล้ว (MuiCache / Compatibility Assistant)"] = "Launch history of removed programs (MuiCache / Compatibility Assistant)",
            ["ตรวจแล้ว {0:N0} ไฟล์… ({1})"] = "{0:N0} files checked… ({1})",
            ["ตรวจทั้งหมด {0:N0} ไฟล์"] = "{0:N0} file checked|{0:N0} files checked",
            ["ต้องเปิดโปรแกรมแบบผู้ดูแลระบบจึงจะสร้างจุดคืนค่าได้"] = "Creating a restore point requires running as administrator",
            ["สร้างจุดคืนค่าระบบแล้ว"] = "Restore point created",
            ["Windows ไม่สร้างจุดคืนค่าใหม่ เพราะเพิ่งสร้างไปภายใน 24 ชั่วโมง (ใช้จุดเดิมได้)"] = "Windows skipped a new restore point because one was made in the last 24 hours (that one still works)",
            ["สร้างจุดคืนค่าไม่ได้ — อาจปิด System Protection ไว้ ({0})"] = "Couldn't create a restore point — System Protection may be off ({0})",
            ["บันทึกอัตโนมัติทุกครั้งที่เปลี่ยน"] = "Changes are saved automatically",
            ["ลักษณะที่ปรากฏ"] = "Appearance",
            ["ตามระบบ = เปลี่ยนสว่าง/มืดตาม Windows อัตโนมัติ"] = "System follows Windows' light or dark mode automatically",
            ["ตามระบบ"] = "System",
            ["สว่าง"] = "Light",
            ["มืด"] = "Dark",
            ["ภาษา / Language"] = "Language / ภาษา",
            ["อัตโนมัติ = ใช้ภาษาเดียวกับ Windows · เปลี่ยนแล้วต้องเปิด LormeZo ใหม่"] = "Automatic uses the same language as Windows · A change applies after LormeZo restarts",
            ["อัตโนมัติ"] = "Automatic",
            ["ไทย"] = "ไทย",
            ["เปิด LormeZo ใหม่ตอนนี้เพื่อเปลี่ยนภาษา?"] = "Restart LormeZo now to switch the language?",
            ["การถอนการติดตั้ง"] = "Uninstalling",
            ["สร้างจุดคืนค่าระบบก่อนถอนการติดตั้ง"] = "Create a restore point before uninstalling",
            ["Windows สร้างได้วันละครั้ง และต้องเปิด System Protection ของไดรฟ์ C: ไว้"] = "Windows allows one a day, and System Protection must be on for drive C:",
            ["ปลอดภัยกว่า (กู้คืนได้) — ปิดไว้เพื่อลบถาวรทันทีแบบไม่เหลือร่องรอย"] = "Safer (recoverable) — turn off to delete permanently right away, leaving no trace",
            ["ค้นหาร่องรอยในทุกบัญชีผู้ใช้ของเครื่อง"] = "Look for leftovers in every user account on this PC",
            ["รวม AppData และเมนู Start ของผู้ใช้คนอื่นในเครื่องนี้ด้วย"] = "Includes other users' AppData and Start menu on this PC",
            ["สแกนละเอียด (COM, ชนิดไฟล์, Type Library)"] = "Deep scan (COM, file types, type libraries)",
            ["หาร่องรอยในรีจิสทรีได้มากขึ้น แต่ใช้เวลาสแกนนานขึ้นเล็กน้อย"] = "Finds more registry leftovers, but scans take a little longer",
            ["แสดงส่วนประกอบระบบและอัปเดตในรายการโปรแกรม"] = "Show system components and updates in the program list",
            ["สำหรับผู้ใช้ขั้นสูง — รายการเหล่านี้ปกติ Windows ซ่อนไว้"] = "For advanced users — Windows normally hides these",
            ["ไม่ลบไฟล์ชั่วคราวที่ใหม่กว่า"] = "Keep temporary files newer than",
            ["ชั่วโมง (ป้องกันลบไฟล์ของตัวติดตั้งที่กำลังทำงาน)"] = "hours (protects files a running installer still needs)",
            ["ล้างขยะอัตโนมัติทุกวันอาทิตย์ เวลา 12:00"] = "Clean junk automatically every Sunday at 12:00",
            ["ทำงานเบื้องหลังผ่าน Task Scheduler ล้างเฉพาะหมวดที่เลือกด้านล่าง"] = "Runs in the background via Task Scheduler and cleans only the categories selected below",
            ["หมวดที่ล้างอัตโนมัติ"] = "Categories to clean automatically",
            ["ข้อมูลของ LormeZo"] = "LormeZo data",
            ["ข้อมูลสำรอง บันทึกการติดตั้ง และ log เก็บที่"] = "Backups, install records and logs are stored in",
            ["เปิดโฟลเดอร์ข้อมูล"] = "Open Data Folder",
            ["เปิด log การทำงาน"] = "Open Activity Log",
            ["ถอนการติดตั้งแบบหมดจด ล้างขยะ และดูแลเครื่อง"] = "Clean uninstalls, junk cleanup and PC care",
            ["ต้องเปิด LormeZo แบบผู้ดูแลระบบเพื่อเปิด/ปิดการล้างอัตโนมัติ"] = "Run LormeZo as administrator to turn automatic cleanup on or off",
            ["ตั้งค่าการล้างอัตโนมัติไม่สำเร็จ: {0}"] = "Couldn't set up automatic cleanup: {0}",
        };
    }
}
