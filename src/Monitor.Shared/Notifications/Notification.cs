namespace Monitor.Shared.Notifications;

/// <summary>A notification the Dashboard holds.</summary>
public class Notification
{
    /// <summary>The Dashboard's id for it.</summary>
    public long NotificationID { get; set; }

    /// <summary>The application that reported it.</summary>
    public string ApplicationName { get; set; } = string.Empty;

    /// <summary>The system it was reported for.</summary>
    public string SystemName { get; set; } = string.Empty;

    /// <summary>The process that reported it.</summary>
    public string? ProcessName { get; set; }

    /// <summary>What happened.</summary>
    public string NotificationMessage { get; set; } = string.Empty;

    /// <summary>A value that goes with the message.</summary>
    public string? Value { get; set; }

    /// <summary>Its category.</summary>
    public string? Category { get; set; }

    /// <summary>Its priority.</summary>
    public int? Priority { get; set; }

    /// <summary>Whether it has been handled.</summary>
    public bool Handled { get; set; }

    /// <summary>What was said when it was handled.</summary>
    public string? HandledMessage { get; set; }

    /// <summary>Who handled it.</summary>
    public string? HandledBy { get; set; }
}
