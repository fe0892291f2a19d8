using System.ComponentModel;
using System.Reflection;

namespace ZenroDor.Commons.Helpers;

internal static class EnumHelper
{
    public static string GetDescription(Enum value)
    {
        var member = value.GetType().GetField(value.ToString());
        return member?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
