using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZenroDor.Services.Client
{
    public class RemoteClient
    {
        private readonly HttpClient _httpClient;

        public RemoteClient(string baseUrl, HttpClient httpClient)
        {
            BaseUrl = baseUrl;
            _httpClient = httpClient;
        }

        public string BaseUrl { get; set; }

        public string Bearer { get; set; }

        public Task<Response> V1LoginAsync(Body body, CancellationToken cancellationToken = default) => PostAsync<Response>("v1/login", body, cancellationToken);

        public Task<Response3> V1PingAsync(Body3 body, CancellationToken cancellationToken = default) => PostAsync<Response3>("v1/ping", body, cancellationToken);

        public Task<Response9> V1ServersAsync(object body, CancellationToken cancellationToken = default) => PostAsync<Response9>("v1/servers", body, cancellationToken);

        public Task<Response11> V1ServerGetAsync(Body4 body, CancellationToken cancellationToken = default) => PostAsync<Response11>("v1/server/get", body, cancellationToken);

        public Task<Response5> V1PlansAsync(object body, CancellationToken cancellationToken = default) => PostAsync<Response5>("v1/plans", body, cancellationToken);

        public Task<Response7> V1PlanPeriodsAsync(object body, CancellationToken cancellationToken = default) => PostAsync<Response7>("v1/plan-periods", body, cancellationToken);

        public Task<Response2> V1AccountAsync(Body2 body, CancellationToken cancellationToken = default) => PostAsync<Response2>("v1/account", body, cancellationToken);

        public Task<Response14> V1AccountSendEmailCodeAsync(Body5 body, CancellationToken cancellationToken = default) => PostAsync<Response14>("v1/account/send-email-code", body, cancellationToken);

        public Task<Response15> V1AccountVerifyEmailCodeAsync(Body6 body, CancellationToken cancellationToken = default) => PostAsync<Response15>("v1/account/verify-email-code", body, cancellationToken);

        public Task<Response16> V1InvoiceLavaAsync(Body7 body, CancellationToken cancellationToken = default) => PostAsync<Response16>("v1/invoice/lava", body, cancellationToken);

        public Task<Response18> V1InvoicePaypalAsync(Body7 body, CancellationToken cancellationToken = default) => PostAsync<Response18>("v1/invoice/paypal", body, cancellationToken);

        public Task<Response20> V1InvoiceNowpaymentsAsync(Body7 body, CancellationToken cancellationToken = default) => PostAsync<Response20>("v1/invoice/nowpayments", body, cancellationToken);

        private async Task<T> PostAsync<T>(string path, object body, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl.TrimEnd('/') + "/" + path);
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrEmpty(Bearer))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Bearer);

            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var responseText = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if ((int)response.StatusCode != 200)
            {
                var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(x => x.Key, x => x.Value);
                throw new ApiException($"The HTTP status code of the response was not expected ({(int)response.StatusCode}).",
                    (int)response.StatusCode, responseText, headers, null);
            }

            return JsonConvert.DeserializeObject<T>(responseText);
        }
    }
}
