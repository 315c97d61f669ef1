namespace Monitor.Shared.Notifications;

/// <summary>Where notifications are kept.</summary>
public interface INotificationRepository : IDisposable
{
    /// <summary>How many notifications are unhandled.</summary>
    Task<int> GetNumberOfNotifications();

    /// <summary>The unhandled notifications.</summary>
    Task<IEnumerable<Notification>?> GetUnhandledNotificationsAsync();

    /// <summary>The notifications of a system.</summary>
    Task<IEnumerable<Notification>?> GetNotificationsAsync(string systemName);

    /// <summary>One notification, or <see langword="null"/> when there is none with that id.</summary>
    Task<Notification?> GetNotificationAsync(long notificationID);

    /// <summary>Adds a notification and gives it back as stored.</summary>
    Task<Notification?> AddNotificationAsync(AddRequest addRequest, NotificationDefaults? defaults = null);

    /// <summary>Handles one notification: <see langword="null"/> for an unknown id, an <see cref="InvalidOperationException"/> when it is already handled.</summary>
    Task<Notification?> HandleNotificationAsync(HandleRequest notification);

    /// <summary>Handles the unhandled notifications the request names, and gives how many.</summary>
    Task<int> HandleReportedNotificationsAsync(HandleReportedRequest handleRequest);

    /// <summary>Handles every unhandled notification of a system, and gives how many.</summary>
    Task<int> HandleAllForSystemAsync(HandleAllForSystemRequest handleRequest);

    /// <summary>Adds a notification, giving nothing back.</summary>
    Task AddNotificationSafeAsync(AddRequest addRequest);

    /// <summary>Handles one notification where it can, giving nothing back.</summary>
    Task HandleNotificationSafeAsync(HandleRequest notification);

    /// <summary>Updates a notification.</summary>
    Task<Notification?> UpdateNotificationAsync(Notification notification);

    /// <summary>Imports a notification as it is.</summary>
    Task ImportAsync(Notification notification);

    /// <summary>Deletes a notification.</summary>
    Task DeleteNotificationAsync(long notificationID);

    /// <summary>Deletes every notification of a tenant.</summary>
    Task DeleteByTenantAsync(string tenantId);
}
