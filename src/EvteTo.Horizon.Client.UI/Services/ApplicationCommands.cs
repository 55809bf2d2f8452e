/*
 * An empty implementation of IApplicationCommands; it declares no members of its own.
 */
using EvteTo.Horizon.Client.UI.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

public class ApplicationCommands : IApplicationCommands
{
}
