/*
 * One billing period option: its length in days, its display text and an optional discount label;
 * HasDiscount is true only when that label is non-empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZenroDor.ViewModels
{
    internal partial class PaymentPeriodViewModel : ObservableObject
    {
        [ObservableProperty] public required partial int BillingCycleDays { get; set; }
        [ObservableProperty] public required partial string PeriodText { get; set; }
        [ObservableProperty] private string? _discountText;

        public bool HasDiscount => !string.IsNullOrEmpty(DiscountText);
    }
}
