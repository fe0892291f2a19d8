/*
 * Bindable subscription plan with a name, a description, USD prices per month and per period,
 * optional features and total price text.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenroDor.ViewModels
{
    internal partial class PlanViewModel : ObservableObject
    {
        [ObservableProperty] private string _name;
        [ObservableProperty] private string _description;
        /// <summary>
        /// These two are plain required properties, so every initializer must set them, and later
        /// changes raise no change notification.
        /// </summary>
        public required int BillingCycleDays { get; set; }
        public required int PlanPeriodId { get; set; }
        [ObservableProperty] private double _pricePerMonthUsd;
        [ObservableProperty] private double _pricePerPeriodUsd;
        [ObservableProperty] private PlanFeatureViewModel[]? _features;
        [ObservableProperty] private string _totalPriceDescription;
    }
}
