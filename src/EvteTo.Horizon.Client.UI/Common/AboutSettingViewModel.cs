using Prism.Mvvm;
using EvteTo.Horizon.Client.Controls.Extensions;

namespace EvteTo.Horizon.Client.UI.Common;

// The single page of the About view's list.
public class AboutSettingViewModel : BindableBase
{
    public AboutSettingViewModel(IApplicationResources applicationResources)
    {
    }

    public string Title => Properties.Resources.ApplicationName;
}
