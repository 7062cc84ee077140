using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using SolmeLia.Desktop.Licensing;

namespace SolmeLia.Desktop.Services;

/// <summary>
/// الخفارة — إلزام التحديث.
///
/// يُجلب مانيفست الإصدارات الموقَّع من الموقع ويُقارن إصدار البرنامج المثبّت
/// «بأدنى إصدار مسموح»؛ أيّ إصدار أقدم من الحدّ يُمنع حتى يُحدّث.
/// إن تعذّر الموقع يُستعمل المانيفست المؤخر الموقَّع، ويُمنع الدخول إن تجاوز
/// عمره 21 يوماً. إن لم يتوفّر أيّ منهما فلا منع.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public static class VersionGate
{
    /// <summary>هوية التطبيق كما في الموقع.</summary>
    public const string AppCode    = "SOLMELIA";
    public const string PrimaryHost  = "https://drarara.example";
    public const string DownloadPage = "https://drarara.example/vpn";
    private  const int    GraceDays = 21;

    /// <summary>نتيجة الفحص التي تعرضها الخفارة قبل الدخول.</summary>
    public sealed record Verdict(bool Blocked, string Message, string MessageEn, string DownloadUrl, string Latest)
    {
        public static Verdict Allow() => new(false, "", "", "", "");
    }

    /// <summary>مسار ملف تخزين المانيفست المؤخر (ProgramData).</summary>
    private static string CacheFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "drarara", AppCode, "version.json");

    /// <summary>
    /// المدقّق: يشغّل الفحص الكامل ويعيد نتيجة فقط دون إظهار أيّ شيء.
    /// </summary>
    public static async Task<Verdict> CheckAsync(Version installed)
    {
        // المفتاح: من المخزَّن محلياً أو من الموقع.
        var pubKey = await ResolveKeyAsync();

        // 1) من الموقع: مانيفست الإصدارات (لكل تطبيق).
        var manifest = await FetchAsync();
        // The fresh manifest is used only when both it and a key are present and its signature
        // checks out; otherwise the cached copy is tried.
        if (manifest is not null && pubKey is not null && VerifySig(manifest, pubKey))
        {
            // The fetch time is stamped here, outside the signed fields, so it sets the grace
            // window without breaking the signature.
            manifest.FetchedAt = DateTime.UtcNow;
            SaveCache(manifest);
            return DecideFromManifest(manifest, installed);
        }

        // 2) الموقع غير متاح → مانيفست مؤخر موقَّع صالح لا يتجاوز 21 يوماً.
        var cached = LoadCache();
        if (cached is not null && pubKey is not null && VerifySig(cached, pubKey))
        {
            var v = DecideFromManifest(cached, installed);
            // A cached manifest that blocks still blocks however old it is; age only matters when
            // it would allow.
            if (v.Blocked) return v; // المانيفست المؤخر يمنع.
            // After GraceDays (21) without a fresh fetch the user is blocked, e.g. fetched 22 days
            // ago while offline means blocked.
            if ((DateTime.UtcNow - cached.FetchedAt).TotalDays > GraceDays)
                return new Verdict(true,
                    "تعذّر التحقّق من إصدار البرنامج. اتصل بالإنترنت لتأكيد أحدث إصدار.",
                    "Could not verify your version. Connect to the internet to confirm the latest release.",
                    PickUrl(cached.DownloadUrl), cached.Latest);
            // No usable key or no valid cache at all falls through to allow, so a first run with
            // no network is never blocked.
            return Verdict.Allow();
        }

        // 3) لا موقع ولا مانيفست مؤخر صالح ⇒ لا منع.
        return Verdict.Allow();
    }

    /// <summary>قرار من مانيفست موقَّع (من الموقع أو المؤخر): إصدار قديم = منع.</summary>
    private static Verdict DecideFromManifest(Manifest m, Version installed)
    {
        // A missing or unparseable minRequired never blocks. Example: installed 1.2.0 with
        // minRequired 1.3 is blocked; 1.3.0 is not.
        if (TryVer(m.MinRequired, out var min) && installed < min)
        {
            var ar = string.IsNullOrWhiteSpace(m.Message) ? DefaultMsgAr(m.Latest) : m.Message;
            var en = string.IsNullOrWhiteSpace(m.MessageEn) ? DefaultMsgEn(m.Latest) : m.MessageEn;
            return new Verdict(true, ar, en, PickUrl(m.DownloadUrl), m.Latest);
        }
        return Verdict.Allow();
    }

    /// <summary>رابط التنزيل: من المانيفست، وإلا صفحة التنزيل المركزية.</summary>
    private static string PickUrl(string u) => string.IsNullOrWhiteSpace(u) ? DownloadPage : u;

    private static string DefaultMsgAr(string v) => $"يتوفّر إصدار جديد ({v}) ويجب التحديث للمتابعة.";
    private static string DefaultMsgEn(string v) => $"A new version ({v}) is required. Please update to continue.";

    // -------- الشبكة / المفتاح / التوقيع --------

    private static async Task<Manifest?> FetchAsync()
    {
        try
        {
            // Both the client timeout and the token are 6 seconds, so an unreachable host delays
            // startup by about that much.
            using var http = new HttpClient { BaseAddress = new Uri(PrimaryHost), Timeout = TimeSpan.FromSeconds(6) };
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(6));
            var resp = await http.GetAsync($"/api/Version.aspx?app={AppCode}", cts.Token);
            if (!resp.IsSuccessStatusCode) return null;
            return JsonSerializer.Deserialize<Manifest>(await resp.Content.ReadAsStringAsync(cts.Token));
        }
        catch { return null; }
    }

    private static async Task<string?> ResolveKeyAsync()
    {
        // A locally held key is preferred so verification still works offline against the cache.
        var cached = LicenseKeyProvider.Cached();
        if (cached is not null) return cached;
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri(PrimaryHost), Timeout = TimeSpan.FromSeconds(6) };
            return await LicenseKeyProvider.EnsureAsync(http);
        }
        catch { return null; }
    }

    private static bool VerifySig(Manifest m, string pubKeyPem)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(m.Signature)) return false;
            using var rsa = RSA.Create();
            rsa.ImportFromPem(pubKeyPem);
            // Only the four canonical fields are signed; Message, MessageEn and FetchedAt can
            // change without failing verification.
            var data = Encoding.UTF8.GetBytes(m.Canonical());
            var sig  = Convert.FromBase64String(m.Signature);
            return rsa.VerifyData(data, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch { return false; }
    }

    private static void SaveCache(Manifest m)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile)!);
            // Write failures are ignored, which only means the next offline start may find no
            // cache and allow.
            File.WriteAllText(CacheFile, JsonSerializer.Serialize(m));
        }
        catch { }
    }

    private static Manifest? LoadCache()
    {
        try { return File.Exists(CacheFile) ? JsonSerializer.Deserialize<Manifest>(File.ReadAllText(CacheFile)) : null; }
        catch { return null; }
    }

    private static bool TryVer(string? s, out Version v)
    {
        v = new Version(0, 0);
        // Version.TryParse needs at least major.minor, so a single number such as "3" fails and is
        // treated as no minimum.
        return !string.IsNullOrWhiteSpace(s) && Version.TryParse(s.Trim(), out v!);
    }

    /// <summary>مانيفست الإصدارات (مطابق للخادم).</summary>
    private sealed class Manifest
    {
        [JsonPropertyName("app")]         public string App         { get; set; } = "";
        [JsonPropertyName("latest")]      public string Latest      { get; set; } = "";
        [JsonPropertyName("minRequired")] public string MinRequired { get; set; } = "";
        [JsonPropertyName("downloadUrl")] public string DownloadUrl { get; set; } = "";
        [JsonPropertyName("message")]     public string Message     { get; set; } = "";
        [JsonPropertyName("messageEn")]   public string MessageEn   { get; set; } = "";
        [JsonPropertyName("signature")]   public string Signature   { get; set; } = "";
        // وقت جلب النسخة المؤخرة (احتياطي آخر). يُتجاهل في التوقيع.
        [JsonPropertyName("fetchedAt")]   public DateTime FetchedAt { get; set; }
        // Canonical = app|latest|minRequired|downloadUrl (يطابق الخادم).
        public string Canonical() => $"{App}|{Latest}|{MinRequired}|{DownloadUrl}";
    }
}
