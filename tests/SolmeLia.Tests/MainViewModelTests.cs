using SolmeLia.Desktop;
using Xunit;

namespace SolmeLia.Tests;

// Through MainViewModel against the local-service stand-in. This machine stores no licence
// (LicenseStore needs DPAPI), so the lists stay empty.
public class MainViewModelTests
{
    private static string T(string key) => Loc.Instance.T(key);

    [Fact]
    public async Task Adding_an_existing_network_saves_its_profile_with_the_service()
    {
        var vm = new MainViewModel();
        var profile = $"{{\"id\":\"vm-{Guid.NewGuid():N}\"}}";

        await vm.AddNetworkAsync(false, "Office", "", profile, "");
        Assert.Equal(string.Format(T("join.ok"), "Office"), vm.Status);

        await vm.AddNetworkAsync(false, "Office", "", profile, "");
        Assert.EndsWith("already exists", vm.Status);
    }

    [Fact]
    public async Task Adding_a_new_network_joins_it_with_its_token()
    {
        var vm = new MainViewModel();
        await vm.AddNetworkAsync(true, "acme", TestSupport.JoinToken("acme@example.com/acme"), "", "");
        Assert.Equal(string.Format(T("join.ok"), "acme"), vm.Status);

        await vm.AddNetworkAsync(true, "acme", "v2.", "", "");
        Assert.Equal("malformed join token", vm.Status);
    }

    [Fact]
    public async Task Without_a_stored_licence_the_lists_stay_empty()
    {
        var vm = new MainViewModel();
        await vm.LoadAsync();
        Assert.Empty(vm.Devices);
        Assert.Empty(vm.MyNetworks);
        Assert.Equal(T("net.my.nolicense"), vm.Status);
    }
}
