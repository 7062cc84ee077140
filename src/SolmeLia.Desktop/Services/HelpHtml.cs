/*
 * Builds one complete HTML help page as a string, in the language picked by a code. Two read-only
 * statics hold everything the page needs. Template is the page skeleton, with its icon slots
 * already filled when the type loads. Docs maps each language code to a record of localized texts.
 * Build chooses a record, falling back to English, and renders the steps as a timeline and the
 * troubleshooting entries as list items. It then fills the remaining placeholders in Template, and
 * the right-to-left flag comes from a separate language check. Build never writes to shared state,
 * so calls need no set-up order and don't affect each other.
 */
using System.Collections.Generic;
using System.Text;

namespace SolmeLia.Desktop.Services;

/// <summary>
/// Builds the localized, self-contained HTML help page shown inside the app.
/// Numbered steps are laid out as a table timeline (numbered circles + connector
/// rail down the left, card on the right). Box titles carry small inline-SVG icons.
/// </summary>
public static class HelpHtml
{
    /// <summary>
    /// Each call rebuilds the whole page from scratch and returns a new string. Nothing is cached
    /// between calls. Build only reads the static Template and Docs and writes into StringBuilders
    /// of its own, so repeated calls for the same code give the same text. The result is a complete
    /// document, from the doctype to the closing html tag, ready to be shown as it is. Every
    /// placeholder left in Template after type load is filled here, so the returned page holds no
    /// %NAME% tokens unless a localized string itself carries one.
    /// </summary>
    public static string Build(string code)
    {
        // An unknown or unsupported code falls back to the English document, and that is why the
        // lookup below cannot throw. A null code would throw here, because Dictionary.ContainsKey
        // rejects a null key.
        var langCode = Docs.ContainsKey(code) ? code : "en";
        // This indexer always finds an entry, because langCode is either a key that was just
        // checked or "en". The record's Steps and Trouble arrays are read without null checks
        // further down. Steps.Length in the loop and the foreach over Trouble would throw on a
        // null array, so every Doc entry needs both arrays, even if empty. A null text field
        // behaves differently. String.Replace treats a null replacement as empty, so its
        // placeholder simply vanishes from the page.
        Doc d = Docs[langCode];
        // Direction and lang come from the requested code, not from langCode. An unsupported
        // right-to-left code therefore gets English text laid out right to left, with the
        // requested code as the page's lang attribute.
        bool rtl = LanguageService.IsRtl(code);
        // The steps heading is looked up separately from Docs and also keys off the raw code. Its
        // fallback is the same English label, so an unknown code still gets an English heading
        // that matches the English body.
        string stepsLabel = StepsLabelFor(code);

        // Five colour pairs, each a gradient start and end. Steps cycle through them with i % 5,
        // so step 6 reuses the first pair. Adding a row changes the cycle length only if the
        // modulus in the loop below is changed to match.
        string[,] stepColors = new[,] {
            { "#2563eb", "#1e40af" }, { "#7c3aed", "#5b21b6" }, { "#0891b2", "#0e7490" }, { "#16a34a", "#15803d" }, { "#db2777", "#9d174d" },
        };
        // All step markup is gathered here and written into the page with a single Replace of
        // %STEPS%. In the template that token sits between the steps heading and the token box, so
        // the steps keep their array order in that spot. If Steps is empty, the builder stays
        // empty. The heading then sits directly above the token box.
        var steps = new StringBuilder();

        // The index i drives three things: the number in the circle (i + 1), the colour pair (i %
        // 5) and whether this is the last step. Every Doc shown has five steps. For those, i runs
        // from 0 to 4, the circles read 1 to 5, and each colour pair is used exactly once. A rail
        // is drawn under circles 1 to 4 but not under circle 5. A sixth step would show circle 6
        // in the first pair's blue gradient again.
        for (int i = 0; i < d.Steps.Length; i++)
        {
            // Each tuple is deconstructed positionally. The first item goes into the bold title
            // div (.st) and the second into the description div (.sd) under it, so swapping the
            // order inside a Doc entry swaps which text is bold. Both strings go in as raw HTML,
            // just like the other localized fields.
            var (t, desc) = d.Steps[i];
            // The first colour of the pair also tints the card's leading border, which ties each
            // card visually to its numbered circle. For example, i = 7 gives 7 % 5 = 2 and uses
            // the third pair, "#0891b2" to "#0e7490".
            string c1 = stepColors[i % 5, 0], c2 = stepColors[i % 5, 1];
            // The last step gets no connector rail, so the timeline ends at the final circle
            // instead of trailing into the box below. With zero steps the loop body never runs,
            // and the steps section is just its heading.
            bool last = i == d.Steps.Length - 1;

            // Each step is its own one-row table rather than one shared table. The rail div fills
            // the height of its own row, so the left gutter and the card stay aligned however tall
            // the card text wraps. border-inline-start puts the colour bar on the left for ltr and
            // on the right for rtl without any direction check here.
            steps.Append(
                "<div class=\"step\"><table><tr>" +
                  "<td class=\"gutter\">" +
                    $"<div class=\"num\" style=\"background:linear-gradient(135deg,{c1},{c2})\">{i + 1}</div>" +
                    (last ? "" : "<div class=\"line\"></div>") +
                  "</td>" +
                  $"<td class=\"cell\"><div class=\"card\" style=\"border-inline-start:4px solid {c1}\">" +
                    $"<div class=\"st\">{t}</div><div class=\"sd\">{desc}</div>" +
                  "</div></td>" +
                "</tr></table></div>");
        }

        // Each entry becomes one li, in array order, and the joined text replaces %TROUBLE% inside
        // the template's ul. The closing percent sign keeps %TROUBLE% from matching inside
        // %TROUBLET%, because "%TROUBLET%" has a T where %TROUBLE% needs its final %. For the same
        // reason %STEPS% cannot match inside %STEPSLABEL%. Neither pair therefore depends on the
        // order of the Replace calls below.
        var trouble = new StringBuilder();
        // An empty Trouble array leaves an empty list, and the heading is still shown above it.
        foreach (string t in d.Trouble) trouble.Append($"<li>{t}</li>");

        // Placeholders are replaced one after another on the whole growing string, so text
        // substituted early is scanned again by every later Replace. If a translation or step text
        // ever contained a token such as %TROUBLE% or %STEPS%, a later call would expand it. The
        // localized strings are inserted as raw HTML without escaping; that is what lets <code> in
        // the key text render as markup, and it also means any "<" or "&" in a translation is read
        // as markup.
        return Template
            .Replace("%DIR%", rtl ? "rtl" : "ltr")
            .Replace("%LANG%", code)
            .Replace("%TITLE%", d.Title)
            .Replace("%INTRO%", d.Intro)
            .Replace("%HOWT%", d.HowT)
            .Replace("%HOWD%", d.HowD)
            .Replace("%STEPSLABEL%", stepsLabel)
            .Replace("%STEPS%", steps.ToString())
            .Replace("%KEYT%", d.KeyT)
            .Replace("%KEYD%", d.KeyD)
            .Replace("%TROUBLET%", d.TroubleT)
            .Replace("%TROUBLE%", trouble.ToString())
            .Replace("%CONTACT%", d.Contact);
    }

    /// <summary>
    /// These labels must stay in step with the keys in Docs. A language added to Docs but not here
    /// will show the English steps label above translated steps.
    /// </summary>
    private static string StepsLabelFor(string code) => code switch
    {
        "ar" => "خطوات الإعداد",
        "ur" => "سیٹ اپ کے مراحل",
        "tr" => "Kurulum adımları",
        "fr" => "Étapes de configuration",
        "it" => "Passaggi di configurazione",
        "de" => "Einrichtungsschritte",
        "ru" => "Шаги настройки",
        "uk" => "Кроки налаштування",
        _ => "Setup steps",
    };

    // Small inline-SVG icons for the header badge and box titles.
    // Quoted attributes only.
    private const string IconShield = "<svg viewBox=\"0 0 24 24\" width=\"26\" height=\"26\" fill=\"none\" stroke=\"#fff\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M12 2l8 3v6c0 5-3.5 8.5-8 11-4.5-2.5-8-6-8-11V5z\"></path><path d=\"M9 12l2 2 4-4\"></path></svg>";
    /// <summary>
    /// The key icon's stroke matches the .key h2 title colour in the stylesheet, so the icon and
    /// its heading read as one colour.
    /// </summary>
    private const string IconKey = "<svg viewBox=\"0 0 24 24\" width=\"18\" height=\"18\" fill=\"none\" stroke=\"#1d4ed8\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><circle cx=\"8\" cy=\"15\" r=\"4\"></circle><path d=\"M10.8 12.2L20 3m-3 0l3 3m-6 0l2 2\"></path></svg>";
    /// <summary>
    /// The warning stroke matches .trouble h2. If one of them changes, the other should be changed
    /// to keep the box consistent.
    /// </summary>
    private const string IconWarn = "<svg viewBox=\"0 0 24 24\" width=\"18\" height=\"18\" fill=\"none\" stroke=\"#c2410c\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M12 3l9 16H3z\"></path><path d=\"M12 10v4m0 3h.01\"></path></svg>";
    /// <summary>
    /// The chat stroke matches the .contact box colour.
    /// </summary>
    private const string IconChat = "<svg viewBox=\"0 0 24 24\" width=\"18\" height=\"18\" fill=\"none\" stroke=\"#065f46\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M21 12a8 8 0 0 1-11.5 7.2L3 21l1.8-6.5A8 8 0 1 1 21 12z\"></path></svg>";

    /// <summary>
    /// The page is assembled once here: the icon placeholders are swapped in at type load, so only
    /// the per-language placeholders remain for Build to fill. Build's own Replace chain never
    /// touches %SHIELD%, %KEYICON%, %WARNICON% or %CHATICON%, so a new icon slot must be added both
    /// to the markup and to this chain, or it will show up as literal text. %KEYICON% appears twice
    /// in the markup and Replace swaps every occurrence, so both key boxes get the same icon.
    /// </summary>
    private static readonly string Template = @"<!DOCTYPE html>
<html dir=""%DIR%"" lang=""%LANG%"">
<head>
<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"">
<meta charset=""utf-8"">
<style>
 html,body{margin:0;padding:0}
 body{font-family:'Segoe UI',Tahoma,Arial,sans-serif;background:#eef2f7;color:#1e293b;font-size:16px;-ms-text-size-adjust:100%;line-height:1.6}
 .hero{background:linear-gradient(135deg,#1d4ed8,#0f172a);color:#fff;padding:26px 30px 30px}
 .hero .badge{width:48px;height:48px;border-radius:14px;background:rgba(255,255,255,.14);text-align:center;line-height:56px;margin-bottom:12px}
 .hero h1{margin:0 0 8px;font-size:26px;font-weight:700;letter-spacing:.2px}
 .hero p{margin:0;opacity:.94;font-size:15.5px;max-width:640px}
 .wrap{padding:20px 24px 28px}
 .sec-title{font-size:13px;font-weight:700;letter-spacing:.6px;text-transform:uppercase;color:#64748b;margin:6px 2px 12px}
 /* timeline */
 .step table{width:100%;border-collapse:collapse}
 .gutter{width:46px;vertical-align:top;text-align:center;position:relative}
 .num{width:34px;height:34px;border-radius:50%;color:#fff;font-weight:700;font-size:16px;text-align:center;line-height:34px;margin:2px auto;box-shadow:0 2px 6px rgba(2,6,23,.25)}
 .line{width:2px;background:#cbd5e1;margin:2px auto 0;min-height:26px;height:100%}
 .cell{vertical-align:top;padding:0 0 14px}
 .card{background:#fff;border-radius:12px;padding:13px 16px;box-shadow:0 1px 3px rgba(15,23,42,.08)}
 .st{font-size:16.5px;font-weight:700;color:#0f172a}
 .sd{font-size:14.5px;color:#475569;margin-top:4px}
 .box{border-radius:12px;padding:14px 16px;margin:0 0 14px}
 .box h2{margin:0 0 6px;font-size:15px;display:flex;align-items:center}
 .box h2 span{margin-inline-start:8px}
 .key{background:#eff6ff;border:1px solid #bfdbfe}
 .key h2{color:#1d4ed8}
 .chip{display:inline-block;background:#0f172a;color:#e2e8f0;padding:3px 10px;border-radius:7px;font-family:Consolas,monospace;font-size:13px;margin-top:8px}
 .trouble{background:#fff7ed;border:1px solid #fed7aa}
 .trouble h2{color:#c2410c}
 .trouble ul{margin:8px 0 0;padding-inline-start:20px}
 .trouble li{font-size:14.5px;color:#7c2d12;margin:7px 0}
 .contact{background:#ecfdf5;border:1px solid #a7f3d0;color:#065f46;font-size:14.5px;font-weight:600}
 .contact h2{color:#065f46}
 code{background:#e2e8f0;padding:1px 6px;border-radius:5px;font-family:Consolas,monospace}
 .foot{text-align:center;color:#94a3b8;font-size:12px;margin-top:8px}
</style>
</head>
<body>
 <div class=""hero""><div class=""badge"">%SHIELD%</div><h1>%TITLE%</h1><p>%INTRO%</p></div>
 <div class=""wrap"">
   <div class=""box key""><h2>%KEYICON%<span>%HOWT%</span></h2><div class=""sd"">%HOWD%</div></div>
   <div class=""sec-title"">%STEPSLABEL%</div>
   %STEPS%
   <div class=""box key""><h2>%KEYICON%<span>%KEYT%</span></h2><div class=""sd"">%KEYD%</div><div><span class=""chip"">v2.aXR...5.1783.YXm8...</span></div></div>
   <div class=""box trouble""><h2>%WARNICON%<span>%TROUBLET%</span></h2><ul>%TROUBLE%</ul></div>
   <div class=""box contact""><h2>%CHATICON%<span>%CONTACT%</span></h2></div>
   <div class=""foot"">SOLMELIA &bull; DraraRa</div>
 </div>
</body>
</html>"
        .Replace("%SHIELD%", IconShield)
        .Replace("%KEYICON%", IconKey)
        .Replace("%WARNICON%", IconWarn)
        .Replace("%CHATICON%", IconChat);

    /// <summary>
    /// Steps are (title, description) pairs, rendered in array order. Trouble entries each become
    /// one list item. HowT and HowD fill the first key box, and KeyT and KeyD fill the token box.
    /// All of these fields are placed into the page as HTML, not as plain text.
    /// </summary>
    private sealed record Doc(string Title, string Intro, string HowT, string HowD, (string, string)[] Steps,
        string KeyT, string KeyD, string TroubleT, string[] Trouble, string Contact);

    /// <summary>
    /// The keys are the language codes Build accepts. "en" must always be present, because it is
    /// the fallback for every other code and Build indexes it without checking.
    /// </summary>
    private static readonly Dictionary<string, Doc> Docs = new()
    {
        ["en"] = new Doc(
            "Set up SOLMELIA & link your devices",
            "Create your own private, encrypted network and link all your devices to it in a few simple steps.",
            "How SOLMELIA works",
            "SOLMELIA gives you ONE private network that several devices share. The key idea: you must install SOLMELIA on EACH device and link that device from inside its own app — there is no “add a device from here” button, because a device can only be linked while you are using it. Once linked, every device gets a secure address inside your network and reaches the others through our hidden server — no ports to open, no addresses to type. All traffic travels over the standard HTTPS port (443), so it works on almost any connection, anywhere.",
            new (string, string)[] {
                ("Activate — on every device", "Open SOLMELIA, enter your name and email, then activate with your license key (or start the 30-day free trial). Do this on EACH device you want to link. Your registration is saved on that device, so you are not asked again after updates."),
                ("This device is your starting point", "Open the My Networks tab. You already have a ready-made network called “Main”. Everything you link to the SAME network can see each other. To keep sites/groups separate, add more networks: type a name and the number of devices, then Add."),
                ("Link THIS device — one click", "In My Networks, on the row of the network you want, click the LINK icon (the chain). This device joins that network and connects right away — nothing to copy. (Alternative: open the Devices page, paste the network's token, and press Link device.)"),
                ("Add your OTHER device", "Now go to the second device. Install SOLMELIA and activate it (step 1), then link it to the SAME network — either click the LINK icon in its own My Networks, OR on this device click the COPY icon to copy the token, send it to the other device, and paste it on that device's Devices page. Remember: every device is linked from on that device."),
                ("Connect — they are now together", "Linking connects each device automatically. To reconnect later or switch networks, open Connect, press Refresh, choose your network, then Connect. Devices linked to the same network now share one isolated private network and can reach each other."),
            },
            "About your join token",
            "Your join token starts with <code>v2.</code> and is tied to the number of devices your plan allows. Get it from the My Networks tab (the Copy icon), your activation email, or your reseller.",
            "Troubleshooting",
            new[] {
                "“Where do I add my second device?” — You do NOT add it from this device. Install SOLMELIA on the other device, activate it, then link THAT device to the same network (its LINK icon, or paste the token you copied here). Every device joins from itself.",
                "To let everyone reach a machine on another site (e.g. a server or printer on an office LAN), link the device that sits on that LAN as a GATEWAY (the globe icon in My Networks) — it becomes the doorway the others use to reach that local network.",
                "“Could not reach the server” — make sure you are on the LATEST version (open the app; it prompts to update). All traffic uses port 443, which works on virtually every network.",
                "A network you created doesn't show under Connect — it must be LINKED first (paste its token on the Devices page). Naming it in My Networks alone does not make it connectable.",
                "“Service not running” — reboot the PC, or reinstall SOLMELIA.",
                "“Invalid token/key” — copy the whole token with no extra spaces; use the token shown in My Networks.",
                "“Device limit reached” — your plan allows a set number; remove a device or upgrade your plan.",
            },
            "Need more help? Contact support: support@helpdesk.example"),

        ["ar"] = new Doc(
            "إعداد SOLMELIA وربط أجهزتك",
            "أنشئ شبكتك الخاصة المشفّرة واربط بها كل أجهزتك في خطوات بسيطة.",
            "كيف يعمل SOLMELIA",
            "يمنحك SOLMELIA شبكة خاصة واحدة تشترك فيها عدّة أجهزة. الفكرة الأساسية: يجب تثبيت SOLMELIA على كل جهاز وربط ذلك الجهاز من داخل تطبيقه هو — لا يوجد زر «أضِف جهازاً من هنا»، لأن الجهاز لا يُربَط إلا وأنت تستخدمه. بعد الربط يحصل كل جهاز على عنوان آمن داخل شبكتك ويصل إلى البقية عبر خادمنا المخفي — بلا فتح منافذ وبلا كتابة عناوين. كل الاتصال يمرّ عبر منفذ HTTPS القياسي (443)، فيعمل على معظم الاتصالات في أي مكان.",
            new (string, string)[] {
                ("فعّل — على كل جهاز", "افتح SOLMELIA، أدخل اسمك وبريدك، ثم فعّل بمفتاح الترخيص (أو ابدأ التجربة المجانية 30 يوماً). كرّر ذلك على كل جهاز تريد ربطه. بياناتك تُحفظ على ذلك الجهاز فلا تُطلب مجدداً بعد التحديثات."),
                ("هذا الجهاز = نقطة البداية", "افتح تبويب «شبكاتي». لديك شبكة جاهزة اسمها «الرئيسية». كل ما تربطه بنفس الشبكة يرى بعضه بعضاً. لفصل المواقع/المجموعات أنشئ شبكات إضافية: اكتب اسماً وعدد الأجهزة ثم «إضافة»."),
                ("اربط هذا الجهاز — بنقرة واحدة", "في «شبكاتي»، على صفّ الشبكة المطلوبة اضغط أيقونة الرابط (السلسلة). ينضم هذا الجهاز للشبكة ويتصل فوراً — بلا أي نسخ. (بديل: افتح صفحة «الأجهزة»، الصق رمز الشبكة، واضغط «ربط الجهاز».)"),
                ("أضِف جهازك الآخر", "انتقل الآن إلى الجهاز الثاني. ثبّت SOLMELIA وفعّله (الخطوة 1)، ثم اربطه بنفس الشبكة — إمّا اضغط أيقونة الرابط في «شبكاتي» لديه، أو على هذا الجهاز اضغط أيقونة النسخ لنسخ الرمز، أرسله للجهاز الآخر، والصقه في صفحة «الأجهزة» هناك. تذكّر: كل جهاز يُربَط من عليه هو."),
                ("اتصل — صارا معاً الآن", "الربط يوصّل كل جهاز تلقائياً. لإعادة الاتصال لاحقاً أو لتبديل الشبكة، افتح «اتصال»، اضغط «تحديث»، اختر شبكتك، ثم «اتصال». الأجهزة المربوطة بنفس الشبكة تشترك الآن في شبكة خاصة معزولة ويصل بعضها لبعض."),
            },
            "عن رمز الانضمام",
            "رمز الانضمام يبدأ بـ <code>v2.</code> ويرتبط بعدد الأجهزة المسموح في خطتك. تحصل عليه من تبويب «شبكاتي» (أيقونة النسخ)، أو من رسالة التفعيل، أو من الموزّع.",
            "حل المشكلات",
            new[] {
                "«أين أضيف جهازي الثاني؟» — لا تضيفه من هذا الجهاز. ثبّت SOLMELIA على الجهاز الآخر، فعّله، ثم اربط ذلك الجهاز بنفس الشبكة (أيقونة الرابط لديه، أو الصق الرمز الذي نسخته هنا). كل جهاز ينضمّ من نفسه.",
                "لأن جهازاً على موقع آخر (مثلاً سيرفر أو طابعة على شبكة مكتب) يجب أن يصله البقية — اربط الجهاز الموجود في ذلك الموقع كـ«بوابة» (أيقونة الكرة الأرضية في «شبكاتي»)؛ فيصبح ممرّاً لبقية الأجهزة نحو تلك الشبكة المحلية.",
                "«تعذّر الوصول للخادم» — تأكد أنك على أحدث إصدار (افتح البرنامج وسيطلب التحديث). كل الاتصال يمرّ عبر منفذ 443 الذي يعمل على كل الشبكات تقريباً.",
                "شبكة أنشأتها لا تظهر في «اتصال» — يجب ربطها أولاً (الصق رمزها في صفحة «الأجهزة»)؛ مجرّد تسميتها في «شبكاتي» لا يجعلها قابلة للاتصال.",
                "«الخدمة لا تعمل» — أعد تشغيل الجهاز أو أعد تثبيت SOLMELIA.",
                "«الرمز غير صالح» — انسخ الرمز كاملاً دون مسافات زائدة، واستخدم الرمز الظاهر في «شبكاتي».",
                "«بلغت حد الأجهزة» — خطتك تسمح بعدد محدد؛ أزل جهازاً أو رقِّ خطتك.",
            },
            "تحتاج مساعدة إضافية؟ تواصل مع الدعم: support@helpdesk.example"),

        ["ur"] = new Doc(
            "SOLMELIA سیٹ اپ کریں اور اپنے آلات جوڑیں",
            "چند آسان مراحل میں اپنا نجی، خفیہ کردہ نیٹ ورک بنائیں اور تمام آلات اس سے جوڑیں۔",
            "SOLMELIA کیسے کام کرتا ہے",
            "SOLMELIA آپ کو ایک نجی نیٹ ورک دیتا ہے جسے کئی آلات مشترکہ استعمال کرتے ہیں۔ اہم بات: آپ کو SOLMELIA ہر آلے پر انسٹال کرنا اور اُس آلے کو اُسی کی ایپ کے اندر سے جوڑنا ہوگا — «یہاں سے آلہ شامل کریں» کوئی بٹن نہیں، کیونکہ آلہ صرف اُسی وقت جُڑتا ہے جب آپ اُسے استعمال کر رہے ہوں۔ جُڑنے کے بعد ہر آلہ آپ کے نیٹ ورک کے اندر محفوظ پتہ پاتا ہے اور ہمارے پوشیدہ سرور کے ذریعے باقی تک پہنچتا ہے — نہ پورٹ کھولنا، نہ پتہ ٹائپ کرنا۔ تمام ٹریفک معیاری HTTPS پورٹ (443) پر چلتی ہے، اس لیے تقریباً ہر کنکشن پر کام کرتی ہے۔",
            new (string, string)[] {
                ("ایکٹیویٹ کریں — ہر آلے پر", "SOLMELIA کھولیں، نام اور ای میل درج کریں، پھر لائسنس کلید سے ایکٹیویٹ کریں (یا 30 دن کا مفت ٹرائل شروع کریں)۔ یہ ہر اُس آلے پر کریں جسے جوڑنا ہے۔ آپ کی رجسٹریشن اُسی آلے پر محفوظ رہتی ہے، اپ ڈیٹ کے بعد دوبارہ نہیں پوچھی جاتی۔"),
                ("یہ آلہ = آپ کا نقطۂ آغاز", "My Networks ٹیب کھولیں۔ آپ کے پاس پہلے سے «مین» نامی تیار نیٹ ورک ہے۔ جو کچھ آپ اُسی نیٹ ورک سے جوڑتے ہیں وہ ایک دوسرے کو دیکھتا ہے۔ سائٹس/گروپ الگ رکھنے کے لیے مزید بنائیں: نام اور آلات کی تعداد لکھیں، پھر Add۔"),
                ("یہ آلہ جوڑیں — ایک کلک", "My Networks میں مطلوبہ نیٹ ورک کی سطر پر لنک آئیکن (زنجیر) دبائیں۔ یہ آلہ نیٹ ورک میں شامل ہوکر فوراً کنیکٹ ہو جاتا ہے — کچھ کاپی کرنے کی ضرورت نہیں۔ (متبادل: Devices صفحہ کھولیں، نیٹ ورک کا ٹوکن پیسٹ کریں، «آلہ جوڑیں» دبائیں۔)"),
                ("اپنا دوسرا آلہ شامل کریں", "اب دوسرے آلے پر جائیں۔ SOLMELIA انسٹال اور ایکٹیویٹ کریں (مرحلہ 1)، پھر اسے اُسی نیٹ ورک سے جوڑیں — یا اُس کے My Networks میں لنک آئیکن دبائیں، یا اِس آلے پر کاپی آئیکن سے ٹوکن کاپی کرکے دوسرے آلے کو بھیجیں اور وہاں Devices صفحے پر پیسٹ کریں۔ یاد رکھیں: ہر آلہ اُسی پر سے جُڑتا ہے۔"),
                ("کنیکٹ کریں — اب دونوں ساتھ ہیں", "جوڑنا ہر آلے کو خودکار کنیکٹ کر دیتا ہے۔ بعد میں دوبارہ کنیکٹ یا نیٹ ورک بدلنے کے لیے Connect کھولیں، Refresh دبائیں، نیٹ ورک منتخب کریں، پھر Connect۔ ایک ہی نیٹ ورک سے جُڑے آلات اب ایک الگ نجی نیٹ ورک میں ہیں اور ایک دوسرے تک پہنچتے ہیں۔"),
            },
            "آپ کے جوائن ٹوکن کے بارے میں",
            "آپ کا جوائن ٹوکن <code>v2.</code> سے شروع ہوتا ہے اور آپ کے پلان کے آلات کی تعداد سے منسلک ہے۔ اسے My Networks ٹیب (Copy)، ایکٹیویشن ای میل، یا فروخت کنندہ سے حاصل کریں۔",
            "مسائل کا حل",
            new[] {
                "«میرا دوسرا آلہ کہاں شامل کروں؟» — اسے اِس آلے سے شامل نہیں کرتے۔ دوسرے آلے پر SOLMELIA انسٹال کریں، ایکٹیویٹ کریں، پھر اُس آلے کو اُسی نیٹ ورک سے جوڑیں (اُس کا لنک آئیکن، یا یہاں کاپی کیا ہوا ٹوکن پیسٹ کریں)۔ ہر آلہ خود سے جُڑتا ہے۔",
                "کسی دوسرے مقام کی مشین (مثلاً آفس LAN پر سرور یا پرنٹر) تک سب کی رسائی کے لیے، اُس LAN پر موجود آلے کو «گیٹ وے» کے طور پر جوڑیں (My Networks میں گلوب آئیکن) — یہ باقی آلات کے لیے اُس مقامی نیٹ ورک کا دروازہ بن جاتا ہے۔",
                "«سرور تک رسائی نہیں» — یقینی بنائیں کہ آپ تازہ ترین ورژن پر ہیں (ایپ کھولیں؛ یہ اپ ڈیٹ کا کہے گی)۔ تمام ٹریفک پورٹ 443 پر چلتی ہے جو تقریباً ہر نیٹ ورک پر کام کرتی ہے۔",
                "بنایا گیا نیٹ ورک Connect میں نہیں دکھتا — پہلے اسے جوڑنا ضروری ہے (اس کا ٹوکن Devices صفحے پر پیسٹ کریں)؛ صرف My Networks میں نام دینا اسے کنیکٹ کے قابل نہیں بناتا۔",
                "«سروس نہیں چل رہی» — پی سی ری اسٹارٹ کریں یا SOLMELIA دوبارہ انسٹال کریں۔",
                "«غلط ٹوکن/کلید» — پورا ٹوکن بغیر اضافی اسپیس کے کاپی کریں؛ My Networks میں دکھایا گیا ٹوکن استعمال کریں۔",
                "«آلات کی حد» — آپ کا پلان محدود تعداد کی اجازت دیتا ہے؛ آلہ ہٹائیں یا اپ گریڈ کریں۔",
            },
            "مزید مدد چاہیے؟ سپورٹ سے رابطہ کریں: support@helpdesk.example"),

        ["tr"] = new Doc(
            "SOLMELIA kurun ve cihazlarınızı bağlayın",
            "Birkaç basit adımda kendi özel, şifreli ağınızı oluşturun ve tüm cihazlarınızı ona bağlayın.",
            "SOLMELIA nasıl çalışır",
            "SOLMELIA size, birden çok cihazın paylaştığı TEK bir özel ağ verir. Önemli nokta: SOLMELIA'i HER cihaza kurmanız ve o cihazı kendi uygulamasının içinden bağlamanız gerekir — “buradan cihaz ekle” diye bir düğme yoktur, çünkü bir cihaz ancak siz onu kullanırken bağlanabilir. Bağlandıktan sonra her cihaz ağınızda güvenli bir adres alır ve gizli sunucumuz üzerinden diğerlerine ulaşır — port açmak, adres yazmak yok. Tüm trafik standart HTTPS portu (443) üzerinden gider, bu yüzden hemen her bağlantıda çalışır.",
            new (string, string)[] {
                ("Etkinleştirin — her cihazda", "SOLMELIA'i açın, ad ve e-postanızı girin, ardından lisans anahtarınızla etkinleştirin (ya da 30 günlük ücretsiz denemeyi başlatın). Bunu bağlamak istediğiniz HER cihazda yapın. Kaydınız o cihazda saklanır, güncellemelerden sonra tekrar sorulmaz."),
                ("Bu cihaz = başlangıç noktanız", "Ağlarım (My Networks) sekmesini açın. Zaten “Ana” adlı hazır bir ağınız var. AYNI ağa bağladığınız her şey birbirini görebilir. Siteleri/grupları ayrı tutmak için ekleyin: bir ad ve cihaz sayısı yazıp Ekle."),
                ("Bu cihazı bağlayın — tek tık", "Ağlarım'da istediğiniz ağın satırında BAĞLANTI simgesine (zincir) tıklayın. Bu cihaz ağa katılır ve hemen bağlanır — kopyalamaya gerek yok. (Alternatif: Cihazlar sayfasını açın, ağın jetonunu yapıştırın, Cihazı bağla'ya basın.)"),
                ("Diğer cihazınızı ekleyin", "Şimdi ikinci cihaza geçin. SOLMELIA'i kurup etkinleştirin (adım 1), sonra onu AYNI ağa bağlayın — ya kendi Ağlarım'ında BAĞLANTI simgesine tıklayın, ya da bu cihazda KOPYALA simgesiyle jetonu kopyalayıp diğer cihaza gönderin ve orada Cihazlar sayfasına yapıştırın. Unutmayın: her cihaz kendi üzerinden bağlanır."),
                ("Bağlanın — artık birlikteler", "Bağlama her cihazı otomatik bağlar. Sonra yeniden bağlanmak veya ağ değiştirmek için Bağlan'ı açın, Yenile'ye basın, ağınızı seçin, sonra Bağlan. Aynı ağa bağlı cihazlar artık tek bir yalıtılmış özel ağı paylaşır ve birbirine ulaşır."),
            },
            "Katılım jetonunuz hakkında",
            "Katılım jetonunuz <code>v2.</code> ile başlar ve planınızın cihaz sayısına bağlıdır. Ağlarım sekmesinden (Kopyala), etkinleştirme e-postanızdan veya bayinizden alın.",
            "Sorun giderme",
            new[] {
                "“İkinci cihazımı nereye eklerim?” — Onu bu cihazdan eklemezsiniz. Diğer cihaza SOLMELIA kurun, etkinleştirin, sonra O cihazı aynı ağa bağlayın (onun BAĞLANTI simgesi ya da burada kopyaladığınız jetonu yapıştırarak). Her cihaz kendinden katılır.",
                "Başka bir sitedeki bir makineye (ör. ofis LAN'ındaki bir sunucu veya yazıcı) herkesin ulaşabilmesi için, o LAN'da bulunan cihazı GEÇİT (gateway) olarak bağlayın (Ağlarım'daki küre simgesi) — diğerlerinin o yerel ağa ulaştığı kapı olur.",
                "“Sunucuya ulaşılamadı” — en son sürümde olduğunuzdan emin olun (uygulamayı açın; güncelleme ister). Tüm trafik neredeyse her ağda çalışan 443 portunu kullanır.",
                "Oluşturduğunuz ağ Bağlan'da görünmüyor — önce BAĞLANMALI (jetonunu Cihazlar sayfasına yapıştırın). Yalnızca Ağlarım'da adlandırmak bağlanabilir yapmaz.",
                "“Hizmet çalışmıyor” — bilgisayarı yeniden başlatın veya SOLMELIA'i yeniden kurun.",
                "“Geçersiz jeton/anahtar” — jetonun tamamını fazladan boşluk olmadan kopyalayın; Ağlarım'daki jetonu kullanın.",
                "“Cihaz sınırına ulaşıldı” — planınız belirli sayıya izin verir; cihaz kaldırın veya yükseltin.",
            },
            "Daha fazla yardım mı lazım? Destek: support@helpdesk.example"),

        ["fr"] = new Doc(
            "Configurer SOLMELIA et relier vos appareils",
            "Créez votre propre réseau privé et chiffré, et reliez-y tous vos appareils en quelques étapes.",
            "Comment fonctionne SOLMELIA",
            "SOLMELIA vous offre UN réseau privé que plusieurs appareils partagent. L'idée clé : vous devez installer SOLMELIA sur CHAQUE appareil et relier cet appareil depuis sa propre application — il n'y a pas de bouton « ajouter un appareil d'ici », car un appareil ne peut être relié que lorsque vous l'utilisez. Une fois relié, chaque appareil reçoit une adresse sécurisée dans votre réseau et atteint les autres via notre serveur caché — aucun port à ouvrir, aucune adresse à saisir. Tout le trafic passe par le port HTTPS standard (443), donc cela fonctionne sur presque toutes les connexions.",
            new (string, string)[] {
                ("Activez — sur chaque appareil", "Ouvrez SOLMELIA, saisissez votre nom et e-mail, puis activez avec votre clé de licence (ou démarrez l'essai gratuit de 30 jours). Faites-le sur CHAQUE appareil à relier. Votre inscription est enregistrée sur cet appareil et n'est plus redemandée après les mises à jour."),
                ("Cet appareil = votre point de départ", "Ouvrez l'onglet Mes réseaux. Vous avez déjà un réseau prêt nommé « Principal ». Tout ce que vous reliez au MÊME réseau se voit mutuellement. Pour séparer sites/groupes, ajoutez-en : un nom et le nombre d'appareils, puis Ajouter."),
                ("Reliez CET appareil — un clic", "Dans Mes réseaux, sur la ligne du réseau voulu, cliquez sur l'icône LIEN (la chaîne). Cet appareil rejoint le réseau et se connecte aussitôt — rien à copier. (Autre méthode : ouvrez Appareils, collez le jeton du réseau, cliquez sur Relier l'appareil.)"),
                ("Ajoutez votre AUTRE appareil", "Passez maintenant au second appareil. Installez SOLMELIA et activez-le (étape 1), puis reliez-le au MÊME réseau — soit via l'icône LIEN dans ses propres Mes réseaux, soit sur cet appareil cliquez sur l'icône COPIER pour copier le jeton, envoyez-le à l'autre appareil et collez-le sur sa page Appareils. Rappel : chaque appareil se relie depuis lui-même."),
                ("Connectez — ils sont maintenant ensemble", "Relier connecte chaque appareil automatiquement. Pour vous reconnecter plus tard ou changer de réseau, ouvrez Connexion, cliquez sur Actualiser, choisissez votre réseau, puis Connecter. Les appareils reliés au même réseau partagent désormais un réseau privé isolé et se joignent."),
            },
            "À propos de votre jeton",
            "Votre jeton commence par <code>v2.</code> et dépend du nombre d'appareils de votre offre. Obtenez-le depuis l'onglet Mes réseaux (Copier), votre e-mail d'activation ou votre revendeur.",
            "Dépannage",
            new[] {
                "« Où ajouter mon second appareil ? » — Vous ne l'ajoutez pas depuis cet appareil. Installez SOLMELIA sur l'autre appareil, activez-le, puis reliez CET appareil au même réseau (son icône LIEN, ou collez le jeton copié ici). Chaque appareil rejoint depuis lui-même.",
                "Pour que tout le monde atteigne une machine sur un autre site (ex. un serveur ou une imprimante sur un LAN de bureau), reliez l'appareil situé sur ce LAN en tant que PASSERELLE (l'icône globe dans Mes réseaux) — il devient la porte par laquelle les autres atteignent ce réseau local.",
                "« Impossible de joindre le serveur » — assurez-vous d'être sur la DERNIÈRE version (ouvrez l'app ; elle propose la mise à jour). Tout le trafic utilise le port 443, qui fonctionne sur quasiment tous les réseaux.",
                "Un réseau créé n'apparaît pas sous Connexion — il faut d'abord le RELIER (collez son jeton dans Appareils). Le nommer dans Mes réseaux ne suffit pas.",
                "« Service non démarré » — redémarrez le PC ou réinstallez SOLMELIA.",
                "« Jeton/clé invalide » — copiez tout le jeton sans espaces superflus ; utilisez le jeton affiché dans Mes réseaux.",
                "« Limite d'appareils atteinte » — votre offre autorise un nombre défini ; retirez un appareil ou améliorez l'offre.",
            },
            "Besoin d'aide ? Contactez le support : support@helpdesk.example"),

        ["it"] = new Doc(
            "Configura SOLMELIA e collega i tuoi dispositivi",
            "Crea la tua rete privata e cifrata e collega tutti i dispositivi in pochi passaggi.",
            "Come funziona SOLMELIA",
            "SOLMELIA ti dà UNA rete privata condivisa da più dispositivi. L'idea chiave: devi installare SOLMELIA su OGNI dispositivo e collegare quel dispositivo dall'app del dispositivo stesso — non esiste un pulsante «aggiungi un dispositivo da qui», perché un dispositivo può essere collegato solo mentre lo stai usando. Una volta collegato, ogni dispositivo riceve un indirizzo sicuro nella tua rete e raggiunge gli altri tramite il nostro server nascosto — nessuna porta da aprire, nessun indirizzo da digitare. Tutto il traffico passa dalla porta HTTPS standard (443), quindi funziona su quasi ogni connessione.",
            new (string, string)[] {
                ("Attiva — su ogni dispositivo", "Apri SOLMELIA, inserisci nome ed e-mail, poi attiva con la chiave di licenza (oppure avvia la prova gratuita di 30 giorni). Fallo su OGNI dispositivo da collegare. La registrazione è salvata su quel dispositivo e non viene più richiesta dopo gli aggiornamenti."),
                ("Questo dispositivo = il tuo punto di partenza", "Apri la scheda Le mie reti. Hai già una rete pronta chiamata “Principale”. Tutto ciò che colleghi alla STESSA rete si vede a vicenda. Per separare sedi/gruppi aggiungine: un nome e il numero di dispositivi, poi Aggiungi."),
                ("Collega QUESTO dispositivo — un clic", "In Le mie reti, sulla riga della rete desiderata clicca l'icona COLLEGAMENTO (la catena). Questo dispositivo entra nella rete e si connette subito — niente da copiare. (Alternativa: apri Dispositivi, incolla il token della rete, premi Collega dispositivo.)"),
                ("Aggiungi l'ALTRO dispositivo", "Ora passa al secondo dispositivo. Installa SOLMELIA e attivalo (passo 1), poi collegalo alla STESSA rete — o clicca l'icona COLLEGAMENTO nelle sue Le mie reti, oppure su questo dispositivo clicca l'icona COPIA per copiare il token, invialo all'altro dispositivo e incollalo nella sua pagina Dispositivi. Ricorda: ogni dispositivo si collega da sé."),
                ("Connetti — ora sono insieme", "Il collegamento connette ogni dispositivo automaticamente. Per riconnetterti in seguito o cambiare rete, apri Connetti, premi Aggiorna, scegli la rete, poi Connetti. I dispositivi sulla stessa rete condividono ora un'unica rete privata isolata e si raggiungono."),
            },
            "Informazioni sul token",
            "Il token inizia con <code>v2.</code> ed è legato al numero di dispositivi del tuo piano. Prendilo dalla scheda Le mie reti (Copia), dall'email di attivazione o dal rivenditore.",
            "Risoluzione dei problemi",
            new[] {
                "“Dove aggiungo il mio secondo dispositivo?” — Non lo aggiungi da questo dispositivo. Installa SOLMELIA sull'altro dispositivo, attivalo, poi collega QUEL dispositivo alla stessa rete (la sua icona COLLEGAMENTO, o incolla il token copiato qui). Ogni dispositivo si unisce da sé.",
                "Per far raggiungere a tutti una macchina in un'altra sede (es. un server o una stampante su un LAN d'ufficio), collega il dispositivo che si trova su quel LAN come GATEWAY (l'icona globo in Le mie reti) — diventa la porta con cui gli altri raggiungono quella rete locale.",
                "“Impossibile raggiungere il server” — assicurati di avere l'ULTIMA versione (apri l'app; propone l'aggiornamento). Tutto il traffico usa la porta 443, che funziona su quasi ogni rete.",
                "Una rete creata non compare in Connetti — va prima COLLEGATA (incolla il suo token nella pagina Dispositivi). Nominarla solo in Le mie reti non basta.",
                "“Servizio non in esecuzione” — riavvia il PC o reinstalla SOLMELIA.",
                "“Token/chiave non valida” — copia l'intero token senza spazi extra; usa il token mostrato in Le mie reti.",
                "“Limite dispositivi raggiunto” — il piano consente un numero definito; rimuovi un dispositivo o aggiorna.",
            },
            "Serve aiuto? Contatta il supporto: support@helpdesk.example"),

        ["de"] = new Doc(
            "SOLMELIA einrichten und Geräte verbinden",
            "Erstellen Sie Ihr eigenes privates, verschlüsseltes Netzwerk und verbinden Sie alle Geräte in wenigen Schritten.",
            "So funktioniert SOLMELIA",
            "SOLMELIA gibt Ihnen EIN privates Netzwerk, das mehrere Geräte teilen. Der Kernpunkt: Sie müssen SOLMELIA auf JEDEM Gerät installieren und dieses Gerät aus seiner eigenen App heraus verbinden — es gibt keinen Knopf „Gerät von hier hinzufügen“, denn ein Gerät lässt sich nur verbinden, während Sie es benutzen. Nach dem Verbinden erhält jedes Gerät eine sichere Adresse in Ihrem Netzwerk und erreicht die anderen über unseren verborgenen Server — keine Ports öffnen, keine Adressen eintippen. Der gesamte Verkehr läuft über den Standard-HTTPS-Port (443) und funktioniert daher auf fast jeder Verbindung.",
            new (string, string)[] {
                ("Aktivieren — auf jedem Gerät", "Öffnen Sie SOLMELIA, geben Sie Name und E-Mail ein, aktivieren Sie mit Ihrem Lizenzschlüssel (oder starten Sie die 30-tägige Testversion). Tun Sie das auf JEDEM Gerät, das Sie verbinden möchten. Ihre Registrierung wird auf diesem Gerät gespeichert und nach Updates nicht erneut abgefragt."),
                ("Dieses Gerät = Ihr Ausgangspunkt", "Öffnen Sie den Tab Meine Netzwerke. Sie haben bereits ein fertiges Netzwerk namens „Haupt“. Alles, was Sie mit DEMSELBEN Netzwerk verbinden, sieht sich gegenseitig. Zum Trennen von Standorten/Gruppen fügen Sie weitere hinzu: Name und Gerätezahl, dann Hinzufügen."),
                ("DIESES Gerät verbinden — ein Klick", "Klicken Sie in Meine Netzwerke in der Zeile des gewünschten Netzwerks auf das VERKNÜPFEN-Symbol (die Kette). Dieses Gerät tritt bei und verbindet sofort — nichts zu kopieren. (Alternative: Seite Geräte öffnen, Netzwerk-Token einfügen, Gerät verbinden drücken.)"),
                ("Ihr ANDERES Gerät hinzufügen", "Wechseln Sie nun zum zweiten Gerät. Installieren und aktivieren Sie SOLMELIA (Schritt 1), dann verbinden Sie es mit DEMSELBEN Netzwerk — entweder über das VERKNÜPFEN-Symbol in dessen eigenem Meine Netzwerke, oder klicken Sie auf diesem Gerät auf das KOPIEREN-Symbol, senden Sie das Token an das andere Gerät und fügen Sie es dort auf der Seite Geräte ein. Merke: Jedes Gerät wird von sich selbst aus verbunden."),
                ("Verbinden — jetzt sind sie zusammen", "Das Verbinden verbindet jedes Gerät automatisch. Zum späteren Wiederverbinden oder Netzwerkwechsel öffnen Sie Verbinden, drücken Aktualisieren, wählen Ihr Netzwerk, dann Verbinden. Geräte im selben Netzwerk teilen nun ein isoliertes privates Netzwerk und erreichen sich."),
            },
            "Über Ihr Token",
            "Ihr Token beginnt mit <code>v2.</code> und hängt von der Gerätezahl Ihres Tarifs ab. Erhalten Sie es im Tab Meine Netzwerke (Kopieren), in der Aktivierungs-E-Mail oder vom Händler.",
            "Fehlerbehebung",
            new[] {
                "„Wo füge ich mein zweites Gerät hinzu?“ — Nicht von diesem Gerät aus. Installieren Sie SOLMELIA auf dem anderen Gerät, aktivieren Sie es, und verbinden Sie DIESES Gerät mit demselben Netzwerk (dessen VERKNÜPFEN-Symbol, oder fügen Sie das hier kopierte Token ein). Jedes Gerät tritt von sich selbst aus bei.",
                "Damit alle eine Maschine an einem anderen Standort erreichen (z. B. einen Server oder Drucker im Büro-LAN), verbinden Sie das Gerät in diesem LAN als GATEWAY (das Globus-Symbol in Meine Netzwerke) — es wird das Tor, über das die anderen dieses lokale Netzwerk erreichen.",
                "„Server nicht erreichbar“ — stellen Sie sicher, dass Sie die NEUESTE Version haben (App öffnen; sie fordert zum Update auf). Der gesamte Verkehr nutzt Port 443, der in praktisch jedem Netzwerk funktioniert.",
                "Ein erstelltes Netzwerk erscheint nicht unter Verbinden — es muss zuerst VERBUNDEN werden (Token auf der Seite Geräte einfügen). Nur das Benennen in Meine Netzwerke genügt nicht.",
                "„Dienst läuft nicht“ — PC neu starten oder SOLMELIA neu installieren.",
                "„Ungültiges Token/Schlüssel“ — das ganze Token ohne zusätzliche Leerzeichen kopieren; das in Meine Netzwerke angezeigte Token verwenden.",
                "„Gerätelimit erreicht“ — Ihr Tarif erlaubt eine feste Anzahl; Gerät entfernen oder upgraden.",
            },
            "Weitere Hilfe nötig? Support: support@helpdesk.example"),

        ["ru"] = new Doc(
            "Настройка SOLMELIA и подключение устройств",
            "Создайте свою частную зашифрованную сеть и подключите к ней все устройства за несколько шагов.",
            "Как работает SOLMELIA",
            "SOLMELIA даёт вам ОДНУ частную сеть, которую совместно используют несколько устройств. Главное: нужно установить SOLMELIA на КАЖДОЕ устройство и привязать это устройство из его собственного приложения — кнопки «добавить устройство отсюда» нет, потому что устройство можно привязать только когда вы им пользуетесь. После привязки каждое устройство получает безопасный адрес в вашей сети и достигает остальных через наш скрытый сервер — без открытия портов и ввода адресов. Весь трафик идёт через стандартный порт HTTPS (443), поэтому работает почти на любом подключении.",
            new (string, string)[] {
                ("Активируйте — на каждом устройстве", "Откройте SOLMELIA, введите имя и e-mail, затем активируйте лицензионным ключом (или начните 30-дневный бесплатный период). Сделайте это на КАЖДОМ устройстве, которое хотите привязать. Регистрация хранится на этом устройстве и не запрашивается снова после обновлений."),
                ("Это устройство = ваша отправная точка", "Откройте вкладку Мои сети. У вас уже есть готовая сеть «Основная». Всё, что вы привяжете к ОДНОЙ сети, видит друг друга. Чтобы разделить площадки/группы, добавьте ещё: имя и число устройств, затем Добавить."),
                ("Привяжите ЭТО устройство — один клик", "В «Мои сети» в строке нужной сети нажмите значок СВЯЗИ (цепочка). Это устройство входит в сеть и сразу подключается — ничего копировать не нужно. (Другой способ: откройте Устройства, вставьте токен сети, нажмите Подключить устройство.)"),
                ("Добавьте ДРУГОЕ устройство", "Теперь перейдите ко второму устройству. Установите и активируйте SOLMELIA (шаг 1), затем привяжите его к ТОЙ ЖЕ сети — либо значком СВЯЗИ в его собственных «Мои сети», либо на этом устройстве нажмите значок КОПИРОВАТЬ, отправьте токен на другое устройство и вставьте его там на странице Устройства. Помните: каждое устройство привязывается со своего экрана."),
                ("Подключитесь — теперь они вместе", "Привязка подключает каждое устройство автоматически. Чтобы переподключиться позже или сменить сеть, откройте Подключение, нажмите Обновить, выберите сеть, затем Подключить. Устройства в одной сети теперь в общей изолированной частной сети и достигают друг друга."),
            },
            "О вашем токене",
            "Ваш токен начинается с <code>v2.</code> и привязан к числу устройств тарифа. Получите его на вкладке Мои сети (Копировать), в письме активации или у реселлера.",
            "Устранение неполадок",
            new[] {
                "«Где добавить второе устройство?» — Не с этого устройства. Установите SOLMELIA на другом устройстве, активируйте, затем привяжите ТО устройство к той же сети (его значок СВЯЗИ или вставьте скопированный здесь токен). Каждое устройство входит со своего экрана.",
                "Чтобы все могли достичь машины на другой площадке (например, сервер или принтер в офисной сети), привяжите устройство, находящееся в той сети, как ШЛЮЗ (значок глобуса в «Мои сети») — оно станет дверью, через которую остальные достигают эту локальную сеть.",
                "«Не удалось связаться с сервером» — убедитесь, что у вас ПОСЛЕДНЯЯ версия (откройте приложение; оно предложит обновиться). Весь трафик использует порт 443, работающий почти в любой сети.",
                "Созданная сеть не видна в «Подключение» — её сначала нужно ПРИВЯЗАТЬ (вставьте токен на странице Устройства). Просто назвать её в «Мои сети» недостаточно.",
                "«Служба не запущена» — перезагрузите ПК или переустановите SOLMELIA.",
                "«Неверный токен/ключ» — скопируйте токен целиком без лишних пробелов; используйте токен из «Мои сети».",
                "«Достигнут лимит устройств» — тариф разрешает определённое число; удалите устройство или обновите тариф.",
            },
            "Нужна помощь? Поддержка: support@helpdesk.example"),

        ["uk"] = new Doc(
            "Налаштування SOLMELIA і підключення пристроїв",
            "Створіть власну приватну зашифровану мережу та підключіть до неї всі пристрої за кілька кроків.",
            "Як працює SOLMELIA",
            "SOLMELIA дає вам ОДНУ приватну мережу, яку спільно використовують кілька пристроїв. Головне: потрібно встановити SOLMELIA на КОЖНОМУ пристрої й прив'язати цей пристрій із його власного застосунку — кнопки «додати пристрій звідси» немає, бо пристрій можна прив'язати лише коли ви ним користуєтесь. Після прив'язки кожен пристрій отримує безпечну адресу у вашій мережі й досягає інших через наш прихований сервер — без відкриття портів і введення адрес. Увесь трафік іде через стандартний порт HTTPS (443), тож працює майже на будь-якому з'єднанні.",
            new (string, string)[] {
                ("Активуйте — на кожному пристрої", "Відкрийте SOLMELIA, введіть ім'я та e-mail, потім активуйте ліцензійним ключем (або почніть 30-денний безкоштовний період). Зробіть це на КОЖНОМУ пристрої, який хочете прив'язати. Ваша реєстрація зберігається на цьому пристрої й не запитується знову після оновлень."),
                ("Цей пристрій = ваша відправна точка", "Відкрийте вкладку Мої мережі. У вас уже є готова мережа «Основна». Усе, що ви прив'яжете до ОДНІЄЇ мережі, бачить одне одного. Щоб розділити майданчики/групи, додайте ще: назву та кількість пристроїв, потім Додати."),
                ("Прив'яжіть ЦЕЙ пристрій — один клік", "У «Мої мережі» в рядку потрібної мережі натисніть значок ЗВ'ЯЗКУ (ланцюг). Цей пристрій приєднується до мережі й одразу підключається — нічого копіювати. (Інший спосіб: відкрийте Пристрої, вставте токен мережі, натисніть Підключити пристрій.)"),
                ("Додайте ІНШИЙ пристрій", "Тепер перейдіть до другого пристрою. Встановіть і активуйте SOLMELIA (крок 1), потім прив'яжіть його до ТІЄЇ Ж мережі — або значком ЗВ'ЯЗКУ в його власних «Мої мережі», або на цьому пристрої натисніть значок КОПІЮВАТИ, надішліть токен на інший пристрій і вставте його там на сторінці Пристрої. Пам'ятайте: кожен пристрій прив'язується зі свого екрана."),
                ("Підключіться — тепер вони разом", "Прив'язка підключає кожен пристрій автоматично. Щоб перепідключитися пізніше або змінити мережу, відкрийте Підключення, натисніть Оновити, оберіть мережу, потім Підключити. Пристрої в одній мережі тепер у спільній ізольованій приватній мережі й досягають одне одного."),
            },
            "Про ваш токен",
            "Ваш токен починається з <code>v2.</code> і прив'язаний до кількості пристроїв плану. Отримайте його на вкладці Мої мережі (Копіювати), у листі активації або в реселера.",
            "Усунення несправностей",
            new[] {
                "«Де додати другий пристрій?» — Не з цього пристрою. Встановіть SOLMELIA на іншому пристрої, активуйте, потім прив'яжіть ТОЙ пристрій до тієї ж мережі (його значок ЗВ'ЯЗКУ або вставте скопійований тут токен). Кожен пристрій приєднується зі свого екрана.",
                "Щоб усі досягали машини на іншому майданчику (напр. сервер чи принтер в офісній мережі), прив'яжіть пристрій, що є в тій мережі, як ШЛЮЗ (значок глобуса в «Мої мережі») — він стає дверима, через які інші досягають цю локальну мережу.",
                "«Не вдалося зв'язатися із сервером» — переконайтеся, що у вас ОСТАННЯ версія (відкрийте застосунок; він запропонує оновитися). Увесь трафік використовує порт 443, що працює майже в будь-якій мережі.",
                "Створена мережа не з'являється в «Підключення» — її спершу треба ПРИВ'ЯЗАТИ (вставте токен на сторінці Пристрої). Лише назвати її в «Мої мережі» недостатньо.",
                "«Служба не запущена» — перезавантажте ПК або перевстановіть SOLMELIA.",
                "«Недійсний токен/ключ» — скопіюйте токен повністю без зайвих пробілів; використайте токен із «Мої мережі».",
                "«Досягнуто ліміту пристроїв» — план дозволяє певну кількість; видаліть пристрій або оновіть план.",
            },
            "Потрібна допомога? Підтримка: support@helpdesk.example"),
    };
}
