namespace Monitor.Shared.Notifications;

/// <summary>Defaults an <see cref="INotificationRepository"/> may apply to a notification it adds.</summary>
public class NotificationDefaults
{
}
