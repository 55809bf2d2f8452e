using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.UI.Views;

namespace EvteTo.Horizon.Client.UI.Services;

// The tray icon (NotifyIconHost, bound to the application service given to ShowIcon) and its balloon notifications.
public class NotificationService : INotificationService
{
    private NotifyIconHost? icon;

    public void ShowIcon(object dataContext)
    {
        icon ??= new NotifyIconHost();
        icon.DataContext = dataContext;
        icon.Show();
    }

    public void HideIcon()
    {
        icon?.Dispose();
        icon = null;
    }

    public void SendToastNotification(string title, string text)
    {
        icon?.ShowBalloonTip(title, text);
    }

    public void SendNotification(string title, string message)
    {
        icon?.ShowBalloonTip(title, message);
    }
}
