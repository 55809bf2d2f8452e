namespace EvteTo.Horizon.Client.Contracts;

// The tray icon and system notifications.
public interface INotificationService
{
    void ShowIcon(object dataContext);

    void HideIcon();

    void SendToastNotification(string title, string text);

    void SendNotification(string title, string message);
}
