using System.ComponentModel;
using System.Reflection;

namespace SolmeLia.Desktop;

/// <summary>
/// DataContext for dialogs whose XAML binds to keys such as [net.wiz.next]: the indexer reads the
/// wrapped object's string indexer, and its PropertyChanged (the "Item[]" notice of a language
/// switch included) is passed on so the bound text refreshes.
/// </summary>
public class BindingProxy<T> : INotifyPropertyChanged where T : INotifyPropertyChanged
{
    private static readonly PropertyInfo? Indexer = typeof(T).GetProperty("Item", new[] { typeof(string) });
    private readonly T _inner;

    public BindingProxy(T inner)
    {
        _inner = inner;
        _inner.PropertyChanged += (_, e) => PropertyChanged?.Invoke(this, e);
    }

    public string this[string key] => Indexer?.GetValue(_inner, new object[] { key }) as string ?? key;

    public event PropertyChangedEventHandler? PropertyChanged;
}
