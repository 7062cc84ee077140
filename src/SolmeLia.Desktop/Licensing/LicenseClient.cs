/*
 * Requests an activation, a trial or an existing licence from the license server, and accepts the
 * returned token only after checks. Each public method computes the machine fingerprint once and
 * builds a request record. It sends the record through PostWithFallbackAsync, then passes the
 * response and the same fingerprint to ParseAsync. The post goes to the primary client first. It
 * goes to the optional fallback client on a transport error, a cancelled or timed-out request, a
 * 5xx or a 404. ParseAsync rejects error responses, empty or unsigned tokens, tokens failing
 * signature verification and tokens bound to another fingerprint.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeLia.Desktop.Licensing;

/// Calls the SOLMELIA license server.
[SupportedOSPlatform("windows")]
public class LicenseClient
{
    private readonly HttpClient _http;
    /// <summary>
    /// Null when no usable fallback URL was given; every fallback branch checks this first.
    /// </summary>
    private readonly HttpClient? _fallback;
    private readonly string _productCode;

    public LicenseClient(string serverBaseUrl, string productCode = "SOLMELIA",
        string? fallbackUrl = null)
    {
        // Both clients get a 15-second timeout, which surfaces as a TaskCanceledException that
        // PostWithFallbackAsync treats as grounds to try the fallback.
        _http = new HttpClient
        {
            BaseAddress = new Uri(serverBaseUrl),
            Timeout = TimeSpan.FromSeconds(15),
        };
        _productCode = productCode;
        // A null, empty or whitespace-only fallback URL leaves _fallback null, so requests go only
        // to the primary server.
        if (!string.IsNullOrWhiteSpace(fallbackUrl))
            _fallback = new HttpClient
            {
                BaseAddress = new Uri(fallbackUrl!),
                Timeout = TimeSpan.FromSeconds(15),
            };
    }

    /// Activate by license key.
    public async Task<ActivationResult> ActivateAsync(string licenseKey,
        string name, string email, CancellationToken ct = default)
    {
        // The same fingerprint value is sent and later compared with the token, so a token issued
        // for another machine is rejected.
        var fp = MachineFingerprint.Compute();
        var req = new ActivationRequest
        {
            LicenseKey = licenseKey,
            ProductCode = _productCode,
            MachineFingerprint = fp,
            CustomerName = name,
            CustomerEmail = email,
        };
        // The path is resolved against each client's BaseAddress, so the primary and fallback
        // servers must expose the same routes.
        var res = await PostWithFallbackAsync("/api/Activate.aspx", req, ct);
        return await ParseAsync(res, fp, ct);
    }

    /// Start a free trial bound to this machine. The desktop just
    /// identifies the customer and machine.
    public async Task<ActivationResult> StartTrialAsync(string name, string email,
        string phone, string company, CancellationToken ct = default)
    {
        var fp = MachineFingerprint.Compute();
        var req = new TrialRequest
        {
            ProductCode = _productCode,
            MachineFingerprint = fp,
            CustomerName = name,
            CustomerEmail = email,
            CustomerPhone = phone,
            CompanyName = company,
        };
        var res = await PostWithFallbackAsync("/api/Trial.aspx", req, ct);
        return await ParseAsync(res, fp, ct);
    }

    /// Retrieve the licence bound to this email for this machine.
    public async Task<ActivationResult> FetchLicenseAsync(string email,
        CancellationToken ct = default)
    {
        var fp = MachineFingerprint.Compute();
        var req = new MyLicenseRequest
        {
            ProductCode = _productCode,
            MachineFingerprint = fp,
            CustomerEmail = email,
        };
        var res = await PostWithFallbackAsync("/api/MyLicense.aspx", req, ct);
        return await ParseAsync(res, fp, ct);
    }

    /// <summary>
    /// The fallback response is returned as is, with no further retry, and exceptions from the
    /// fallback call reach the caller.
    /// </summary>
    private async Task<HttpResponseMessage> PostWithFallbackAsync<T>(
        string path, T body, CancellationToken ct)
    {
        try
        {
            var res = await _http.PostAsJsonAsync(path, body, CamelJson, ct);
            // A success returns the primary response directly. Without a fallback, even an error
            // response is returned this way.
            if (res.IsSuccessStatusCode || _fallback is null) return res;
            // Try fallback on 5xx or 404 — both indicate primary is unhealthy
            // or the path is wrong. Other 4xx errors don't justify a retry.
            if ((int)res.StatusCode >= 500 || res.StatusCode == System.Net.HttpStatusCode.NotFound)
                return await _fallback.PostAsJsonAsync(path, body, CamelJson, ct);
            // For example, a 400 or 401 from the primary comes back unchanged, and ParseAsync
            // turns it into a failed result.
            return res;
        }
        catch (HttpRequestException) when (_fallback is not null)
        {
            return await _fallback.PostAsJsonAsync(path, body, CamelJson, ct);
        }
        catch (TaskCanceledException) when (_fallback is not null)
        {
            // This filter also matches cancellation through ct, not just the 15-second timeout.
            return await _fallback.PostAsJsonAsync(path, body, CamelJson, ct);
        }
    }

    /// <summary>
    /// Each failed check returns success false, no token and a message; only a token that passes
    /// every check comes back with success true.
    /// </summary>
    private async Task<ActivationResult> ParseAsync(HttpResponseMessage res,
        string fingerprint, CancellationToken ct)
    {
        if (!res.IsSuccessStatusCode)
        {
            var status = (int)res.StatusCode;
            var body = await res.Content.ReadAsStringAsync(ct);
            // The raw response body goes into the message, as in "Server 503: ..." followed by the
            // body text.
            return new ActivationResult(false, null, $"Server {status}: {body}");
        }
        var token = await res.Content.ReadFromJsonAsync<LicenseToken>(
            LicenseToken.JsonOpts, ct);
        if (token is null)
            return new ActivationResult(false, null, "Empty token");
        if (string.IsNullOrEmpty(token.Signature))
            return new ActivationResult(false, null, "Unsigned token rejected");

        // Obtain the verification key from the server side rather than
        // relying solely on one built into this release.
        var pubkey = await LicenseKeyProvider.EnsureAsync(_http, _fallback, ct);
        // The key lookup uses the same primary and fallback clients; without a key, no token is
        // accepted.
        if (pubkey is null)
            return new ActivationResult(false, null, "Verification key unavailable");
        if (!LicenseVerifier.Verify(token, pubkey))
            return new ActivationResult(false, null, "Bad signature");
        // The comparison ignores case, so fingerprints that differ only in letter case still
        // match.
        if (!string.Equals(token.Payload.MachineFingerprint, fingerprint,
            StringComparison.OrdinalIgnoreCase))
            return new ActivationResult(false, null, "Token bound to different machine");
        return new ActivationResult(true, token, null);
    }

    /// <summary>
    /// Web defaults send camelCase names, so LicenseKey goes out as licenseKey.
    /// </summary>
    private static readonly JsonSerializerOptions CamelJson =
        new(JsonSerializerDefaults.Web);
}

/// <summary>
/// The ProductCode default here is always replaced by the client's product code when LicenseClient
/// builds the request.
/// </summary>
public record ActivationRequest
{
    public string LicenseKey { get; init; } = "";
    public string ProductCode { get; init; } = "SOLMELIA";
    public string MachineFingerprint { get; init; } = "";
    public string CustomerName { get; init; } = "";
    public string CustomerEmail { get; init; } = "";
}

public record TrialRequest
{
    public string ProductCode { get; init; } = "SOLMELIA";
    public string MachineFingerprint { get; init; } = "";
    public string CustomerName { get; init; } = "";
    public string CustomerEmail { get; init; } = "";
    public string CustomerPhone { get; init; } = "";
    public string CompanyName { get; init; } = "";
}
