/*
 * Drives the subscription tab: it loads plans, plan periods and account details from
 * RemoteService, turns them into bindable view models, and refreshes them on a DispatcherTimer.
 * UpdateData is the single loader. OnLoad runs it once and then starts the timer, UnLoad stops it,
 * and EditEmail and Purchase clear the service cache after a change. The Plans view filters
 * AllPlans by the selected payment period, so changing that period or rebuilding AllPlans changes
 * the visible plans. Purchase hands the chosen plan to the selected payment method, and a success
 * shortens the refresh interval to one minute.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using ZenroDor.Commons;
using ZenroDor.Commons.Helpers;
using ZenroDor.Commons.Interfaces;
using ZenroDor.Models;
using ZenroDor.Services;
using ZenroDor.Services.Client;
using ZenroDor.ViewModels.PaymentMethods;
using Serilog;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Threading;
using System.Threading;

namespace ZenroDor.ViewModels;

internal partial class SubscriptionViewModel : ObservableObject, ITabViewModel
{
    private DispatcherTimer _updateTimer;
    private RemoteService _remoteService;
    private MainViewModel _mainViewModel;

    public SubscriptionViewModel(RemoteService remoteService, MainViewModel mainViewModel)
    {
        _remoteService = remoteService;
        _mainViewModel = mainViewModel;

        // The order here matters: UpdateData selects the first entry (PayPal) by default.
        PaymentMethods.Add(new PayPalPaymentMethodViewModel());
        PaymentMethods.Add(new LavaPaymentMethodViewModel());
        PaymentMethods.Add(new NowPaymentsPaymentMethodViewModel());

        // The view wraps the AllPlans instance present now, so UpdateData clears and refills that
        // collection instead of replacing it.
        Plans = CollectionViewSource.GetDefaultView(AllPlans);
        Plans.Filter = FilterPlans;

        // The timer is only created here. OnLoad attaches the handler, sets the interval and
        // starts it.
        _updateTimer = new();
    }

    public string Title => "Subscription";
    public ObservableCollection<IPaymentMethodViewModel> PaymentMethods { get; } = [];
    [ObservableProperty] private ObservableCollection<PaymentPeriodViewModel> _paymentPeriods = new();
    [ObservableProperty] private string? _accountId;
    [ObservableProperty] private string? _accountEmail;
    [ObservableProperty] private string? _accountPlan;
    [ObservableProperty] private string? _accountSubscriptionInfo;
    [ObservableProperty] private bool _isActiveSubscription;
    [ObservableProperty] private IPaymentMethodViewModel? _selectedPaymentMethod;
    [ObservableProperty] private PaymentPeriodViewModel? _selectedPaymentPeriod;
    [ObservableProperty] private ObservableCollection<PlanViewModel> _allPlans = new();
    [NotifyPropertyChangedFor(nameof(HasError))]
    [ObservableProperty] private string? _error;
    public bool HasError => !string.IsNullOrEmpty(Error);

    [ObservableProperty] private bool _showProgress;
    [ObservableProperty] private bool _isEnabled;
    [ObservableProperty] private ICollectionView? _plans;

    private bool FilterPlans(object obj)
    {
        if (obj is not PlanViewModel plan)
        {
            return false;
        }

        // With no period selected the right side is null, so the comparison is unequal and every
        // plan is hidden.
        if (plan.BillingCycleDays != SelectedPaymentPeriod?.BillingCycleDays)
        {
            return false;
        }

        return true;
    }

    partial void OnSelectedPaymentPeriodChanged(PaymentPeriodViewModel? oldValue, PaymentPeriodViewModel? newValue)
    {
        // Changing the selected period raises no collection change, so the filter must be re-run
        // explicitly.
        Plans!.Refresh();
    }


    [RelayCommand]
    private async Task EditEmail()
    {
        var vm = Ioc.Default.GetService<EditEmailDialogViewModel>()!;
        vm.Email = AccountEmail;

        EditEmailDialogViewModel resultVm = await _mainViewModel.ShowDialog(vm);
        // Passing true makes the reload bypass the cache for account info, so the new email
        // appears at once.
        if (resultVm.ChangesApplied)
        {
            _remoteService.ClearCache();
            await UpdateData(true);
        }
    }

    [RelayCommand]
    private async Task Purchase(PlanViewModel plan)
    {
        var paymentMethodViewModel = SelectedPaymentMethod;
        if (paymentMethodViewModel is null)
        {
            // The error is shown without calling any payment method.
            Error = "Please choose your preferred payment option";
            return;
        }

        try
        {
            await paymentMethodViewModel.Purchase(plan, _remoteService);
            // After a purchase starts, the timer ticks every minute until OnLoad sets 15 minutes
            // again. The cache is cleared so those ticks fetch fresh account state.
            _updateTimer.Interval = TimeSpan.FromMinutes(1);
            _remoteService.ClearCache();
        }
        catch (Exception ex)
        {
            // Any exception, including a UserException from the payment method, is logged and
            // shown as this one message.
            Error = "An unexpected error occurred during checkout";
            Log.Logger.Error(ex, "An unexpected error occurred during checkout");
        }
    }

    private async Task UpdateData(bool noCache = false)
    {
        try
        {
            // The finally block re-enables the UI on every path, including the early returns
            // below.
            IsEnabled = false;
            ShowProgress = true;
            Error = null;

            Response5? plans = await _remoteService.GetPlansAsync();
            Response7? planPeriods = await _remoteService.GetPlanPeriodsAsync();
            // Only the account request honours noCache; plans and periods may come from the cache.
            Response2? accountInfo = await _remoteService.GetAccountInfoAsync(noCache);

            if (plans?.Success != true)
            {
                Error = "Unable to retrieve information about Plans";
                return;
            }

            if (planPeriods?.Success != true)
            {
                Error = "Unable to retrieve information about Periods";
                return;
            }

            if (accountInfo?.Success != true)
            {
                Error = "Unable to retrieve information about Account";
                return;
            }

            AccountId = accountInfo.Result.AccountId;
            AccountEmail = accountInfo.Result.Email;

            // The plan name comes from two lookups: account PlanPeriodId, then that period's
            // PlanId, then the plan. If either lookup misses, AccountPlan is null.
            Result3? currentPlan = planPeriods.Result.FirstOrDefault(x => x.Id == accountInfo.Result.PlanPeriodId);
            AccountPlan = plans.Result.FirstOrDefault(x => x.Id == currentPlan?.PlanId)?.Name;
            var timeLeft = accountInfo.Result.ExpiresAt - DateTime.UtcNow;
            // Whole days are rounded up and clamped at zero: 2.3 days left shows "3 days", and an
            // expired subscription shows "0 days".
            AccountSubscriptionInfo = $"{Math.Ceiling(Math.Max(0, timeLeft.TotalDays))} days • to {accountInfo.Result.ExpiresAt:d}";

            IsActiveSubscription = accountInfo.Result.Status == ResultStatus.Active && timeLeft > TimeSpan.Zero;

            // Trial periods are left out of both the period choices and the plan cards.
            var paidPlanPeriods = planPeriods.Result.Where(x => !x.IsTrial);
            // Periods sharing a billing cycle form one choice, named after the first period in the
            // group. Its discount compares the group's highest Price with the highest Price across
            // all paid periods.
            IEnumerable<PaymentPeriodViewModel> paymentPeriods = paidPlanPeriods.GroupBy(pp => pp.BillingCycleDays,
                (days, planInfo) => new PaymentPeriodViewModel
                {
                    BillingCycleDays = (int)days,
                    PeriodText = planInfo.First().Name,
                    DiscountText = CalcDiscount(paidPlanPeriods.Max(x => x.Price), planInfo.Max(x => x.Price))
                }
            );

            PaymentPeriods = new ObservableCollection<PaymentPeriodViewModel>(paymentPeriods);

            // Choosing a period runs the filter refresh before AllPlans is rebuilt.
            SelectedPaymentPeriod = PaymentPeriods.LastOrDefault();

            AllPlans.Clear();
            foreach (var planPeriod in paidPlanPeriods)
            {
                var plan = plans.Result.FirstOrDefault(p => p.Id == planPeriod.PlanId);
                if (plan is null)
                {
                    continue;
                }

                AllPlans.Add(new PlanViewModel
                {
                    PlanPeriodId = (int)planPeriod.Id,
                    BillingCycleDays = (int)planPeriod.BillingCycleDays,
                    Name = plan.Name,
                    Description = plan.Description,
                    Features = Enum.GetValues<PlanFeature>()
                        .Select(feature => new PlanFeatureViewModel
                        {
                            Type = feature,
                            Enabled = ((PlanFeature)plan.Features.Value & feature) != 0,
                            Description = EnumHelper.GetDescription(feature)
                        })
                        .Where(p => p.Type != PlanFeature.None)
                        .ToArray(),
                    PricePerMonthUsd = planPeriod.Price,
                    PricePerPeriodUsd = planPeriod.TotalPrice,
                    TotalPriceDescription = $"${planPeriod.TotalPrice} billed every {planPeriod.Name}"
                });
            }


            SelectedPaymentMethod = PaymentMethods.FirstOrDefault();
           
            try
            {
                // RegionInfo can throw for some cultures (such as neutral ones). The empty catch
                // then keeps PayPal selected.
                var regionInfo = new RegionInfo(Thread.CurrentThread.CurrentUICulture.LCID);
                if (regionInfo.ISOCurrencySymbol == "RUB")
                {
                    // When the UI culture's region uses roubles, Lava replaces the default
                    // selection.
                    SelectedPaymentMethod = PaymentMethods.FirstOrDefault(x => x is LavaPaymentMethodViewModel);
                }
            }
            catch { }
        }
        catch (Exception ex)
        {
            Error = "Unable to get information about account";
            Log.Logger.Error(ex, "Unable to get information about account");
        }
        finally
        {
            IsEnabled = true;
            ShowProgress = false;
        }
    }

    private string CalcDiscount(double maxPrice, double maxPeriodPrice)
    {
        // Returns no text when this period's price is not below the highest price.
        if (maxPeriodPrice >= maxPrice)
        {
            return string.Empty;
        }

        var discountValue = 1.0 - (maxPeriodPrice / maxPrice);
        // The saving is rounded down to whole tens: prices 7 against 10 give 0.3 and "-30%", while
        // 6.3 against 10 (37%) also shows "-30%".
        return $"-{Math.Ceiling(Math.Floor(Math.Floor(discountValue * 10) * 10))}%";
    }

    public async Task OnLoad()
    {
        // The first load finishes before the timer starts, so a tick cannot overlap it.
        await UpdateData();

        _updateTimer.Tick += _updateTimer_Tick;
        _updateTimer.Interval = TimeSpan.FromMinutes(15);
        _updateTimer.Start();
    }

    /// <summary>
    /// The handler is async void because the event needs that signature. UpdateData catches its own
    /// exceptions.
    /// </summary>
    private async void _updateTimer_Tick(object? sender, EventArgs e) => await UpdateData();

    public async Task UnLoad()
    {
        _updateTimer.Stop();
        // Detaching here pairs with the attach in OnLoad, so a later load does not add a second
        // handler.
        _updateTimer.Tick -= _updateTimer_Tick;
    }
}
