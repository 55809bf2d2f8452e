/*
 * Holds what a session-timeout dialog binds to: a flag passed in by the creator, and a message
 * that falls back to a localized default text.
 */
using Microsoft.Extensions.Localization;
using Prism.Mvvm;
using EvteTo.Horizon.Client.Extensions;


namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class BrokerSessionTimeoutViewModel : BindableBase
    {
        private IStringLocalizer localizer;
        private bool foreverSessionExisting;
        private string message;

        public bool ForeverSessionExisting
        {
            get { return foreverSessionExisting; }
            set { SetProperty(ref foreverSessionExisting, value); }
        }

        public string Message
        {
            get
            {
                // A null or empty message passed to the constructor shows the localized
                // BrokerSessionTimedout.Text entry instead.
                if (!string.IsNullOrEmpty(message))
                {
                    return message;
                }
                else
                {
                    return localizer["BrokerSessionTimedout.Text"];
                }
            }
        }

        public BrokerSessionTimeoutViewModel(IStringLocalizer localizer, bool foreverSessionExisting, string message)
        {
            this.localizer = localizer;
            this.ForeverSessionExisting = foreverSessionExisting;
            this.message = message;
        }
    }
}
