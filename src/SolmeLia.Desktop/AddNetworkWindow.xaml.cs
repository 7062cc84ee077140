/*
 * Collects a network name and an enrollment profile as text in a modal window, and publishes both
 * through its read-only properties only after the name is non-blank and the profile parses as
 * JSON.
 */
using System.Text.Json;
using System.Windows;

namespace SolmeLia.Desktop;

/// <summary>تسجيل شبكة جديدة: «الاسم» + Enrollment profile (JSON).</summary>
public partial class AddNetworkWindow : Window
{
    /// <summary>اسم الشبكة عند تسجيلها.</summary>
    public string NetworkName { get; private set; } = "";
    /// <summary>محتوى الـEnrollment profile كما أدخله المستخدم.</summary>
    public string ProfileJson { get; private set; } = "";

    public AddNetworkWindow()
    {
        InitializeComponent();
        // Makes the shared Loc instance the data context for this window's bindings.
        DataContext = new BindingProxy<Loc>(Loc.Instance);
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        var name = NameBox.Text.Trim();
        var json = ProfileBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            MessageBox.Show(this, Loc.Instance.T("net.add.name"), "SOLMELIA", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Parsing only checks syntax, and the document is disposed at once; any failure, including
        // empty text, keeps the window open with a warning.
        try { using var _ = JsonDocument.Parse(json); }
        catch
        {
            MessageBox.Show(this, Loc.Instance.T("net.add.badjson"), "SOLMELIA", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        NetworkName = name;
        ProfileJson = json;
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
