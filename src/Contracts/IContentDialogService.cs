using System.Windows;
using ModernWpf.Controls;

namespace EvteTo.Horizon.Client.Contracts;

// Shows content dialogs; a category holds at most one dialog.
public interface IContentDialogService
{
    Task<ContentDialogResult> ShowAsync(ContentDialog dialog, Window? owner, object? category, bool alwaysPopup = false, bool showInTaskbar = true);

    // The form MainApplication uses for a dialog before the main window is shown; the owner is its category.
    Task<ContentDialogResult> ShowAsync(ContentDialog dialog, Window? owner, bool isFullScreen, bool isResizable, bool isMinimizable)
        => ShowAsync(dialog, owner, owner);

    void Hide(object? category, Action? closed = null);

    ContentDialog CreateReadableContentDialog(object title, object content);
}
