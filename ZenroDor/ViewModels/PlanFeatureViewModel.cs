/*
 * Bindable entry for one plan feature, holding its PlanFeature type, a description and whether it
 * is enabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenroDor.Models;
using System.Windows;

namespace ZenroDor.ViewModels
{
    internal partial class PlanFeatureViewModel : ObservableObject
    {
        [ObservableProperty] private PlanFeature _type;
        [ObservableProperty] private string _description;
        [ObservableProperty] private bool _enabled;
    }
}
