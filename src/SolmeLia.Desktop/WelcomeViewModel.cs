/*
 * Drives the first-run licensing screen, whose visible page is picked by Page: a choice page, a
 * trial sign-up form or a license activation form. The page commands only switch Page. The trial
 * and activation commands check their fields, call the license client and pass its result to
 * Handle. On success Handle saves the token to the local store and raises Licensed; on failure it
 * puts the error in Status.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SolmeLia.Desktop.Licensing;

namespace SolmeLia.Desktop;

public class WelcomeViewModel : INotifyPropertyChanged
{
    private readonly LicenseClient _client;
    private readonly LicenseStore _store;
    private string _page = "choice"; // choice | trial | activate

    public Loc Loc => Loc.Instance;
    public string Fingerprint { get; }

    public string FullName { get; set; } = "";
    public string Email { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Company { get; set; } = "";

    public string LicenseKey { get; set; } = "";
    public string ActName { get; set; } = "";
    public string ActEmail { get; set; } = "";

    public string Page
    {
        get => _page;
        // Raising the three Is* flags along with Page keeps the panels bound to them in step. The
        // setter has no equality check, so every assignment notifies.
        set { _page = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsChoice)); OnPropertyChanged(nameof(IsTrial)); OnPropertyChanged(nameof(IsActivate)); }
    }

    public bool IsChoice => _page == "choice";
    public bool IsTrial => _page == "trial";
    public bool IsActivate => _page == "activate";

    private string _status = "";
    public string Status { get => _status; set { _status = value; OnPropertyChanged(); } }

    public event Action<LicenseToken>? Licensed;

    public RelayCommand ShowTrialCommand { get; }
    public RelayCommand ShowActivateCommand { get; }
    public RelayCommand BackCommand { get; }
    public RelayCommand BuyCommand { get; }
    public RelayCommand StartTrialCommand { get; }
    public RelayCommand ActivateCommand { get; }

    public WelcomeViewModel()
    {
        _store = new LicenseStore();
        _client = new LicenseClient("https://vendor.example", "SOLMELIA");
        Fingerprint = MachineFingerprint.SafeCompute();

        ShowTrialCommand = new RelayCommand(() => { Page = "trial"; return Task.CompletedTask; });
        ShowActivateCommand = new RelayCommand(() => { Page = "activate"; return Task.CompletedTask; });
        BackCommand = new RelayCommand(() => { Page = "choice"; return Task.CompletedTask; });
        BuyCommand = new RelayCommand(() => { LicenseGuard.OpenBuyInBrowser(); return Task.CompletedTask; });
        // RelayCommand reports itself disabled while a request is pending, so a bound button
        // cannot start a second request.
        StartTrialCommand = new RelayCommand(StartTrialAsync);
        ActivateCommand = new RelayCommand(ActivateAsync);
    }

    private async Task StartTrialAsync()
    {
        // Only name and email are required here; Phone and Company may be empty.
        if (string.IsNullOrWhiteSpace(FullName) || string.IsNullOrWhiteSpace(Email))
        {
            Status = Loc.T("trial.required");
            return;
        }
        Status = Loc.T("welcome.working");
        var r = await _client.StartTrialAsync(FullName, Email, Phone, Company);
        Handle(r);
    }

    private async Task ActivateAsync()
    {
        if (string.IsNullOrWhiteSpace(LicenseKey))
        {
            Status = Loc.T("activate.required");
            return;
        }
        // The email check only requires non-blank text that contains '@'. It is trimmed before it
        // is sent, but the license key and name are not.
        if (string.IsNullOrWhiteSpace(ActEmail) || !ActEmail.Contains("@"))
        {
            Status = Loc.T("activate.email_required");
            return;
        }
        Status = Loc.T("welcome.working");
        var r = await _client.ActivateAsync(LicenseKey, ActName, ActEmail.Trim());
        Handle(r);
    }

    private void Handle(ActivationResult r)
    {
        // A result that reports success but carries no token is treated as a failure.
        if (r.Success && r.Token != null)
        {
            _store.Save(r.Token);
            Licensed?.Invoke(r.Token);
        }
        else
        {
            // When the result has no error text, the fixed English "Failed" is shown.
            Status = r.Error ?? "Failed";
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
