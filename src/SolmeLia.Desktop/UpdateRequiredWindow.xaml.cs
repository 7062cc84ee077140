/*
 * Shows the version gate's message with a download option and an exit. The text follows the UI
 * language: Message when that language is right-to-left, and MessageEn otherwise.
 */
using System.Diagnostics;
using System.Windows;
using SolmeLia.Desktop.Services;

namespace SolmeLia.Desktop;

/// <summary>Blocking window shown when a minimum version is enforced.</summary>
public partial class UpdateRequiredWindow : Window
{
    private readonly string _downloadUrl;

    public UpdateRequiredWindow(VersionGate.Verdict verdict)
    {
        InitializeComponent();
        DataContext = new { Loc = Loc.Instance };
        // A blank or whitespace DownloadUrl in the verdict falls back to the fixed download page.
        _downloadUrl = string.IsNullOrWhiteSpace(verdict.DownloadUrl)
            ? "https://vendor.example/vpn"
            : verdict.DownloadUrl;
        var arabic = LanguageService.IsRtl(Loc.Instance.SelectedCode);
        MessageText.Text = arabic ? verdict.Message : verdict.MessageEn;
    }

    private void Download_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute hands the URL to the system's default handler; any failure to start
            // it is ignored.
            Process.Start(new ProcessStartInfo(_downloadUrl) { UseShellExecute = true });
        }
        catch
        {
        }
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }
}
