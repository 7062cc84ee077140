// STAND-IN: not the product's SOLMELIA service. The real solmelia-svc.exe is the elevated
// Windows service (SOLMELIAService) that runs the VPN tunnel; it is another program and is not in
// this repository. This small ASP.NET Core program answers the calls that the desktop app's
// ServiceClient makes on http://127.0.0.1:48710, keeping its state in memory: it joins, saves and
// connects only in its own bookkeeping and opens no tunnel.
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

// Checks every call against a fresh random token that is written at each start to
// SOLMELIA\svc.token under CommonApplicationData, and rejects a missing or wrong X-SOLMELIA-Token
// header with 401 before any route runs. Keeps joined peers, saved networks, connection status,
// the remote-control flag and the transfer secret in one SvcState, read and written under a lock
// on that instance. The install or uninstall verb as the first argument instead registers or
// removes the Windows service through sc.exe and returns its exit code, without starting the web
// host.
if (args.Length > 0 && (args[0] == "install" || args[0] == "uninstall"))
    return ServiceSetup.Run(args[0]);

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseWindowsService(o => o.ServiceName = ServiceSetup.ServiceName);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:48710");
var app = builder.Build();

// A new token at every start, in the file that ServiceClient's SvcAuthHandler reads.
var svcToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
var tokenPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SOLMELIA", "svc.token");
Directory.CreateDirectory(Path.GetDirectoryName(tokenPath)!);
File.WriteAllText(tokenPath, svcToken);

var state = new SvcState();
IResult Error(int status, string message) => Results.Json(new { error = message }, statusCode: status);

app.Use(async (ctx, next) =>
{
    if (ctx.Request.Headers["X-SOLMELIA-Token"].ToString() != svcToken)
    {
        ctx.Response.StatusCode = 401;
        await ctx.Response.WriteAsJsonAsync(new { error = "missing or wrong service token" });
        return;
    }
    await next();
});

app.MapGet("/svc/health", () => Results.Ok(new { ok = true }));

app.MapPost("/svc/login", (LoginRequest r) =>
{
    if (string.IsNullOrWhiteSpace(r.ControlPlaneUrl) || string.IsNullOrWhiteSpace(r.Token))
        return Error(400, "controlPlaneUrl and token are required");
    lock (state) { state.ControlPlaneUrl = r.ControlPlaneUrl; state.ControlPlaneToken = r.Token; }
    return Results.Ok(new { ok = true });
});

app.MapPost("/svc/join", (JoinRequest r) =>
{
    var tenant = SvcState.TenantFromToken(r.Token);
    if (tenant is null) return Error(400, "malformed join token");
    lock (state)
    {
        var peers = state.Peers.TryGetValue(tenant, out var list) ? list : state.Peers[tenant] = new List<Peer>();
        var name = string.IsNullOrWhiteSpace(r.DeviceName) ? "device" : r.DeviceName;
        // Every join takes the next address from one counter shared by all tenants, so the first
        // join gets 10.10.20.1. Past 254 joins the address is no longer a valid host.
        var ip = $"10.10.20.{++state.LastHost}";
        peers.Add(new Peer(name, ip, true, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm"), r.SiteCidr ?? ""));
        return Results.Ok(new { ip, network = tenant });
    }
});

app.MapPost("/svc/networks/add", (AddNetworkRequest r) =>
{
    if (string.IsNullOrWhiteSpace(r.Name) || r.Profile.ValueKind != JsonValueKind.Object)
        return Error(400, "name and profile are required");
    var id = r.Profile.TryGetProperty("id", out var p) && p.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(p.GetString())
        ? p.GetString()! : r.Name;
    lock (state)
    {
        if (state.Networks.ContainsKey(id)) return Error(409, $"network '{id}' already exists");
        state.Networks[id] = new SavedNetwork(r.Name, r.Profile.Clone(), r.Token ?? "");
    }
    return Results.Ok(new { id });
});

app.MapPost("/svc/networks/delete", (NetworkRequest r) =>
{
    lock (state)
        return state.Networks.Remove(r.Id ?? "") ? Results.Ok(new { ok = true }) : Error(404, $"unknown network '{r.Id}'");
});

app.MapPost("/svc/networks/rename", (NetworkRequest r) =>
{
    if (string.IsNullOrWhiteSpace(r.Name)) return Error(400, "name is required");
    lock (state)
    {
        if (!state.Networks.TryGetValue(r.Id ?? "", out var n)) return Error(404, $"unknown network '{r.Id}'");
        state.Networks[r.Id!] = n with { Name = r.Name };
    }
    return Results.Ok(new { ok = true });
});

app.MapGet("/svc/servers", () =>
{
    var servers = new List<object>();
    lock (state)
        foreach (var n in state.Networks.Values)
        {
            if (!n.Profile.TryGetProperty("servers", out var arr) || arr.ValueKind != JsonValueKind.Array) continue;
            foreach (var s in arr.EnumerateArray())
                servers.Add(new
                {
                    id = SvcState.Text(s, "id"),
                    region = SvcState.Text(s, "region"),
                    city = SvcState.Text(s, "city"),
                    load_pct = s.TryGetProperty("load_pct", out var l) && l.TryGetInt32(out var pct) ? pct : 0,
                });
        }
    return Results.Ok(new { servers });
});

app.MapPost("/svc/connect", (ConnectRequest r) =>
{
    lock (state)
    {
        if (state.Networks.Count == 0 && state.Peers.Count == 0)
            return Error(409, "no network saved or joined");
        state.Status = new Status("connected", r.Region ?? "", r.Protocol ?? "");
        return Results.Ok(state.Status);
    }
});

app.MapPost("/svc/disconnect", () =>
{
    lock (state) { state.Status = new Status("idle", "", ""); return Results.Ok(state.Status); }
});

app.MapGet("/svc/status", () => { lock (state) return Results.Ok(state.Status); });

app.MapPost("/svc/rustdesk/setup", (RemoteControlRequest r) =>
{
    if (r.Enable && string.IsNullOrEmpty(r.Password))
        return Error(400, "a password is required to enable remote control");
    lock (state) state.RemoteControl = r.Enable;
    return Results.Ok(new { enabled = r.Enable });
});

app.MapPost("/svc/my-peers", (TokenRequest r) =>
{
    var tenant = SvcState.TenantFromToken(r.Token);
    lock (state)
    {
        if (tenant is null || !state.Peers.TryGetValue(tenant, out var peers))
            return Error(403, "no joined network for this token");
        return Results.Ok(new { peers = peers.Select(p => new { name = p.Name, ip = p.Ip, online = p.Online, linked = p.Linked }) });
    }
});

app.MapPost("/svc/xfer/setup", (SecretRequest r) =>
{
    if (Totp.FromBase32(r.Secret) is null) return Error(400, "the transfer secret must be base32");
    lock (state) state.XferSecret = r.Secret!.Trim().ToUpperInvariant();
    return Results.Ok(new { ok = true });
});

app.MapGet("/svc/xfer/qr", () =>
{
    lock (state)
    {
        if (state.XferSecret is null) return Error(409, "file transfer is not set up");
        var label = Uri.EscapeDataString("SOLMELIA:" + Environment.MachineName);
        return Results.Ok(new { uri = $"otpauth://totp/{label}?secret={state.XferSecret}&issuer=SOLMELIA", secret = state.XferSecret });
    }
});

app.MapPost("/svc/xfer/send", (SendRequest r) =>
{
    lock (state)
    {
        if (state.XferSecret is null) return Error(400, "file transfer is not set up");
        if (!Totp.Matches(state.XferSecret, r.Code)) return Error(400, "wrong transfer code");
        if (string.IsNullOrWhiteSpace(r.Path) || !File.Exists(r.Path)) return Error(400, "no such file");
        if (!state.Peers.Values.Any(ps => ps.Any(p => p.Ip == r.Target))) return Error(400, "unknown target device");
        // The file is neither read nor sent. The transfer is recorded at once as done at 100%, so
        // the polling loop in SendFileAsync ends on its first status read.
        state.Transfer = new Transfer(Path.GetFileName(r.Path), 100, true, null);
        return Results.Ok(state.Transfer);
    }
});

app.MapGet("/svc/xfer/status", () => { lock (state) return Results.Ok(state.Transfer); });

app.Run();
return 0;

record LoginRequest(string? ControlPlaneUrl, string? Token);
record JoinRequest(string? HubUrl, string? Token, string? DeviceName, string? SiteCidr, string? Fingerprint);
record AddNetworkRequest(string? Name, JsonElement Profile, string? Token);
record NetworkRequest(string? Id, string? Name);
record ConnectRequest(string? Region, string? Protocol);
record RemoteControlRequest(string? Password, bool Enable);
record TokenRequest(string? Token);
record SecretRequest(string? Secret);
record SendRequest(string? Target, string? Path, string? Code);

record Peer(string Name, string Ip, bool Online, string Linked, string SiteCidr);
record SavedNetwork(string Name, JsonElement Profile, string Token);
record Status(string State, string Region, string Protocol);
record Transfer(string File, int Percent, bool Done, string? Error);

/// <summary>Everything the stand-in remembers, guarded by a lock on the instance.</summary>
class SvcState
{
    public string ControlPlaneUrl = "", ControlPlaneToken = "";
    public readonly Dictionary<string, List<Peer>> Peers = new();          // tenant → joined devices
    public readonly Dictionary<string, SavedNetwork> Networks = new();     // profile id → network
    public int LastHost;
    public Status Status = new("idle", "", "");
    public bool RemoteControl;
    public string? XferSecret;
    public Transfer Transfer = new("", 0, false, null);

    /// <summary>The tenant of a join token: "v1." or "v2." then the base64url tenant; null if malformed.</summary>
    public static string? TenantFromToken(string? token)
    {
        var parts = (token ?? "").Trim().Split('.');
        if (parts.Length < 2 || (parts[0] != "v1" && parts[0] != "v2")) return null;
        var seg = parts[1].Replace('-', '+').Replace('_', '/');
        seg += (seg.Length % 4) switch { 2 => "==", 3 => "=", _ => "" };
        try
        {
            var tenant = Encoding.UTF8.GetString(Convert.FromBase64String(seg)).Trim();
            return tenant.Length == 0 || tenant.Any(char.IsControl) ? null : tenant;
        }
        catch (FormatException) { return null; }
    }

    public static string Text(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
}

/// <summary>RFC 6238 codes (30 s steps, 6 digits, HMAC-SHA1) for the file-transfer secret.</summary>
static class Totp
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    public static byte[]? FromBase32(string? text)
    {
        var s = (text ?? "").Trim().TrimEnd('=').ToUpperInvariant();
        if (s.Length == 0) return null;
        var bytes = new List<byte>();
        int buffer = 0, bits = 0;
        foreach (var c in s)
        {
            var v = Alphabet.IndexOf(c);
            if (v < 0) return null;
            buffer = (buffer << 5) | v;
            bits += 5;
            if (bits >= 8) { bits -= 8; bytes.Add((byte)(buffer >> bits)); buffer &= (1 << bits) - 1; }
        }
        return bytes.ToArray();
    }

    public static string Code(byte[] key, long step)
    {
        var counter = BitConverter.GetBytes(step);
        if (BitConverter.IsLittleEndian) Array.Reverse(counter);
        var hash = HMACSHA1.HashData(key, counter);
        var offset = hash[^1] & 0x0F;
        var value = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
        return (value % 1_000_000).ToString("D6");
    }

    /// <summary>The current code, or the one before it for a code typed just as the step turned.</summary>
    public static bool Matches(string secret, string? code)
    {
        var key = FromBase32(secret);
        if (key is null || string.IsNullOrWhiteSpace(code)) return false;
        var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
        return Code(key, step) == code.Trim() || Code(key, step - 1) == code.Trim();
    }
}

/// <summary>`install` and `uninstall`: register or remove the Windows service, as the installer calls them.</summary>
static class ServiceSetup
{
    public const string ServiceName = "SOLMELIAService";

    public static int Run(string verb)
    {
        if (!OperatingSystem.IsWindows())
        {
            Console.Error.WriteLine($"'{verb}' registers a Windows service and works on Windows only.");
            return 2;
        }
        if (verb == "uninstall")
        {
            Sc($"stop {ServiceName}");
            return Sc($"delete {ServiceName}");
        }
        var code = Sc($"create {ServiceName} binPath= \"\\\"{Environment.ProcessPath}\\\"\" start= auto DisplayName= \"SOLMELIA Service\"");
        return code != 0 ? code : Sc($"start {ServiceName}");
    }

    private static int Sc(string arguments)
    {
        using var p = Process.Start(new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "sc.exe"), arguments) { UseShellExecute = false })!;
        p.WaitForExit();
        return p.ExitCode;
    }
}
