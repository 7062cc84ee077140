using System.Windows;

namespace SolmeLia.Setup;

/// <summary>
/// Application entry.
/// </summary>
public partial class App : Application
{
}
