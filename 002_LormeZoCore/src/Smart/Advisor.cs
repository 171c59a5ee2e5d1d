/*
 * Gives a keep-or-remove verdict for startup entries and flags installed programs by display name.
 * ForStartup lowercases and joins an entry's name, target path, command and publisher. It then
 * walks the ordered StartupRules table and returns the first rule with any key found as a
 * substring in that text. BundlewareNote runs the same kind of substring test on a program's
 * display name against the Bundleware list. The only state is the two static read-only tables, so
 * calls can come in any order. SmartScanner uses both while scoring a scan: it counts CanDisable
 * startup advice and non-null bundleware notes.
 */
using System;
using System.Linq;
using LormeZo.Core.Localization;
using LormeZo.Core.Programs;
using LormeZo.Core.Startup;

namespace LormeZo.Core.Smart
{
    /// <summary>
    /// บอกว่ารายการเริ่มอัตโนมัติและโปรแกรมที่ติดตั้งคืออะไร ควรเก็บไว้หรือเอาออก
    /// </summary>
    public static class Advisor
    {
        // ชื่อไฟล์/ผู้พิมพ์ — เรียงจาก "ห้ามยุ่ง" ไป "เอาออกได้"
        static readonly (string[] match, AdviceKind kind, string text)[] StartupRules =
        {
            (new[] {"securityhealth", "windows security", "windowsdefender", "msmpeng"},
                AdviceKind.Keep, L.N("ระบบความปลอดภัยของ Windows — ไม่ควรปิด")),
            (new[] {"avast", "avg", "kaspersky", "avp.exe", "eset", "egui", "bitdefender", "norton",
                    "mcafee security", "malwarebytes", "trend micro", "sophos"},
                AdviceKind.Keep, L.N("โปรแกรมป้องกันไวรัส — ควรเปิดไว้เพื่อป้องกันแบบเรียลไทม์")),
            (new[] {"realtek", "rtkaud", "nahimic", "dolby", "waves maxx", "sound research"},
                AdviceKind.Keep, L.N("ตัวจัดการเสียงของเครื่อง — ปิดแล้วอาจเสียงผิดปกติ")),
            (new[] {"synaptics", "etdctrl", "elan smart-pad", "precision touchpad"},
                AdviceKind.Keep, L.N("ไดรเวอร์ทัชแพด — ปิดแล้วท่าทางทัชแพดอาจใช้ไม่ได้")),
            (new[] {"igfx", "nvidia", "nvcontainer", "radeon", "amd software"},
                AdviceKind.Keep, L.N("ตัวช่วยของการ์ดจอ — แนะนำให้เปิดไว้")),
            (new[] {"vanguard", "vgtray"},
                AdviceKind.Keep, L.N("ระบบกันโกงของเกม (Riot Vanguard) — ปิดแล้วจะเล่นเกมนั้นไม่ได้")),
            (new[] {"onedrive", "dropbox", "google drive", "googledrivefs", "icloud", "box drive", "megasync"},
                AdviceKind.Optional, L.N("ซิงก์ไฟล์ขึ้นคลาวด์ — ถ้าใช้ซิงก์อัตโนมัติให้เปิดไว้")),
            (new[] {"logitech", "lghub", "razer", "synapse", "icue", "corsair", "steelseries"},
                AdviceKind.Optional, L.N("ซอฟต์แวร์เมาส์/คีย์บอร์ด — ปิดได้ถ้าไม่ได้ใช้ปุ่มลัดหรือไฟ RGB")),
            (new[] {"anydesk", "teamviewer", "rustdesk"},
                AdviceKind.Optional, L.N("รีโมตเข้าเครื่อง — ถ้าไม่ได้ให้ใครเข้าเครื่องเป็นประจำ ปิดไว้ปลอดภัยกว่า")),
            (new[] {"lenovo vantage", "supportassist", "hp support", "myasus", "armoury crate", "dragon center", "msi center"},
                AdviceKind.Optional, L.N("ซอฟต์แวร์ของผู้ผลิตเครื่อง — ปิดได้ เปิดเองเมื่อต้องการอัปเดตไดรเวอร์")),
            (new[] {"docker desktop", "ollama", "postman"},
                AdviceKind.Optional, L.N("เครื่องมือนักพัฒนา — ปิดได้ถ้าไม่ได้ใช้ทุกวัน")),
            (new[] {"whatsapp", "messenger"},
                AdviceKind.Optional, L.N("แอปแชต — ปิดได้ถ้าไม่ต้องรับข้อความทันทีที่เปิดเครื่อง")),

            // ── เอาออกได้ ──
            (new[] {"\\line.exe", "\\line\\bin\\", "line corporation", "ly corporation"},
                AdviceKind.CanDisable, L.N("LINE เปิดเองได้เมื่อต้องใช้ — ปิดแล้วบูตเร็วขึ้น")),
            (new[] {"spotify"},
                AdviceKind.CanDisable, L.N("Spotify ไม่จำเป็นต้องเปิดพร้อม Windows")),
            (new[] {"discord"},
                AdviceKind.CanDisable, L.N("Discord เปิดเองได้เมื่อต้องใช้")),
            (new[] {"steam"},
                AdviceKind.CanDisable, L.N("Steam เปิดเองได้ตอนจะเล่นเกม")),
            (new[] {"epicgameslauncher", "epic games"},
                AdviceKind.CanDisable, L.N("Epic Games Launcher เปิดเองได้ตอนจะเล่นเกม")),
            (new[] {"eadesktop", "ea app", "origin.exe"},
                AdviceKind.CanDisable, L.N("EA app เปิดเองได้ตอนจะเล่นเกม")),
            (new[] {"ubisoft connect", "upc.exe", "battle.net", "riotclient", "riot client", "garena", "gameloop"},
                AdviceKind.CanDisable, L.N("ตัวเปิดเกม — เปิดเองได้ตอนจะเล่น")),
            (new[] {"telegram", "zalo", "wechat", "kakaotalk", "viber", "skype"},
                AdviceKind.CanDisable, L.N("แอปแชต — เปิดเองได้เมื่อต้องใช้")),
            (new[] {"teams", "zoom", "webex"},
                AdviceKind.Optional, L.N("แอปประชุม — ถ้าไม่ต้องรอรับสายงานทันที เปิดเองก่อนเข้าประชุมได้")),
            (new[] {"jusched", "java update"},
                AdviceKind.CanDisable, L.N("ตัวตรวจอัปเดต Java — ปิดได้")),
            (new[] {"adobegcinvoker", "adobe updater", "adobeaamupdater", "acrotray", "adobecollabsync", "ccxprocess", "creative cloud"},
                AdviceKind.CanDisable, L.N("ส่วนเสริม/ตัวอัปเดตของ Adobe — ปิดได้ โปรแกรมหลักยังใช้ได้ตามปกติ")),
            (new[] {"itunes", "ituneshelper", "quicktime"},
                AdviceKind.CanDisable, L.N("ตัวช่วยของ iTunes — ปิดได้ (เปิด iTunes เองเมื่อเสียบ iPhone)")),
            (new[] {"utorrent", "bittorrent", "qbittorrent"},
                AdviceKind.CanDisable, L.N("โปรแกรมโหลดบิต — ปิดได้ ช่วยลดการใช้เน็ตตอนเปิดเครื่อง")),
            (new[] {"opera browser assistant", "browser_assistant"},
                AdviceKind.CanDisable, L.N("ตัวช่วยของเบราว์เซอร์ Opera — ปิดได้")),
            (new[] {"ccleaner", "advancedsystemcare", "driver booster", "wise care"},
                AdviceKind.CanDisable, L.N("ตัวเฝ้าระบบของโปรแกรมทำความสะอาด — ปิดได้ เปิดใช้เองเมื่อต้องการ")),
            (new[] {"wallpaper engine", "wallpaper32", "lively"},
                AdviceKind.CanDisable, L.N("วอลเปเปอร์เคลื่อนไหว — ปิดได้ถ้าอยากให้เครื่องลื่นขึ้น")),
            (new[] {"grammarly", "evernote", "onenote", "send to onenote", "notion"},
                AdviceKind.CanDisable, L.N("แอปเพิ่มประสิทธิภาพ — เปิดเองได้เมื่อต้องใช้")),
            (new[] {"cortana"},
                AdviceKind.CanDisable, L.N("Cortana — ปิดได้")),
        };

        /// <summary>
        /// Returns advice for one startup entry. The checks run in a fixed order: a null entry,
        /// then a broken entry, then the rule table, then a default fallback.
        /// </summary>
        public static Advice ForStartup(StartupItem item)
        {
            // A null entry gets an Advice with its default values, the same result as an entry
            // that no rule matches.
            if (item == null) return new Advice();
            // A broken entry is reported removable before any name matching, so it is offered for
            // removal even when its text would match a Keep rule.
            if (item.IsBroken)
                return new Advice { Kind = AdviceKind.CanDisable,
                    Text = L.T("ไฟล์ของรายการนี้หายไปแล้ว — ลบรายการนี้ได้อย่างปลอดภัย") };

            // A null field joins as an empty string, so a missing publisher or path does not
            // throw. Every key in the table is lowercase, so lowercasing this text makes the match
            // ignore case.
            string hay = (item.Name + " " + item.TargetPath + " " + item.Command + " " + item.Publisher).ToLowerInvariant();
            // The first rule with any hit wins, so Keep rules near the top outrank later ones. For
            // example, an entry whose path holds a Keep key and whose name holds a CanDisable key
            // is told to keep it. Table position decides this, not the kind label: one Optional
            // rule sits below the removable-block heading. Keys also match inside longer words.
            // The few keys that start with a backslash only match where a path segment begins.
            foreach (var rule in StartupRules)
                if (rule.match.Any(m => hay.Contains(m)))
                    return new Advice { Kind = rule.kind, Text = L.T(rule.text) };

            // No rule matched, so the caller gets default advice, the same as for a null entry.
            return new Advice();
        }

        // โปรแกรมที่ถูกจับตา — แอดแวร์/ตัวติดตั้งแถม แนะนำให้ถอน
        static readonly string[] Bundleware = {
            "webdiscover", "wave browser", "onelaunch", "segurazo", "santivirus", "bytefence",
            "web companion", "mcafee webadvisor", "avast secure browser", "avg secure browser",
            "ccleaner browser", "shift browser", "searchprotect", "search protect", "ask toolbar",
            "conduit", "babylon", "mywebsearch", "mindspark", "wajam", "sweetim", "delta toolbar",
            "yahoo toolbar", "bing bar", "pc accelerate", "reimage", "restoro", "driver support",
            "winzip driver updater", "pc app store", "hao123", "baidu", "rocket tab", "kmspico",
        };

        /// <summary>
        /// Returns a warning text for a program whose name looks like bundled or unwanted software,
        /// or null when nothing matches. Callers test the result against null.
        /// </summary>
        public static string BundlewareNote(InstalledProgram p)
        {
            // A null program and a null display name both become an empty name, which returns null
            // on the next line.
            string name = (p?.DisplayName ?? "").ToLowerInvariant();
            if (name.Length == 0) return null;
            // This key is also in the Bundleware list. It must be tested first so that it gets
            // this stronger note instead of the generic one below.
            if (name.Contains("kmspico"))
                return L.T("เครื่องมือแครกที่มักแฝงมัลแวร์ — แนะนำให้ถอนออกและสแกนไวรัส");
            // This is a substring match on the lowercased name, so a key found anywhere in a
            // longer name also counts.
            if (Bundleware.Any(b => name.Contains(b)))
                return L.T("มักติดมากับตัวติดตั้งของโปรแกรมอื่น (bundleware) — ถ้าไม่ได้ตั้งใจติดตั้ง แนะนำให้ถอนออก");
            return null;
        }
    }
}
