using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Monitor.Dashboard;

namespace Monitor.Client.Tests;

/// <summary>The stub Dashboard, started once for every test, knowing one watch.</summary>
public sealed class DashboardFixture : IAsyncLifetime
{
    /// <summary>The one watch the Dashboard knows.</summary>
    public static readonly Guid Watch = Guid.NewGuid();

    /// <summary>
    /// Port 0 lets the OS choose a free port, so the real address is known only after start.
    /// "Watches:0" makes the one Watch the first item of the Watches list.
    /// </summary>
    private readonly WebApplication app = DashboardStub.Build(
        ["--urls", "http://127.0.0.1:0", $"--Watches:0={Watch}", "--Logging:LogLevel:Default=Warning"]);

    /// <summary>The Dashboard's address.</summary>
    public string Url => app.Urls.First();

    public Task InitializeAsync() => app.StartAsync();

    public async Task DisposeAsync() => await app.DisposeAsync();
}

/// <summary>Runs every test one after the other against the one Dashboard (MonitorClient is static).</summary>
[CollectionDefinition("Dashboard")]
public class DashboardCollection : ICollectionFixture<DashboardFixture>
{
}

/// <summary>
/// A loopback listener for what the stub can't show: answers each request with the next status given
/// (200 once none is left) and records the requests' headers.
/// </summary>
internal sealed class Listener : IAsyncDisposable
{
    private readonly WebApplication app;
    private readonly Queue<int> statuses;

    private Listener(int[] statuses)
    {
        this.statuses = new Queue<int>(statuses);
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        app = builder.Build();
        app.Run(context =>
        {
            // A header sent with several values is kept as one comma-joined string.
            Requests.Add(context.Request.Headers.ToDictionary(header => header.Key, header => header.Value.ToString()));
            // Statuses are used in the order given; once they run out, every further request gets
            // 200.
            context.Response.StatusCode = this.statuses.TryDequeue(out var status) ? status : StatusCodes.Status200OK;
            return Task.CompletedTask;
        });
    }

    /// <summary>The headers of each request, in the order they came.</summary>
    public List<Dictionary<string, string>> Requests { get; } = [];

    public string Url => app.Urls.First();

    public static async Task<Listener> StartAsync(params int[] statuses)
    {
        // The constructor is private so a Listener is only handed out once started, when Url holds
        // the bound port.
        var listener = new Listener(statuses);
        await listener.app.StartAsync();
        return listener;
    }

    public ValueTask DisposeAsync() => app.DisposeAsync();
}

/// <summary>A logger keeping what it is given.</summary>
internal sealed class RecordingLogger : ILogger
{
    public List<(LogLevel Level, Exception? Exception)> Entries { get; } = [];

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    /// <summary>
    /// Every level is enabled, so nothing is filtered before it reaches Entries.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter) => Entries.Add((logLevel, exception));
}
