/*
 * Reads and changes whether the app starts at sign-in through the Windows StartupTask named
 * ZenroDorStartup, which is fetched once and then reused.
 */
namespace ZenroDor.Services;

using Windows.ApplicationModel;

internal class RunAsStartupService
{
    private StartupTask? _startupTask;

    private async Task<StartupTask?> GetTask()
    {
        if (this._startupTask is not null) return _startupTask;
        this._startupTask = await StartupTask.GetAsync("ZenroDorStartup");
        return this._startupTask;
    }
    public async Task<bool> IsRunedAsStartup()
    {
        var task = await GetTask();
        // A task enabled by policy counts as on as well.
        return task.State == StartupTaskState.Enabled || task.State == StartupTaskState.EnabledByPolicy;
    }

    public async Task SetStartupStatus(bool turnedOn)
    {
        var task = await GetTask();
        if (turnedOn)
        {
            // The state after the request is not checked, so the user or policy may still leave
            // the task disabled.
            await task.RequestEnableAsync();
        }
        else
        {
            task.Disable();
        }
    }

}
