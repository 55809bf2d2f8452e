/*
 * Holds one DPI scaling option as a percent and renders it as localized text for a picker, with 0
 * shown as automatic.
 */
using Microsoft.Extensions.Localization;
using Prism.Mvvm;

namespace EvteTo.Horizon.Client.UI.ViewModels.Settings
{
    public class DpiScalingViewModel : BindableBase
    {
        private int scaling;
        private IStringLocalizer localizer;

        public int Scaling
        {
            get => scaling;
            set => SetProperty(ref scaling, value);
        }

        public DpiScalingViewModel(int scaling, IStringLocalizer localizer)
        {
            this.scaling = scaling;
            this.localizer = localizer;
        }

        public override string ToString()
        {
            // Zero uses the automatic label; other values fill the localized format string with
            // the percent.
            return Scaling == 0 ? localizer["Scaling.Automatic"] : string.Format(localizer["Scaling.Format"], Scaling);
        }
    }
}
