/*
 * Describes an available client update. Every descriptive field may be null, and CompareTo orders
 * the update against a version string.
 */
namespace EvteTo.Horizon.Client.Contracts;

public interface INewVersionInfo
{
    string? ProductName { get; }

    string? MarketVersion { get; }

    string? BuildVersion { get; }

    string? BuildNumber { get; }

    string? WhatIsNew { get; }

    string? LearnMoreLink { get; }

    // Compares with a version "build-version-build-number" (or "x.y.z-build").
    int CompareTo(string another);
}
