namespace Monitor.Shared.Notifications;

/// <summary>The Dashboard's health check answer.</summary>
public class CheckResult
{
    /// <summary>How many notifications are unhandled.</summary>
    public int NumberOfNotifications { get; set; }
}
