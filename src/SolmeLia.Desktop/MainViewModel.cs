using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SolmeLia.Desktop.Licensing;
using SolmeLia.Desktop.Models;
using SolmeLia.Desktop.Services;

namespace SolmeLia.Desktop;

/// <summary>
/// DataContext of MainWindow: the UI language; the Connect page (servers, protocol, connection
/// state, the service switch and the control-plane sign-in, through the local service); the linked
/// devices (from the local service) and the customer's networks (from the website), both keyed by
/// the stored licence token; the hub panel's networks; remote control and file transfer (local
/// service); the licence status and plans; the app's version.
/// </summary>
public class MainViewModel : INotifyPropertyChanged
{
    private readonly ServiceClient _svc = new();
    private readonly CentralNetworksClient _central = new();
    private readonly LicenseStore _store = new();
    /// <summary>One hub client for the panel; its fields are set from the panel before each call.</summary>
    private readonly HubClient _hub = new();
    /// <summary>The licence check as App makes it, for the Subscription page's status line.</summary>
    private readonly LicenseGuard _guard;

    public Loc Loc => Loc.Instance;

    public ObservableCollection<DeviceRow> Devices { get; } = new();
    public ObservableCollection<CustomerNetwork> MyNetworks { get; } = new();
    public ObservableCollection<ServerInfo> Servers { get; } = new();
    public ObservableCollection<HubNetwork> HubNetworks { get; } = new();

    /// <summary>
    /// The Connect page's inputs do not raise notifications; the view writes them through two-way
    /// bindings. No chosen server connects with an empty region.
    /// </summary>
    public ServerInfo? SelectedServer { get; set; }
    public string Protocol { get; set; } = "auto"; // auto | reality | amnezia | wireguard
    public string ControlPlaneUrl { get; set; } = "";
    public string ControlPlaneToken { get; set; } = "";

    /// <summary>
    /// The Networks page's inputs, written the same way: the new customer network, and the hub
    /// panel's fields and new network. HubPass is handed in by the view from its PasswordBox.
    /// </summary>
    public string NewNetworkName { get; set; } = "";
    public int NewNetworkMax { get; set; } = 5;
    public string HubUrl { get; set; }
    public string HubUser { get; set; }
    public string HubPass { get; set; } = "";
    public string HubNetworkName { get; set; } = "";
    public int HubNetworkMax { get; set; } = 5;

    /// <summary>
    /// The Devices page's inputs, written the same way: the remote-control box (written before
    /// ToggleRemoteControlCommand runs) and its password, handed in by the view; the transfer
    /// secret and the authenticator code that a send needs.
    /// </summary>
    public bool RemoteControlOn { get; set; }
    public string RemotePassword { get; set; } = "";
    public string TransferSecret { get; set; } = "";
    public string TransferCode { get; set; } = "";

    /// <summary>This peer's transfer QR once transfer is set up; null hides its Uri and Secret.</summary>
    private XferQr? _transferQr;
    public XferQr? TransferQr { get => _transferQr; set { _transferQr = value; OnPropertyChanged(); } }

    private string _licenseStatus = "";
    public string LicenseStatus { get => _licenseStatus; set { _licenseStatus = value; OnPropertyChanged(); } }

    public string AppVersion => typeof(MainViewModel).Assembly.GetName().Version?.ToString() ?? "";

    private string _status = "";
    public string Status { get => _status; set { _status = value; OnPropertyChanged(); } }

    /// <summary>The connection state line, from the last StatusResponse the service gave.</summary>
    private string _connectionState = "";
    public string ConnectionState { get => _connectionState; set { _connectionState = value; OnPropertyChanged(); } }

    /// <summary>
    /// The service switch: the box is written by the view before ToggleServiceCommand runs, and set
    /// back to the state the service actually reached.
    /// </summary>
    private bool _serviceOn;
    public bool ServiceOn { get => _serviceOn; set { _serviceOn = value; OnPropertyChanged(); } }
    private string _serviceText = "";
    public string ServiceText { get => _serviceText; set { _serviceText = value; OnPropertyChanged(); } }

    public RelayCommand RefreshCommand { get; }
    public RelayCommand ConnectCommand { get; }
    public RelayCommand DisconnectCommand { get; }
    public RelayCommand ToggleServiceCommand { get; }
    public RelayCommand LoginCommand { get; }
    public RelayCommand CreateMyNetworkCommand { get; }
    public ParamCommand LinkCommand { get; }
    public ParamCommand GatewayCommand { get; }
    public RelayCommand HubRefreshCommand { get; }
    public RelayCommand HubCreateCommand { get; }
    public RelayCommand ToggleRemoteControlCommand { get; }
    public RelayCommand SetupTransferCommand { get; }
    public ParamCommand ChoosePlanCommand { get; }

    public MainViewModel()
    {
        _guard = new LicenseGuard(_store, LicenseKeyProvider.Cached() ?? "");
        RefreshCommand = new RelayCommand(LoadAsync);
        ConnectCommand = new RelayCommand(() => ShowStateOfAsync(() => _svc.ConnectAsync(SelectedServer?.Region ?? "", Protocol)));
        DisconnectCommand = new RelayCommand(() => ShowStateOfAsync(_svc.DisconnectAsync));
        ToggleServiceCommand = new RelayCommand(ToggleServiceAsync);
        LoginCommand = new RelayCommand(LoginAsync);
        CreateMyNetworkCommand = new RelayCommand(CreateMyNetworkAsync);
        // A row's CustomerNetwork is the parameter; both calls show their own outcome in Status.
        LinkCommand = new ParamCommand(p => _ = LinkAsync((CustomerNetwork)p!));
        GatewayCommand = new ParamCommand(p => _ = GatewayAsync((CustomerNetwork)p!));
        HubUrl = _hub.BaseUrl;
        HubUser = _hub.User;
        HubRefreshCommand = new RelayCommand(HubRefreshAsync);
        HubCreateCommand = new RelayCommand(HubCreateAsync);
        ToggleRemoteControlCommand = new RelayCommand(ToggleRemoteControlAsync);
        SetupTransferCommand = new RelayCommand(SetupTransferAsync);
        // The plan's code (monthly, yearly, lifetime) is the parameter.
        ChoosePlanCommand = new ParamCommand(p => LicenseGuard.OpenBuyInBrowser(p as string));
    }

    /// <summary>
    /// Reloads the licence status and both lists, then the Connect page, which loads whether or not
    /// a licence is stored; it comes last so that a stopped service is what Status shows.
    /// </summary>
    public async Task LoadAsync()
    {
        LicenseStatus = LicenseStatusText();
        await LoadListsAsync();
        await LoadConnectAsync();
    }

    /// <summary>Reloads both lists; with no stored licence they stay empty.</summary>
    private async Task LoadListsAsync()
    {
        Devices.Clear();
        MyNetworks.Clear();
        var lic = _store.Load();
        if (lic is null)
        {
            Status = Loc.T("net.my.nolicense");
            return;
        }
        Status = "";
        if (!string.IsNullOrEmpty(lic.VpnJoinToken))
        {
            foreach (var p in await _svc.MyPeersAsync(lic.VpnJoinToken))
                Devices.Add(new DeviceRow
                {
                    Name = p.name, Ip = p.ip, Address = p.ip, Online = p.online, Linked = p.linked,
                    Status = Loc.T(p.online ? "state.connected" : "state.idle"),
                });
        }
        await LoadMyNetworksAsync(lic);
    }

    private async Task LoadMyNetworksAsync(LicenseToken lic)
    {
        MyNetworks.Clear();
        try
        {
            foreach (var n in await _central.ListAsync(lic.Payload.LicenseKey, lic.Payload.CustomerEmail ?? ""))
                MyNetworks.Add(n);
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    /// <summary>
    /// Hands the Add network wizard's result to the local service: a new network is joined with
    /// its token, an existing one is saved from its profile. The lists reload afterwards.
    /// </summary>
    public async Task AddNetworkAsync(bool isNew, string networkName, string token, string profileJson, string siteCidr)
    {
        string message;
        try
        {
            if (isNew)
                await JoinThisDeviceAsync(token, siteCidr);
            else
                await _svc.AddNetworkAsync(networkName, profileJson, token);
            message = string.Format(Loc.T("join.ok"), networkName);
        }
        catch (Exception ex) { message = ex.Message; }
        // The outcome is shown after the reload, so the reload's own status does not hide it.
        await LoadAsync();
        Status = message;
    }

    /// <summary>Joins this machine, by its name and fingerprint, to the network of a join token.</summary>
    private Task<JoinResponse> JoinThisDeviceAsync(string token, string? siteCidr)
        => _svc.JoinAsync(token, deviceName: Environment.MachineName, siteCidr: siteCidr,
                          fingerprint: MachineFingerprint.SafeCompute());

    /// <summary>Links this device to a row of my networks.</summary>
    public Task LinkAsync(CustomerNetwork n)
        => JoinRowAsync(n, null, string.Format(Loc.T("net.link.ok"), n.displayName));

    /// <summary>Links this device to a row as the gateway to its LAN, when a LAN is found.</summary>
    public Task GatewayAsync(CustomerNetwork n)
    {
        var cidr = LanDetect.PrimaryLanCidr();
        if (cidr is null)
        {
            Status = Loc.T("net.gw.nolan");
            return Task.CompletedTask;
        }
        return JoinRowAsync(n, cidr, string.Format(Loc.T("net.gw.ok"), cidr));
    }

    private async Task JoinRowAsync(CustomerNetwork n, string? siteCidr, string okText)
    {
        try
        {
            await JoinThisDeviceAsync(n.token, siteCidr);
            Status = okText;
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    private async Task CreateMyNetworkAsync()
    {
        if (string.IsNullOrWhiteSpace(NewNetworkName))
        {
            Status = Loc.T("net.hub.needname");
            return;
        }
        var lic = _store.Load();
        if (lic is null)
        {
            Status = Loc.T("net.my.nolicense");
            return;
        }
        try
        {
            await _central.CreateAsync(lic.Payload.LicenseKey, lic.Payload.CustomerEmail ?? "", NewNetworkName.Trim(), NewNetworkMax);
            await LoadMyNetworksAsync(lic);
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    /// <summary>Deletes a row of my networks; the view asks for confirmation first.</summary>
    public async Task DeleteMyNetworkAsync(CustomerNetwork n)
    {
        var lic = _store.Load();
        if (lic is null)
        {
            Status = Loc.T("net.my.nolicense");
            return;
        }
        try
        {
            await _central.DeleteAsync(lic.Payload.LicenseKey, lic.Payload.CustomerEmail ?? "", n.name);
            await LoadMyNetworksAsync(lic);
            Status = string.Format(Loc.T("net.hub.deleted"), n.displayName);
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    /// <summary>The hub client with the panel's address, user and password.</summary>
    private HubClient Hub()
    {
        _hub.BaseUrl = HubUrl;
        _hub.User = HubUser;
        _hub.Pass = HubPass;
        return _hub;
    }

    private async Task HubRefreshAsync()
    {
        if (string.IsNullOrEmpty(HubPass))
        {
            Status = Loc.T("net.hub.needpass");
            return;
        }
        try
        {
            await LoadHubNetworksAsync();
            Status = string.Format(Loc.T("net.hub.count"), HubNetworks.Count);
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    private async Task LoadHubNetworksAsync()
    {
        HubNetworks.Clear();
        foreach (var n in await Hub().ListNetworksAsync())
            HubNetworks.Add(n);
    }

    private async Task HubCreateAsync()
    {
        if (string.IsNullOrWhiteSpace(HubNetworkName))
        {
            Status = Loc.T("net.hub.needname");
            return;
        }
        try
        {
            var n = await Hub().CreateNetworkAsync(HubNetworkName.Trim(), HubNetworkMax);
            Status = string.Format(Loc.T("net.hub.created"), n.name, n.subnet);
            await LoadHubNetworksAsync();
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    private async Task LoadConnectAsync()
    {
        var svc = VpnServiceControl.Read();
        ServiceOn = svc.Enabled;
        ServiceText = Loc.T(!svc.Installed ? "svc.notinstalled" : svc.Running ? "svc.running" : "svc.stopped");
        Servers.Clear();
        if (!await _svc.IsServiceUpAsync())
        {
            Status = Loc.T("join.no_service");
            return;
        }
        try
        {
            await LoadServersAsync();
            ShowState(await _svc.GetStatusAsync());
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    private async Task LoadServersAsync()
    {
        Servers.Clear();
        foreach (var s in await _svc.GetServersAsync())
            Servers.Add(s);
    }

    private async Task ShowStateOfAsync(Func<Task<StatusResponse>> call)
    {
        try { ShowState(await call()); }
        catch (Exception ex) { Status = ex.Message; }
    }

    private void ShowState(StatusResponse s)
        => ConnectionState = s.State == "connected"
            ? string.Format(Loc.T("status.connected_via"), s.Protocol)
            : Loc.T("state." + s.State);

    private async Task ToggleServiceAsync()
    {
        var on = ServiceOn;
        var r = await VpnServiceControl.SetEnabledAsync(on);
        ServiceText = r.Ok ? Loc.T(on ? "svc.enabled" : "svc.disabled")
                    : r.Cancelled ? Loc.T("svc.cancelled")
                    : Loc.T("svc.failed") + " " + r.Error;
        ServiceOn = r.After.Enabled;
    }

    private async Task LoginAsync()
    {
        try
        {
            await _svc.LoginAsync(ControlPlaneUrl, ControlPlaneToken);
            await LoadServersAsync();
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    private async Task ToggleRemoteControlAsync()
    {
        var on = RemoteControlOn;
        try
        {
            await _svc.SetupRustDeskTargetAsync(RemotePassword, on);
            Status = Loc.T(on ? "rc.enabled" : "rc.disabled");
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    private async Task SetupTransferAsync()
    {
        try
        {
            await _svc.SetupTransferAsync(TransferSecret);
            TransferQr = await _svc.GetTransferQrAsync();
        }
        catch (Exception ex) { Status = ex.Message; }
    }

    /// <summary>
    /// Sends a file to a row of the devices list with the authenticator code, then polls the
    /// transfer about once a second until it is done or has failed.
    /// </summary>
    public async Task SendFileAsync(DeviceRow row, string path)
    {
        if (string.IsNullOrWhiteSpace(TransferCode))
        {
            Status = Loc.T("xfer.needcode");
            return;
        }
        try
        {
            await _svc.SendFileAsync(row.Ip, path, TransferCode);
            while (true)
            {
                var s = await _svc.GetTransferStatusAsync();
                if (!string.IsNullOrEmpty(s.Error))
                {
                    Status = string.Format(Loc.T("xfer.error"), s.Error);
                    return;
                }
                if (s.Done)
                {
                    Status = string.Format(Loc.T("xfer.done"), s.File);
                    return;
                }
                Status = string.Format(Loc.T("xfer.progress"), s.File, s.Percent);
                await Task.Delay(1000);
            }
        }
        catch (Exception ex) { Status = string.Format(Loc.T("xfer.error"), ex.Message); }
    }

    private string LicenseStatusText()
    {
        switch (_guard.Check())
        {
            case LicenseState.Valid:
                var p = _guard.CurrentToken()!.Payload;
                var term = p.ExpiresAt is { } exp
                    ? string.Format(Loc.T("lic.expires_in"), (exp - DateTime.UtcNow).Days, exp.ToShortDateString())
                    : Loc.T("lic.perpetual");
                return $"{Loc.T("lic.active")} · {Loc.T("lic.plan")}: {p.EditionTier} · {term}";
            case LicenseState.Expired:
                return Loc.T("lic.expired");
            default:
                return Loc.T("lic.none");
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
