// Stand-in for the vendor's ZenroDor API server, which cannot be had here. It answers every call that
// RemoteClient makes, from the servers, plans and plan periods in data.json, and keeps accounts, tokens,
// e-mail codes and invoices in memory. New accounts are on the trial; the setting TrialDays may shorten
// it, nothing lengthens it or makes an account paid, and no invoice is ever marked paid.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenroDor.ApiServer;

public record ServerData(string CountryName, string CountryIso2Code, string CountryIso3Code, string City, double ExpectedPing,
    double Usage, bool IsTrial, string Ip, int Port, string Sni, bool IsRelay);

public record Plan(int Id, string Name, int DevicesLimit, string Description, int Features, bool IsActive);

public record PlanPeriod(int Id, int PlanId, bool IsTrial, string Name, string Description, int BillingCycleDays, bool IsActive,
    double Price, double TotalPrice);

public record StubData(ServerData[] Servers, Plan[] Plans, PlanPeriod[] PlanPeriods);

public record ApiRequest(string? DeviceId, double Value, string? CountryIso3Code, string? City, string? Email, string? Name,
    string? Code, string? Hash, double PlanPeriodId);

public record SentCode(string Email, string Code);

public record Invoice(string Id, string Method, string AccountId, PlanPeriod PlanPeriod);

public class Account
{
    public required string Id { get; init; }
    public required int PlanPeriodId { get; init; }
    public required DateTimeOffset StartsAt { get; init; }
    public required DateTimeOffset ExpiresAt { get; init; }
    public string? Email { get; set; }
    public string? Name { get; set; }
    public bool IsActive => DateTimeOffset.UtcNow < ExpiresAt;
}

public class StubState
{
    private readonly Dictionary<string, Account> _accountsByDevice = [];
    private readonly Dictionary<string, Account> _accountsByToken = [];
    private readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);

    public required StubData Data { get; init; }
    public required int TrialDays { get; init; }
    public List<SentCode> Outbox { get; } = [];
    public List<Invoice> Invoices { get; } = [];

    public PlanPeriod Trial => Data.PlanPeriods.First(x => x.IsTrial);

    public Account Login(string deviceId)
    {
        if (!_accountsByDevice.TryGetValue(deviceId, out var account))
        {
            var now = DateTimeOffset.UtcNow;
            account = new Account
            {
                Id = Convert.ToHexString(RandomNumberGenerator.GetBytes(5)),
                PlanPeriodId = Trial.Id,
                StartsAt = now,
                ExpiresAt = now.AddDays(TrialDays)
            };
            _accountsByDevice[deviceId] = account;
        }

        return account;
    }

    public string NewToken(Account account)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        _accountsByToken[token] = account;
        return token;
    }

    public Account? FindByToken(string token) => _accountsByToken.GetValueOrDefault(token);

    public string EmailCodeHash(Account account, string code, string email) =>
        Convert.ToHexString(HMACSHA256.HashData(_secret, Encoding.UTF8.GetBytes($"{account.Id}|{code}|{email.ToLowerInvariant()}")));
}

public static class StubApi
{
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(options =>
        {
            options.SerializerOptions.PropertyNamingPolicy = null;
            options.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
        });

        var data = JsonSerializer.Deserialize<StubData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
        var trialLength = data.PlanPeriods.First(x => x.IsTrial).BillingCycleDays;
        var state = new StubState
        {
            Data = data,
            TrialDays = Math.Clamp(builder.Configuration.GetValue<int?>("TrialDays") ?? trialLength, 0, trialLength)
        };
        builder.Services.AddSingleton(state);

        var app = builder.Build();

        app.Use(async (context, next) =>
        {
            var path = context.Request.Path.Value ?? "";
            if (path.StartsWith("/v1/") && path is not "/v1/login" and not "/v1/ping")
            {
                var token = context.Request.Headers.Authorization.ToString();
                Account? account;
                lock (state)
                    account = token.StartsWith("Bearer ") ? state.FindByToken(token["Bearer ".Length..]) : null;
                if (account is null)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                context.Items[nameof(Account)] = account;
            }

            await next();
        });

        static Account Caller(HttpContext context) => (Account)context.Items[nameof(Account)]!;

        app.MapPost("/v1/login", (ApiRequest request) =>
        {
            if (string.IsNullOrEmpty(request.DeviceId))
                return Results.Ok(new { Success = false, Error = "Device id is required" });
            lock (state)
            {
                var account = state.Login(request.DeviceId);
                return Results.Ok(new
                {
                    Success = true,
                    User = new { Jwt = state.NewToken(account), account.Name, account.Email, CreateDate = account.StartsAt }
                });
            }
        });

        app.MapPost("/v1/ping", (ApiRequest request) => new { Success = true, request.Value });

        app.MapPost("/v1/servers", () => new
        {
            Success = true,
            Servers = data.Servers.Select(x => new
            {
                x.CountryName, x.CountryIso2Code, x.CountryIso3Code, x.ExpectedPing, x.Usage, x.City, x.IsTrial
            })
        });

        app.MapPost("/v1/server/get", (ApiRequest request, HttpContext context) =>
        {
            var account = Caller(context);
            var server = data.Servers.FirstOrDefault(x => x.CountryIso3Code == request.CountryIso3Code && x.City == request.City);
            if (server is null)
                return new { Success = false, ErrorCode = "not-found", Error = "Server not found", Server = (object?)null };
            if (!account.IsActive)
                return new { Success = false, ErrorCode = "sub-expired", Error = "Subscription expired", Server = (object?)null };
            if (!server.IsTrial && account.PlanPeriodId == state.Trial.Id)
                return new { Success = false, ErrorCode = "premium", Error = "This server needs a paid plan", Server = (object?)null };

            return new
            {
                Success = true, ErrorCode = (string?)null, Error = (string?)null,
                Server = (object?)new
                {
                    server.Ip, server.Port, server.CountryIso3Code, server.CountryName,
                    ServerToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), server.Sni, server.IsRelay
                }
            };
        });

        app.MapPost("/v1/plans", () => new { Success = true, Result = data.Plans });

        app.MapPost("/v1/plan-periods", () => new { Success = true, Result = data.PlanPeriods });

        app.MapPost("/v1/account", (HttpContext context) =>
        {
            var account = Caller(context);
            return new
            {
                Success = true,
                Result = new
                {
                    accountId = account.Id,
                    email = account.Email,
                    name = account.Name,
                    planPeriodId = account.PlanPeriodId,
                    status = account.IsActive ? "Active" : "Expired",
                    startsAt = account.StartsAt,
                    expiresAt = account.ExpiresAt,
                    isTrial = account.PlanPeriodId == state.Trial.Id
                }
            };
        });

        app.MapPost("/v1/account/send-email-code", (ApiRequest request, HttpContext context) =>
        {
            if (string.IsNullOrEmpty(request.Email))
                return new { Success = false, Error = "E-mail is required", Result = (string?)null };

            var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            lock (state)
                state.Outbox.Add(new SentCode(request.Email, code));
            Console.WriteLine($"E-mail code for {request.Email}: {code}");
            return new { Success = true, Error = (string?)null, Result = (string?)state.EmailCodeHash(Caller(context), code, request.Email) };
        });

        app.MapPost("/v1/account/verify-email-code", (ApiRequest request, HttpContext context) =>
        {
            var account = Caller(context);
            if (request.Code is null || request.Email is null || request.Hash is null ||
                !CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(state.EmailCodeHash(account, request.Code, request.Email)),
                    Encoding.UTF8.GetBytes(request.Hash)))
                return new { Success = false, Error = (string?)"Invalid code", Result = (string?)null };

            lock (state)
            {
                account.Email = request.Email;
                account.Name = request.Name;
                return new { Success = true, Error = (string?)null, Result = (string?)state.NewToken(account) };
            }
        });

        foreach (var method in new[] { "paypal", "lava", "nowpayments" })
        {
            app.MapPost($"/v1/invoice/{method}", (ApiRequest request, HttpContext context) =>
            {
                var period = data.PlanPeriods.FirstOrDefault(x => x.Id == request.PlanPeriodId && !x.IsTrial);
                if (period is null)
                    return new { Success = false, Error = (string?)"Unknown plan period", Link = (string?)null };

                var invoice = new Invoice(Guid.NewGuid().ToString("N"), method, Caller(context).Id, period);
                lock (state)
                    state.Invoices.Add(invoice);
                return new
                {
                    Success = true, Error = (string?)null,
                    Link = (string?)$"{context.Request.Scheme}://{context.Request.Host}/invoice/{invoice.Id}"
                };
            });
        }

        app.MapGet("/invoice/{id}", (string id) =>
        {
            Invoice? invoice;
            lock (state)
                invoice = state.Invoices.FirstOrDefault(x => x.Id == id);
            if (invoice is null)
                return Results.NotFound();

            var plan = data.Plans.First(x => x.Id == invoice.PlanPeriod.PlanId);
            return Results.Content(
                $"<html><body><h1>Invoice {invoice.Id}</h1><p>{plan.Name}, {invoice.PlanPeriod.Name}: " +
                $"${invoice.PlanPeriod.TotalPrice} by {invoice.Method}</p><p>Status: unpaid</p></body></html>", "text/html");
        });

        return app;
    }
}
