namespace Monitor.Shared.Notifications;

/// <summary>
/// Marks as handled the unhandled notifications of a system with a message, and with the value, process
/// and category where they are set.
/// </summary>
public class HandleReportedRequest
{
    /// <summary>The system whose notifications are handled; required.</summary>
    public string SystemName { get; set; } = string.Empty;

    /// <summary>The message they carry; required.</summary>
    public string NotificationMessage { get; set; } = string.Empty;

    /// <summary>The value they carry, where set.</summary>
    public string? Value { get; set; }

    /// <summary>The process that reported them, where set.</summary>
    public string? ProcessName { get; set; }

    /// <summary>Their category, where set.</summary>
    public string? Category { get; set; }

    /// <summary>What is said of their handling.</summary>
    public string? HandledMessage { get; set; }

    /// <summary>Who handles them.</summary>
    public string? HandledBy { get; set; }

    /// <summary>
    /// Throws an <see cref="ArgumentException"/> naming the first required property that is blank: a
    /// filter naming nothing would match everything.
    /// </summary>
    public void Validate()
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(SystemName);
        ArgumentException.ThrowIfNullOrWhiteSpace(NotificationMessage);
    }
}
