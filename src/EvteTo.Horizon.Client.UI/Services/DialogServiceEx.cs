/*
 * Extends Prism's DialogService with modeless display that returns a handle to the open window
 * instead of blocking. Both public overloads call ShowModalessInternal. It runs the base class
 * steps in a fixed order: create the window (optionally by registered name), hook its events and
 * the result callback, load the named content with the parameters, then show it non-modally. The
 * window is wrapped in a DialogWindowEx for the caller.
 */
using Prism.Ioc;
using Prism.Services.Dialogs;
using EvteTo.Horizon.Client.UI.Contracts;

namespace EvteTo.Horizon.Client.UI.Services;

//This is implemented following the official advice provided at
//https://github.com/PrismLibrary/Prism/issues/1133
//to modify Prism's DialogService class to fulfill a specific needs.

public class DialogServiceEx : DialogService, IDialogServiceEx
{
    public DialogServiceEx(IContainerExtension containerExtension) : base(containerExtension)
    {
    }

    public IDialogWindowEx ShowModaless(string name, IDialogParameters parameters,
                                        Action<IDialogResult> callback)
    {
        return ShowModalessInternal(name, parameters, callback);
    }

    public IDialogWindowEx ShowModaless(string name, IDialogParameters parameters, Action<IDialogResult> callback,
                                        string windowName)
    {
        return ShowModalessInternal(name, parameters, callback, windowName);
    }

    /// <summary>
    /// Modeless version of ShowDialogInternal in DialogService.cs
    /// </summary>
    private IDialogWindowEx ShowModalessInternal(string name, IDialogParameters? parameters,
                                                 Action<IDialogResult> callback,
                                                 string? windowName = null)
    {
        // Null parameters become an empty collection, so content configuration always receives a
        // non-null parameter object.
        if (parameters == null)
        {
            parameters = new DialogParameters();
        }

        IDialogWindow dialogWindow = CreateDialogWindow(windowName);
        ConfigureDialogWindowEvents(dialogWindow, callback);
        ConfigureDialogWindowContent(name, dialogWindow, parameters);
        // False selects non-modal display, so the method returns right away and the result arrives
        // only through the callback hooked up two steps earlier.
        ShowDialogWindow(dialogWindow, false);
        return new DialogWindowEx(dialogWindow);
    }
}
