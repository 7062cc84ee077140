/*
 * Calls a Hub admin HTTP API to list networks and peers and to create a network, turning the JSON
 * replies into HubNetwork and HubPeer objects. Each public call builds a fresh HttpClient through
 * Make. That client sends Basic credentials from User and Pass and checks the server certificate
 * with AcceptPinnedSpki. Request URLs join BaseUrl with a fixed path, so set the properties before
 * a call; later changes apply from the next call. A non-success status throws an exception
 * carrying the status code and the reply body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace SolmeLia.Desktop.Services;

/// <summary>
/// Hub admin API client.
/// Pins the server's cert by its SPKI hash instead of trusting a CA-signed
/// cert, so only the expected Hub key is accepted whatever the cert's
/// issuer or subject says.
/// </summary>
public class HubClient
{
    public string BaseUrl { get; set; } = "https://10.10.20.1:8090";
    public string User { get; set; } = "admin";
    public string Pass { get; set; } = "";

    /// <summary>
    /// base64(sha256(SubjectPublicKeyInfo DER)) of the admin Hub cert.
    /// </summary>
    private const string SpkiPin = "q0+GTlm+YAktyhJ0vUIVUyqTL/oVHd1MhO6Nl65oXbM=";

    /// <summary>
    /// Web defaults match JSON names without regard to case, so the lowercase and snake_case
    /// property names below bind directly to the Hub's fields.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Accepts EXACTLY (and only) the pinned cert SPKI — the cert's
    /// Issuer/Subject/thumbprint are irrelevant.</summary>
    private static bool AcceptPinnedSpki(
        System.Net.Http.HttpRequestMessage _,
        System.Security.Cryptography.X509Certificates.X509Certificate2? cert,
        System.Security.Cryptography.X509Certificates.X509Chain? __,
        System.Net.Security.SslPolicyErrors ___)
    {
        if (cert == null) return false;
        try
        {
            // The chain and the policy errors are ignored, so a self-signed or wrongly named
            // certificate passes whenever its key hash equals SpkiPin.
            var spki = Convert.ToBase64String(
                System.Security.Cryptography.SHA256.HashData(
                    cert.PublicKey.ExportSubjectPublicKeyInfo()));
            return spki == SpkiPin;
        }
        catch
        {
            // A failure while exporting or hashing the key rejects the connection instead of
            // throwing out of the TLS handshake.
            return false;
        }
    }

    private HttpClient Make()
    {
        // Accept only the pinned Hub certificate.
        var h = new HttpClientHandler { ServerCertificateCustomValidationCallback = AcceptPinnedSpki };
        var c = new HttpClient(h) { Timeout = TimeSpan.FromSeconds(20) };
        // The credentials are read when the client is built, so User "admin" with Pass "x" encodes
        // "admin:x" for this call only.
        var cred = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{User}:{Pass}"));
        c.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", cred);
        return c;
    }

    private string Url(string path) => BaseUrl.TrimEnd('/') + path;

    public async Task<List<HubNetwork>> ListNetworksAsync()
    {
        using var c = Make();
        var resp = await c.GetAsync(Url("/api/networks"));
        var body = await resp.Content.ReadAsStringAsync();
        // The body is read before the status check so that the exception message can include the
        // Hub's reply.
        if (!resp.IsSuccessStatusCode) throw new Exception($"Hub {(int)resp.StatusCode}: {body}");
        // A JSON null body returns an empty list rather than null, and a missing "networks" key
        // falls back to the envelope's empty default.
        return JsonSerializer.Deserialize<NetworksEnvelope>(body, Json)?.networks ?? new List<HubNetwork>();
    }

    public async Task<List<HubPeer>> ListPeersAsync()
    {
        using var c = Make();
        var resp = await c.GetAsync(Url("/api/peers"));
        var body = await resp.Content.ReadAsStringAsync();
        if (!resp.IsSuccessStatusCode) throw new Exception($"Hub {(int)resp.StatusCode}: {body}");
        return JsonSerializer.Deserialize<PeersEnvelope>(body, Json)?.peers ?? new List<HubPeer>();
    }

    public async Task<HubNetwork> CreateNetworkAsync(string name, int maxDevices)
    {
        using var c = Make();
        // The camelCase policy leaves max_devices as written, so the Hub receives the snake_case
        // key.
        var resp = await c.PostAsJsonAsync(Url("/api/networks"), new { name, max_devices = maxDevices }, Json);
        var body = await resp.Content.ReadAsStringAsync();
        if (!resp.IsSuccessStatusCode) throw new Exception($"Hub {(int)resp.StatusCode}: {body}");
        // If the reply deserializes to null, a placeholder carrying only the requested name is
        // returned.
        return JsonSerializer.Deserialize<HubNetwork>(body, Json) ?? new HubNetwork { name = name };
    }

    private class NetworksEnvelope { public List<HubNetwork> networks { get; set; } = new(); }
    private class PeersEnvelope { public List<HubPeer> peers { get; set; } = new(); }
}

public class HubNetwork
{
    public string name { get; set; } = "";
    public string subnet { get; set; } = "";
    public string token { get; set; } = "";
    public int devices { get; set; }
    public int max_devices { get; set; }
}

public class HubPeer
{
    public string id { get; set; } = "";
    public string name { get; set; } = "";
    public string tenant { get; set; } = "";
    public string vpn_ip { get; set; } = "";
    public string type { get; set; } = "";
    public bool online { get; set; }
}
