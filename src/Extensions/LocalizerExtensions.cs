/*
 * Formats a duration for display as minutes and seconds, using a localized pattern or a built-in
 * fallback.
 */
using Microsoft.Extensions.Localization;

namespace EvteTo.Horizon.Client.Extensions;

public static class LocalizerExtensions
{
    /// <summary>Minutes and seconds through the resource "TimeSpan.Format" ({0} minutes, {1} seconds).</summary>
    public static string ToLocalizedString(this TimeSpan time, IStringLocalizer localizer)
    {
        if (time < TimeSpan.Zero)
        {
            time = TimeSpan.Zero;
        }

        // Negative durations become zero, and minutes are whole total minutes. For example, 1 h 2
        // min 5 s gives 62 and 5, which the fallback shows as "62 min 05 s".
        var minutes = (int)time.TotalMinutes;
        var format = localizer["TimeSpan.Format"];
        return string.Format(format.ResourceNotFound ? "{0} min {1:00} s" : format.Value, minutes, time.Seconds);
    }
}
