using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeLia.Desktop.Services;

/// <summary>
/// The protection chain has separate links, so the user must be able
/// to see which one is broken — a single connect/disconnect button
/// hides that:
/// 
///   1. the SOLMELIA Windows service;
///   2. the WireGuard tunnel adapter — the encrypted path itself.
/// 
/// Enabling/disabling the service takes admin rights. This does not
/// self-elevate: it runs a fixed PowerShell command line — not
/// user-controlled — through an elevated PowerShell, one UAC prompt
/// per toggle.
/// </summary>
public static class VpnServiceControl
{
    public const string ServiceName = "SOLMELIAService";

    public sealed record State(
        bool Installed, bool Running, bool AutoStart,
        bool AdapterUp, string AdapterName)
    {
        /// <summary>True when the service is installed, running and starts automatically.</summary>
        public bool Enabled => Installed && Running && AutoStart;
    }

    public sealed record Result(bool Ok, bool Cancelled, string Error, State After);

    public static State Read()
    {
        bool installed = false, running = false, auto = false;
        try
        {
            using var sc = new ServiceController(ServiceName);
            var s = sc.Status;
            installed = true;
            running = s is ServiceControllerStatus.Running
                or ServiceControllerStatus.StartPending;
            auto = sc.StartType == ServiceStartMode.Automatic;
        }
        catch { /* not installed, or not queryable */ }

        var (adapterUp, adapterName) = FindTunnelAdapter();
        return new State(installed, running, auto, adapterUp, adapterName);
    }

    /// <summary>First likely WireGuard tunnel adapter and
    /// whether it is operationally up.</summary>
    private static (bool up, string name) FindTunnelAdapter()
    {
        try
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                var description = nic.Description ?? "";
                if (description.Contains("WireGuard", StringComparison.OrdinalIgnoreCase) ||
                    nic.Name.Equals("SOLMELIA", StringComparison.OrdinalIgnoreCase))
                    return (nic.OperationalStatus == OperationalStatus.Up, nic.Name);
            }
        }
        catch { /* enumeration failure: report as not up */ }
        return (false, "");
    }

    /// <summary>
    /// Enable/disable the whole chain — an on/off switch for the VPN,
    /// not just the service. One elevated helper so only a single UAC
    /// prompt appears.
    /// </summary>
    public static async Task<Result> SetEnabledAsync(bool enable, CancellationToken ct = default)
    {
        // Order matters. Enabling brings the adapter up, sets the service
        // to start automatically and starts it. Disabling stops the
        // service first, sets it to manual start, stops the tunnel helper
        // processes, and then takes the adapter down.
        string script = enable
            ? "Get-NetAdapter | Where-Object { $_.InterfaceDescription -match 'WireGuard' } | Enable-NetAdapter -Confirm:$false -ErrorAction SilentlyContinue; " +
              "Set-Service SOLMELIAService -StartupType Automatic -ErrorAction SilentlyContinue; " +
              "Start-Service SOLMELIAService -ErrorAction SilentlyContinue"
            : "Stop-Service SOLMELIAService -Force -ErrorAction SilentlyContinue; " +
              "Set-Service SOLMELIAService -StartupType Manual -ErrorAction SilentlyContinue; " +
              "Get-Process wstunnel,awg-node -ErrorAction SilentlyContinue | Stop-Process -Force -ErrorAction SilentlyContinue; " +
              "Start-Sleep -Seconds 2; " +
              "Get-NetAdapter | Where-Object { $_.InterfaceDescription -match 'WireGuard' } | Disable-NetAdapter -Confirm:$false -ErrorAction SilentlyContinue";

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = $"-NoProfile -ExecutionPolicy Bypass -NonInteractive -WindowStyle Hidden -Command \"{script}\"",
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden,
            };
            using var p = Process.Start(psi);
            if (p == null)
                return new Result(false, false, "could not start elevated helper", Read());
            await p.WaitForExitAsync(ct);
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            return new Result(false, true, "", Read());
        }
        catch (Exception ex)
        {
            return new Result(false, false, ex.Message, Read());
        }

        var after = Read();
        for (int i = 0; i < 10 && after.Enabled != enable; i++)
        {
            await Task.Delay(400, ct);
            after = Read();
        }

        bool ok = enable ? after.Running : !after.Running;
        return new Result(ok, false, ok ? "" : "the service did not reach the requested state", after);
    }
}
