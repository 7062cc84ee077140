/*
 * Runs the program's vendor-facing clients against the vendor site served for the tests:
 * CentralNetworksClient's customer networks, VersionGate's signed update manifest and its cache,
 * WelcomeViewModel's buy links, and HubClient's certificate pinning. The update test needs
 * SOLMELIA_VENDOR_MANIFEST, the file served as the manifest, and writes the cache VersionGate
 * reads under CommonApplicationData. Both files are deleted in a finally block so later runs start
 * without them.
 */
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text.Json;
using SolmeLia.Desktop;
using SolmeLia.Desktop.Licensing;
using SolmeLia.Desktop.Services;
using Xunit;

namespace SolmeLia.Tests;

// Through the program's clients against the vendor-site stand-in (stubs/vendor-site), which
// test.sh serves as https://vendor.example and the other vendor names on 127.0.0.1:443.
public class VendorSiteTests
{
    [Fact]
    public async Task Customer_networks_are_listed_created_and_deleted()
    {
        var client = new CentralNetworksClient();
        // A fresh email per run gives a customer that starts with only the default network.
        var email = $"ann-{Guid.NewGuid():N}@example.com";

        var first = Assert.Single(await client.ListAsync("KEY-1", email));
        Assert.True(first.isDefault);
        Assert.False(first.canDelete);

        var office = await client.CreateAsync("KEY-1", email, "office", 3);
        // The tenant is email, "/" and name, and the token is the v2 join token
        // TestSupport.JoinToken builds for that tenant.
        Assert.Equal((email + "/office", 3, TestSupport.JoinToken(email + "/office")), (office.tenant, office.maxDevices, office.token));
        Assert.True(office.canDelete);
        Assert.Equal(2, (await client.ListAsync("KEY-1", email)).Count);

        var twice = await Assert.ThrowsAsync<Exception>(() => client.CreateAsync("KEY-1", email, "office", 3));
        Assert.Equal("a network named 'office' already exists", twice.Message);
        var keepDefault = await Assert.ThrowsAsync<Exception>(() => client.DeleteAsync("KEY-1", email, first.name));
        Assert.Equal("the default network cannot be deleted", keepDefault.Message);

        await client.DeleteAsync("KEY-1", email, "office");
        Assert.Single(await client.ListAsync("KEY-1", email));
    }

    [Fact]
    public async Task Update_gate_follows_the_signed_manifest_and_its_cache()
    {
        var served = Environment.GetEnvironmentVariable("SOLMELIA_VENDOR_MANIFEST")
                     ?? throw new InvalidOperationException("run through test.sh: SOLMELIA_VENDOR_MANIFEST is not set");
        var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "drarara", "SOLMELIA", "version.json");
        Directory.CreateDirectory(Path.GetDirectoryName(cache)!);
        using var key = RSA.Create(2048);
        using var _ = TestSupport.UseLicenseKey(key);
        // The signed text is app, latest, minRequired and downloadUrl joined by '|', signed with
        // the key the program is told to trust.
        string Manifest(string min, string? signature = null, DateTime? fetchedAt = null) => JsonSerializer.Serialize(new
        {
            app = "SOLMELIA", latest = "2.0.0", minRequired = min, downloadUrl = "https://drarara.example/vpn",
            signature = signature ?? TestSupport.Sign(key, $"SOLMELIA|2.0.0|{min}|https://drarara.example/vpn"),
            fetchedAt = fetchedAt ?? DateTime.UtcNow,
        });
        try
        {
            File.Delete(cache);
            File.WriteAllText(served, Manifest("1.5"));
            // With minRequired 1.5, version 1.4.9 falls below and is blocked, while 1.5 itself
            // passes.
            Assert.True((await VersionGate.CheckAsync(new Version(1, 4, 9))).Blocked);
            Assert.False((await VersionGate.CheckAsync(new Version(1, 5))).Blocked);

            // A manifest whose signature is missing or wrong never blocks.
            foreach (var signature in new[] { "", TestSupport.Sign(key, "SOLMELIA|2.0.0|9.0|") })
            {
                // Clearing the cache first makes each check depend only on the served manifest.
                File.Delete(cache);
                // minRequired 9.0 would block 1.0 if trusted; one signature is empty and the other
                // covers text without the download URL.
                File.WriteAllText(served, Manifest("9.0", signature));
                Assert.False((await VersionGate.CheckAsync(new Version(1, 0))).Blocked);
            }

            // No manifest from the site: a signed cache fetched over 21 days ago blocks.
            File.Delete(served);
            File.WriteAllText(cache, Manifest("1.0", fetchedAt: DateTime.UtcNow.AddDays(-22)));
            // Version 1.5 meets minRequired 1.0, so the block comes from the cache's age alone,
            // and the verdict still carries the download URL.
            var verdict = await VersionGate.CheckAsync(new Version(1, 5));
            Assert.True(verdict.Blocked);
            Assert.Equal("https://drarara.example/vpn", verdict.DownloadUrl);
        }
        finally { File.Delete(served); File.Delete(cache); }
    }

    [Fact]
    public async Task Buy_opens_the_shop_page_or_the_fallback_when_the_shop_is_unreachable()
    {
        const string Shop = "https://product.example/buy.html?app=SOLMELIA", Fallback = "https://central.example/api/Buy.aspx?app=SOLMELIA";
        var buy = new WelcomeViewModel().BuyCommand;
        using var down = new FixedReplyServer(503, "");
        try
        {
            var opened = await TestSupport.OpenedInBrowserAsync(2, () =>
            {
                // The first Execute uses the configured shop; once the shop points at a server
                // answering 503, the second Execute opens the fallback.
                buy.Execute(null);
                LicenseGuard.ConfigureBuyUrls(down.Url + "buy.html", Fallback);
                buy.Execute(null);
            });
            // The addresses are sorted before comparing, so the order in which the two opens are
            // recorded does not matter.
            Assert.Equal(new[] { Fallback, Shop }, opened.Order());
        }
        finally { LicenseGuard.ConfigureBuyUrls(Shop, Fallback); }
    }

    [Fact]
    public async Task Hub_client_refuses_a_certificate_that_is_not_the_pinned_one()
    {
        var hub = new HubClient { BaseUrl = "https://127.0.0.1:443" };
        // The panel's network list is refused the same way (MainViewModelTests); here the peers call.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => hub.ListPeersAsync());
        // The pinning failure arrives wrapped, as the inner AuthenticationException of the
        // HttpRequestException.
        Assert.IsType<AuthenticationException>(ex.InnerException);
    }
}
