// A stand-in for the Dashboard server: the endpoints the client calls, answered from in-memory stores.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.HttpLogging;
using Monitor.Shared.Notifications;
using Monitor.Shared.ServerInformation;
using Monitor.Shared.SystemStatuses;
using Monitor.Shared.WatchReports;
using AddRequest = Monitor.Shared.Notifications.AddRequest;
using SystemAddRequest = Monitor.Shared.SystemStatuses.AddRequest;

namespace Monitor.Dashboard;

/// <summary>
/// The stand-in Dashboard: every endpoint of the Dashboard API that the client calls, with no key
/// checked, and each request logged.
/// </summary>
public static class DashboardStub
{
    /// <summary>Runs the stand-in, e.g. with <c>--urls http://127.0.0.1:5080 --Watches:0=&lt;guid&gt;</c>.</summary>
    public static void Main(string[] args)
    {
        Build(args).Run();
    }

    /// <summary>The stand-in built from its arguments, not yet started.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton(new ConcurrentDictionary<string, Stores>());
        builder.Services.AddHttpLogging(options =>
        {
            options.LoggingFields = HttpLoggingFields.RequestMethod | HttpLoggingFields.RequestPath
                | HttpLoggingFields.RequestHeaders | HttpLoggingFields.RequestBody;
            options.RequestHeaders.UnionWith(["x-client-key", "x-api-key", Stores.TenantHeader]);
        });

        var app = builder.Build();
        app.UseHttpLogging();

        var watches = app.Configuration.GetSection("Watches").Get<Guid[]>() ?? [];

        // One request at a time reads or changes the stores.
        var gate = new SemaphoreSlim(1);
        var api = app.MapGroup("api").AddEndpointFilter(async (context, next) =>
        {
            await gate.WaitAsync();
            try
            {
                return await next(context);
            }
            finally
            {
                gate.Release();
            }
        });

        mapNotifications(api);
        mapSetups(api.MapGroup("NotificationSetup"));
        mapServers(api.MapGroup("server"));

        api.MapPost("SystemStatus/Safe", (SystemAddRequest request, Stores stores) =>
        {
            stores.Systems.TryAdd($"{request.ApplicationName}/{request.SystemName}",
                new SetStatusRequest { ApplicationName = request.ApplicationName, SystemName = request.SystemName });
        });
        api.MapPost("SystemStatus/Safe/SetStatus", (SetStatusRequest request, Stores stores) =>
        {
            stores.Systems[$"{request.ApplicationName}/{request.SystemName}"] = request;
        });
        api.MapPost("WatchReport", (WatchReportRequest report, Stores stores) =>
        {
            if (!watches.Contains(report.WatchId))
            {
                return Results.NotFound($"There is no watch {report.WatchId}");
            }

            stores.WatchResults[report.WatchId] = report;
            return Results.Ok();
        });

        return app;
    }

    private static void mapNotifications(RouteGroupBuilder api)
    {
        var notifications = api.MapGroup("notification");

        notifications.MapPost("", (AddRequest request, Stores stores) => add(stores, request));
        notifications.MapPost("Safe", (AddRequest request, Stores stores) => { add(stores, request); });
        notifications.MapGet("Unhandled", (Stores stores) => stores.Notifications.Where(n => !n.Handled).ToList());
        notifications.MapGet("System/{systemName}", (string systemName, Stores stores) =>
            stores.Notifications.Where(n => n.SystemName == systemName).ToList());
        notifications.MapGet("{id:long}", (long id, Stores stores) => found(find(stores, id)));

        notifications.MapPatch("Handle", (HandleRequest request, Stores stores) => find(stores, request.NotificationID) switch
        {
            null => Results.NotFound(),
            { Handled: true } => Results.Conflict($"Notification {request.NotificationID} is already handled"),
            var notification => Results.Ok(handle(notification, request.HandledMessage, request.HandledBy))
        });
        notifications.MapPatch("Safe/Handle", (HandleRequest request, Stores stores) =>
        {
            if (find(stores, request.NotificationID) is { Handled: false } notification)
            {
                handle(notification, request.HandledMessage, request.HandledBy);
            }
        });
        notifications.MapPatch("HandleReported", (HandleReportedRequest request, Stores stores) =>
            handleAll(stores, request.SystemName, request.Category, request.HandledMessage, request.HandledBy,
                n => n.NotificationMessage == request.NotificationMessage
                    && matches(request.Value, n.Value) && matches(request.ProcessName, n.ProcessName)));
        notifications.MapPatch("HandleAllForSystem", (HandleAllForSystemRequest request, Stores stores) =>
            handleAll(stores, request.SystemName, request.Category, request.HandledMessage, request.HandledBy, n => true));

        api.MapGet("health/Check", (Stores stores) =>
            new CheckResult { NumberOfNotifications = stores.Notifications.Count(n => !n.Handled) });
    }

    private static void mapSetups(RouteGroupBuilder setups)
    {
        setups.MapGet("", (Stores stores) => stores.Setups.Values.ToList());
        setups.MapGet("{app}/{system}/{process}", (string app, string system, string process, Stores stores) =>
            found(stores.Setups.GetValueOrDefault($"{app}/{system}/{process}")));

        // The most specific scope first.
        setups.MapGet("Resolve/{app}/{system}/{process}", (string app, string system, string process, Stores stores) =>
            found(new[] { $"{app}/{system}/{process}", $"{app}/{system}/-", $"{app}/-/-", "-/-/-" }
                .Select(stores.Setups.GetValueOrDefault).FirstOrDefault(setup => setup is not null)));

        setups.MapPost("", (NotificationSetup setup, Stores stores) =>
            stores.Setups.TryAdd(setup.Scope(), setup)
                ? Results.Ok(setup)
                : Results.Conflict($"A notification setup for {setup.Scope()} already exists"));
        setups.MapPut("", (NotificationSetup setup, Stores stores) =>
            stores.Setups.ContainsKey(setup.Scope()) ? Results.Ok(stores.Setups[setup.Scope()] = setup) : Results.NotFound());
        setups.MapDelete("{app}/{system}/{process}", (string app, string system, string process, Stores stores) =>
            stores.Setups.Remove($"{app}/{system}/{process}") ? Results.Ok() : Results.NotFound());
    }

    private static void mapServers(RouteGroupBuilder servers)
    {
        servers.MapGet("", (Stores stores) => stores.Servers.Values.ToList());
        servers.MapGet("{serverId}", (string serverId, Stores stores) => found(stores.Servers.GetValueOrDefault(serverId)));
        servers.MapGet("GetByName/{machineName}", (string machineName, Stores stores) =>
            found(stores.Servers.Values.FirstOrDefault(server => server.MachineName == machineName)));

        servers.MapPost("", (Server server, Stores stores) =>
        {
            if (refused(server) is { } refusal)
            {
                return refusal;
            }

            if (string.IsNullOrWhiteSpace(server.ServerId))
            {
                server.ServerId = Guid.NewGuid().ToString();
            }

            stores.Servers[server.ServerId] = server;
            return Results.Ok();
        });
        servers.MapPut("", (Server server, Stores stores) =>
        {
            if (refused(server) is { } refusal)
            {
                return refusal;
            }

            if (!stores.Servers.ContainsKey(server.ServerId))
            {
                return Results.NotFound();
            }

            stores.Servers[server.ServerId] = server;
            return Results.Ok();
        });
        servers.MapDelete("{serverId}", (string serverId, Stores stores) =>
            stores.Servers.Remove(serverId) ? Results.Ok() : Results.NotFound());

        // Without an id, the servers that have none.
        servers.MapGet("ByEnvironment/{environmentId?}", (string? environmentId, Stores stores) =>
            stores.Servers.Values.Where(server => same(environmentId, server.EnvironmentId)).ToList());
        servers.MapGet("ByServerGroup/{serverGroupId?}", (string? serverGroupId, Stores stores) =>
            stores.Servers.Values.Where(server => same(serverGroupId, server.ServerGroupId)).ToList());
    }

    /// <returns>The 400 for a server without a machine name, or <see langword="null"/> when it may be stored.</returns>
    private static IResult? refused(Server server)
    {
        return string.IsNullOrWhiteSpace(server.MachineName) ? Results.BadRequest("MachineName is required") : null;
    }

    private static Notification add(Stores stores, AddRequest request)
    {
        var notification = new Notification
        {
            NotificationID = stores.Notifications.Count + 1,
            ApplicationName = request.ApplicationName,
            SystemName = request.SystemName,
            ProcessName = request.ProcessName,
            NotificationMessage = request.NotificationMessage,
            Value = request.Value,
            Category = request.Category,
            Priority = request.Priority
        };
        stores.Notifications.Add(notification);

        return notification;
    }

    private static Notification? find(Stores stores, long id)
    {
        return stores.Notifications.FirstOrDefault(n => n.NotificationID == id);
    }

    private static Notification handle(Notification notification, string? handledMessage, string? handledBy)
    {
        notification.Handled = true;
        notification.HandledMessage = handledMessage;
        notification.HandledBy = handledBy;

        return notification;
    }

    /// <returns>How many unhandled notifications of the system (and category, where set) that pass the filter it handled.</returns>
    private static int handleAll(Stores stores, string systemName, string? category, string? handledMessage, string? handledBy,
        Func<Notification, bool> filter)
    {
        var handled = stores.Notifications
            .Where(n => !n.Handled && n.SystemName == systemName && matches(category, n.Category) && filter(n))
            .ToList();
        handled.ForEach(n => handle(n, handledMessage, handledBy));

        return handled.Count;
    }

    /// <returns>Whether the value matches a filter part that is set; a part that is not set matches all.</returns>
    private static bool matches(string? wanted, string? value)
    {
        return string.IsNullOrWhiteSpace(wanted) || wanted == value;
    }

    /// <returns>Whether the value is the id asked for, or has none when none is asked for.</returns>
    private static bool same(string? wanted, string? value)
    {
        return string.IsNullOrWhiteSpace(wanted) ? string.IsNullOrWhiteSpace(value) : wanted == value;
    }

    private static IResult found(object? value)
    {
        return value is null ? Results.NotFound() : Results.Ok(value);
    }
}
