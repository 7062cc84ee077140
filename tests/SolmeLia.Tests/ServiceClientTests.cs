using System.Security.Cryptography;
using SolmeLia.Desktop.Services;
using Xunit;

namespace SolmeLia.Tests;

// Through ServiceClient against the local-service stand-in (stubs/solmelia-svc).
public class ServiceClientTests
{
    private readonly ServiceClient _svc = new();
    private static string NewId() => "t" + Guid.NewGuid().ToString("N")[..10];

    [Fact]
    public async Task Service_is_up()
    {
        Assert.True(await _svc.IsServiceUpAsync());
    }

    [Fact]
    public async Task Linking_a_device_lists_it_among_the_networks_peers()
    {
        var tenant = "ann@example.com/" + NewId();
        var token = TestSupport.JoinToken(tenant);

        var joined = await _svc.JoinAsync(token, deviceName: "laptop");
        var peers = await _svc.MyPeersAsync(token);

        Assert.Equal(tenant, joined.Network);
        var peer = Assert.Single(peers);
        Assert.Equal(("laptop", joined.Ip, true), (peer.name, peer.ip, peer.online));
        Assert.Empty(await _svc.MyPeersAsync(TestSupport.JoinToken(NewId())));
        var bad = await Assert.ThrowsAsync<InvalidOperationException>(() => _svc.JoinAsync("not-a-token"));
        Assert.Equal("malformed join token", bad.Message);
    }

    [Fact]
    public async Task Saved_networks_are_added_renamed_and_deleted()
    {
        var id = NewId();
        await _svc.AddNetworkAsync("Office", $"{{\"id\":\"{id}\"}}", "");
        await _svc.RenameNetworkAsync(id, "Head office");
        var again = await Assert.ThrowsAsync<InvalidOperationException>(() => _svc.AddNetworkAsync("Office", $"{{\"id\":\"{id}\"}}", ""));
        Assert.Equal($"network '{id}' already exists", again.Message);
        await _svc.DeleteNetworkAsync(id);

        var unknown = await Assert.ThrowsAsync<InvalidOperationException>(() => _svc.DeleteNetworkAsync(id));
        Assert.Equal($"unknown network '{id}'", unknown.Message);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _svc.RenameNetworkAsync(id, "x"));
    }

    [Fact]
    public async Task Servers_come_from_the_saved_profiles()
    {
        var id = NewId();
        await _svc.AddNetworkAsync("Servers", $"{{\"id\":\"{id}\",\"servers\":[{{\"id\":\"{id}-1\",\"region\":\"eu\",\"city\":\"Oslo\",\"load_pct\":40}}]}}", "");
        try
        {
            var server = Assert.Single(await _svc.GetServersAsync(), s => s.Id == id + "-1");
            Assert.Equal("Oslo (eu) — 40%", server.Display);
        }
        finally { await _svc.DeleteNetworkAsync(id); }
    }

    [Fact]
    public async Task Connect_status_and_disconnect()
    {
        var id = NewId();
        await _svc.AddNetworkAsync("Home", $"{{\"id\":\"{id}\"}}", "");
        try
        {
            var connected = await _svc.ConnectAsync("eu", "reality");
            Assert.Equal(("connected", "eu", "reality"), (connected.State, connected.Region, connected.Protocol));
            Assert.Equal("connected", (await _svc.GetStatusAsync()).State);
            Assert.Equal("idle", (await _svc.DisconnectAsync()).State);
            Assert.Equal("idle", (await _svc.GetStatusAsync()).State);
        }
        finally { await _svc.DeleteNetworkAsync(id); }
    }

    [Fact]
    public async Task Remote_control_needs_a_password_to_be_enabled()
    {
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => _svc.SetupRustDeskTargetAsync("", true));
        Assert.Equal("a password is required to enable remote control", refused.Message);
        await _svc.SetupRustDeskTargetAsync("s3cret", true);
        await _svc.SetupRustDeskTargetAsync("", false);
    }

    [Fact]
    public async Task File_transfer_needs_the_current_code_of_the_shared_secret()
    {
        const string secret = "JBSWY3DPEHPK3PXP";
        var tenantToken = TestSupport.JoinToken("ann@example.com/" + NewId());
        var target = (await _svc.JoinAsync(tenantToken, deviceName: "phone")).Ip;
        var file = Path.GetTempFileName();

        await _svc.SetupTransferAsync(secret);
        var qr = await _svc.GetTransferQrAsync();
        Assert.StartsWith("otpauth://totp/", qr.Uri);
        Assert.Contains("secret=" + secret, qr.Uri);

        var code = TotpNow(secret);
        var wrong = ((int.Parse(code) + 1) % 1_000_000).ToString("D6");
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => _svc.SendFileAsync(target, file, wrong));
        Assert.Equal("wrong transfer code", refused.Message);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _svc.SendFileAsync("no-such-device", file, code));

        await _svc.SendFileAsync(target, file, code);
        var status = await _svc.GetTransferStatusAsync();
        Assert.Equal((Path.GetFileName(file), 100, true), (status.File, status.Percent, status.Done));
    }

    /// <summary>RFC 6238 code of a base32 secret for now (30 s, 6 digits, HMAC-SHA1), as an authenticator app shows it.</summary>
    private static string TotpNow(string base32)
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
}
