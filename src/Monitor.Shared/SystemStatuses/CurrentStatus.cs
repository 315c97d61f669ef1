namespace Monitor.Shared.SystemStatuses;

/// <summary>What a system is doing.</summary>
public enum CurrentStatus
{
    /// <summary>Nothing has been reported.</summary>
    Unknown,

    /// <summary>It is starting.</summary>
    Starting,

    /// <summary>It is running.</summary>
    Running,

    /// <summary>It is stopping.</summary>
    Stopping,

    /// <summary>It has stopped.</summary>
    Stopped
}
