using System.Text;
using SolmeLia.Desktop.Services;
using Xunit;

namespace SolmeLia.Tests;

// DPAPI exists on Windows only; elsewhere secrets must fail closed.
public class WindowsOnlyTests
{
    [Fact]
    public void Secrets_are_dropped_rather_than_kept_in_plain_text()
    {
        Assert.Equal("", ProtectedString.Protect("hub-password"));
        Assert.Equal("", ProtectedString.Unprotect(Convert.ToBase64String(Encoding.UTF8.GetBytes("hub-password"))));
    }
}
