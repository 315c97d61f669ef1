// A stand-in for the Dashboard server: one tenant's in-memory stores.
using System.Collections.Concurrent;
using Monitor.Shared.Notifications;
using Monitor.Shared.ServerInformation;
using Monitor.Shared.SystemStatuses;
using Monitor.Shared.WatchReports;

namespace Monitor.Dashboard;

/// <summary>
/// What the stand-in Dashboard holds for one value of the x-tenant-id header (and one more set for
/// requests without it); an endpoint gets its request's set as a parameter.
/// </summary>
public class Stores
{
    /// <summary>The header that picks the set.</summary>
    public const string TenantHeader = "x-tenant-id";

    /// <summary>The notifications, in the order they were added.</summary>
    public List<Notification> Notifications { get; } = [];

    /// <summary>The notification setups by <see cref="NotificationSetup.Scope"/>.</summary>
    public Dictionary<string, NotificationSetup> Setups { get; } = [];

    /// <summary>The servers by id.</summary>
    public Dictionary<string, Server> Servers { get; } = [];

    /// <summary>Each system's last status by "application/system".</summary>
    public Dictionary<string, SetStatusRequest> Systems { get; } = [];

    /// <summary>Each watch's last result.</summary>
    public Dictionary<Guid, WatchReportRequest> WatchResults { get; } = [];

    /// <summary>The set of the request's tenant, made when it is first asked for.</summary>
    public static ValueTask<Stores?> BindAsync(HttpContext context)
    {
        var tenants = context.RequestServices.GetRequiredService<ConcurrentDictionary<string, Stores>>();

        return ValueTask.FromResult<Stores?>(tenants.GetOrAdd(context.Request.Headers[TenantHeader].ToString(), _ => new Stores()));
    }
}
