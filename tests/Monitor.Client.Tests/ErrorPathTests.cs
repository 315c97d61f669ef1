/*
 * These tests check how the client library handles refusals and failures. Blank input is logged
 * and never stored. Empty filter fields are refused with an ArgumentException that names the
 * field. Dashboard refusals come back as null, an InvalidOperationException or a
 * MonitorApiException. A resilient connection retries a 503. Each test uses its own tenant name,
 * so its stores on the shared Dashboard begin empty.
 */
using Monitor.Client.Notifications;
using Monitor.Client.ServerInformation;
using Monitor.Shared.Notifications;
using Monitor.Shared.ServerInformation;

namespace Monitor.Client.Tests;

/// <summary>The refusals and failures that the jobs rest on.</summary>
[Collection("Dashboard")]
public class ErrorPathTests(DashboardFixture dashboard)
{
    /// <summary>
    /// The function's value is sent as the x-tenant-id header (see
    /// ConnectionsSendTheirKeyAndTenantHeaders), so each name gets its own set of stores.
    /// </summary>
    private BasicApiConnection tenant(string name)
    {
        return new BasicApiConnection(dashboard.Url, () => name);
    }

    [Fact]
    public async Task ABlankNotificationIsLoggedAndNotSent()
    {
        var logger = new RecordingLogger();
        var client = new MonitorClientConnection(tenant("blank"), "Tests", "Blank", logger);

        // NotifyAsync reports a blank message by returning false, not by throwing; the
        // ArgumentException goes to the logger instead.
        Assert.False(await client.NotifyAsync(" "));

        Assert.Equal("NotificationMessage", Assert.IsType<ArgumentException>(Assert.Single(logger.Entries).Exception).ParamName);
        // A new connection with the same tenant name reaches the same stores, so a count of 0
        // shows nothing reached them.
        Assert.Equal(0, await new ApiNotificationRepository(tenant("blank")).GetNumberOfNotifications());
    }

    [Fact]
    public async Task HandleFiltersNamingNothingAreRefusedBeforeSending()
    {
        using var repository = new ApiNotificationRepository(tenant("filters"));

        var noSystem = await Assert.ThrowsAsync<ArgumentException>(() =>
            repository.HandleReportedNotificationsAsync(new HandleReportedRequest { NotificationMessage = "One" }));
        var noMessage = await Assert.ThrowsAsync<ArgumentException>(() =>
            repository.HandleReportedNotificationsAsync(new HandleReportedRequest { SystemName = "Filters" }));
        var noSystemForAll = await Assert.ThrowsAsync<ArgumentException>(() =>
            repository.HandleAllForSystemAsync(new HandleAllForSystemRequest { Category = "Disk" }));

        // The names come in call order: a reported-handle needs both SystemName and
        // NotificationMessage, and handle-all needs SystemName even when a Category is given.
        Assert.Equal(["SystemName", "NotificationMessage", "SystemName"], new[] { noSystem, noMessage, noSystemForAll }.Select(x => x.ParamName));
    }

    [Fact]
    public async Task HandleOfAnUnknownOrHandledNotificationIsRefused()
    {
        using var repository = new ApiNotificationRepository(tenant("handle"));
        var added = await repository.AddNotificationAsync(new AddRequest { ApplicationName = "Tests", SystemName = "Handle", NotificationMessage = "One" });
        await repository.HandleNotificationAsync(new HandleRequest { NotificationID = added!.NotificationID });

        // The added notification is the only one in this tenant, so id + 1 is unknown and gives
        // null, while a second handle of the real id throws with this exact message.
        Assert.Null(await repository.HandleNotificationAsync(new HandleRequest { NotificationID = added.NotificationID + 1 }));
        var refusal = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            repository.HandleNotificationAsync(new HandleRequest { NotificationID = added.NotificationID }));
        Assert.Equal($"Notification {added.NotificationID} is already handled", refusal.Message);
    }

    [Fact]
    public async Task SetupAddOnATakenScopeAndUpdateOfAMissingOneAreRefused()
    {
        var repository = new ApiNotificationSetupRepository(tenant("setups"));
        // With only SystemName set, the scope reads "-/Setups/-"; Priority is not part of it, so
        // the second add collides.
        await repository.AddAsync(new NotificationSetup { SystemName = "Setups" });

        var refusal = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            repository.AddAsync(new NotificationSetup { SystemName = "Setups", Priority = 2 }));
        Assert.Contains("-/Setups/-", refusal.Message);
        // An update of a scope never added ("-/-/Missing") gives null, not an exception.
        Assert.Null(await repository.UpdateAsync(new NotificationSetup { ProcessName = "Missing" }));
    }

    [Fact]
    public async Task ServerWithoutAMachineNameOrAnUnknownIdIsRefused()
    {
        var repository = new ApiServerRepository(tenant("servers"));

        // The refused add stores nothing, so the lookup of "a" that follows throws a
        // MonitorApiException carrying the Dashboard's text.
        var refusal = await Assert.ThrowsAsync<InvalidOperationException>(() => repository.AddAsync(new Server { ServerId = "a" }));
        Assert.Equal("MachineName is required", refusal.Message);
        var missing = await Assert.ThrowsAsync<MonitorApiException>(() => repository.GetAsync("a"));
        Assert.Contains("there is no server with id a", missing.Message);
    }

    [Fact]
    public async Task AResilientConnectionRetriesA503()
    {
        // The listener answers the first request with 503 and every later one with 200.
        await using var listener = await Listener.StartAsync(503);
        var logger = new RecordingLogger();
        var client = new MonitorClientConnection(new ResilientClientKeyApiConnection(listener.Url, "test-key"), "Tests", "Retry", logger);

        Assert.True(await client.NotifyAsync("Sent twice"));

        // Two requests mean exactly one retry; the retry succeeded, so nothing was logged.
        Assert.Equal(2, listener.Requests.Count);
        Assert.Empty(logger.Entries);
    }
}
