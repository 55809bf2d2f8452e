/*
 * Holds details of an available client release and orders it against another version string by
 * comparing their numeric parts.
 */
using System;

using EvteTo.Horizon.Client.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

public class NewVersionInfo : INewVersionInfo
{
    public string? ProductName { get; set; }
    public string? MarketVersion { get; set; }
    public string? BuildVersion { get; set; }
    public string? BuildNumber { get; set; }
    public string? WhatIsNew { get; set; }
    public string? LearnMoreLink { get; set; }

    public int CompareTo(string another)
    {
        if (string.IsNullOrWhiteSpace(another))
        {
            // Both sides blank compare equal; only the other side blank makes this one greater.
            return string.IsNullOrWhiteSpace(BuildVersion) && string.IsNullOrWhiteSpace(BuildNumber) ? 0 : 1;
        }

        if (string.IsNullOrWhiteSpace(BuildVersion) && string.IsNullOrWhiteSpace(BuildNumber))
        {
            return -1;
        }

        var separators = new[] {'-', '.', ' '};
        // BuildVersion "8.10.0" with BuildNumber "123" gives 8, 10, 0, 123; another "8.9.0-200"
        // gives 8, 9, 0, 200, so the second part (10 > 9) returns 1.
        var versionItems = $"{BuildVersion}-{BuildNumber}".Split(separators, StringSplitOptions.RemoveEmptyEntries);
        var anotherItems = another.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < Math.Min(versionItems.Length, anotherItems.Length); i++)
        {
            // A non-numeric part on this side makes it smaller, and one on the other side makes it
            // greater.
            if (!long.TryParse(versionItems[i], out var v))
            {
                return -1;
            }

            if (!long.TryParse(anotherItems[i], out var a))
            {
                return 1;
            }

            if (v > a)
            {
                return 1;
            }

            if (v < a)
            {
                return -1;
            }
        }

        // When all shared parts are equal, the side with more parts is greater, so "8.10" against
        // "8.10.0" gives -1.
        return versionItems.Length.CompareTo(anotherItems.Length);
    }
}
