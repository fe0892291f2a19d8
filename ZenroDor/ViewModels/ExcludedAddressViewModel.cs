/*
 * Observable entry for one address: its text, plus flags marking it as a domain or as IPv4.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenroDor.ViewModels;

public partial class ExcludedAddressViewModel : ObservableObject
{
    [ObservableProperty] private string? _value;
    [ObservableProperty] private bool _isDomain;
    [ObservableProperty] private bool _isIpV4;
}
