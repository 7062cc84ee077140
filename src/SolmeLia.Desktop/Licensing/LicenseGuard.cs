using System.IO;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolmeLia.Desktop.Licensing;

/// <summary>
/// Evaluates the current license state from the local token file.
/// </summary>
[SupportedOSPlatform("windows")]
public class LicenseGuard
{
    public const bool RequireSignedToken = true;

    // "Buy" button URL — Buy.aspx server endpoint OR local purchase page
    private static string _buyUrl = "https://product.example/buy.html?app=SOLMELIA";
    private static string _fallbackBuyUrl = "https://central.example/api/Buy.aspx?app=SOLMELIA";

    private readonly LicenseStore _store;
    private readonly string _publicKeyPem;

    /// <summary>
    /// A blank or whitespace argument keeps the current URL, so either URL can be overridden alone.
    /// </summary>
    public static void ConfigureBuyUrls(string primary, string fallback)
    {
        if (!string.IsNullOrWhiteSpace(primary)) _buyUrl = primary;
        if (!string.IsNullOrWhiteSpace(fallback)) _fallbackBuyUrl = fallback;
    }

    /// <summary>
    /// The plan is escaped and appended with '&amp;' when the base URL already has a query,
    /// otherwise with '?'; for example, plan "pro" on the default URL ends in "...&amp;plan=pro".
    /// Failures to launch the browser are swallowed.
    /// </summary>
    public static void OpenBuyInBrowser(string? plan = null)
    {
        var baseUrl = PickReachable(_buyUrl, _fallbackBuyUrl);
        var url = baseUrl + (string.IsNullOrEmpty(plan) ? "" : (baseUrl.Contains('?') ? "&" : "?") + "plan=" + Uri.EscapeDataString(plan));
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
    }

    /// <summary>
    /// This sends a HEAD request to the primary's scheme and host root and blocks for up to 1.5 s.
    /// Exceptions, timeouts and 5xx responses return the fallback, which is itself never probed.
    /// </summary>
    private static string PickReachable(string primary, string fallback)
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(1500) };
            var uri = new Uri(primary);
            var probe = new HttpRequestMessage(HttpMethod.Head, uri.Scheme + "://" + uri.Host + "/");
            var r = http.Send(probe);
            // Any 2xx/3xx/4xx = server is there. Only network failure / 5xx triggers fallback.
            if ((int)r.StatusCode < 500) return primary;
        }
        catch { }
        return fallback;
    }

    public LicenseGuard(LicenseStore store, string publicKeyPem)
    {
        _store = store;
        _publicKeyPem = publicKeyPem;
    }

    /// <summary>
    /// The first failing check decides the state. Machine and expiry are checked only after the
    /// signature holds, so those payload fields are trusted only once signed.
    /// </summary>
    public LicenseState Check()
    {
        var token = _store.Load();
        if (token is null) return LicenseState.NotActivated;

        if (string.IsNullOrEmpty(token.Signature))
            return LicenseState.Tampered;

        if (string.IsNullOrEmpty(_publicKeyPem))
            return LicenseState.NotActivated; // treat as not yet activated rather than blocking

        if (!LicenseVerifier.Verify(token, _publicKeyPem))
            return LicenseState.Tampered;

        var current = MachineFingerprint.Compute();
        // Case is ignored because Compute returns upper-case hex.
        if (!string.Equals(token.Payload.MachineFingerprint, current, StringComparison.OrdinalIgnoreCase))
            return LicenseState.WrongMachine;

        // A null expiry means the licence never lapses. Expiry is compared against UTC.
        if (token.Payload.ExpiresAt is { } exp && exp < DateTime.UtcNow)
            return LicenseState.Expired;

        return LicenseState.Valid;
    }

    public LicenseToken? CurrentToken() => _store.Load();
}

/// <summary>
/// Loads the license-server public key and caches it locally so the client can
/// verify tokens even when the env-var/build-time key is missing or outdated.
/// </summary>
[SupportedOSPlatform("windows")]
public static class LicenseKeyProvider
{
    public const string ProductCode = "SOLMELIA";

    private static string CacheFile => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "a1-soft", ProductCode, "license_pubkey.pem");

    /// <summary>Return the key from the environment or the cached PEM if present and parseable (no network).</summary>
    public static string? Cached()
    {
        // The environment variable wins over the cache and is never written to it.
        var env = Environment.GetEnvironmentVariable("SOLMELIA_LICENSE_PUBKEY");
        if (IsUsable(env)) return env!.Trim();
        try
        {
            if (File.Exists(CacheFile))
            {
                var txt = File.ReadAllText(CacheFile);
                if (IsUsable(txt)) return txt.Trim();
            }
        }
        catch { }
        return null;
    }

    /// <summary>Try to fetch from server and cache. Tries the primary client first,
    /// then the fallback client, and returns the first key that is found.</summary>
    public static async Task<string?> EnsureAsync(HttpClient primary, HttpClient? fallback = null, CancellationToken ct = default)
    {
        // When an environment or cached key exists, this never calls the server, so an existing
        // cached key is not refreshed here.
        var existing = Cached();
        if (existing != null) return existing;
        // The fallback is asked only when the primary yields no usable key, and only a fetched key
        // is saved.
        var pem = await FetchAsync(primary, ct)
                ?? (fallback != null ? await FetchAsync(fallback, ct) : null);
        if (pem != null) Save(pem);
        return pem;
    }

    private static async Task<string?> FetchAsync(HttpClient http, CancellationToken ct)
    {
        try
        {
            var resp = await http.GetAsync("/api/PublicKey.aspx?app=" + ProductCode, ct);
            if (!resp.IsSuccessStatusCode) return null;
            var body = (await resp.Content.ReadAsStringAsync(ct)).Trim();
            // A JSON body is searched for pem, publicKey, then key, and the first usable string
            // wins. A JSON body with none of these yields null and is not retried as raw PEM.
            if (body.StartsWith('{'))
            {
                using var doc = JsonDocument.Parse(body);
                foreach (var alt in new[] { "pem", "publicKey", "key" })
                    if (doc.RootElement.TryGetProperty(alt, out var p) &&
                        p.ValueKind == JsonValueKind.String)
                    {
                        var s = p.GetString();
                        if (IsUsable(s)) return s!.Trim();
                    }
                return null;
            }
            return IsUsable(body) ? body : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Write errors are swallowed, and the key is then fetched again on the next EnsureAsync.
    /// </summary>
    public static void Save(string pem)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile)!);
            File.WriteAllText(CacheFile, pem.Trim() + "\n");
        }
        catch { }
    }

    /// <summary>Returns true if the string parses as an RSA public key PEM.</summary>
    public static bool IsUsable(string? pem)
    {
        // Only "BEGIN PUBLIC KEY" blocks pass, so an "RSA PUBLIC KEY" block is rejected before
        // parsing.
        if (string.IsNullOrWhiteSpace(pem) || !pem.Contains("BEGIN PUBLIC KEY")) return false;
        try { using var rsa = System.Security.Cryptography.RSA.Create(); rsa.ImportFromPem(pem); return true; }
        catch { return false; }
    }
}
