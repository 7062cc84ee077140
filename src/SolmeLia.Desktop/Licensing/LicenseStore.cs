/*
 * Keeps one license token as a DPAPI-encrypted JSON file named license.bin, in a product folder
 * under the common application data directory or in a folder the caller passes. Save serializes
 * the token and encrypts it under the current user's scope with fixed entropy. Load reverses those
 * steps and returns null when the file is missing or cannot be decrypted or parsed, which
 * LicenseGuard.Check reports as NotActivated.
 */
using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace SolmeLia.Desktop.Licensing;

/// <summary>
/// Persists the license token to disk, encrypted with DPAPI for the current user.
/// Stored in ProgramData so it survives reinstalls.
/// </summary>
[SupportedOSPlatform("windows")]
public class LicenseStore
{
    private readonly string _path;
    /// <summary>
    /// Save and Load must use the same entropy bytes; if these change, every existing file fails to
    /// decrypt and Load returns null.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("a1-soft.SOLMELIA.v1");
    private const DataProtectionScope Scope = DataProtectionScope.CurrentUser;

    public LicenseStore(string? customPath = null)
    {
        var dir = customPath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "a1-soft", "SOLMELIA");
        // The folder is created here so that Save can write without checking for it first.
        Directory.CreateDirectory(dir);
        _path = Path.Combine(dir, "license.bin");
    }

    public void Save(LicenseToken token)
    {
        var json = Encoding.UTF8.GetBytes(token.Serialize());
        // CurrentUser scope means only the same Windows account can decrypt the file later.
        var encrypted = ProtectedData.Protect(json, Entropy, Scope);
        File.WriteAllBytes(_path, encrypted);
    }

    public LicenseToken? Load()
    {
        if (!File.Exists(_path)) return null;
        try
        {
            var encrypted = File.ReadAllBytes(_path);
            var json = ProtectedData.Unprotect(encrypted, Entropy, Scope);
            return LicenseToken.Deserialize(Encoding.UTF8.GetString(json));
        }
        catch
        {
            // File corrupt or written under different entropy → force re-activation.
            return null;
        }
    }

    public bool Exists() => File.Exists(_path);

    public void Delete()
    {
        if (File.Exists(_path)) File.Delete(_path);
    }
}
