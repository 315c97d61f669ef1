namespace Monitor.Shared.SystemStatuses;

/// <summary>A system's new status.</summary>
public class SetStatusRequest
{
    /// <summary>The application it belongs to; required.</summary>
    public string ApplicationName { get; set; } = string.Empty;

    /// <summary>The system; required.</summary>
    public string SystemName { get; set; } = string.Empty;

    /// <summary>Its status.</summary>
    public CurrentStatus CurrentStatus { get; set; }

    /// <summary>What goes with the status.</summary>
    public string? Message { get; set; }

    /// <summary>Whether the status reports an error.</summary>
    public bool Error { get; set; }

    /// <summary>Whether the status reports a success.</summary>
    public bool Success { get; set; }

    /// <summary>Throws an <see cref="ArgumentException"/> naming the first required property that is blank.</summary>
    public void Validate()
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(ApplicationName);
        ArgumentException.ThrowIfNullOrWhiteSpace(SystemName);
    }
}
