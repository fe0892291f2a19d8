/*
 * Requests a Lava invoice for the plan's period from RemoteService and opens the returned link in
 * the browser. A failed or missing response becomes a UserException, and the method then waits
 * three seconds before its task completes.
 */
using CommunityToolkit.Mvvm.Input;
using ZenroDor.Commons;
using ZenroDor.Commons.Helpers;
using ZenroDor.Commons.Interfaces;
using ZenroDor.ViewModels;

namespace ZenroDor.ViewModels.PaymentMethods;

internal class LavaPaymentMethodViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IPaymentMethodViewModel
{
    public string Name => "Lava";
    public async Task Purchase(PlanViewModel planViewModel, Services.RemoteService remoteService)
    {
        var response = await remoteService.CreateLavaInvoiceAsync(planViewModel.PlanPeriodId);
        // Covers a null response as well as a Success value that is false or null.
        if (response?.Success != true)
        {
            throw new UserException($"Unable to create {Name} subscription link");
        }

        if (!string.IsNullOrEmpty(response.Link.AbsoluteUri))
        {
            ProcessHelper.OpenWebBrowserLink(response.Link.AbsoluteUri);
        }

        await Task.Delay(3000);
    }
}
