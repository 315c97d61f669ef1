// The library's example: reports to a Dashboard as an application would.
// Arguments: the Dashboard's address, a client key and a watch id.
using Microsoft.Extensions.Logging;
using Monitor.Client;
using Monitor.Shared.SystemStatuses;

// Logs go to the console, and the using declaration disposes the factory when the program ends,
// after the connection declared below it.
using var loggerFactory = LoggerFactory.Create(logging => logging.AddConsole());
using var connection = new MonitorClientConnection(
    new ResilientClientKeyApiConnection(args[0], args[1]), "Example", "Example system", loggerFactory.CreateLogger("Monitor"));
MonitorClient.Instance = connection;

// Each line awaits one call and prints its result; the calls run in this order, so the system is
// ensured before its first status is set.
Console.WriteLine($"EnsureSystemExists: {await MonitorClient.EnsureSystemExistsAsync()}");
Console.WriteLine($"SetStatus Running: {await MonitorClient.SetStatusSuccessAsync(CurrentStatus.Running, "started")}");
Console.WriteLine($"Notify: {await MonitorClient.NotifyAsync("Disk almost full", value: "91%", priority: 2)}");
Console.WriteLine($"Notify: {await MonitorClient.NotifyAsync("Queue is slow")}");
// Uses the same message as the notification added two lines above.
Console.WriteLine($"HandleOwnNotifications: {await MonitorClient.HandleOwnNotificationsAsync("Disk almost full", "cleaned up", "Example")}");
// Guid.Parse throws a FormatException when the third argument is not a GUID.
Console.WriteLine($"WatchReport: {await MonitorClient.Instance.WatchReport(Guid.Parse(args[2]), DateTime.UtcNow, "OK")}");
Console.WriteLine($"Notify for another system: {await MonitorClient.ForSystem("Other system").NotifyAsync("Backup missed")}");
Console.WriteLine($"HandleAllNotificationsForSystem: {await MonitorClient.Instance.HandleAllNotificationsForSystemAsync("closing", "Example")}");
// Stopped is set last, after the notifications are handled.
Console.WriteLine($"SetStatus Stopped: {await MonitorClient.SetStatusSuccessAsync(CurrentStatus.Stopped)}");
