/*
 * Drives MainViewModel end to end against the local service reached through ServiceClient,
 * checking the Status, ConnectionState, ServiceText and LicenseStatus texts it sets. Expected
 * texts are looked up by key through Loc.Instance with the T helper, so they match the selected
 * language. Commands run through TestSupport.RunAsync, which executes a RelayCommand and polls up
 * to 30 seconds until CanExecute is true again; async methods such as AddNetworkAsync are awaited
 * directly. Network ids and tenants include a new Guid so runs against the same service do not
 * clash.
 */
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
        // The second add below reuses this id, which the service refuses as a duplicate.
        var profile = $"{{\"id\":\"vm-{Guid.NewGuid():N}\"}}";

        await vm.AddNetworkAsync(false, "Office", "", profile, "");
        Assert.Equal(string.Format(T("join.ok"), "Office"), vm.Status);

        await vm.AddNetworkAsync(false, "Office", "", profile, "");
        // The service's "network '...' already exists" message reaches Status, so only its ending
        // is checked.
        Assert.EndsWith("already exists", vm.Status);
    }

    [Fact]
    public async Task Adding_a_new_network_joins_it_with_its_token()
    {
        var vm = new MainViewModel();
        await vm.AddNetworkAsync(true, "acme", TestSupport.JoinToken("acme@example.com/acme"), "", "");
        Assert.Equal(string.Format(T("join.ok"), "acme"), vm.Status);

        // A token that is only the "v2." prefix carries no tenant, and the service's error text
        // goes straight into Status.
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
        // The profile lists one server whose id is the network id plus "-1", which Servers must
        // expose for selection.
        await vm.AddNetworkAsync(false, "Servers", "", $"{{\"id\":\"{id}\",\"servers\":[{{\"id\":\"{id}-1\",\"region\":\"eu\",\"city\":\"Oslo\"}}]}}", "");
        var svc = new ServiceClient();
        try
        {
            vm.SelectedServer = Assert.Single(vm.Servers, s => s.Id == id + "-1");
            vm.Protocol = "reality";
            await TestSupport.RunAsync(vm.ConnectCommand);
            Assert.Equal(string.Format(T("status.connected_via"), "reality"), vm.ConnectionState);
            // A separate ServiceClient confirms the service itself now reports the selected
            // server's region.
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

        // The command reads the requested state from ServiceOn, fails because the service is not
        // installed, and puts ServiceOn back to false.
        vm.ServiceOn = true;   // as the box writes it when clicked
        await TestSupport.RunAsync(vm.ToggleServiceCommand);
        Assert.StartsWith(T("svc.failed") + " ", vm.ServiceText);
        Assert.False(vm.ServiceOn);
    }

    [Fact]
    public async Task Signing_in_with_an_empty_address_shows_the_services_refusal()
    {
        // With a control-plane token set but no email, the request still reaches the service,
        // whose 400 reply shows in Status.
        var vm = new MainViewModel { ControlPlaneToken = "cp-token" };
        await TestSupport.RunAsync(vm.LoginCommand);
        Assert.Contains("400", vm.Status);
    }

    [Fact]
    public async Task A_row_of_my_networks_links_this_device_and_makes_it_a_gateway_only_on_a_LAN()
    {
        var vm = new MainViewModel();
        var tenant = $"ann@example.com/office-{Guid.NewGuid():N}";
        var row = new CustomerNetwork { name = "office", tenant = tenant, token = TestSupport.JoinToken(tenant) };

        await vm.LinkAsync(row);
        Assert.Equal(string.Format(T("net.link.ok"), "office"), vm.Status);
        // The peer list fetched with the same join token must include this machine's name, showing
        // LinkAsync joined it.
        Assert.Contains(await new ServiceClient().MyPeersAsync(row.token), p => p.name == Environment.MachineName);

        await vm.GatewayAsync(row);
        var lan = LanDetect.PrimaryLanCidr();   // null here: this machine has no private LAN
        // Without a private LAN the gateway step is refused with net.gw.nolan; with one, its CIDR
        // is formatted into net.gw.ok.
        Assert.Equal(lan is null ? T("net.gw.nolan") : string.Format(T("net.gw.ok"), lan), vm.Status);

        await vm.LinkAsync(new CustomerNetwork { name = "broken", token = "v2." });
        Assert.Equal("malformed join token", vm.Status);
    }

    [Fact]
    public async Task Creating_one_of_my_networks_needs_a_name_and_a_stored_licence()
    {
        var vm = new MainViewModel();
        // The empty name is caught before the licence check; once named, the command stops at the
        // missing licence.
        await TestSupport.RunAsync(vm.CreateMyNetworkCommand);
        Assert.Equal(T("net.hub.needname"), vm.Status);

        vm.NewNetworkName = "office";
        await TestSupport.RunAsync(vm.CreateMyNetworkCommand);
        Assert.Equal(T("net.my.nolicense"), vm.Status);
    }

    [Fact]
    public async Task Hub_panel_asks_for_the_password_then_shows_the_refused_certificate()
    {
        using var hub = new FixedReplyServer(200, "{\"networks\":[{\"name\":\"x\"}]}");
        // The hub would answer 200 with a list, yet without a password the refresh sends nothing,
        // so Requests stays 0.
        var vm = new MainViewModel { HubUrl = hub.Url };
        await TestSupport.RunAsync(vm.HubRefreshCommand);
        Assert.Equal(T("net.hub.needpass"), vm.Status);
        Assert.Equal(0, hub.Requests);
        await TestSupport.RunAsync(vm.HubCreateCommand);
        Assert.Equal(T("net.hub.needname"), vm.Status);

        vm.HubUrl = "https://127.0.0.1:443";   // the vendor-site stand-in: not the pinned key
        vm.HubPass = "panel-password";
        // With a password set the request is sent, the TLS failure text containing "SSL" lands in
        // Status, and HubNetworks stays empty.
        await TestSupport.RunAsync(vm.HubRefreshCommand);
        Assert.Contains("SSL", vm.Status);
        Assert.Empty(vm.HubNetworks);
    }

    [Fact]
    public async Task Remote_control_is_refused_without_a_password_and_enabled_with_one()
    {
        // RemoteControlOn is set before the command as the toggle would write it; without
        // RemotePassword the command refuses.
        var vm = new MainViewModel { RemoteControlOn = true };
        await TestSupport.RunAsync(vm.ToggleRemoteControlCommand);
        Assert.Equal("a password is required to enable remote control", vm.Status);

        vm.RemotePassword = "s3cret";
        await TestSupport.RunAsync(vm.ToggleRemoteControlCommand);
        Assert.Equal(T("rc.enabled"), vm.Status);
    }

    [Fact]
    public async Task File_transfer_is_set_up_and_a_file_is_sent_with_the_current_code()
    {
        const string secret = "JBFHX9CSUMMI2IFV";
        var vm = new MainViewModel { TransferSecret = secret };
        await TestSupport.RunAsync(vm.SetupTransferCommand);
        // Setup yields an otpauth TOTP URI that embeds the given secret.
        Assert.StartsWith("otpauth://totp/", vm.TransferQr?.Uri);
        Assert.Contains("secret=" + secret, vm.TransferQr!.Uri);

        var tenant = $"ann@example.com/xfer-{Guid.NewGuid():N}";
        // A second device named "phone" joins a fresh tenant, and the IP it is assigned becomes
        // the send target.
        var device = new DeviceRow { Ip = (await new ServiceClient().JoinAsync(TestSupport.JoinToken(tenant), deviceName: "phone")).Ip };
        var file = Path.GetTempFileName();
        await vm.SendFileAsync(device, file);
        Assert.Equal(T("xfer.needcode"), vm.Status);

        var code = TestSupport.TotpNow(secret);
        // A wrong code one above the current one, kept to six digits: 999999 wraps to 000000.
        vm.TransferCode = ((int.Parse(code) + 1) % 1_000_000).ToString("D6");
        await vm.SendFileAsync(device, file);
        Assert.Equal(string.Format(T("xfer.error"), "wrong transfer code"), vm.Status);

        vm.TransferCode = code;
        await vm.SendFileAsync(device, file);
        Assert.Equal(string.Format(T("xfer.done"), Path.GetFileName(file)), vm.Status);
    }

    [Fact]
    public async Task Subscription_page_shows_no_licence_here_and_a_plan_opens_the_shop()
    {
        var vm = new MainViewModel();
        await vm.LoadAsync();
        Assert.Equal(T("lic.none"), vm.LicenseStatus);

        // Waits for one address recorded by the xdg-open script TestSupport puts on PATH; the
        // chosen plan is added to the shop address as a query parameter.
        var opened = await TestSupport.OpenedInBrowserAsync(1, () => vm.ChoosePlanCommand.Execute("yearly"));
        Assert.Equal(new[] { "https://product.example/buy.html?app=SOLMELIA&plan=yearly" }, opened);
    }
}
