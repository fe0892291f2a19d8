/*
 * Backs the Help tab: OnLoad fills in the app version, the account ID and a shortened device ID,
 * and two commands open links or copy text while ignoring any failure.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenroDor.Models;
using ZenroDor.Services;
using System.Threading.Tasks;
using System.Windows;
using ApiClient = ZenroDor.Services.Client;
using Diagnostics = System.Diagnostics;

namespace ZenroDor.ViewModels
{
    internal partial class HelpViewModel : ObservableObject, ITabViewModel
    {
        RemoteService _remoteService;
        SecureStorageService _secureStorageService;

        public HelpViewModel(RemoteService remoteService, SecureStorageService secureStorageService)
        {
            _remoteService = remoteService;
            _secureStorageService = secureStorageService;
        }

        public string Title => "Help";

        [ObservableProperty]
        public partial string? DeviceId { get; set; }

        [ObservableProperty]
        public partial string? AccountId { get; set; }

        [ObservableProperty]
        public partial string? AppVersion { get; set; }

        [RelayCommand]
        void GoToUrl(string url)
        {
            try
            {
                // UseShellExecute hands the string to the shell, so a URL opens in its default
                // handler; any exception is swallowed.
                Diagnostics.Process.Start(new Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        [RelayCommand]
        void Copy(string source)
        {
            try
            {
                // Clipboard errors are ignored, so a failed copy never reaches the UI.
                Clipboard.SetText(source);
            }
            catch
            {
            }
        }

        public async Task OnLoad()
        {
            AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            var storedDeviceId = await _secureStorageService.ReadAsync<string>(StorageKeys.DeviceId) ?? "";
          
            var result = await _remoteService.GetAccountInfoAsync(false);

            // A missing result at any level is shown as a dash.
            AccountId = result?.Result?.AccountId ?? "-";
            // Only the last seven characters are shown: a twelve-character ID keeps characters 6
            // to 12, a shorter non-empty ID is shown whole, and an empty one becomes a dash.
            DeviceId = storedDeviceId.Length >= 7
                ? storedDeviceId.Substring(storedDeviceId.Length - 7)
                : (storedDeviceId.Length > 0 ? storedDeviceId : "-");
        }

        public async Task UnLoad()
        {
        }
    }
}
