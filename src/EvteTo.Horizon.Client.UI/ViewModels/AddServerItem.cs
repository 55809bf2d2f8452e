/*
 * A bindable list entry whose Name is always the localized add-server button text.
 */
using Prism.Mvvm;
using EvteTo.Horizon.Client.UI.Common;
using EvteTo.Horizon.Client.UI.ViewModels;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    internal class AddServerItem: BindableBase
    {
        public string Name
        {
            get { return Properties.Resources.AddServer_Button; }
        }
    }
}
