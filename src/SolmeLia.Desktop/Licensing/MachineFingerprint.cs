/*
 * Derives a machine identifier from WMI queries for the BIOS serial, baseboard serial, processor
 * ID, processor name and the first physical-media serial. The non-blank values are joined with
 * pipes and hashed with SHA-256, and the result is returned as four dash-separated groups of eight
 * hex digits. Each lookup catches its own errors and returns an empty string, so missing hardware
 * data shrinks the input instead of failing. LicenseGuard.Check compares this value with the one
 * stored in the token.
 */
using System.Management;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace SolmeLia.Desktop.Licensing;

/// <summary>
/// Computes a stable machine fingerprint from hardware identifiers.
/// SHA-256 of concatenated: BIOS serial + Motherboard serial + CPU ID + CPU name + Disk serial.
/// </summary>
[SupportedOSPlatform("windows")]
public static class MachineFingerprint
{
    /// <summary>Defensive wrapper — returns a placeholder if the computation fails.</summary>
    public static string SafeCompute()
    {
        // If anything in Compute throws, this returns a dash, which is not in the hex format that
        // Compute produces.
        try { return Compute(); } catch { return "—"; }
    }

    public static string Compute()
    {
        var parts = new List<string>
        {
            Wmi("Win32_BIOS",       "SerialNumber"),
            Wmi("Win32_BaseBoard",  "SerialNumber"),
            Wmi("Win32_Processor",  "ProcessorId"),
            Wmi("Win32_Processor",  "Name"),
            FirstDiskSerial(),
        };

        // Blank parts are dropped before the join, so if every lookup fails, raw is empty and all
        // such machines get the same result.
        var raw  = string.Join("|", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        using var sha = SHA256.Create();
        var hex = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(raw)));

        // Format as groups of 8 for readability: XXXXXXXX-XXXXXXXX-XXXXXXXX-XXXXXXXX
        return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 8, 8)));
    }

    private static string Wmi(string cls, string prop)
    {
        try
        {
            using var s = new ManagementObjectSearcher($"SELECT {prop} FROM {cls}");
            // Only the first instance with a non-blank value counts, so on machines with several
            // processors the result depends on the order in which WMI enumerates them.
            foreach (var mo in s.Get())
            {
                var v = mo[prop]?.ToString();
                if (!string.IsNullOrWhiteSpace(v)) return v.Trim();
            }
        }
        catch { }
        return "";
    }

    private static string FirstDiskSerial()
    {
        try
        {
            using var s = new ManagementObjectSearcher(
                "SELECT SerialNumber FROM Win32_PhysicalMedia");
            // Uses the first physical medium WMI returns that has a non-blank serial; with several
            // disks, that enumeration order decides which disk is used.
            foreach (var mo in s.Get())
            {
                var v = mo["SerialNumber"]?.ToString();
                if (!string.IsNullOrWhiteSpace(v)) return v.Trim();
            }
        }
        catch { }
        return "";
    }
}
