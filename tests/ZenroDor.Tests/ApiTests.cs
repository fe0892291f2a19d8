/*
 * Runs the real client, RemoteService, against two in-process stub API servers. One stub grants a
 * trial and the other is started with zero trial days. The fixture starts both stubs once for the
 * test class, and each test points a new client at one of them through an environment variable.
 * The tests cover login, server listing, server choice by subscription, plans and account state,
 * the e-mail verification dialog, invoice creation by each payment method, and response caching.
 * Some tests read the stub's StubState service directly to see the verification codes sent and the
 * invoices created.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ZenroDor.ApiServer;
using ZenroDor.Commons;
using ZenroDor.Commons.Interfaces;
using ZenroDor.Services;
using ZenroDor.Services.Client;
using ZenroDor.ViewModels;
using ZenroDor.ViewModels.PaymentMethods;

namespace ZenroDor.Tests;

public sealed class ApiStubs : IAsyncLifetime
{
    /// <summary>
    /// Uses only the base arguments, so new devices start on a trial.
    /// </summary>
    public WebApplication Trial { get; } = StubApi.Create(Args());

    /// <summary>
    /// Zero trial days give new accounts no trial time, which is what makes
    /// ServerChoiceFollowsTheSubscription expect "sub-expired".
    /// </summary>
    public WebApplication Expired { get; } = StubApi.Create(Args("--TrialDays", "0"));

    /// <summary>
    /// Binds to loopback on port 0 so the OS picks a free port, and lowers logging to Warning. Any
    /// extra arguments are appended after these.
    /// </summary>
    private static string[] Args(params string[] more) =>
        ["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default", "Warning", .. more];

    /// <summary>
    /// xUnit calls this before the first test of the class, and both stubs start in parallel.
    /// </summary>
    public Task InitializeAsync() => Task.WhenAll(Trial.StartAsync(), Expired.StartAsync());

    public async Task DisposeAsync()
    {
        await Trial.DisposeAsync();
        await Expired.DisposeAsync();
    }
}

/// <summary>
/// IClassFixture makes all tests in this class share one ApiStubs instance.
/// </summary>
public class ApiTests(ApiStubs stubs) : IClassFixture<ApiStubs>
{
    private static RemoteService Connect(WebApplication stub)
    {
        // The variable is process-wide and is set just before the client is constructed.
        Environment.SetEnvironmentVariable("ZENRODOR_API_URL", stub.Urls.First() + "/");
        return new RemoteService();
    }

    private static async Task<RemoteService> LoggedIn(WebApplication stub)
    {
        var remote = Connect(stub);
        // A fresh GUID as the device id gives each call a login the stub has not seen before.
        Assert.True(await remote.Login(Guid.NewGuid().ToString()));
        return remote;
    }

    [Fact]
    public async Task StartPingsLogsInAndListsTheServers()
    {
        var remote = Connect(stubs.Trial);

        Assert.True(await remote.Ping());
        Assert.True(await remote.Login("device-at-start"));
        var servers = await remote.GetServersAsync();

        // The expected order and trial flags match the stub's server list: two trial countries and
        // one premium country.
        Assert.Equal(["DEU", "NLD", "USA"], servers.Servers.Select(x => x.CountryIso3Code));
        Assert.Equal([true, true, false], servers.Servers.Select(x => x.IsTrial));
    }

    [Fact]
    public async Task ServerChoiceFollowsTheSubscription()
    {
        var remote = await LoggedIn(stubs.Trial);

        var trialServer = await remote.GetServerInfoAsync("DEU", "Frankfurt");
        Assert.True(trialServer.Success);
        Assert.Equal("127.0.0.1", trialServer.Server.Ip);
        Assert.NotEmpty(trialServer.Server.ServerToken);

        var premiumServer = await remote.GetServerInfoAsync("USA", "New York");
        Assert.False(premiumServer.Success);
        // Refusing a premium server to a trial account must use a different error code from an
        // expired subscription.
        Assert.NotEqual("sub-expired", premiumServer.ErrorCode);

        // On the zero-day stub, even a trial server is refused as expired.
        var afterTrial = await (await LoggedIn(stubs.Expired)).GetServerInfoAsync("DEU", "Frankfurt");
        Assert.False(afterTrial.Success);
        Assert.Equal("sub-expired", afterTrial.ErrorCode);
    }

    [Fact]
    public async Task NewDeviceIsOnAnActiveTrialAmongThePlansAndPeriods()
    {
        var remote = await LoggedIn(stubs.Trial);

        var plans = await remote.GetPlansAsync();
        var periods = await remote.GetPlanPeriodsAsync();
        var account = await remote.GetAccountInfoAsync();

        Assert.Equal(["Basic", "Premium"], plans!.Result.Select(x => x.Name));
        // Exactly one period may be flagged as the trial, and the new account must be on it.
        var trial = Assert.Single(periods!.Result, x => x.IsTrial);
        Assert.Equal(trial.Id, account!.Result.PlanPeriodId);
        Assert.True(account.Result.IsTrial);
        Assert.Equal(ResultStatus.Active, account.Result.Status);
        Assert.True(account.Result.ExpiresAt > DateTimeOffset.UtcNow);
    }

    [Fact]
    public async Task EmailChangesOnlyWithTheCodeThatWasSent()
    {
        var remote = await LoggedIn(stubs.Trial);
        var main = new MainViewModel();
        // Registers this MainViewModel as a singleton in the default Ioc container.
        Ioc.Default.ConfigureServices(new ServiceCollection().AddSingleton(main).BuildServiceProvider());
        var dialog = new EditEmailDialogViewModel(remote) { Email = "ann.lee@example.com" };
        var sendEnabled = false;
        // Records the command's enablement each time CanExecuteChanged fires, so the test can
        // check that setting Name turns sending on.
        dialog.SendVerificationCodeCommand.CanExecuteChanged += (_, _) => sendEnabled = dialog.SendVerificationCodeCommand.CanExecute(null);
        dialog.Name = "Ann Lee";
        Assert.True(sendEnabled);
        // The task is awaited later and should yield this dialog once it closes.
        var shown = main.ShowDialog(dialog);

        // The command is started without being awaited. The loop then polls up to 200 × 50 ms,
        // about 10 s, for the code field to appear.
        _ = dialog.SendVerificationCodeCommand.ExecuteAsync(null);
        for (var i = 0; i < 200 && !dialog.IsVerificationCodeVisible; i++)
            await Task.Delay(50);
        Assert.True(dialog.IsVerificationCodeVisible);
        // Reads the latest code the stub recorded for this address.
        var code = stubs.Trial.Services.GetRequiredService<StubState>().Outbox.Last(x => x.Email == dialog.Email).Code;

        // Builds a code that is surely wrong, for example "123456" becomes "123457" and "999999"
        // wraps to "000000", always padded to six digits.
        dialog.VerificationCode = ((int.Parse(code) + 1) % 1_000_000).ToString("D6");
        await dialog.ContinueCommand.ExecuteAsync(null);
        Assert.False(dialog.ChangesApplied);
        Assert.True(dialog.HasErrorMessage);

        dialog.VerificationCode = code;
        await dialog.ContinueCommand.ExecuteAsync(null);
        Assert.Same(dialog, await shown);
        Assert.Null(main.Dialog);

        // Clears the cache so the account is fetched again rather than returned from the cache.
        remote.ClearCache();
        var account = await remote.GetAccountInfoAsync(true);
        Assert.Equal("ann.lee@example.com", account!.Result.Email);
    }

    [Fact]
    public async Task EachPaymentMethodCreatesAnInvoiceForThePlan()
    {
        var remote = await LoggedIn(stubs.Trial);
        var accountId = (await remote.GetAccountInfoAsync())!.Result.AccountId;
        // Period 4 is the id checked on every invoice below.
        var plan = new PlanViewModel { PlanPeriodId = 4, BillingCycleDays = 30 };
        IPaymentMethodViewModel[] methods =
            [new PayPalPaymentMethodViewModel(), new LavaPaymentMethodViewModel(), new NowPaymentsPaymentMethodViewModel()];

        await Task.WhenAll(methods.Select(x => x.Purchase(plan, remote)));

        var invoices = stubs.Trial.Services.GetRequiredService<StubState>().Invoices.Where(x => x.AccountId == accountId).ToArray();
        // The methods are sorted because the three purchases run concurrently and may finish in
        // any order.
        Assert.Equal(["lava", "nowpayments", "paypal"], invoices.Select(x => x.Method).Order());
        Assert.All(invoices, x => Assert.Equal(4, x.PlanPeriod.Id));

        var unknownPlan = new PlanViewModel { PlanPeriodId = 99, BillingCycleDays = 30 };
        // Period 99 is unknown to the stub, and the purchase surfaces the failure as a
        // UserException.
        await Assert.ThrowsAsync<UserException>(async () =>
            await new LavaPaymentMethodViewModel().Purchase(unknownPlan, await LoggedIn(stubs.Trial)));
    }

    [Fact]
    public async Task CallsNeedLoginAndAnswersAreCachedUntilCleared()
    {
        // A client that never logged in is refused with HTTP 401.
        var refused = await Assert.ThrowsAsync<ApiException>(() => Connect(stubs.Trial).GetServersAsync());
        Assert.Equal(401, refused.StatusCode);

        var remote = await LoggedIn(stubs.Trial);
        var first = await remote.GetServersAsync();
        // A second call returns the same cached instance.
        Assert.Same(first, await remote.GetServersAsync());

        remote.ClearCache();
        Assert.NotSame(first, await remote.GetServersAsync());
    }
}
