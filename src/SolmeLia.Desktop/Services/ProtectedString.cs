using System.Security.Cryptography;
using System.Text;

namespace SolmeLia.Desktop.Services;

/// <summary>
/// DPAPI wrapper for short secrets we persist to disk (per-network control
/// plane tokens). Uses the current-user scope.
/// </summary>
public static class ProtectedString
{
    /// <summary>
    /// Returns a Base64 string of the DPAPI blob; only the same Windows user can reverse it, and an
    /// empty result means nothing was stored.
    /// </summary>
    public static string Protect(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        try
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            var enc   = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(enc);
        }
        catch
        {
            // Best-effort — if DPAPI fails we drop the secret rather than throw.
            return "";
        }
    }

    public static string Unprotect(string s)
    {
        // Empty input, bad Base64 or a blob from another user all come back as an empty string, so
        // callers cannot tell a missing secret from an unreadable one.
        if (string.IsNullOrEmpty(s)) return "";
        try
        {
            var bytes = Convert.FromBase64String(s);
            var dec   = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(dec);
        }
        catch
        {
            return "";
        }
    }
}
