using ZenroDor.Services;
using ZenroDor.ViewModels;

namespace ZenroDor.Commons.Interfaces
{
    internal interface IPaymentMethodViewModel
    {
        string Name { get; }

        Task Purchase(PlanViewModel planViewModel, RemoteService remoteService);
    }
}
