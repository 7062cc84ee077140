/*
 * Exercises ServiceClient directly against the local service: its health check, joining with a
 * join token and listing peers, adding, renaming and deleting saved networks, and the server list
 * taken from saved profiles. Each test makes its own ids with NewId, and service errors come back
 * as InvalidOperationException carrying the service's message.
 */
using SolmeLia.Desktop.Services;
using Xunit;

namespace SolmeLia.Tests;

// Through ServiceClient against the local-service stand-in (stubs/solmelia-svc).
public class ServiceClientTests
{
    private readonly ServiceClient _svc = new();
    /// <summary>
    /// "t" followed by the first 10 hex digits of a GUID, 11 characters in all.
    /// </summary>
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
        // Name, IP and online flag are compared as one tuple, so a mismatch shows all three.
        Assert.Equal(("laptop", joined.Ip, true), (peer.name, peer.ip, peer.online));
        // A tenant nobody has joined has no peers.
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
        // Renaming leaves the id unchanged, so adding the same id again still collides.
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
            // Display combines city, region and load_pct: Oslo, eu and 40 give "Oslo (eu) — 40%".
            Assert.Equal("Oslo (eu) — 40%", server.Display);
        }
        finally { await _svc.DeleteNetworkAsync(id); }
    }
}
