using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SolmeLia.Desktop.Services;

namespace SolmeLia.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Starts as empty rather than null so the first LoadHelp call always renders, unless the
    /// selected code is itself empty.
    /// </summary>
    private string? _helpLang = "";

    public MainWindow()
    {
        InitializeComponent();
        var vm = new MainViewModel();
        DataContext = vm;
        Loaded += (_, _) => vm.RefreshCommand.Execute(null);
        // Re-render the help page whenever the UI language changes while it is open.
        Loc.Instance.PropertyChanged += (_, _) =>
        {
            if (pageHelp != null && pageHelp.Visibility == Visibility.Visible)
                LoadHelp();
        };
    }

    // Drives page visibility from the checked state of each sidebar button.
    private void Nav_Checked(object sender, RoutedEventArgs e)
    {
        // Checked fires while InitializeComponent parses the XAML, before the page fields are
        // assigned, so an early call must be ignored.
        if (pageConnect is null) return;
        pageConnect.Visibility = navConnect.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        pageDevices.Visibility = navDevices.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        pageNetworks.Visibility = navNetworks.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        pageSubscription.Visibility = navSubscription.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        pageHelp.Visibility = navHelp.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        pageAbout.Visibility = navAbout.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        if (navHelp.IsChecked == true) LoadHelp();
    }

    // Renders the help guide in the selected UI language, once per language.
    private void LoadHelp()
    {
        var lang = Loc.Instance.SelectedCode;
        // Skipping an unchanged language keeps the browser from reloading and losing its scroll
        // position each time Help is reopened.
        if (lang == _helpLang) return;
        _helpLang = lang;
        // Rendering failures are swallowed, but _helpLang is already updated, so the same language
        // is not retried.
        try { helpBrowser.NavigateToString(HelpHtml.Build(lang)); } catch { }
    }

    private void OpenHelp_Click(object sender, RoutedEventArgs e)
    {
        // Checking the radio button raises Nav_Checked, which switches pages and loads help.
        navHelp.IsChecked = true;
    }

    // Opens the Add network wizard; its result goes to the local service through the view model.
    private async void AddNetwork_Click(object sender, RoutedEventArgs e)
    {
        var wiz = new AddNetworkWizard { Owner = this };
        if (wiz.ShowDialog() != true) return;
        await ((MainViewModel)DataContext).AddNetworkAsync(wiz.IsNew, wiz.NetworkName, wiz.Token, wiz.ProfileJson, wiz.SiteCidr);
    }

    // Asks before one of my networks is deleted; the view model then deletes it and reloads.
    private async void DeleteMyNetwork_Click(object sender, RoutedEventArgs e)
    {
        var n = (CustomerNetwork)((FrameworkElement)sender).DataContext;
        var ask = string.Format(Loc.Instance.T("net.hub.confirm_delete"), n.displayName);
        if (MessageBox.Show(this, ask, "SOLMELIA", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        await ((MainViewModel)DataContext).DeleteMyNetworkAsync(n);
    }

    // A PasswordBox cannot be bound, so its text is handed to the view model as it changes.
    private void HubPass_Changed(object sender, RoutedEventArgs e)
        => ((MainViewModel)DataContext).HubPass = ((PasswordBox)sender).Password;

    private void RemotePass_Changed(object sender, RoutedEventArgs e)
        => ((MainViewModel)DataContext).RemotePassword = ((PasswordBox)sender).Password;

    // Picks the file to send to a row of the devices list; the view model sends it and follows
    // the transfer.
    private async void SendFile_Click(object sender, RoutedEventArgs e)
    {
        var row = (DeviceRow)((FrameworkElement)sender).DataContext;
        var dlg = new OpenFileDialog { Title = Loc.Instance.T("xfer.pick") };
        if (dlg.ShowDialog(this) != true) return;
        await ((MainViewModel)DataContext).SendFileAsync(row, dlg.FileName);
    }

}
