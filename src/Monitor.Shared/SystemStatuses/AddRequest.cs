namespace Monitor.Shared.SystemStatuses;

/// <summary>A system to add when it is missing.</summary>
public class AddRequest
{
    /// <summary>The application it belongs to; required.</summary>
    public string ApplicationName { get; set; } = string.Empty;

    /// <summary>The system; required.</summary>
    public string SystemName { get; set; } = string.Empty;

    /// <summary>Throws an <see cref="ArgumentException"/> naming the first required property that is blank.</summary>
    public void Validate()
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(ApplicationName);
        ArgumentException.ThrowIfNullOrWhiteSpace(SystemName);
    }
}
