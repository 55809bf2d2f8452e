/*
 * Opens the About view either as a dialog, returning its window, or as a page.
 */
namespace EvteTo.Horizon.Client.UI.Contracts;

public interface IAboutViewService
{
    IDialogWindowEx ShowDialog();

    void NavigateToPage();
}
