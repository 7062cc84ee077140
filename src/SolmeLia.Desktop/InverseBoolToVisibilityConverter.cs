using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SolmeLia.Desktop;

/// <summary>يعكس القيمة المنطقية ويحوّلها إلى Visibility: true = Collapsed، غير ذلك = Visible.</summary>
public class InverseBoolToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Only a boxed true hides the element; false, null and non-boolean values all show it.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Any state other than Visible, including Hidden, maps back to true.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is Visibility v && v != Visibility.Visible;
}
