namespace Monitor.Shared.ServerInformation;

/// <summary>A server the Dashboard knows.</summary>
public class Server
{
    /// <summary>Its id.</summary>
    public string ServerId { get; set; } = string.Empty;

    /// <summary>Its machine name; required.</summary>
    public string MachineName { get; set; } = string.Empty;

    /// <summary>The environment it is in, if any.</summary>
    public string? EnvironmentId { get; set; }

    /// <summary>The server group it is in, if any.</summary>
    public string? ServerGroupId { get; set; }
}
