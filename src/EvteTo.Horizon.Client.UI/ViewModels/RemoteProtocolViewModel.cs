/*
 * Represents one remote protocol as a list entry whose ToString yields a localized name from the
 * localizer's GetDisplayName. A null protocol is stored as the default RemoteProtocol value.
 */
using Microsoft.Extensions.Localization;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class RemoteProtocolViewModel
    {
        private bool isDefault;

        private IStringLocalizer localizer;

        public RemoteProtocol Protocol { get; }

        public RemoteProtocolViewModel(RemoteProtocol? protocol, bool isDefault, IStringLocalizer localizer)
        {
            Protocol = protocol ?? default;
            this.isDefault = isDefault;
            this.localizer = localizer;
        }

        public override string ToString()
        {
            return localizer.GetDisplayName(Protocol);
        }
    }
}
