/*
 * Shows ModernWpf content dialogs and keeps at most one tracked dialog per non-null category, so
 * showing a new dialog in a category hides the previous one. When the requested owner is not
 * visible, or a popup is forced, a separate owner window is created, sized to the dialog limits
 * and placed either on the owner's monitor or at the screen centre. Each dialog's Closed handler
 * drops its category entry, and Hide uses the same map to close a dialog by category. Hide then
 * runs an optional callback when the dialog closes, or at once when nothing is open.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ModernWpf.Controls;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Controls.Extensions;
using EvteTo.Horizon.Client.Infra;

using WinForms = System.Windows.Forms;

namespace EvteTo.Horizon.Client.UI.Services;

public class ContentDialogService : IContentDialogService
{
    private readonly ILogger logger;
    private readonly IApplicationResources applicationResources;
    private readonly IMonitorService monitorService;

    /// <summary>
    /// Maps each category to the dialog most recently shown for it; null categories are never
    /// stored, and entries are removed when their dialog closes.
    /// </summary>
    private Dictionary<object, ContentDialog> dialogs = new Dictionary<object, ContentDialog>();

    public ContentDialogService(
        IApplication app,
        IApplicationResources applicationResources,
        IMonitorService monitorService)
    {
        this.logger = app.GetLogger<ContentDialogService>();
        this.applicationResources = applicationResources;
        this.monitorService = monitorService;
    }

    public Task<ContentDialogResult> ShowAsync(
        ContentDialog dialog,
        System.Windows.Window? owner,
        object? category,
        bool alwaysPopup = false,
        bool showInTaskbar = true)
    {
        var actualOwner = owner;

        // A forced popup gets a new window owned by the given owner. An owner that is null or
        // hidden gets a new window with no owner, centred on screen. Otherwise the visible owner
        // is restored from minimized if needed, then activated.
        if (alwaysPopup || owner?.IsVisible != true)
        {
            actualOwner = CreateOwnerWindow(dialog, alwaysPopup ? owner : null, showInTaskbar);
        }
        else if (owner != null && owner.Visibility == System.Windows.Visibility.Visible)
        {
            if (owner.WindowState == System.Windows.WindowState.Minimized)
            {
                owner.RestoreWindow();
            }

            owner.Activate();
        }

        // The removal handler is attached before the dialog is registered, so closing at any later
        // point cleans up its entry.
        dialog.Closed += (s, e) => RemoveDialog(dialog, category);
        AddDialog(dialog, category);

        dialog.Owner = actualOwner;

        return dialog.ShowAsync();
    }

    public void AddDialog(ContentDialog dialog, object? category)
    {
        logger.For().Debug("[{category}] Show new content dialog ({dialog}): {Title}.", category?.GetHashCode(), dialog.GetHashCode(), dialog.Title);
        if (category == null)
        {
            return;
        }

        // oldDialog stays null when the category is new. The map is updated before the old dialog
        // is hidden. As a result, the old dialog's Closed handler finds a different dialog stored
        // and leaves the new entry alone.
        dialogs.TryGetValue(category, out var oldDialog);

        dialogs[category] = dialog;

        oldDialog?.Hide();
    }

    private void RemoveDialog(ContentDialog dialog, object? category)
    {
        logger.For().Debug("[{category}] Content dialog ({dialog}) {Title} closed.", category?.GetHashCode(), dialog.GetHashCode(), dialog.Title);
        if (category == null)
        {
            return;
        }

        // The reference check removes the entry only when the closing dialog is still the current
        // one for its category.
        if (dialogs.TryGetValue(category, out var oldDialog) && oldDialog == dialog)
        {
            dialogs.Remove(category);
        }
    }

    public void Hide(
        object? category,
        Action? closed = null)
    {
        if (category != null &&
            dialogs.TryGetValue(category, out var dialog) &&
            dialog != null)
        {
            logger.For().Debug("[{category}] Hide content dialog ({dialog}) {Title}.", category?.GetHashCode(), dialog.GetHashCode(), dialog.Title);
            // The callback is attached before Hide is called, so it runs when the dialog actually
            // raises Closed.
            if (closed != null)
            {
                dialog.Closed += (s, e) =>
                {
                    logger.For().Debug("[{category}] Content dialog ({dialog}) closed.", category?.GetHashCode(), dialog.GetHashCode());
                    closed?.Invoke();
                };
            }

            dialog.Hide();
        }
        else
        {
            // With no tracked dialog, the callback still runs immediately, so callers always get
            // it once.
            closed?.Invoke();
        }
    }

    public ContentDialog CreateReadableContentDialog(object title, object content)
    {
        var dlg = new ContentDialog();
        dlg.Title = title;
        dlg.Content = content;

        var titleStr = title as string;
        if (string.IsNullOrEmpty(titleStr))
        {
            titleStr = (title as LocalizedString)?.Value;
        }

        // Templates are applied only for non-empty string or LocalizedString values. A title of
        // "Error" gets the automation title template, while a UI element as title keeps the
        // default template.
        if (!string.IsNullOrEmpty(titleStr))
        {
            dlg.TitleTemplate =
                applicationResources.Lookup<System.Windows.DataTemplate>(
                    "AutomationContentDialogTitleTemplate");
        }

        var contentStr = content as string;
        if (string.IsNullOrEmpty(contentStr))
        {
            contentStr = (content as LocalizedString)?.Value;
        }

        if (!string.IsNullOrEmpty(contentStr))
        {
            dlg.ContentTemplate =
                applicationResources.Lookup<System.Windows.DataTemplate>(
                    "AutomationContentDialogContentTemplate");
        }

        return dlg;
    }

    private System.Windows.Window CreateOwnerWindow(
        ContentDialog dialog,
        System.Windows.Window? owner,
        bool showInTaskbar)
    {
        var window = new AlternateOwnerWindow(dialog)
        {
            ShowActivated = true,
            ShowInTaskbar = showInTaskbar,
            MaxWidth = applicationResources.Lookup<double>("ContentDialogMaxWidth") + 8,
            MaxHeight = applicationResources.Lookup<double>("ContentDialogMaxHeight") + 8
        };

        // The owner is attached only after it has loaded.
        if (owner?.IsLoaded == true)
        {
            window.Owner = owner;
        }

        bool ownerIsWindow = (owner != null) && (owner.IsWindow() == true);
        if (!ownerIsWindow)
        {
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        window.Show();

        // When the owner is a window, the new window is centred on the bounds of the monitor that
        // holds the owner's handle, after Show has been called.
        if (ownerIsWindow && owner != null)
        {
            window.Center(monitorService.GetMonitor(owner.Handle()).Bounds);
        }

        return window;
    }
}
