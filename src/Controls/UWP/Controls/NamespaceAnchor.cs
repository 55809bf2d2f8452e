// AnonymousLoginViewModel imports this namespace but uses nothing from it: the namespace only has to exist.
namespace EvteTo.Horizon.Client.Controls.UWP.Controls;

internal static class NamespaceAnchor
{
}
