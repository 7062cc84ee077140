/*
 * Drives a five-page setup wizard and, when Install is pressed on the location page, runs an
 * ordered install sequence while writing a visible log. RunInstall first runs Preflight on the UI
 * thread, then passes each stage to Step, which runs it on a pool thread. A failure in a critical
 * stage, or any InstallException, stops the run and goes to ShowFailure; a failure in any other
 * stage is only logged as a warning. _installRoot is set when the run starts. VerifyPayload sets
 * _installedExePath, which the shortcut, uninstall, summary and launch-on-close code later read,
 * so VerifyPayload has to run before them. The generated uninstall.ps1 undoes the service,
 * firewall, shortcut and registry changes and then removes the installed folders.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace SolmeLia.Setup;

/// <summary>
/// The SOLMELIA installer — a Windows installer, fully GUI, with a visible install log.
/// StopExisting → extract → profile → service → firewall → shortcuts → registerUninstall,
/// plus what a native MSI does: install the tunnel service, add a Start-menu entry and an
/// Apps &amp; Features registration.
///
/// It is a single self-extracting .exe: the payload (SOLMELIA.exe + its transport + service) travels
/// inside it as a compressed resource and is unpacked at install time.
///
/// Flow: Welcome → License → Location → Installing → Done, each a wizard step.
/// </summary>
public partial class MainWindow : Window
{
    private const string ProductName = "SOLMELIA";
    private const string ProductVersion = "1.1.18";
    private const string Publisher = "NORVARIO-Soft / Weltenix Brarovex";
    private const string ExeRelativePath = @"app\SOLMELIA.exe";
    private const string SvcRelativePath = @"svc\solmelia-svc.exe";
    private const string SvcName = "SOLMELIAService";
    private const string StartMenuFolder = "SOLMELIA";
    /// <summary>
    /// 300 * 1024 * 1024 = 314,572,800 bytes. Only Preflight compares free space against this
    /// value; the location page text quotes the smaller ~250 MB payload estimate.
    /// </summary>
    private const long RequiredBytes = 300L * 1024 * 1024;   // ~250 MB payload + headroom

    /// <summary>
    /// One-based page number: page i of _pages is shown when i + 1 equals this value. 4 is the
    /// installing page and 5 is the done page.
    /// </summary>
    private int _stepIndex = 1;   // 1..5
    /// <summary>
    /// Set only by ShowFailure. Once it is true, the Next button reads Close and NextButton_Click
    /// closes the window.
    /// </summary>
    private bool _failed;
    /// <summary>
    /// Taken from the path box, trimmed, when RunInstall starts; every later stage builds its paths
    /// from it.
    /// </summary>
    private string _installRoot = "";
    /// <summary>
    /// Empty until VerifyPayload confirms that the main executable exists under the install root.
    /// </summary>
    private string _installedExePath = "";

    /// <summary>
    /// _stepLabels and _pages are parallel arrays that UpdateView walks with the same index.
    /// </summary>
    private readonly TextBlock[] _stepLabels;
    private readonly FrameworkElement[] _pages;

    public MainWindow()
    {
        InitializeComponent();

        // The array order must match the _stepIndex numbering, or the wrong page and label would
        // be highlighted.
        _stepLabels = new[] { Step1Label, Step2Label, Step3Label, Step4Label, Step5Label };
        _pages = new FrameworkElement[] { PageWelcome, PageLicense, PageLocation, PageInstall, PageDone };

        // If no embedded resource name ends in license.txt, the page shows a placeholder instead
        // of failing.
        LicenseText.Text = LoadEmbeddedText("license.txt") ?? "License file missing.";
        InstallPath.Text = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "a1-soft", "SOLMELIA");

        // Shows page 1 and sets the buttons before the window appears.
        UpdateView();
    }

    private void UpdateView()
    {
        StepIndicator.Text = $"Step {_stepIndex} of 5";
        for (int i = 0; i < _pages.Length; i++)
        {
            // Only the current page is visible; Collapsed also frees the layout space of the
            // hidden pages.
            _pages[i].Visibility = (i + 1 == _stepIndex) ? Visibility.Visible : Visibility.Collapsed;
            _stepLabels[i].Foreground = ((i + 1) == _stepIndex)
                ? Brushes.White : new SolidColorBrush(Color.FromRgb(0x7A, 0x86, 0x94));
            _stepLabels[i].FontWeight = (i + 1) == _stepIndex ? FontWeights.SemiBold : FontWeights.Normal;
        }

        // Back works only on the license and location pages, so the user cannot leave the running
        // install or the done page.
        BackButton.IsEnabled = _stepIndex > 1 && _stepIndex < 4;
        // Cancel is disabled from the install page on; CancelButton_Click checks the step again as
        // well.
        CancelButton.IsEnabled = _stepIndex < 4;
        NextButton.Content = _stepIndex switch { 3 => "Install", 5 => "Finish", _ => "Next" };
        // Page 2 is gated by the license checkbox. Page 4 enables Next only after a failure, so
        // the user can close; a successful run moves to page 5 through ShowDone.
        NextButton.IsEnabled = _stepIndex switch
        {
            2 => LicenseAccept.IsChecked == true,
            4 => _failed,
            _ => true
        };

        if (_failed && _stepIndex == 4)
            NextButton.Content = "Close";

        // Free space is recomputed each time the location page is entered, so a path edited
        // earlier is reflected.
        if (_stepIndex == 3)
            UpdateSpaceInfo();
    }

    private void UpdateSpaceInfo()
    {
        try
        {
            // Returns null or empty for a relative or blank path; in that case the space line is
            // blanked.
            string root = Path.GetPathRoot(InstallPath.Text);
            if (string.IsNullOrEmpty(root)) { SpaceInfo.Text = ""; return; }
            var drive = new DriveInfo(root);
            // For example, 53,687,091,200 available bytes / 1,073,741,824 gives 50.0 GB.
            double freeGb = drive.AvailableFreeSpace / (1024.0 * 1024 * 1024);
            SpaceInfo.Text = $"Space required: ~250 MB" +
                             $"    Free on {drive.Name}: {freeGb:F1} GB";
        }
        catch { SpaceInfo.Text = ""; }
    }

    // -------------------------------------------------------------------- navigation

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        if (_stepIndex > 1 && _stepIndex < 4)
        {
            _stepIndex--;
            UpdateView();
        }
    }

    /// <summary>
    /// Async void event handler. RunInstall catches every exception itself, so nothing escapes into
    /// the dispatcher.
    /// </summary>
    private async void NextButton_Click(object sender, RoutedEventArgs e)
    {
        if (_failed) { Close(); return; }
        if (_stepIndex == 5) { Close(); return; }

        // Switches to the log page first so the user sees progress, then waits for the whole
        // install.
        if (_stepIndex == 3)
        {
            _stepIndex = 4;
            UpdateView();
            await RunInstall();
            return;
        }

        if (_stepIndex < 5)
        {
            _stepIndex++;
            UpdateView();
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Ignored during and after the install, matching the disabled button.
        if (_stepIndex >= 4) return;
        if (MessageBox.Show(this, "Cancel installation?", ProductName,
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            Close();
        }
    }

    private void LicenseAccept_Changed(object sender, RoutedEventArgs e)
    {
        // The checkbox can change while another page is shown; UpdateView sets the same state
        // again when page 2 is entered.
        if (_stepIndex == 2)
            NextButton.IsEnabled = LicenseAccept.IsChecked == true;
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog
        {
            Title = "Select install folder",
            InitialDirectory = Directory.Exists(InstallPath.Text)
                ? InstallPath.Text
                : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
        };

        if (dialog.ShowDialog(this) == true)
        {
            InstallPath.Text = dialog.FolderName;
            // Refreshes the free-space text for the newly chosen drive.
            UpdateSpaceInfo();
        }
    }

    // ----------------------------------------------------------------- install core

    private async Task RunInstall()
    {
        try
        {
            // Trimmed so that surrounding spaces do not become part of the folder name.
            _installRoot = InstallPath.Text.Trim();
            Log($"{ProductName} {ProductVersion} - installer");
            Log($"Target: {_installRoot}");

            // Runs synchronously on the UI thread; its InstallException messages reach the user
            // unchanged.
            Preflight();

            // The percentage is shown when a stage starts, so the bar shows the stage being worked
            // on.
            await Step("Closing any running SOLMELIA...", 8, StopExisting);
            // Marked critical: a failure here aborts the run, unlike the stages without the flag,
            // which only log a warning.
            await Step("Extracting application files...", 15, Extract, true);
            // Runs on the UI thread between stages and sets _installedExePath, which the later
            // stages need.
            VerifyPayload();
            await Step("Configuring profile...", 60, InstallProfile);
            // Also critical, because the app depends on the running tunnel service.
            await Step("Registering the tunnel service...", 70, RegisterAndStartService, true);
            await Step("Adding firewall rules...", 82, AddFirewallRules);
            await Step("Creating shortcuts...", 90, AddShortcuts);
            await Step("Registering uninstaller...", 96, RegisterUninstall);

            Status("Finishing...", 100);
            Log("Installation complete.");
            ShowDone();
        }
        catch (InstallException ex)
        {
            // Messages from InstallException are already written for the user, so they are shown
            // as is.
            ShowFailure(ex.Message);
        }
        catch (Exception ex)
        {
            ShowFailure("Unexpected error: " + ex.Message);
        }
    }

    /// <summary>
    /// Each step runs on a pool thread so the window stays responsive; UI access inside work must
    /// therefore go through the Dispatcher, as LogAsync and AddShortcuts do.
    /// </summary>
    private async Task Step(string label, double percent, Action work, bool critical = false)
    {
        // Runs on the UI thread before the work is handed to the pool.
        Status(label, percent);
        try
        {
            await Task.Run(work);
        }
        catch (InstallException)
        {
            // Rethrown without wrapping, so that the specific message is kept.
            throw;
        }
        catch (Exception ex)
        {
            // Example: the label "Extracting application files..." becomes "Extracting application
            // files failed: <message>".
            if (critical)
                throw new InstallException($"{label.TrimEnd('.', ' ')} failed: {ex.Message}");
            LogAsync($"  WARNING ({label.TrimEnd('.', ' ')}): {ex.Message}");
        }
    }

    private void Preflight()
    {
        if (string.IsNullOrWhiteSpace(_installRoot))
            throw new InstallException("Please choose a valid install folder.");

        // Only checks that the resource exists; Extract opens it again itself.
        if (GetEmbeddedResource("payload.zip") == null)
            throw new InstallException("This installer is missing its payload (corrupt download). Re-download SOLMELIA.");

        if (!IsAdministrator())
            throw new InstallException("Administrator rights are required. Right-click the installer and choose 'Run as administrator'.");

        // Writable + enough free space on the install drive.
        try
        {
            // Creates the folder early, so that a missing write right is reported here rather than
            // in the middle of extraction.
            Directory.CreateDirectory(_installRoot);
        }
        catch (Exception ex)
        {
            throw new InstallException("Cannot create the install folder:\n" + ex.Message);
        }

        try
        {
            string? root = Path.GetPathRoot(_installRoot);
            if (!string.IsNullOrEmpty(root))
            {
                var drive = new DriveInfo(root);
                // Throws only when the drive reports less than RequiredBytes; an unreadable drive
                // is passed by the catch below.
                if (drive.AvailableFreeSpace < RequiredBytes)
                    throw new InstallException($"Not enough free disk space on {root} (need ~300 MB).");
            }
        }
        catch (InstallException) { throw; }
        catch { /* space check is best-effort */ }

        Log("Preflight checks passed.");
    }

    private void StopExisting()
    {
        // Stopping the service first releases its hold on installed files. RunCapture never
        // throws, so a missing service only shows up in the log.
        RunCapture(ScPath(), $"stop {SvcName}");   // may fail if not installed — never abort
        // The transport and app processes are ended both by taskkill and by KillProcess; each
        // ignores failures.
        RunCapture("taskkill.exe", "/F /T /IM SOLMELIA.exe");
        RunCapture("taskkill.exe", "/F /T /IM wstunnel.exe");
        KillProcess("SOLMELIA");
        KillProcess("wstunnel");
        // A fixed two-second pause so that file handles of the killed processes can close before
        // extraction.
        Thread.Sleep(2000);
    }

    /// <summary>Streams the embedded zip from the exe and expands it into the install root.</summary>
    private void Extract()
    {
        // On attempts 1 and 2 an IOException is retried. On attempt 3 the exception filter is
        // false, so the exception reaches Step, which reports a critical failure.
        const int maxAttempts = 3;
        for (int attempt = 1; ; attempt++)
        {
            try
            {
                using Stream stream = GetEmbeddedResource("payload.zip")
                    ?? throw new InstallException("payload.zip is missing from the installer.");
                using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
                // With overwriteFiles set, a reinstall over an existing folder replaces the files
                // in place.
                archive.ExtractToDirectory(_installRoot, overwriteFiles: true);   // streams entry-by-entry
                LogAsync("Application files extracted.");
                return;
            }
            catch (IOException) when (attempt < maxAttempts)
            {
                // LogAsync is used because this code runs on a pool thread.
                LogAsync("  files busy, retrying...");
                RunCapture("taskkill.exe", "/F /T /IM SOLMELIA.exe");
                RunCapture("taskkill.exe", "/F /T /IM wstunnel.exe");
                KillProcess("SOLMELIA");
                KillProcess("wstunnel");
                // Moves locked files out of the way so that the next attempt can write fresh files
                // at the original paths.
                RenameLockedAside();
                Thread.Sleep(2000);
            }
        }
    }

    private void RenameLockedAside()
    {
        try
        {
            string appDir = Path.Combine(_installRoot, "app");
            if (!Directory.Exists(appDir)) return;
            foreach (string name in new[] { "SOLMELIA.dll", "SOLMELIA.exe" })
            {
                string src = Path.Combine(appDir, name);
                if (!File.Exists(src)) continue;
                // The ticks suffix makes each renamed copy unique, so repeated attempts do not
                // collide with earlier .old- files.
                try { File.Move(src, src + ".old-" + DateTime.UtcNow.Ticks); } catch { /* best effort */ }
            }
            // Tries to delete every .old- copy, including ones from earlier runs; copies that are
            // still locked stay until a later run.
            foreach (string stale in Directory.GetFiles(appDir, "*.old-*"))
            {
                try { File.Delete(stale); } catch { /* still locked; next run cleans it */ }
            }
        }
        catch { /* best effort */ }
    }

    private void VerifyPayload()
    {
        // Both checks guard against an archive that extracted without error but lacks the two
        // binaries that later stages run.
        _installedExePath = Path.Combine(_installRoot, ExeRelativePath);
        if (!File.Exists(_installedExePath))
            throw new InstallException("The application files did not extract correctly (SOLMELIA.exe missing).");
        if (!File.Exists(Path.Combine(_installRoot, SvcRelativePath)))
            throw new InstallException("The tunnel service files did not extract correctly (solmelia-svc.exe missing).");
    }

    private void InstallProfile()
    {
        // Machine-wide ProgramData location, shared by all users and the service.
        string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SOLMELIA");
        Directory.CreateDirectory(appData);
        Directory.CreateDirectory(Path.Combine(appData, "logs"));

        string dest = Path.Combine(appData, "profile.json");
        string srcProfile = Path.Combine(_installRoot, @"svc\profile.json");

        // An existing profile takes precedence, so a reinstall keeps the current settings.
        if (File.Exists(dest))
        {
            LogAsync("Existing profile kept (not overwritten).");
            return;
        }
        if (File.Exists(srcProfile))
        {
            File.Copy(srcProfile, dest);
            LogAsync("Direct-mode profile installed (auto-connect enabled).");
            return;
        }
        LogAsync("  no bundled profile; the app will configure one.");
    }

    /// <summary>
    /// Registers the tunnel service through its own binary, then waits for the service
    /// to reach the running state.
    /// </summary>
    private void RegisterAndStartService()
    {
        string svcExe = Path.Combine(_installRoot, SvcRelativePath);

        // Fresh registration so a previous install's flags/path are refreshed.
        RunCapture(svcExe, "uninstall");

        var (code, output) = RunCapture(svcExe, "install");
        // When install exits nonzero, it tries a plain sc start and waits up to 20 seconds. If
        // that fails, it throws with the captured output attached.
        if (code != 0)
        {
            RunCapture(ScPath(), $"start {SvcName}");
            if (!WaitForServiceRunning(TimeSpan.FromSeconds(20)))
                throw new InstallException("The tunnel service was installed but could not start.\n" +
                    "This usually means the WinTUN driver was blocked. Try rebooting and re-running setup.\n\nDetails: " +
                    output.Trim());
        }

        // Checked on both paths; after a successful fallback start the first query already
        // matches.
        if (!WaitForServiceRunning(TimeSpan.FromSeconds(20)))
            throw new InstallException("The tunnel service did not reach the running state. Reboot and retry.");

        LogAsync("Tunnel service registered, started and verified RUNNING.");
    }

    private bool WaitForServiceRunning(TimeSpan timeout)
    {
        // Polls about once a second, plus the time each sc query takes, until the deadline passes.
        DateTime deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            var (_, output) = RunCapture(ScPath(), $"query {SvcName}");
            // Case-insensitive substring match on the state text printed by sc query.
            if (output.IndexOf("RUNNING", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            Thread.Sleep(1000);
        }
        return false;
    }

    private void AddFirewallRules()
    {
        string svcExe = Path.Combine(_installRoot, SvcRelativePath);
        string wstExe = Path.Combine(_installRoot, @"svc\wstunnel.exe");

        // Deleting by name before adding keeps repeated installs from stacking duplicate rules.
        RunCapture("netsh.exe", "advfirewall firewall delete rule name=\"SOLMELIA Service\"");
        RunCapture("netsh.exe", $"advfirewall firewall add rule name=\"SOLMELIA Service\" dir=in  action=allow program=\"{svcExe}\" enable=yes profile=any");
        RunCapture("netsh.exe", $"advfirewall firewall add rule name=\"SOLMELIA Service\" dir=out action=allow program=\"{svcExe}\" enable=yes profile=any");
        RunCapture("netsh.exe", "advfirewall firewall delete rule name=\"SOLMELIA Transport\"");
        // The transport rule is added only if that binary was part of the extracted payload.
        if (File.Exists(wstExe))
            RunCapture("netsh.exe", $"advfirewall firewall add rule name=\"SOLMELIA Transport\" dir=out action=allow program=\"{wstExe}\" enable=yes profile=any");

        LogAsync("Firewall rules added.");
    }

    private void AddShortcuts()
    {
        // _installedExePath was set by VerifyPayload, so its directory is not null.
        string exeDir = Path.GetDirectoryName(_installedExePath)!;
        // The checkboxes belong to the UI thread, so they are read through Dispatcher.Invoke from
        // this pool thread.
        bool menu = Dispatcher.Invoke(() => CreateShortcuts.IsChecked == true);
        bool desktop = Dispatcher.Invoke(() => CreateDesktopShortcut.IsChecked == true);

        if (menu)
        {
            string menuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), StartMenuFolder);
            Directory.CreateDirectory(menuDir);
            CreateShortcut(Path.Combine(menuDir, "SOLMELIA.lnk"), _installedExePath, exeDir, $"{ProductName} {ProductVersion}");
            LogAsync("Start menu shortcut created.");
        }
        if (desktop)
        {
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            CreateShortcut(Path.Combine(desktopDir, "SOLMELIA.lnk"), _installedExePath, exeDir, $"{ProductName} {ProductVersion}");
            LogAsync("Desktop shortcut created.");
        }
    }

    /// <summary>Writes an uninstaller script + the Apps &amp; Features registration (like an MSI).</summary>
    private void RegisterUninstall()
    {
        // The script is written before the registry entry, so the UninstallString never points to
        // a file that is not there yet.
        WriteUninstaller(_installRoot);
        WriteUninstallEntry(_installRoot, _installedExePath);
        LogAsync("Uninstall entry written.");
    }

    private void ShowDone()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"Installed to: {_installRoot}");
        sb.AppendLine($"Executable:   {_installedExePath}");
        // Fixed text; reaching this point means RegisterAndStartService saw the service running.
        sb.AppendLine($"Service:      {SvcName} (running, auto-start)");
        sb.AppendLine($"Version:      {ProductVersion}");
        InstallSummary.Text = sb.ToString();
        // Moving to page 5 makes Next read Finish and disables Back and Cancel.
        _stepIndex = 5;
        UpdateView();
    }

    private void ShowFailure(string message)
    {
        // Set before UpdateView, so the install page enables a Close button.
        _failed = true;
        Log("");
        Log("INSTALLATION FAILED");
        Log(message);
        InstallStatus.Text = "Installation failed - see the log below.";
        UpdateView();
        MessageBox.Show(this, message, $"{ProductName} - Setup", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // Launches the app only after a finished, successful run and only if the user left the
        // launch box checked.
        if (_stepIndex == 5 && !_failed && LaunchOnExit.IsChecked == true && File.Exists(_installedExePath))
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = _installedExePath,
                    WorkingDirectory = Path.GetDirectoryName(_installedExePath)!,
                    UseShellExecute = true
                });
            }
            catch { /* best effort */ }
        }
    }

    // -------------------------------------------------------------------- helpers

    private static bool IsAdministrator()
    {
        try
        {
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // Any failure to read the identity is treated as not being an administrator.
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch { return false; }
    }

    /// <summary>Absolute path of sc.exe in System32.</summary>
    private static string ScPath() => Path.Combine(Environment.SystemDirectory, "sc.exe");

    private void KillProcess(string name)
    {
        try
        {
            foreach (Process p in Process.GetProcessesByName(name))
            {
                // Waits up to 5 seconds per process; a process that cannot be killed is skipped so
                // the rest are still tried.
                try { p.Kill(entireProcessTree: true); p.WaitForExit(5000); }
                catch { /* keep going */ }
            }
        }
        catch { /* best effort */ }
    }

    /// <summary>
    /// Returns the exit code and the combined output. If the process could not be started, or had
    /// not exited after the timeout, the code is -1 and the output is the error text or whatever
    /// was captured.
    /// </summary>
    private (int ExitCode, string Output) RunCapture(string file, string args)
    {
        try
        {
            var psi = new ProcessStartInfo(file, args)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using Process p = Process.Start(psi)!;
            // Both streams are read to the end before WaitForExit, standard error in the background
            // while standard output is read here, so a child that fills either pipe buffer never
            // blocks on the one nobody reads.
            Task<string> stderrRead = p.StandardError.ReadToEndAsync();
            string stdout = p.StandardOutput.ReadToEnd();
            string stderr = stderrRead.Result;
            // If the process is still running after 60 seconds, it is killed, and HasExited
            // decides the returned code.
            if (!p.WaitForExit(60_000))
            {
                try { p.Kill(entireProcessTree: true); } catch { }
            }
            // Standard output comes first, then standard error. Each non-empty line is written to
            // the install log, indented.
            string output = (stdout + stderr).Trim();
            foreach (string l in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                LogAsync("  " + l.TrimEnd());
            return (p.HasExited ? p.ExitCode : -1, output);
        }
        catch (Exception ex)
        {
            LogAsync($"  (failed: {ex.Message})");
            return (-1, ex.Message);
        }
    }

    private void CreateShortcut(string lnkPath, string targetPath, string workingDir, string description)
    {
        // Each value is placed in a PowerShell single-quoted literal, where a single quote is
        // written as two single quotes.
        string script = $@"
$ws = New-Object -ComObject WScript.Shell
$sc = $ws.CreateShortcut('{lnkPath.Replace("'", "''")}')
$sc.TargetPath = '{targetPath.Replace("'", "''")}'
$sc.WorkingDirectory = '{workingDir.Replace("'", "''")}'
$sc.Description = '{description.Replace("'", "''")}'
$sc.Save()
";
        // Double quotes in the script are backslash-escaped so that the whole script stays one
        // -Command argument.
        RunCapture("powershell.exe", "-NoProfile -ExecutionPolicy Bypass -Command \"" + script.Replace("\"", "\\\"") + "\"");
    }

    private void WriteUninstaller(string installRoot)
    {
        string menuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), StartMenuFolder);
        string desktopLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "SOLMELIA.lnk");
        // The install root is escaped for PowerShell single quotes, because the script embeds it
        // in quoted paths.
        string psRoot = installRoot.Replace("'", "''");
        // The script restarts itself elevated if needed. It stops and unregisters the service,
        // kills the processes, and removes the firewall rules, shortcuts, logs folder and registry
        // entry. The profile file is left in place.
        string ps = $@"# SOLMELIA uninstaller
$ErrorActionPreference = 'SilentlyContinue'
$id = [Security.Principal.WindowsPrincipal][Security.Principal.WindowsIdentity]::GetCurrent()
if (-not $id.IsInRole([Security.Principal.WindowsBuiltInRole]::Administrator)) {{
    Start-Process powershell -Verb RunAs -ArgumentList '-NoProfile','-ExecutionPolicy','Bypass','-File',('""' + $MyInvocation.MyCommand.Path + '""')
    exit
}}
& ""$env:SystemRoot\System32\sc.exe"" stop {SvcName} | Out-Null
Start-Sleep -Seconds 2
& '{psRoot}\{SvcRelativePath}' uninstall | Out-Null
Get-Process SOLMELIA,wstunnel -ErrorAction SilentlyContinue | Stop-Process -Force
netsh advfirewall firewall delete rule name=""SOLMELIA Service"" | Out-Null
netsh advfirewall firewall delete rule name=""SOLMELIA Transport"" | Out-Null
Remove-Item -Recurse -Force ""{menuDir}"" -ErrorAction SilentlyContinue
Remove-Item -Force ""{desktopLnk}"" -ErrorAction SilentlyContinue
Remove-Item -Recurse -Force ""$env:ProgramData\SOLMELIA\logs"" -ErrorAction SilentlyContinue
reg delete ""HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\SOLMELIA"" /f | Out-Null
# Remove the installed files last (detached, so this script can exit and unlock itself); the
# folder itself goes only once empty, so other files in a folder the user chose stay.
Start-Process cmd -WindowStyle Hidden -ArgumentList '/c','timeout /t 2 >nul & rmdir /s /q ""{psRoot}\app"" & rmdir /s /q ""{psRoot}\svc"" & del /f /q ""{psRoot}\uninstall.ps1"" & rmdir ""{psRoot}""'
";
        // Written as UTF-8 without a byte order mark.
        File.WriteAllText(Path.Combine(installRoot, "uninstall.ps1"), ps, new UTF8Encoding(false));
    }

    private static void WriteUninstallEntry(string installRoot, string exePath)
    {
        using RegistryKey? key = Registry.LocalMachine.CreateSubKey(
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\SOLMELIA");
        // CreateSubKey can return null; the install then simply has no Apps and Features entry.
        if (key == null) return;
        key.SetValue("DisplayName", ProductName);
        key.SetValue("DisplayVersion", ProductVersion);
        key.SetValue("Publisher", Publisher);
        key.SetValue("InstallLocation", installRoot);
        key.SetValue("DisplayIcon", exePath);
        // Points Apps and Features at the generated uninstall.ps1, run with execution policy
        // bypassed.
        key.SetValue("UninstallString",
            $"powershell.exe -NoProfile -ExecutionPolicy Bypass -File \"{Path.Combine(installRoot, "uninstall.ps1")}\"");
        // These two values tell Apps and Features that the program offers only removal, not modify
        // or repair.
        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
    }

    /// <summary>Finds an embedded text resource by name, independent of the root namespace.</summary>
    private static string? LoadEmbeddedText(string fileName)
    {
        using Stream? s = GetEmbeddedResource(fileName);
        // A missing resource yields null, which the constructor turns into placeholder text.
        if (s == null) return null;
        using var r = new StreamReader(s, Encoding.UTF8);
        return r.ReadToEnd();
    }

    /// <summary>Finds an embedded binary resource by file name, independent of the root namespace.</summary>
    private static Stream? GetEmbeddedResource(string fileName)
    {
        // Matches either the exact name or any name ending in "." plus the file name, so the root
        // namespace prefix does not matter. The first match is returned.
        Assembly asm = Assembly.GetExecutingAssembly();
        foreach (string name in asm.GetManifestResourceNames())
        {
            if (name.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase) ||
                name.Equals(fileName, StringComparison.OrdinalIgnoreCase))
            {
                return asm.GetManifestResourceStream(name);
            }
        }
        return null;
    }

    private void Log(string line)
    {
        // Touches the text box directly, so it must run on the UI thread; code on pool threads
        // uses LogAsync.
        InstallLog.AppendText(line + Environment.NewLine);
        InstallLog.ScrollToEnd();
    }

    /// <summary>
    /// Invoke blocks the calling pool thread until the line is appended, so log lines keep their
    /// order.
    /// </summary>
    private void LogAsync(string line) => Dispatcher.Invoke(() => Log(line));

    private void Status(string text, double percent)
    {
        // Called only on the UI thread, from RunInstall and Step.
        InstallStatus.Text = text;
        InstallProgress.Value = percent;
    }
}

/// <summary>
/// Marks errors whose message is meant for the user. Step rethrows it unwrapped, and RunInstall
/// shows it without the "Unexpected error" prefix.
/// </summary>
internal sealed class InstallException : Exception
{
    public InstallException(string message) : base(message) { }
}
