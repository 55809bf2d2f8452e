/*
 * Opens the about view and routes navigation to it. ShowDialog asks the dialog service for the
 * view registered as "AboutView" and returns its window. NavigateToPage publishes an
 * AboutViewNavigationEvent with no payload for subscribers to act on.
 */
using EvteTo.Horizon.Client.Events;
using EvteTo.Horizon.Client.UI.Contracts;
using Prism.Events;

namespace EvteTo.Horizon.Client.UI.Services
{
    public class AboutViewService : IAboutViewService
    {
        private readonly IDialogServiceEx dialogService;
        private readonly IEventAggregator eventAggregator;

        public AboutViewService(IDialogServiceEx dialogService,
                                IEventAggregator eventAggregator)
        {
            this.dialogService = dialogService;
            this.eventAggregator = eventAggregator;
        }

        public IDialogWindowEx ShowDialog()
        {
            return dialogService.ShowModaless("AboutView");
        }

        public void NavigateToPage()
        {
            eventAggregator.GetEvent<AboutViewNavigationEvent>().Publish();
        }
    }
}
