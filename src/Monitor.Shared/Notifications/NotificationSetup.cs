namespace Monitor.Shared.Notifications;

/// <summary>How notifications of one scope are treated; a blank part of the scope means any.</summary>
public class NotificationSetup
{
    /// <summary>The application of its scope.</summary>
    public string? ApplicationName { get; set; }

    /// <summary>The system of its scope.</summary>
    public string? SystemName { get; set; }

    /// <summary>The process of its scope.</summary>
    public string? ProcessName { get; set; }

    /// <summary>The priority its notifications get.</summary>
    public int? Priority { get; set; }

    /// <summary>Its scope as "application/system/process", a blank part written "-".</summary>
    public string Scope()
    {
        return string.Join('/', part(ApplicationName), part(SystemName), part(ProcessName));
    }

    private static string part(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "-" : value;
    }
}
