namespace ZenroDor.Commons;

internal static class TextHelper
{
    private static readonly string[] SpeedUnits = ["B/s", "KB/s", "MB/s", "GB/s"];

    public static string SpeedFriendlyString(double bytesPerSecond)
    {
        var unit = 0;
        while (bytesPerSecond >= 1024 && unit < SpeedUnits.Length - 1)
        {
            bytesPerSecond /= 1024;
            unit++;
        }

        return $"{bytesPerSecond:0.#} {SpeedUnits[unit]}";
    }
}
