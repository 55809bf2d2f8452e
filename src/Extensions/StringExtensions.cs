using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;

namespace EvteTo.Horizon.Client.Extensions;

public static class StringExtensions
{
    private static readonly Regex LineBreaks = new(@"\r\n|\r|\n|\u2028|\u2029", RegexOptions.Compiled);

    /// <summary>Replaces every line break with a space.</summary>
    public static string? ReplaceLineBreakingChars(this string? text)
    {
        return text is null ? null : LineBreaks.Replace(text, " ");
    }

    public static int CompareNoCase(this string? a, string? b)
    {
        return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>True for the view type that shows only the favourite entitlements ("FavoriteView").</summary>
    public static bool IsFavoriteView(this string? viewType)
    {
        return string.Equals(viewType, "FavoriteView", StringComparison.OrdinalIgnoreCase);
    }

    // An address read over https, or a file on this machine (nothing crosses the network).
    public static bool IsSecureUrl(this string? url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.IsFile);
    }

    /// <summary>A server address as an https URI ("host", "host:port", "https://host/"); null when empty, invalid or http.</summary>
    public static Uri? BuildHttpsUri(this string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        url = url.Trim();
        if (!url.Contains("://", StringComparison.Ordinal))
        {
            url = "https://" + url;
        }

        return Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps && !string.IsNullOrEmpty(uri.Host)
            ? uri
            : null;
    }

    /// <summary>Opens the URI with its registered handler. Without <paramref name="alwaysConfirmed"/> only http(s) URIs are opened.</summary>
    public static bool OpenUri(this string? uri, bool alwaysConfirmed = false)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            return false;
        }

        if (!alwaysConfirmed &&
            !(Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && (parsed.Scheme == Uri.UriSchemeHttps || parsed.Scheme == Uri.UriSchemeHttp)))
        {
            return false;
        }

        try
        {
            using var _ = Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            return true;
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            return false;
        }
    }

    public static string? ToPlainString(this SecureString? secure)
    {
        if (secure is null)
        {
            return null;
        }

        var ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
        try
        {
            return Marshal.PtrToStringUni(ptr);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(ptr);
        }
    }

    public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T>? source)
    {
        return source ?? Enumerable.Empty<T>();
    }
}
