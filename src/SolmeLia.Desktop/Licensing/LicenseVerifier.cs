/*
 * Checks a token by rebuilding its canonical payload string, encoding it as UTF-8, and verifying
 * the base64 signature as RSA PKCS#1 v1.5 over SHA-256 with the given PEM public key.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace SolmeLia.Desktop.Licensing;

/// <summary>
/// Verifies a license token signature using the given RSA public key.
/// </summary>
public static class LicenseVerifier
{
    public static bool Verify(LicenseToken token, string publicKeyPem)
    {
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(publicKeyPem);
            var canonical = LicenseToken.CanonicalPayload(token.Payload);
            var data = Encoding.UTF8.GetBytes(canonical);
            var sig  = Convert.FromBase64String(token.Signature);
            return rsa.VerifyData(data, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch
        {
            return false;
        }
    }
}
