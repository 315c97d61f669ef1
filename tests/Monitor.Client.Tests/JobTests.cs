/*
 * These tests run each job the library offers against the shared Dashboard. Some go through the
 * static MonitorClient after setting its Instance, some through a MonitorClientConnection, and
 * some call the API repositories directly. Results are then read back through an
 * ApiNotificationRepository. The connections built by connect and a repository with an empty
 * tenant reach the same stores. Each test therefore uses its own system name, so Assert.Single
 * sees only that test's notifications. The repository tests use their own tenant names. Because
 * Instance is static, these tests depend on the collection running them one after the other.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Monitor.Client.Notifications;
using Monitor.Client.ServerInformation;
using Monitor.Shared.Notifications;
using Monitor.Shared.ServerInformation;
using CurrentStatus = Monitor.Shared.SystemStatuses.CurrentStatus;

namespace Monitor.Client.Tests;

/// <summary>One test a job, through the library as an application or the Dashboard's own callers use it.</summary>
[Collection("Dashboard")]
public class JobTests(DashboardFixture dashboard)
{
    /// <summary>
    /// xUnit builds the class anew for each test, so Entries holds only the current test's log
    /// entries, which the Assert.Single calls depend on.
    /// </summary>
    private readonly RecordingLogger logger = new();

    private MonitorClientConnection connect(string systemName)
    {
        return new MonitorClientConnection(new ClientKeyApiConnection(dashboard.Url, "test-key"), "Tests", systemName, logger);
    }

    /// <summary>
    /// Left at "", this reads the same stores that connect's ClientKeyApiConnection writes to, as
    /// the read-backs below show.
    /// </summary>
    private ApiNotificationRepository notifications(string tenant = "")
    {
        return new ApiNotificationRepository(new BasicApiConnection(dashboard.Url, () => tenant));
    }

    [Fact]
    public async Task NotifyStoresTheNotification()
    {
        MonitorClient.Instance = connect("Notify");

        // The arguments map as: 91 → Value (stored as the string "91"), 2 → Priority, "Disk" →
        // Category, "Backup" → ProcessName.
        Assert.True(await MonitorClient.NotifyAsync("Disk almost full", 91, 2, "Disk", "Backup"));

        var stored = Assert.Single((await notifications().GetNotificationsAsync("Notify"))!);
        Assert.Equal(("Tests", "Backup", "Disk almost full", "91", "Disk", (int?)2),
            (stored.ApplicationName, stored.ProcessName, stored.NotificationMessage, stored.Value, stored.Category, stored.Priority));
    }

    [Fact]
    public async Task SetStatusIsSent()
    {
        MonitorClient.Instance = connect("Status");

        // Only the return values are checked; nothing here reads the status back.
        Assert.True(await MonitorClient.SetStatusAsync(CurrentStatus.Starting, "starting"));
        Assert.True(await MonitorClient.SetStatusSuccessAsync(CurrentStatus.Running));
        Assert.True(await MonitorClient.SetStatusErrorAsync(CurrentStatus.Stopped, "crashed"));
    }

    [Fact]
    public async Task EnsureSystemExistsIsSent()
    {
        MonitorClient.Instance = connect("Ensure");

        Assert.True(await MonitorClient.EnsureSystemExistsAsync());
    }

    [Fact]
    public async Task HandleNotificationGivesItsIdOnceAndLogsTheRefusal()
    {
        var client = connect("Handle once");
        await client.NotifyAsync("Queue is slow");
        var id = Assert.Single((await notifications().GetNotificationsAsync("Handle once"))!).NotificationID;

        // The first handle returns the id and the second returns 0. The stored notification keeps
        // the first message and handler, and the refusal is logged once.
        Assert.Equal(id, await client.HandleNotificationAsync(id, "restarted", "tester"));
        Assert.Equal(0, await client.HandleNotificationAsync(id, "again", "tester"));

        var stored = await notifications().GetNotificationAsync(id);
        Assert.Equal((true, "restarted", "tester"), (stored!.Handled, stored.HandledMessage, stored.HandledBy));
        var refusal = Assert.IsType<InvalidOperationException>(Assert.Single(logger.Entries).Exception);
        Assert.Contains("already handled", refusal.Message);
    }

    [Fact]
    public async Task HandleOwnNotificationsHandlesThoseThatMatch()
    {
        MonitorClient.Instance = connect("Handle own");
        await MonitorClient.NotifyAsync("Disk almost full", 91);
        await MonitorClient.NotifyAsync("Disk almost full", 95);
        await MonitorClient.NotifyAsync("Queue is slow");

        // Only the notification whose message and Value ("95") both match is handled, giving 1.
        Assert.Equal(1, await MonitorClient.HandleOwnNotificationsAsync("Disk almost full", "cleaned", "tester", 95));

        var unhandled = (await notifications().GetNotificationsAsync("Handle own"))!.Where(n => !n.Handled);
        // The order follows the order of adding: the "91" notification, then "Queue is slow",
        // whose Value is null.
        Assert.Equal(["91", null], unhandled.Select(n => n.Value));
    }

    [Fact]
    public async Task HandleAllNotificationsForSystemHandlesOnlyThatSystem()
    {
        var client = connect("Handle all");
        await client.NotifyAsync("One");
        await client.NotifyAsync("Two");
        await connect("Handle all other").NotifyAsync("Three");

        // The count is 2 because the notification from "Handle all other" is not matched, even
        // though that name begins with "Handle all".
        Assert.Equal(2, await client.HandleAllNotificationsForSystemAsync("closing", "tester"));

        Assert.False(Assert.Single((await notifications().GetNotificationsAsync("Handle all other"))!).Handled);
    }

    [Fact]
    public async Task WatchReportIsTakenForAKnownWatchOnly()
    {
        var client = connect("Watch");

        Assert.True(await client.WatchReport(DashboardFixture.Watch, DateTime.UtcNow, "OK"));
        // The watch from the fixture is accepted silently; an unknown Guid gives false and leaves
        // one Warning entry.
        Assert.False(await client.WatchReport(Guid.NewGuid(), DateTime.UtcNow, "OK"));

        var (level, exception) = Assert.Single(logger.Entries);
        Assert.Equal(LogLevel.Warning, level);
        Assert.Contains("There is no watch", exception!.Message);
    }

    [Fact]
    public async Task ForSystemReportsForTheOtherSystem()
    {
        MonitorClient.Instance = connect("For system");

        // ForSystem keeps the application name "Tests" but changes the system, so nothing is
        // stored under the original one.
        Assert.True(await MonitorClient.ForSystem("For system other").NotifyAsync("Backup missed"));

        Assert.Equal("Tests", Assert.Single((await notifications().GetNotificationsAsync("For system other"))!).ApplicationName);
        Assert.Empty((await notifications().GetNotificationsAsync("For system"))!);
    }

    [Fact]
    public async Task RunsWithoutADashboardOnlyWhenToldTo()
    {
        // NoMonitor.Client reports success without a Dashboard. A null Instance gives false when
        // missing configuration is ignored, and throws "not set up" when it is not.
        MonitorClient.Instance = NoMonitor.Client;
        Assert.True(await MonitorClient.NotifyAsync("Nobody hears this"));

        MonitorClient.Instance = null!;
        MonitorClient.IgnoreMissingConfiguration = true;
        Assert.False(await MonitorClient.NotifyAsync("Nobody hears this"));

        MonitorClient.IgnoreMissingConfiguration = false;
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => MonitorClient.NotifyAsync("Nobody hears this"));
        Assert.Contains("not set up", error.Message);
    }

    [Fact]
    public async Task AnUnreachableDashboardGivesFalseAndLogsWhichCallFailed()
    {
        // A port that is bound but not listened on refuses the connection.
        using var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        var client = new MonitorClientConnection(new ClientKeyApiConnection($"http://{socket.LocalEndPoint}", "test-key"), "Tests", "Unreachable", logger);

        Assert.False(await client.NotifyAsync("Nobody hears this"));

        var exception = Assert.IsType<MonitorApiException>(Assert.Single(logger.Entries).Exception);
        // The logged exception names the method and path of the failed request, which for
        // NotifyAsync is a POST to api/notification/Safe.
        Assert.Contains("POST", exception.Message);
        Assert.Contains("api/notification/Safe", exception.Message);
        Assert.Contains("could not be reached", exception.Message);
    }

    [Fact]
    public async Task NotificationRepositoryAddsFindsAndHandles()
    {
        using var repository = notifications("Notifications");

        var added = await repository.AddNotificationAsync(new AddRequest { ApplicationName = "Tests", SystemName = "Notifications", NotificationMessage = "One" });
        await repository.AddNotificationSafeAsync(new AddRequest { ApplicationName = "Tests", SystemName = "Notifications other", NotificationMessage = "Two" });
        // Both notifications count, though they belong to two different systems in the
        // "Notifications" tenant.
        Assert.Equal(2, await repository.GetNumberOfNotifications());
        Assert.Equal(2, (await repository.GetUnhandledNotificationsAsync())!.Count());
        Assert.Equal("One", (await repository.GetNotificationAsync(added!.NotificationID))!.NotificationMessage);

        var handled = await repository.HandleNotificationAsync(new HandleRequest { NotificationID = added.NotificationID, HandledBy = "tester" });
        Assert.True(handled!.Handled);
        var other = Assert.Single((await repository.GetNotificationsAsync("Notifications other"))!);
        await repository.HandleNotificationSafeAsync(new HandleRequest { NotificationID = other.NotificationID });
        // Once both notifications are handled, through the plain and the Safe call, the count
        // falls from 2 to 0.
        Assert.Equal(0, await repository.GetNumberOfNotifications());
    }

    [Fact]
    public async Task NotificationSetupRepositoryResolvesTheMostSpecificScope()
    {
        var repository = new ApiNotificationSetupRepository(new BasicApiConnection(dashboard.Url, () => "Scopes"));
        // A setup with no names has scope "-/-/-"; the second has "Tests/-/-".
        await repository.AddAsync(new NotificationSetup { Priority = 0 });
        await repository.AddAsync(new NotificationSetup { ApplicationName = "Tests", Priority = 1 });

        // Resolve picks the most specific setup that matches: "Tests" gets priority 1 and "Other"
        // falls back to the global 0. GetAsync, by contrast, needs an exact scope, so
        // "Tests/Scopes/-" gives null.
        Assert.Equal(1, (await repository.ResolveAsync("Tests", "Scopes", "Backup"))!.Priority);
        Assert.Equal(0, (await repository.ResolveAsync("Other", "Scopes", "Backup"))!.Priority);
        Assert.Null(await repository.GetAsync("Tests", "Scopes", ""));

        var updated = await repository.UpdateAsync(new NotificationSetup { ApplicationName = "Tests", Priority = 3 });
        Assert.Equal(3, updated!.Priority);
        // An empty string counts as an unset part, so ("Tests", "", "") finds the "Tests/-/-"
        // setup.
        Assert.Equal(3, (await repository.GetAsync("Tests", "", ""))!.Priority);

        await repository.DeleteAsync("Tests", "", "");
        Assert.Equal("-/-/-", Assert.Single(await repository.ListAsync()).Scope());
    }

    [Fact]
    public async Task ServerRepositoryKeepsServersByIdNameAndGroup()
    {
        var repository = new ApiServerRepository(new BasicApiConnection(dashboard.Url, () => "Groups"));
        // alpha has no ServerId, so its id is taken from GetByNameAsync below.
        await repository.AddAsync(new Server { MachineName = "alpha", EnvironmentId = "prod" });
        await repository.AddAsync(new Server { ServerId = "b", MachineName = "beta", ServerGroupId = "web" });

        var alpha = await repository.GetByNameAsync("alpha");
        Assert.Equal("alpha", (await repository.GetAsync(alpha.ServerId)).MachineName);
        Assert.Equal("alpha", Assert.Single(await repository.GetByEnvironmentAsync("prod")).MachineName);
        // A blank environment finds beta, which has none set; a group of " " finds alpha, which
        // has no group, so whitespace counts as unset too.
        Assert.Equal("beta", Assert.Single(await repository.GetByEnvironmentAsync("")).MachineName);
        Assert.Equal("alpha", Assert.Single(await repository.GetByServerGroupAsync(" ")).MachineName);

        await repository.UpdateAsync(new Server { ServerId = "b", MachineName = "beta", ServerGroupId = "db" });
        Assert.Equal("beta", Assert.Single(await repository.GetByServerGroupAsync("db")).MachineName);

        await repository.DeleteAsync("b");
        Assert.Equal("alpha", Assert.Single(await repository.GetAsync()).MachineName);
    }

    [Fact]
    public async Task ConnectionsSendTheirKeyAndTenantHeaders()
    {
        await using var listener = await Listener.StartAsync();

        // The listener was given no statuses, so each request gets a 200 and is recorded in call
        // order.
        await new ApiServerRepository(new AuthApiConnection(listener.Url, "secret")).GetAsync();
        await new ApiServerRepository(new ResilientAuthApiConnection(listener.Url, "resilient")).GetAsync();
        await new ApiServerRepository(new AuthApiConnection(listener.Url, "")).GetAsync();
        await new ApiServerRepository(new BasicApiConnection(listener.Url, () => "tenant-a")).GetAsync();

        // Only the two Auth connections send x-api-key, and an empty key sends no header at all;
        // only BasicApiConnection sends x-tenant-id.
        Assert.Equal(["secret", "resilient", null, null], listener.Requests.Select(r => r.GetValueOrDefault("x-api-key")));
        Assert.Equal([null, null, null, "tenant-a"], listener.Requests.Select(r => r.GetValueOrDefault("x-tenant-id")));
    }
}
