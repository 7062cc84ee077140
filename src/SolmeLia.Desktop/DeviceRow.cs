/*
 * Holds one row of the devices list for WPF binding. Only Status and Online raise PropertyChanged,
 * and only when the new value differs from the old one. The other properties are plain, so changes
 * to them after the row is bound do not reach the view.
 */
using System.ComponentModel;
using System.Net.NetworkInformation;
using SolmeLia.Desktop.Licensing;
using System.Runtime.CompilerServices;
using System.Windows;
using SolmeLia.Desktop.Services;


namespace SolmeLia.Desktop;

public sealed class DeviceRow : INotifyPropertyChanged
{
    public string Name { get; set; } = "";
    public string Address { get; set; } = "";

    private string _status = "";
    public string Status { get => _status; set { if (_status==value) return; _status=value; PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(Status))); } }
    public bool CanRemote { get; set; }
    public string Linked { get; set; } = "";
    public string Ip { get; set; } = "";
    private bool _online;
    public bool Online { get => _online; set { if (_online==value) return; _online=value; PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(nameof(Online))); } }
    public event PropertyChangedEventHandler? PropertyChanged;
}
