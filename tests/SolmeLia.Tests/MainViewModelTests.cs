using SolmeLia.Desktop;
using SolmeLia.Desktop.Services;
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

    [Fact]
    public async Task Connect_page_lists_the_saved_servers_and_connects_and_disconnects()
    {
        var vm = new MainViewModel();
        var id = $"vm-{Guid.NewGuid():N}";
        await vm.AddNetworkAsync(false, "Servers", "", $"{{\"id\":\"{id}\",\"servers\":[{{\"id\":\"{id}-1\",\"region\":\"eu\",\"city\":\"Oslo\"}}]}}", "");
        var svc = new ServiceClient();
        try
        {
            vm.SelectedServer = Assert.Single(vm.Servers, s => s.Id == id + "-1");
            vm.Protocol = "reality";
            await TestSupport.RunAsync(vm.ConnectCommand);
            Assert.Equal(string.Format(T("status.connected_via"), "reality"), vm.ConnectionState);
            Assert.Equal("eu", (await svc.GetStatusAsync()).Region);

            await TestSupport.RunAsync(vm.DisconnectCommand);
            Assert.Equal(T("state.idle"), vm.ConnectionState);
        }
        finally { await svc.DeleteNetworkAsync(id); }
    }

    [Fact]
    public async Task Service_switch_reads_not_installed_here_and_shows_a_change_it_cannot_make()
    {
        var vm = new MainViewModel();
        await vm.LoadAsync();
        Assert.Equal(T("svc.notinstalled"), vm.ServiceText);
        Assert.False(vm.ServiceOn);

        vm.ServiceOn = true;   // as the box writes it when clicked
        await TestSupport.RunAsync(vm.ToggleServiceCommand);
        Assert.StartsWith(T("svc.failed") + " ", vm.ServiceText);
        Assert.False(vm.ServiceOn);
    }

    [Fact]
    public async Task Signing_in_with_an_empty_address_shows_the_services_refusal()
    {
        var vm = new MainViewModel { ControlPlaneToken = "cp-token" };
        await TestSupport.RunAsync(vm.LoginCommand);
        Assert.Contains("400", vm.Status);
    }
}
