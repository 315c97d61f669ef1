namespace Monitor.Shared.WatchReports;

/// <summary>The result of one run of a watch the Dashboard keeps.</summary>
public class WatchReportRequest
{
    /// <summary>The watch.</summary>
    public Guid WatchId { get; set; }

    /// <summary>When it ran.</summary>
    public DateTime ReportTime { get; set; }

    /// <summary>What it found.</summary>
    public string Result { get; set; } = string.Empty;
}
