using System.Text;
using SolmeLia.Desktop.Services;
using Xunit;

namespace SolmeLia.Tests;

// DPAPI and the service manager exist on Windows only; elsewhere these parts must fail closed.
public class WindowsOnlyTests
{
    [Fact]
    public void Secrets_are_dropped_rather_than_kept_in_plain_text()
    {
        Assert.Equal("", ProtectedString.Protect("hub-password"));
        Assert.Equal("", ProtectedString.Unprotect(Convert.ToBase64String(Encoding.UTF8.GetBytes("hub-password"))));
    }

    [Fact]
    public void Vpn_service_reads_as_not_installed_without_a_service_manager()
    {
        var state = VpnServiceControl.Read();
        Assert.False(state.Installed || state.Running || state.Enabled);
    }
}
