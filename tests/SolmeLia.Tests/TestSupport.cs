using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using SolmeLia.Desktop;
using SolmeLia.Desktop.Licensing;
using Xunit;

// The program keeps process-wide state (Loc.Instance, the licence-key variable, files under
// ProgramData), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolmeLia.Tests;

static class TestSupport
{
    /// <summary>Runs a RelayCommand (async void) and waits until it has finished.</summary>
    public static async Task RunAsync(RelayCommand command)
    {
        command.Execute(null);
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!command.CanExecute(null) && DateTime.UtcNow < deadline) await Task.Delay(20);
    }

    /// <summary>A join token as the hub issues it: "v2." + base64url(tenant).</summary>
    public static string JoinToken(string tenant)
        => "v2." + Convert.ToBase64String(Encoding.UTF8.GetBytes(tenant)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    public static string Sign(RSA key, string text)
        => Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

    /// <summary>RFC 6238 code of a base32 secret for now (30 s, 6 digits, HMAC-SHA1), as an authenticator app shows it.</summary>
    public static string TotpNow(string base32)
    {
        var key = new List<byte>();
        int buffer = 0, bits = 0;
        foreach (var c in base32)
        {
            buffer = (buffer << 5) | "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c);
            if ((bits += 5) >= 8) key.Add((byte)(buffer >> (bits -= 8)));
        }
        var counter = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
        if (BitConverter.IsLittleEndian) Array.Reverse(counter);
        var h = HMACSHA1.HashData(key.ToArray(), counter);
        var o = h[^1] & 0x0F;
        return ((((h[o] & 0x7F) << 24) | (h[o + 1] << 16) | (h[o + 2] << 8) | h[o + 3]) % 1_000_000).ToString("D6");
    }

    /// <summary>
    /// Runs <paramref name="open"/> with a browser stand-in on PATH, where .NET looks for xdg-open,
    /// and returns the addresses it was given once there are <paramref name="expected"/> of them.
    /// </summary>
    public static async Task<string[]> OpenedInBrowserAsync(int expected, Action open)
    {
        var bin = Directory.CreateTempSubdirectory().FullName;
        var opened = Path.Combine(bin, "opened");
        var browser = Path.Combine(bin, "xdg-open");
        File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" >> '{opened}'\n");
        File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try { open(); }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
        string[] lines = [];
        for (var i = 0; i < 100 && lines.Length < expected; i++, await Task.Delay(100))
            lines = File.Exists(opened) ? File.ReadAllLines(opened) : [];
        return lines;
    }

    public static LicenseToken SignedToken(RSA key, string fingerprint)
    {
        var token = new LicenseToken { Payload = { LicenseKey = "KEY-1", MachineFingerprint = fingerprint, Nonce = "n1" } };
        token.Signature = Sign(key, LicenseToken.CanonicalPayload(token.Payload));
        return token;
    }

    /// <summary>Sets SOLMELIA_LICENSE_PUBKEY, the program's own key variable, for one test.</summary>
    public static IDisposable UseLicenseKey(RSA key)
    {
        Environment.SetEnvironmentVariable("SOLMELIA_LICENSE_PUBKEY", key.ExportSubjectPublicKeyInfoPem());
        return new Restore(() => Environment.SetEnvironmentVariable("SOLMELIA_LICENSE_PUBKEY", null));
    }

    private sealed class Restore(Action undo) : IDisposable { public void Dispose() => undo(); }
}

/// <summary>A small HTTP server on 127.0.0.1 that answers every request with one status and body.</summary>
sealed class FixedReplyServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Url { get; }
    public int Requests;

    public FixedReplyServer(int status, string body)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                Interlocked.Increment(ref Requests);
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
