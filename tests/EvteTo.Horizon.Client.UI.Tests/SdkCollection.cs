using Xunit;

namespace EvteTo.Horizon.Client.UI.Tests;

// Tests that use process-wide state (HorizonClient.Current(), ContainerLocator, environment variables) run one at a time.
[CollectionDefinition("Sdk")]
public class SdkCollection
{
}
