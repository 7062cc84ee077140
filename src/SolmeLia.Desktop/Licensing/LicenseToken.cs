/*
 * Defines the signed license token: a payload of licence and machine fields, a base64 signature
 * over it, and an optional VPN join token. Serialize and Deserialize round-trip the token as
 * camelCase JSON, and CanonicalPayload builds the exact string that LicenseVerifier checks the
 * signature against.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolmeLia.Desktop.Licensing;

public class LicenseTokenPayload
{
    public string ProductCode { get; set; } = "SOLMELIA";
    public string LicenseKey { get; set; } = "";
    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }
    public string MachineFingerprint { get; set; } = "";
    public DateTime IssuedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public string EditionTier { get; set; } = "Standard";
    public string Nonce { get; set; } = "";
}

public class LicenseToken
{
    public LicenseTokenPayload Payload { get; set; } = new();
    public string Signature { get; set; } = "";
    public string? VpnJoinToken { get; set; }

    public static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false
    };

    public string Serialize() => JsonSerializer.Serialize(this, JsonOpts);

    /// <summary>
    /// Throws if the JSON is the literal null; malformed JSON throws JsonException instead, and
    /// LicenseStore.Load catches both.
    /// </summary>
    public static LicenseToken Deserialize(string json)
        => JsonSerializer.Deserialize<LicenseToken>(json, JsonOpts)
           ?? throw new InvalidOperationException("Bad token");

    /// <summary>Canonical bytes the server signed — must match server's CanonicalPayload().</summary>
    public static string CanonicalPayload(LicenseTokenPayload p)
    {
        // ExpiresAt is relabelled as UTC without conversion before it is turned into Unix seconds;
        // a token with no expiry encodes this field as 0.
        long expUnix = p.ExpiresAt.HasValue
            ? new DateTimeOffset(DateTime.SpecifyKind(p.ExpiresAt.Value, DateTimeKind.Utc)).ToUnixTimeSeconds()
            : 0;
        // The field order and the pipe separator are part of the signed format, for example
        // "SOLMELIA|K1|FP|Standard|N1|0". CustomerName, CustomerEmail and IssuedAt are left out,
        // so changing them does not affect verification.
        return string.Join("|",
            p.ProductCode ?? "",
            p.LicenseKey ?? "",
            p.MachineFingerprint ?? "",
            p.EditionTier ?? "",
            p.Nonce ?? "",
            expUnix.ToString());
    }
}
