using System.Diagnostics;
using System.Windows;

namespace ZenroDor.Commons;

internal static class ProcessHelper
{
    public static void Exit()
    {
        Application.Current.Shutdown();
    }

    public static void OpenWebBrowserLink(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch
        {
        }
    }
}
