/*
 * Reads hardware identifiers from WMI and the registry. Each reader swallows failures and returns
 * a fallback: empty text, or "Unknown" for the model. GetDeviceId joins all three with '#', hashes
 * the result with MD5 on a worker thread and shapes it into a 36-character id.
 */
using System.Management;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Linq;

namespace ZenroDor.Commons;

internal static class DeviceHelper
{
    public static string SystemUuid()
    {
        string result = string.Empty;
        try
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct");
            // Only the first returned object is used, and the break stops after it.
            foreach (ManagementObject item in searcher.Get().Cast<ManagementObject>())
            {
                result = item["UUID"]?.ToString() ?? string.Empty;
                break;
            }
        }
        catch
        {
            // ignored
        }

        return result;
    }

    public static string GetMachineGuid()
    {
        try
        {
            using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography");
            if (registryKey != null)
            {
                return (string)registryKey.GetValue("MachineGuid");
            }
        }
        catch
        {
            // ignored
        }

        return string.Empty;
    }

    public static string GetDeviceModel()
    {
        var deviceModel = "Unknown";

        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
            foreach (ManagementObject system in searcher.Get().Cast<ManagementObject>())
            {
                deviceModel = system["Model"]?.ToString() ?? "Unknown";
                break;
            }
        }
        catch
        {
            // ignored
        }

        return deviceModel;
    }


    public static async Task<string> GetDeviceId()
    {
        return await Task.Run(() =>
        {
            var hash = ($"{GetDeviceModel()}#{SystemUuid()}#{GetMachineGuid()}").CreateMD5Hash();
            // "H", the 32 hex digits, "X", and then the hex of the hash's character-code sum
            // divided by 4. The codes of 32 hex digits sum to between 1536 and 2240, so the
            // quotient is 384 to 560, which is always three hex digits (180 to 230). That makes 37
            // characters, and Substring keeps the first two of those digits.
            return $"H{hash}X{hash.Sum(x => x) / 4:X}".Substring(0, 36);
        });
    }
}
