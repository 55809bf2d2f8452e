namespace EvteTo.Horizon.Client.UI.ViewModels.Preference;

// DesktopSettingViewModel imports this namespace and uses nothing from it: this marker only makes the namespace exist.
internal static class NamespaceMarker
{
}
