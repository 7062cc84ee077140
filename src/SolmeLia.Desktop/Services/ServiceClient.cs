using SolmeLia.Desktop.Models;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace SolmeLia.Desktop.Services;

/// <summary>Talks to the in-machine elevated service over http://127.0.0.1:48710.</summary>
public class ServiceClient
{
    /// <summary>
    /// Every request goes through SvcAuthHandler; the 20-second timeout applies to all calls except
    /// the health check, which uses its own 3-second cancellation.
    /// </summary>
    private readonly HttpClient _http = new(new SvcAuthHandler())
    {
        BaseAddress = new Uri("http://127.0.0.1:48710"),
        Timeout     = TimeSpan.FromSeconds(20),
    };

    // Sends the local service token (ProgramData\SOLMELIA\svc.token) on every call.
    private sealed class SvcAuthHandler : DelegatingHandler
    {
        private static readonly string TokenPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SOLMELIA", "svc.token");
        public SvcAuthHandler() : base(new HttpClientHandler()) { }
        /// <summary>
        /// The token file is read on every request, so a token the service rewrites takes effect
        /// without restarting the client.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            try
            {
                if (File.Exists(TokenPath))
                {
                    var tok = File.ReadAllText(TokenPath).Trim();
                    if (!string.IsNullOrEmpty(tok))
                        request.Headers.TryAddWithoutValidation("X-SOLMELIA-Token", tok);
                }
            }
            catch { /* token unreadable — send without it */ }
            // A missing or unreadable token never stops the request; it is sent without the header
            // and the service decides how to answer.
            return base.SendAsync(request, ct);
        }
    }

    public async Task<bool> IsServiceUpAsync()
    {
        try
        {
            // Kept short so a stopped service is reported quickly instead of waiting the full
            // 20-second client timeout.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            var r = await _http.GetAsync("/svc/health", cts.Token);
            return r.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    public async Task LoginAsync(string controlPlaneUrl, string token)
    {
        var r = await _http.PostAsJsonAsync("/svc/login", new { controlPlaneUrl, token });
        r.EnsureSuccessStatusCode();
    }

    public async Task<JoinResponse> JoinAsync(string token,
                                              string? hubUrl = null,
                                              string? deviceName = null,
                                              string? siteCidr = null,
                                              string? fingerprint = null)
    {
        // Optional values are sent as empty strings rather than null, so every field is always
        // present in the JSON body.
        var resp = await _http.PostAsJsonAsync("/svc/join",
            new { hubUrl = hubUrl ?? "", token, deviceName = deviceName ?? "", siteCidr = siteCidr ?? "", fingerprint = fingerprint ?? "" });
        if (!resp.IsSuccessStatusCode)
        {
            // Error bodies are read as JoinResponse for its Error text; when that is null or absent,
            // or the body is empty or not JSON, the message falls back to the HTTP status code.
            var err = await ReadErrorAsync(resp);
            throw new InvalidOperationException(err?.Error ?? $"join failed (HTTP {(int)resp.StatusCode})");
        }
        // A success response with a null JSON body yields a default JoinResponse instead of null.
        return await resp.Content.ReadFromJsonAsync<JoinResponse>()
               ?? new JoinResponse();
    }

    /// <summary>The service's error body as JoinResponse; null when it is empty or not JSON.</summary>
    private static async Task<JoinResponse?> ReadErrorAsync(HttpResponseMessage resp)
    {
        try { return await resp.Content.ReadFromJsonAsync<JoinResponse>(); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    public async Task<List<ServerInfo>> GetServersAsync()
    {
        var resp = await _http.GetFromJsonAsync<ServersResponse>("/svc/servers");
        return resp?.Servers ?? new();
    }

    /// <summary>Remove a network profile locally (the one carrying <paramref name="id"/>).</summary>
    public async Task DeleteNetworkAsync(string id)
    {
        var resp = await _http.PostAsJsonAsync("/svc/networks/delete", new { id });
        if (!resp.IsSuccessStatusCode)
        {
            var err = await ReadErrorAsync(resp);
            throw new InvalidOperationException(err?.Error ?? $"delete network failed (HTTP {(int)resp.StatusCode})");
        }
    }

    /// <summary>
    /// Add a network profile through the local service:
    ///   POST /svc/networks/add  { name, profile, token }
    /// Returns without connecting.
    /// </summary>
    public async Task AddNetworkAsync(string name, string profileJson, string token)
    {
        // Parsing first makes malformed profile JSON throw here before anything is sent; Clone
        // keeps the element usable after the document is disposed.
        using var doc = System.Text.Json.JsonDocument.Parse(profileJson);
        var resp = await _http.PostAsJsonAsync("/svc/networks/add",
            new { name, profile = doc.RootElement.Clone(), token = token ?? "" });
        if (!resp.IsSuccessStatusCode)
        {
            var err = await ReadErrorAsync(resp);
            throw new InvalidOperationException(err?.Error ?? $"add network failed (HTTP {(int)resp.StatusCode})");
        }
    }

    /// <summary>Rename a saved network.</summary>
    public async Task RenameNetworkAsync(string id, string name)
    {
        var resp = await _http.PostAsJsonAsync("/svc/networks/rename", new { id, name });
        if (!resp.IsSuccessStatusCode)
        {
            var err = await ReadErrorAsync(resp);
            throw new InvalidOperationException(err?.Error ?? $"rename failed (HTTP {(int)resp.StatusCode})");
        }
    }

    /// <summary>
    /// Any non-success status throws HttpRequestException, unlike the join and network calls, which
    /// surface the service's error text.
    /// </summary>
    public async Task<StatusResponse> ConnectAsync(string region, string protocol)
    {
        var resp = await _http.PostAsJsonAsync("/svc/connect",
            new { region, protocol });
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadFromJsonAsync<StatusResponse>()
               ?? new StatusResponse();
    }

    public async Task<StatusResponse> DisconnectAsync()
    {
        // No body is sent; the service needs no arguments to disconnect.
        var resp = await _http.PostAsync("/svc/disconnect", content: null);
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadFromJsonAsync<StatusResponse>()
               ?? new StatusResponse();
    }

    public async Task<StatusResponse> GetStatusAsync()
    {
        return await _http.GetFromJsonAsync<StatusResponse>("/svc/status")
               ?? new StatusResponse();
    }

    /// <summary>Ask the elevated service to set up this machine as a RustDesk
    /// target with the given password; <paramref name="enable"/> is passed on.</summary>
    public async Task SetupRustDeskTargetAsync(string password, bool enable)
    {
        var resp = await _http.PostAsJsonAsync("/svc/rustdesk/setup",
            new { password, enable });
        if (!resp.IsSuccessStatusCode)
        {
            var err = await ReadErrorAsync(resp);
            throw new InvalidOperationException(
                err?.Error ?? $"remote-control setup failed (HTTP {(int)resp.StatusCode})");
        }
    }

    /// <summary>The peers of this network as reported by the service (gated by
    /// the token); an empty list on any failure.</summary>
    public async Task<List<CustPeer>> MyPeersAsync(string token)
    {
        // Every failure, including a non-success status or an unreachable service, collapses to an
        // empty list, so "no peers" and "error" look the same.
        try
        {
            var resp = await _http.PostAsJsonAsync("/svc/my-peers", new { token });
            if (!resp.IsSuccessStatusCode) return new List<CustPeer>();
            var env = await resp.Content.ReadFromJsonAsync<MyPeersEnvelope>();
            return env?.peers ?? new List<CustPeer>();
        }
        catch { return new List<CustPeer>(); }
    }

    /// <summary>
    /// Property name is lowercase so it matches the "peers" key with the default case-sensitive
    /// JSON options.
    /// </summary>
    private class MyPeersEnvelope { public List<CustPeer> peers { get; set; } }

    // ---- File transfer ----
    /// <summary>Pass the transfer secret for this network to the service.</summary>
    public async Task SetupTransferAsync(string secret)
    {
        var resp = await _http.PostAsJsonAsync("/svc/xfer/setup", new { secret });
        resp.EnsureSuccessStatusCode();
    }

    /// <summary>This peer's transfer QR.</summary>
    public async Task<XferQr> GetTransferQrAsync()
    {
        return await _http.GetFromJsonAsync<XferQr>("/svc/xfer/qr") ?? new XferQr();
    }

    /// <summary>Queue a send of <paramref name="path"/> to a scanned device.</summary>
    public async Task SendFileAsync(string target, string path, string code)
    {
        var resp = await _http.PostAsJsonAsync("/svc/xfer/send",
            new { target, path, code });
        if (!resp.IsSuccessStatusCode)
        {
            var err = await ReadErrorAsync(resp);
            throw new InvalidOperationException(err?.Error ?? $"send failed (HTTP {(int)resp.StatusCode})");
        }
    }

    public async Task<XferStatus> GetTransferStatusAsync()
    {
        return await _http.GetFromJsonAsync<XferStatus>("/svc/xfer/status") ?? new XferStatus();
    }
}

public class ServersResponse
{
    [JsonPropertyName("servers")]
    public List<ServerInfo> Servers { get; set; } = new();
}

public class JoinResponse
{
    [JsonPropertyName("error")]   public string? Error { get; set; }
    [JsonPropertyName("ip")]      public string Ip { get; set; } = "";
    [JsonPropertyName("network")] public string Network { get; set; } = "";
}

public class StatusResponse
{
    /// <summary>idle, connecting, connected, reconnecting or error, as the state.* strings.</summary>
    [JsonPropertyName("state")]    public string State { get; set; } = "idle";
    [JsonPropertyName("region")]   public string Region { get; set; } = "";
    [JsonPropertyName("protocol")] public string Protocol { get; set; } = "";
}

/// <summary>
/// Lowercase property names match the service's JSON keys as they are, like HubPeer.
/// </summary>
public class CustPeer
{
    public string name { get; set; } = "";
    public string ip { get; set; } = "";
    public bool online { get; set; }
    public string linked { get; set; } = "";
}

public class XferQr
{
    [JsonPropertyName("uri")]    public string Uri { get; set; } = "";
    [JsonPropertyName("secret")] public string Secret { get; set; } = "";
}

public class XferStatus
{
    [JsonPropertyName("file")]    public string File { get; set; } = "";
    [JsonPropertyName("percent")] public int Percent { get; set; }
    [JsonPropertyName("done")]    public bool Done { get; set; }
    [JsonPropertyName("error")]   public string? Error { get; set; }
}
