/*
 * Hosts the welcome view model and replaces itself with the main window once a license is
 * obtained.
 */
using System.Windows;
using System.Windows.Input;
using SolmeLia.Desktop.Licensing;

namespace SolmeLia.Desktop;

public partial class WelcomeWindow : Window
{
    public WelcomeWindow()
    {
        InitializeComponent();
        var vm = new WelcomeViewModel();
        vm.Licensed += lic =>
        {
            // Dispatcher.Invoke runs the window switch on the UI thread. The main window is shown
            // before this one closes.
            Dispatcher.Invoke(() =>
            {
                new MainWindow().Show();
                Close();
            });
        };
        DataContext = vm;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();

    private void OnDragMove(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
            DragMove();
    }
}
