using EvteTo.Horizon.Client.UI.Services;
using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

public class NewVersionInfoTests
{
    /// <summary>
    /// -1 means installed 8.13.1 is above the feed's 8.13.0, whatever the build number.
    /// </summary>
    [Theory]
    [InlineData("8.13.1-24053001", -1)]
    [InlineData("", 1)]
    public void CompareTo_orders_by_version_then_build(string installed, int expected)
    {
        var info = new NewVersionInfo { BuildVersion = "8.13.0", BuildNumber = "24053001" };

        Assert.Equal(expected, info.CompareTo(installed));
    }
}
