namespace Monitor.Shared.Notifications;

/// <summary>Marks one notification as handled.</summary>
public class HandleRequest
{
    /// <summary>The notification to handle.</summary>
    public long NotificationID { get; set; }

    /// <summary>What is said of its handling.</summary>
    public string? HandledMessage { get; set; }

    /// <summary>Who handles it.</summary>
    public string? HandledBy { get; set; }
}
