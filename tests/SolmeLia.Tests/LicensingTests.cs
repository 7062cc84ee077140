/*
 * Tests the licence checks: LicenseGuard with an empty store, LicenseVerifier's RSA signature
 * check, and LicenseClient's handling of replies it cannot trust and its switch to a fallback URL.
 * Each test creates fresh 2048-bit RSA pairs, builds tokens with TestSupport.SignedToken and
 * serves replies from FixedReplyServer instances on free loopback ports. The client test sets
 * SOLMELIA_LICENSE_PUBKEY through TestSupport.UseLicenseKey and clears it on disposal, so the
 * client trusts the key the test signs with.
 */
using System.Security.Cryptography;
using SolmeLia.Desktop.Licensing;
using Xunit;

namespace SolmeLia.Tests;

public class LicensingTests
{
    [Fact]
    public void Licence_check_with_no_stored_token_is_NotActivated()
    {
        // A new empty temp directory gives LicenseStore nothing to load, so Check finds no token.
        var dir = Directory.CreateTempSubdirectory().FullName;
        using var key = RSA.Create(2048);
        var guard = new LicenseGuard(new LicenseStore(dir), key.ExportSubjectPublicKeyInfoPem());
        Assert.Equal(LicenseState.NotActivated, guard.Check());
    }

    [Fact]
    public void Verifier_rejects_a_token_whose_signature_does_not_match()
    {
        using var key = RSA.Create(2048);
        var pem = key.ExportSubjectPublicKeyInfoPem();
        var token = TestSupport.SignedToken(key, "FP");
        Assert.True(LicenseVerifier.Verify(token, pem));

        // The signature was computed over CanonicalPayload of the payload as it stood, so changing
        // a field afterwards must fail verification.
        token.Payload.ExpiresAt = DateTime.UtcNow.AddYears(10);   // edited after signing
        Assert.False(LicenseVerifier.Verify(token, pem));
        using var other = RSA.Create(2048);
        // A well-formed token signed by a different key must also fail against this PEM.
        Assert.False(LicenseVerifier.Verify(TestSupport.SignedToken(other, "FP"), pem));
    }

    public static TheoryData<string, string> RejectedTokens => new()
    {
        { "unsigned", "Unsigned token rejected" },
        { "other key", "Bad signature" },
        { "other machine", "Token bound to different machine" },
    };

    [Theory]
    [MemberData(nameof(RejectedTokens))]
    public async Task Licence_client_rejects_what_it_cannot_trust(string kind, string error)
    {
        using var key = RSA.Create(2048);
        using var other = RSA.Create(2048);
        using var _ = TestSupport.UseLicenseKey(key);
        // Each case builds one reply: a token with no signature, one signed by the untrusted key,
        // or one signed by the trusted key but bound to a fingerprint other than this machine's.
        var token = kind switch
        {
            "unsigned" => new LicenseToken { Payload = { MachineFingerprint = MachineFingerprint.Compute() } },
            "other key" => TestSupport.SignedToken(other, MachineFingerprint.Compute()),
            _ => TestSupport.SignedToken(key, "ANOTHER-MACHINE"),
        };
        using var server = new FixedReplyServer(200, token.Serialize());

        var result = await new LicenseClient(server.Url).FetchLicenseAsync("ann@example.com");

        // Every rejection yields no token and the specific error text from the theory data.
        Assert.False(result.Success);
        Assert.Null(result.Token);
        Assert.Equal(error, result.Error);
    }

    [Fact]
    public async Task Licence_client_turns_to_its_fallback_on_a_server_error()
    {
        using var primary = new FixedReplyServer(503, "down");
        using var fallback = new FixedReplyServer(403, "refused by fallback");

        var result = await new LicenseClient(primary.Url, fallbackUrl: fallback.Url).FetchLicenseAsync("ann@example.com");

        Assert.Equal("Server 403: refused by fallback", result.Error);
        // The primary's 503 is asked exactly once before the fallback, and the fallback's status
        // and body surface in the error text.
        Assert.Equal(1, primary.Requests);
    }
}
