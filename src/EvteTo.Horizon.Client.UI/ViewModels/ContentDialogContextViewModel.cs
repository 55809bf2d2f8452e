using Prism.Mvvm;
using EvteTo.Horizon.Client.Contracts.Preferences;

namespace EvteTo.Horizon.Client.UI.ViewModels
{
    /// <summary>
    /// This class is the view model of the content dialog context, which act
    /// as the content of the dialog. It contains all the parameters for the
    /// content dialog context.
    /// </summary>
    public class ContentDialogContextViewModel : BindableBase
    {
        private readonly IGroupPolicies groupPolicies;

        /// <summary>
        /// The error message shown by the dialog.
        /// </summary>
        private string errorMessage;
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                SetProperty(ref errorMessage, value);
            }
        }

        /// <summary>
        /// Read from group policies on every get and never raised as changed, so bindings see a
        /// policy change only when they read it again.
        /// </summary>
        public string ErrorFooterText
        {
            get
            {
                return groupPolicies.ErrorFooterText;
            }
        }

        /// <summary>
        /// The message is stored without raising PropertyChanged; later changes go through
        /// ErrorMessage, which notifies bindings.
        /// </summary>
        public ContentDialogContextViewModel(IGroupPolicies groupPolicies, string errorMessage)
        {
            this.groupPolicies = groupPolicies;
            this.errorMessage = errorMessage;
        }
    }
}
