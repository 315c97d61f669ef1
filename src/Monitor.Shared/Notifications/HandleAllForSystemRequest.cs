namespace Monitor.Shared.Notifications;

/// <summary>Marks as handled every unhandled notification of a system, and of a category where it is set.</summary>
public class HandleAllForSystemRequest
{
    /// <summary>The system whose notifications are handled; required.</summary>
    public string SystemName { get; set; } = string.Empty;

    /// <summary>Their category, where set.</summary>
    public string? Category { get; set; }

    /// <summary>What is said of their handling.</summary>
    public string? HandledMessage { get; set; }

    /// <summary>Who handles them.</summary>
    public string? HandledBy { get; set; }

    /// <summary>Throws an <see cref="ArgumentException"/> when <see cref="SystemName"/> is blank.</summary>
    public void Validate()
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(SystemName);
    }
}
