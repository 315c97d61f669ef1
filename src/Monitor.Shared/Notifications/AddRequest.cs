namespace Monitor.Shared.Notifications;

/// <summary>A notification to add.</summary>
public class AddRequest
{
    /// <summary>The application that reports it; required.</summary>
    public string ApplicationName { get; set; } = string.Empty;

    /// <summary>The system it is reported for; required.</summary>
    public string SystemName { get; set; } = string.Empty;

    /// <summary>The process that reports it.</summary>
    public string? ProcessName { get; set; }

    /// <summary>What happened; required.</summary>
    public string NotificationMessage { get; set; } = string.Empty;

    /// <summary>A value that goes with the message.</summary>
    public string? Value { get; set; }

    /// <summary>Its category.</summary>
    public string? Category { get; set; }

    /// <summary>Its priority.</summary>
    public int? Priority { get; set; }

    /// <summary>Throws an <see cref="ArgumentException"/> naming the first required property that is blank.</summary>
    public void Validate()
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(ApplicationName);
        ArgumentException.ThrowIfNullOrWhiteSpace(SystemName);
        ArgumentException.ThrowIfNullOrWhiteSpace(NotificationMessage);
    }
}
