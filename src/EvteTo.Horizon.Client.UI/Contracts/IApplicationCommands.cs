namespace EvteTo.Horizon.Client.UI.Contracts;

// Exposed to the views (AboutViewModel.ApplicationCommands, EntitlementsViewModel.AppCommands); no member is called from code.
public interface IApplicationCommands
{
}
