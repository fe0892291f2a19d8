/*
 * Calls the VPN service's HTTP API through one lazily built RemoteClient. Most calls also get a
 * per-action in-memory response cache, retries and a short stale-cache fallback. Those public
 * methods each pass a lambda and a cache lifetime to CheckAuthenticationAndCache, which runs it on
 * the thread pool. Login sets the bearer token that later calls carry, and UpdateJwt replaces it.
 * The email-code calls go to the client directly, and Ping reports reachability as a bool instead
 * of throwing.
 */
using System.Collections.Concurrent;
using ZenroDor.Commons;
using ZenroDor.Models;
using ZenroDor.Services;
using ZenroDor.Services.Client;
using System.Net.Http;
using System.Security.Authentication;
using Serilog;

namespace ZenroDor.Services;

internal class RemoteService
{
    private RemoteClient? _client;
    /// <summary>
    /// Keyed by the delegate's method name alone; values carry the time they were stored.
    /// </summary>
    private ConcurrentDictionary<string, CachedResponse> _cache = new();

    /// <summary>
    /// Until the client exists this falls back to the ZENRODOR_API_URL environment variable and
    /// then to a built-in address, which is what the first GetClient call passes to RemoteClient.
    /// </summary>
    public string BaseUrl => _client?.BaseUrl ?? Environment.GetEnvironmentVariable("ZENRODOR_API_URL") ?? "https://api.vpnservice.example/";

    private RemoteClient GetClient()
    {
        if (_client is null)
        {
            var handler = new SocketsHttpHandler()
            {
                AutomaticDecompression = System.Net.DecompressionMethods.All,
                EnableMultipleHttp2Connections = true,
            };
            var httpClient = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(60),
            };
            // If two threads build a client at once, only the first one stored is kept and the
            // other is dropped. The handler decompresses all supported encodings, and requests
            // time out after 60 seconds.
            Interlocked.CompareExchange(ref _client, new RemoteClient(BaseUrl, httpClient), null);
        }

        return _client;
    }

    private T? ExtractFromCache<T>(CachedResponse? storedResponse, TimeSpan cacheLiveTime)
    {
        if (storedResponse is not null)
        {
            // An entry is fresh while its stored time plus the lifetime is still ahead: stored 20
            // s ago with a 30 s lifetime it is returned, stored 40 s ago it yields default.
            var cacheDateLimit = storedResponse.RequestDate.Add(cacheLiveTime);
            if (cacheDateLimit > DateTime.Now)
            {
                return (T?)storedResponse.Response;
            }
        }

        return default;
    }

    public void ClearCache() => this._cache.Clear();

    public void UpdateJwt(string jwt)
    {
        GetClient().Bearer = jwt;
    }

    private async Task<T?> CheckAuthenticationAndCache<T>(Func<Task<T>> action, TimeSpan cacheTime)
    {
        return await Task.Run(async () =>
        {
            try
            {
                // Cache lookups use this name, so arguments captured by the lambda do not
                // distinguish entries.
                var actionName = action.Method.Name;

                CachedResponse? storedResponse = null;
                // A zero lifetime skips the lookup, which also leaves storedResponse null, so the
                // failure fallbacks below have nothing to return.
                if (cacheTime != TimeSpan.Zero && _cache.TryGetValue(actionName, out storedResponse))
                {
                    var resp =  ExtractFromCache<T>(storedResponse, cacheTime);
                    if (resp is not null)
                    {
                        return resp;
                    }
                }
                
                try
                {
                    T? requestResult = default;
                    // Up to 10 attempts with 200 ms between them. HTTP and API errors are retried
                    // and the tenth failure is rethrown, while other exceptions leave at once.
                    for (int i = 0; i < 10; i++)
                    {
                        try
                        {
                            requestResult = await action.Invoke();
                            break;
                        }
                        catch (Exception ex) when (ex is HttpRequestException or ApiException)
                        {
                            if (i >= 9) throw;
                            await Task.Delay(200);
                        }
                    }
                    if (cacheTime != TimeSpan.Zero)
                    {
                        var newCache = new CachedResponse()
                        {
                            Name = actionName,
                            RequestDate = DateTime.Now,
                            Response = requestResult,
                        };
                        _cache[actionName] = newCache;
                    }

                    return requestResult;
                }
                catch (HttpRequestException ex)
                {
                    // Each failure path returns a stored response up to one minute old. With the
                    // 30 s server-list lifetime this covers entries 30 to 60 s old, since younger
                    // ones were already returned above. Otherwise the HTTP status, or 0, goes into
                    // a new ApiException.
                    var resp = ExtractFromCache<T>(storedResponse, TimeSpan.FromMinutes(1));
                    if (resp is not null)
                    {
                        return resp;
                    }

                    throw new ApiException("Unable reach destination server", (int?)ex.StatusCode ?? 0, string.Empty, null, ex);
                }
                catch (IOException ex)
                {
                    // IO errors are not retried by the loop above and land here on their first
                    // occurrence.
                    var resp = ExtractFromCache<T>(storedResponse, TimeSpan.FromMinutes(1));
                    if (resp is not null)
                    {
                        return resp;
                    }

                    throw new ApiException("Unexpected network error", 0, String.Empty, null, ex);
                }
                catch (Exception ex)
                {
                    // An ApiException from the tenth attempt arrives here and keeps its status
                    // code.
                    var resp = ExtractFromCache<T>(storedResponse, TimeSpan.FromMinutes(1));
                    if (resp is not null)
                    {
                        return resp;
                    }

                    throw new ApiException("Unexpected network error occurred", (ex as ApiException)?.StatusCode ?? 0, string.Empty, null, ex);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        });
    }

    public async Task<Response9> GetServersAsync()
    {
        return await CheckAuthenticationAndCache<Response9>(async () => await GetClient().V1ServersAsync(new object()),
            TimeSpan.FromSeconds(30));
    }
    public async Task<Response11> GetServerInfoAsync(string countryIso3Code, string cityName)
    {
        // A zero lifetime means no caching and no stale fallback for server details.
        return await CheckAuthenticationAndCache<Response11>(
            async () => await GetClient().V1ServerGetAsync(new()
            {
                CountryIso3Code = countryIso3Code, City = cityName,
            }), TimeSpan.Zero);
    }

    /// <summary>
    /// Stores the returned JWT, possibly null, as the bearer for later calls, and reports false
    /// when the response or its Success is missing.
    /// </summary>
    public async Task<bool> Login(string deviceId)
    {
        return await Task.Run(async () =>
        {
            var client = GetClient();
            var response = await client.V1LoginAsync(new Body()
            {
                DeviceId = deviceId
            });

            client.Bearer = response?.User?.Jwt;
            return response?.Success??false;
        });
    }

    public async Task<bool> Ping()
    {
        return await Task.Run(async () =>
        {
            try
            {
                var client = GetClient();
                // The server must echo this random value within 10 seconds; any other value, a
                // failure flag or any exception gives false.
                int randomValue = Random.Shared.Next(0, 10000);
                using var cts = new CancellationTokenSource();
                cts.CancelAfter(10000);
                var response =
                    await client.V1PingAsync(new Body3()
                    {
                        Value = randomValue,
                    }, cts.Token).ConfigureAwait(false);

                return response?.Success == true && response?.Value == randomValue;
            }
            catch (Exception ex)
            {
                return false;
            }
        });
    }

    public async Task<Response5?> GetPlansAsync()
    {
        return await CheckAuthenticationAndCache<Response5>(async () => await GetClient().V1PlansAsync(new object()),
            TimeSpan.FromHours(12));
    }

    public async Task<Response7?> GetPlanPeriodsAsync()
    {
        return await CheckAuthenticationAndCache<Response7>(async () => await GetClient().V1PlanPeriodsAsync(new object()),
            TimeSpan.FromHours(12));
    }

    public async Task<Response2?> GetAccountInfoAsync(bool noCache = false)
    {
        // With noCache the lifetime is zero, so the local cache is bypassed as well as the flag
        // being sent to the server.
        return await CheckAuthenticationAndCache<Response2>(
            async () => await GetClient().V1AccountAsync(new()
            {
                NoCache = noCache,
            }), TimeSpan.FromSeconds(noCache ? 0 : 60));
    }

    /// <summary>
    /// Verification calls skip the cache, the retries and the exception wrapping, so client
    /// exceptions reach the caller unchanged.
    /// </summary>
    public async Task<Response14> SendVerificationCode(string name, string email)
    {
        return await GetClient().V1AccountSendEmailCodeAsync(new()
        {
            Email = email,
            Name = name,
        });
    }

    public async Task<Response15> VerifyEmailCode(string code, string email, string name, string hash)
    {
        return await GetClient().V1AccountVerifyEmailCodeAsync(new()
        {
            Code =code,
            Email = email,
            Name = name,
            Hash = hash,
        });
    }

    public async Task<Response16> CreateLavaInvoiceAsync(int planPeriodId)
    {
        // Invoices use a 5 second cache, so a repeat call within that window returns the stored
        // invoice without a request.
        return await
            CheckAuthenticationAndCache<Response16>(
                async () => await GetClient().V1InvoiceLavaAsync(new()
                {
                    PlanPeriodId = planPeriodId,
                }), TimeSpan.FromSeconds(5));
    }

    public async Task<Response18> CreatePayPalInvoiceAsync(int planPeriodId)
    {
        return await
            CheckAuthenticationAndCache<Response18>(
                async () => await GetClient().V1InvoicePaypalAsync(new()
                {
                    PlanPeriodId = planPeriodId,
                }), TimeSpan.FromSeconds(5));
    }

    public async Task<Response20> CreateNowPaymentsInvoiceAsync(int planPeriodId)
    {
        return await
            CheckAuthenticationAndCache<Response20>(
                async () => await GetClient().V1InvoiceNowpaymentsAsync(new()
                {
                    PlanPeriodId = planPeriodId,
                }), TimeSpan.FromSeconds(5));
    }
}
