using Monitor.Shared.SystemStatuses;

namespace Monitor.Shared.Client;

/// <summary>
/// One application's way of reporting to a Dashboard: notifications, its system's status and watch
/// results, and handling notifications, all under its <see cref="ApplicationName"/> and <see cref="SystemName"/>.
/// </summary>
public interface IClientConnection
{
    /// <summary>The application every notification and status carries.</summary>
    string ApplicationName { get; }

    /// <summary>The system this connection reports for.</summary>
    string SystemName { get; }

    /// <summary>The category a notification gets when none is given; may be <see langword="null"/>.</summary>
    string? DefaultCategory { get; }

    /// <summary>The process name a notification gets when none is given.</summary>
    string DefaultProcessName { get; }

    /// <summary>This connection again, but reporting for another system of the same application.</summary>
    IClientConnection ForSystem(string systemName);

    /// <summary>Sends a notification to the Dashboard.</summary>
    /// <returns><see langword="true"/> when it was sent; <see langword="false"/> when it failed, which is logged.</returns>
    Task<bool> NotifyAsync(
        string notificationMessage, object? value = null, int? priority = null,
        string? category = null, string? processName = null, CancellationToken cancellationToken = default);

    /// <summary>Marks one notification as handled.</summary>
    /// <returns>The id of the handled notification, or 0 when it is unknown, already handled or the call failed.</returns>
    Task<long> HandleNotificationAsync(
        long notificationID, string handledMessage, string handledBy,
        CancellationToken cancellationToken = default);

    /// <summary>Marks as handled the unhandled notifications this system reported with that message (and value, category and process, where given).</summary>
    /// <returns>How many were handled; 0 when the call failed.</returns>
    Task<int> HandleOwnNotificationsAsync(
        string notificationMessage, string handledMessage, string handledBy,
        object? value = null, string? category = null, string? processName = null,
        CancellationToken cancellationToken = default);

    /// <summary>Marks as handled every unhandled notification of this system (of that category, where given).</summary>
    /// <returns>How many were handled; 0 when the call failed.</returns>
    Task<int> HandleAllNotificationsForSystemAsync(
        string handledMessage, string handledBy, string? category = null,
        CancellationToken cancellationToken = default);

    /// <summary>Reports the result of a watch the Dashboard keeps.</summary>
    /// <returns><see langword="true"/> when the Dashboard took it; <see langword="false"/> for an unknown watch or a failed call.</returns>
    Task<bool> WatchReport(Guid watchId, DateTime reportTime, string result, CancellationToken cancellationToken = default);

    /// <summary>Sets this system's status.</summary>
    /// <returns><see langword="true"/> when it was sent; <see langword="false"/> when it failed, which is logged.</returns>
    Task<bool> SetStatusAsync(CurrentStatus currentStatus, string? message = null,
        bool error = false, CancellationToken cancellationToken = default);

    /// <summary>Adds this system to the Dashboard when it is missing there.</summary>
    /// <returns><see langword="true"/> when it was sent; <see langword="false"/> when it failed, which is logged.</returns>
    Task<bool> EnsureSystemExistsAsync(CancellationToken cancellationToken = default);
}
