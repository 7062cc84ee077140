using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using SolmeLia.Desktop.Services;

namespace SolmeLia.Desktop;

/// <summary>
/// غلاف بايندنغ للترجمة في XAML: الفهرس يعيد النصّ المترجَم للمفتاح.
/// </summary>
public class Loc : INotifyPropertyChanged
{
    /// <summary>نسخة واحدة للعمليّة.</summary>
    public static Loc Instance { get; } = new Loc();
    /// <summary>
    /// One LanguageService per process, through the single Instance.
    /// </summary>
    private readonly LanguageService _svc = new();
    public string this[string key] => _svc.T(key);
    public string T(string key) => _svc.T(key);

    /// <summary>اللغات المتاحة (من languages.json) لربطها بقائمة منسدلة في الإعدادات — بلا هاردكود.</summary>
    public IReadOnlyList<LocaleInfo> Locales => _svc.AvailableLocales;
    /// <summary>اتجاه التخطيط للغة الحالية (RTL للعربية) — مرّره للنافذة ليتبدّل الخطوط/المحاذاة تلقائياً.</summary>
    public FlowDirection Flow => LanguageService.IsRtl(_svc.Current) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

    /// <summary>
    /// Starts as "ar"; setting the same code again, or an empty one, is ignored without reloading.
    /// </summary>
    private string _selectedCode = "ar";
    /// <summary>رمز اللغة المختارة (قائمة منسدلة مربوطة بـ languages.json) — التغيير يُحمِّل ويطبّق فوراً.</summary>
    public string SelectedCode
    {
        get => _selectedCode;
        set
        {
            if (string.IsNullOrEmpty(value) || value == _selectedCode) return;
            _selectedCode = value;
            _svc.Switch(value);
            // "Item[]" tells WPF that every indexer binding such as [net.wiz.next] must be
            // refreshed after the language switch.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            OnPropertyChanged(nameof(Flow));
            OnPropertyChanged(nameof(SelectedCode));
        }
    }
    private void OnPropertyChanged(string n) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

    public event PropertyChangedEventHandler? PropertyChanged;
}
