using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;

namespace SolmeLia.Desktop.Services;

/// <summary>
/// Reads the local LAN subnet of this Windows machine as a CIDR string.
/// </summary>
[SupportedOSPlatform("windows")]
public static class LanDetect
{
    /// <summary>
    /// First private IPv4 subnet bound to an up, non-loopback, non-VPN interface.
    /// Skips the VPN interface itself and the VPN's 10.10.20.x addresses.
    /// </summary>
    public static string? PrimaryLanCidr()
    {
        NetworkInterface? best = null;
        UnicastIPAddressInformation? bestUni = null;

        foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (ni.OperationalStatus != OperationalStatus.Up) continue;
            if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
            // Name and description are joined and lowercased so one substring test covers both.
            // Any name merely containing "tap" is also skipped.
            var desc = (ni.Name + " " + ni.Description).ToLowerInvariant();
            if (desc.Contains("solmelia") || desc.Contains("wintun") || desc.Contains("wireguard") ||
                desc.Contains("amnezia") || desc.Contains("virtual") || desc.Contains("vethernet") ||
                desc.Contains("loopback") || desc.Contains("tap")) continue;

            var props = ni.GetIPProperties();
            var hasGateway = props.GatewayAddresses
                .Any(g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                          !g.Address.Equals(IPAddress.Any));

            foreach (var uni in props.UnicastAddresses)
            {
                if (uni.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;
                // IPv4 bytes in network order, so b[0] is the first octet.
                var b = uni.Address.GetAddressBytes();
                // Private RFC1918 only — we want a usable inbound LAN, not a
                // public subnet someone accidentally bound to a NIC.
                if (b[0] == 127) continue;
                if (b[0] == 169 && b[1] == 254) continue; // link-local
                bool privateNet =
                    (b[0] == 10) ||
                    (b[0] == 172 && b[1] >= 16 && b[1] <= 31) ||
                    (b[0] == 192 && b[1] == 168);
                if (!privateNet) continue;
                // Skip the VPN's own 10.10.20.x addresses.
                if (b[0] == 10 && b[1] == 10 && b[2] == 20) continue;

                // Prefer the interface that has a default gateway — that's the
                // primary LAN, not a docker/WSL bridge.
                if (best == null || (hasGateway && bestUni != null && !HadGateway(best)))
                {
                    best = ni;
                    bestUni = uni;
                }
            }
        }

        // Null when no interface yields a qualifying address.
        if (bestUni == null) return null;
        return ToCidr(bestUni.Address, bestUni.PrefixLength);
    }

    private static bool HadGateway(NetworkInterface ni)
    {
        var props = ni.GetIPProperties();
        return props.GatewayAddresses
            .Any(g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                      !g.Address.Equals(IPAddress.Any));
    }

    private static string ToCidr(IPAddress ip, int prefix)
    {
        // An out-of-range prefix falls back to 24.
        if (prefix <= 0 || prefix > 32) prefix = 24;
        var bytes = ip.GetAddressBytes();
        // Canonicalize to the network address (host bits zeroed).
        int bitsLeft = prefix;
        for (int i = 0; i < 4; i++)
        {
            int keep = bitsLeft >= 8 ? 8 : (bitsLeft > 0 ? bitsLeft : 0);
            int mask = keep == 0 ? 0 : ((0xFF << (8 - keep)) & 0xFF);
            bytes[i] = (byte)(bytes[i] & mask);
            bitsLeft -= keep;
        }
        return $"{bytes[0]}.{bytes[1]}.{bytes[2]}.{bytes[3]}/{prefix}";
    }
}
