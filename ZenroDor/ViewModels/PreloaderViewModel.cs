/*
 * Runs the startup sequence behind a preloader screen and reports its progress through Status. It
 * stops the kill switch if it is enabled, waits for a successful ping, then restores the stored
 * device id or creates and saves one. After that it retries login until it succeeds. An exception
 * outside the login retries is logged and ends the sequence, and Status is set back to empty
 * whenever Load exits.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenroDor.Commons;
using ZenroDor.Models;
using ZenroDor.Services;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ZenroDor.ViewModels
{
    internal partial class PreloaderViewModel : ObservableObject, IContentViewModel
    {
        private readonly RemoteService _remoteService;
        private readonly SecureStorageService _secureStorageService;
        private readonly KillSwitchService _killSwitchService;
        [ObservableProperty] private string? _status;

        public PreloaderViewModel(RemoteService remoteService, SecureStorageService secureStorageService, KillSwitchService killSwitchService)
        {
            _remoteService = remoteService;
            _secureStorageService = secureStorageService;
            _killSwitchService = killSwitchService;
        }

        public async Task Load()
        {
            var operationTime = 0;

            try
            {
                await Task.Delay(500);

                // 인터넷 체크
                await _killSwitchService.StopIfEnabled();
                // Up to 1000 attempts with 500 ms pauses between them; if no ping succeeds, the
                // loop ends and startup continues anyway.
                while (operationTime < 1000)
                {
                    // operationTime % 4 cycles through 0 to 3 dots, so attempt 5 shows one dot.
                    Status = $"Checking internet connection{string.Join("", Enumerable.Repeat(".", operationTime % 4))}";
                    if (await _remoteService.Ping())
                        break;
                    await Task.Delay(500);
                    operationTime++;
                }

                Status = "Restoring settings";

                var storedDeviceId = await _secureStorageService.ReadAsync<string>(StorageKeys.DeviceId);
                // Null means no id has been stored yet, so a new one is generated and saved for
                // later runs.
                if (storedDeviceId == null)
                {
                    storedDeviceId = await DeviceHelper.GetDeviceId();
                    await _secureStorageService.WriteAsync(StorageKeys.DeviceId, storedDeviceId);
                }

                operationTime = 0;
                // There is no attempt limit: a failed login is retried after 500 ms and a thrown
                // error after 1000 ms, so Load only returns once login succeeds.
                while (true)
                {
                    Status = $"Login{string.Join("", Enumerable.Repeat(".", operationTime % 4))}";
                    try
                    {
                        if (await _remoteService.Login(storedDeviceId))
                            break;
                        await Task.Delay(500);
                    }
                    catch (Exception)
                    {
                        await Task.Delay(1000);
                    }
                    operationTime++;
                }

                await Task.Delay(500);
            }
            catch (Exception e)
            {
                Status = "Unexpected error";
                Log.Logger.Error(e, "Preloader unexpected error.");
                return;
            }
            finally
            {
                Status = string.Empty;
            }
        }

        public async Task OnLoad()
        {
            await Task.CompletedTask;
        }
    }
}
