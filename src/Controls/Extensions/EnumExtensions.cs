using System.ComponentModel;
using System.Reflection;
using Microsoft.Extensions.Localization;

namespace EvteTo.Horizon.Client.Controls.Extensions;

public static class EnumExtensions
{
    /// <summary>The value's [Description] text, else its name.</summary>
    public static string GetDescription(this Enum value)
    {
        var name = value.ToString();
        return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
    }

    /// <summary>The localized text of the resource "{EnumType}.{Value}", else the value's description.</summary>
    public static string GetDescription(this Enum value, IStringLocalizer localizer)
    {
        return localizer.GetDisplayName(value);
    }

    /// <summary>The localized text of the resource "{EnumType}.{Value}", else the value's description.</summary>
    public static string GetDisplayName(this IStringLocalizer localizer, Enum value)
    {
        var text = localizer[$"{value.GetType().Name}.{value}"];
        return text.ResourceNotFound ? value.GetDescription() : text.Value;
    }

    /// <summary>The display names of all values of the enum, in their declared order.</summary>
    public static string[] GetDisplayNames<TEnum>(this IStringLocalizer localizer) where TEnum : struct, Enum
    {
        return Enum.GetValues<TEnum>().Distinct().Select(v => localizer.GetDisplayName(v)).ToArray();
    }
}
