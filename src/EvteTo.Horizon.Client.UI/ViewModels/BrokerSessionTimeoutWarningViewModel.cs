/*
 * Counts down the seconds before a session timeout and exposes the remaining time as localized
 * text. A one-second dispatcher timer updates the value and stops itself at zero.
 */
using Microsoft.Extensions.Localization;
using Prism.Mvvm;
using System;
using System.Windows.Threading;
using EvteTo.Horizon.Client.Extensions;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    public class BrokerSessionTimeoutWarningViewModel : BindableBase
    {
        private IStringLocalizer localizer;
        private int warningTime;
        private string warningMessage;
        private TimeSpan remainingTime;
        private DispatcherTimer warningTimer;

        public string WarningMessage
        {
            get { return warningMessage; }
        }

        public string TimeoutRemainingTime
        {
            get => localizer["TimeRemaining.Format", remainingTime.ToLocalizedString(localizer)];
        }

        public BrokerSessionTimeoutWarningViewModel(IStringLocalizer localizer, int warningTime, string warningMessage)
        {
            this.localizer = localizer;
            this.warningTime = warningTime;
            this.warningMessage = warningMessage;

            // Only a warning time above one second starts the countdown; for 0 or 1 the remaining
            // time stays zero and no timer runs. DispatcherTimer binds to the current thread's
            // dispatcher, so this must be constructed on the UI thread.
            if (warningTime > 1)
            {
                remainingTime = TimeSpan.FromSeconds(warningTime);
                RaisePropertyChanged(nameof(this.TimeoutRemainingTime));
                warningTimer = new DispatcherTimer(DispatcherPriority.Background)
                {
                    Interval = TimeSpan.FromSeconds(1)
                };
                warningTimer.Tick += (_, __) =>
                {
                    // Example: a warningTime of 3 shows 3, then 2, 1 and 0 seconds, and the timer
                    // is disabled on the tick that reaches zero.
                    remainingTime = remainingTime.Subtract(warningTimer.Interval);
                    RaisePropertyChanged(nameof(this.TimeoutRemainingTime));
                    // Stop timer after finished
                    if (remainingTime.TotalSeconds <= 0)
                    {
                        warningTimer.IsEnabled = false;
                    }
                };
                warningTimer.IsEnabled = true;
            }
        }
    }
}
