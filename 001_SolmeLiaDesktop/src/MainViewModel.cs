using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SolmeLia.Desktop.Licensing;
using SolmeLia.Desktop.Services;

namespace SolmeLia.Desktop;

/// <summary>
/// DataContext of MainWindow: the UI language, the linked devices (from the local service) and
/// the customer's networks (from the website), both keyed by the stored licence token.
/// </summary>
public class MainViewModel : INotifyPropertyChanged
{
    private readonly ServiceClient _svc = new();
    private readonly CentralNetworksClient _central = new();
    private readonly LicenseStore _store = new();

    public Loc Loc => Loc.Instance;

    public ObservableCollection<DeviceRow> Devices { get; } = new();
    public ObservableCollection<CustomerNetwork> MyNetworks { get; } = new();

    private string _status = "";
    public string Status { get => _status; set { _status = value; OnPropertyChanged(); } }

    public RelayCommand RefreshCommand { get; }

    public MainViewModel()
    {
        RefreshCommand = new RelayCommand(LoadAsync);
    }

    /// <summary>Reloads both lists; with no stored licence they stay empty.</summary>
    public async Task LoadAsync()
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
                await _svc.JoinAsync(token, deviceName: Environment.MachineName, siteCidr: siteCidr,
                                     fingerprint: MachineFingerprint.SafeCompute());
            else
                await _svc.AddNetworkAsync(networkName, profileJson, token);
            message = string.Format(Loc.T("join.ok"), networkName);
        }
        catch (Exception ex) { message = ex.Message; }
        // The outcome is shown after the reload, so the reload's own status does not hide it.
        await LoadAsync();
        Status = message;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
