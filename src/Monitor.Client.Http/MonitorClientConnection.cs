using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Monitor.Client.Notifications;
using Monitor.Client.SystemStatuses;
using Monitor.Client.WatchReports;
using Monitor.Shared.Client;
using Monitor.Shared.Notifications;
using Monitor.Shared.SystemStatuses;
using Monitor.Shared.WatchReports;

namespace Monitor.Client;

/// <summary>
/// One application's report connection to a Dashboard - adds a notification, a status, a watch result or
/// "handle my own alerts" report under the configured <see cref="ApplicationName"/> and
/// <see cref="SystemName"/>, without the caller having to construct every request itself.
/// </summary>
/// <remarks>
/// Every report swallows its failure: it is logged and the method returns <see langword="false"/> or 0.
/// </remarks>
public class MonitorClientConnection : IClientConnection, IDisposable
{
    private readonly ReportLog _log;
    private readonly ApiNotificationRepository _notificationApi;
    private readonly ApiSystemStatusRepository _statusApi;
    private readonly ApiWatchReportClient _watchReportApi;
    private readonly bool _ownsEndpoints;

    /// <param name="connection">
    /// This application's <see cref="ClientKeyApiConnection"/> or any other <see cref="IApiConnection"/>.
    /// </param>
    /// <param name="applicationName">This application's name - every notification and status it sends carries it.</param>
    /// <param name="systemName">The system this client addresses.</param>
    /// <param name="logger">Where a failed report is logged; may be <see langword="null"/>.</param>
    public MonitorClientConnection( IApiConnection connection, string applicationName, string systemName, ILogger? logger = null )
    {
        ArgumentNullException.ThrowIfNull( connection );
        _log = ReportLog.For( logger );
        _notificationApi = new ApiNotificationRepository( connection );
        _statusApi = new ApiSystemStatusRepository( connection );
        _watchReportApi = new ApiWatchReportClient( connection, _log );
        _ownsEndpoints = true;
        ApplicationName = applicationName;
        SystemName = systemName;
    }

    /// <summary>
    /// Wraps an existing connection's endpoints under a different system - a second connection reuses
    /// its three endpoint wrappers rather than constructing its own, and does not dispose them.
    /// </summary>
    private MonitorClientConnection( MonitorClientConnection source, string systemName )
    {
        // DefaultCategory and DefaultProcessName are init-only, so the values copied here are
        // final for both connections.
        _log = source._log;
        _notificationApi = source._notificationApi;
        _statusApi = source._statusApi;
        _watchReportApi = source._watchReportApi;
        _ownsEndpoints = false;
        ApplicationName = source.ApplicationName;
        SystemName = systemName;
        DefaultCategory = source.DefaultCategory;
        DefaultProcessName = source.DefaultProcessName;
    }

    /// <summary>
    /// A blank name throws here rather than being swallowed like a report failure. The new
    /// connection borrows this one's endpoints, so dispose this one only once those made from it
    /// are no longer used.
    /// </summary>
    public IClientConnection ForSystem( string systemName )
    {
        ArgumentException.ThrowIfNullOrWhiteSpace( systemName );
        return new MonitorClientConnection( this, systemName );
    }

    /// <inheritdoc/>
    public string ApplicationName { get; }

    /// <inheritdoc/>
    public string SystemName { get; }

    /// <inheritdoc/>
    public string? DefaultCategory { get; init; }

    /// <inheritdoc/>
    public string DefaultProcessName { get; init; } = string.Empty;

    /// <inheritdoc/>
    public async Task<bool> NotifyAsync(
        string notificationMessage, object? value = null, int? priority = null,
        string? category = null, string? processName = null,
        CancellationToken cancellationToken = default )
    {
        try
        {
            // Fully qualified because both imported Notifications and SystemStatuses namespaces
            // define an AddRequest.
            var request = new Monitor.Shared.Notifications.AddRequest
            {
                ApplicationName = ApplicationName,
                SystemName = SystemName,
                ProcessName = processName ?? DefaultProcessName,
                NotificationMessage = notificationMessage,
                Value = value?.ToString(),
                Category = categoryOrNull( category ),
                Priority = priority
            };
            // Validate runs inside the try, so an invalid request is logged and gives false rather
            // than throwing to the caller.
            request.Validate();
            await _notificationApi.AddNotificationSafeAsync( request, cancellationToken ).ConfigureAwait( false );
            return true;
        }
        catch( Exception x ) when( failed( x, "Failed to add notification {Message}", notificationMessage ) ) { return false; }
    }

    /// <inheritdoc/>
    public async Task<long> HandleNotificationAsync(
        long notificationID, string handledMessage, string handledBy,
        CancellationToken cancellationToken = default )
    {
        try
        {
            var request = new HandleRequest
            {
                NotificationID = notificationID,
                HandledMessage = handledMessage,
                HandledBy = handledBy
            };
            // A null response and a swallowed failure both give 0, so 0 cannot tell a failure from
            // nothing handled.
            return ( await _notificationApi.HandleNotificationAsync( request, cancellationToken ).ConfigureAwait( false ) )?.NotificationID ?? 0;
        }
        catch( Exception x ) when( failed( x, "Failed to handle notification {NotificationId}", notificationID ) ) { return 0; }
    }

    /// <inheritdoc/>
    public async Task<int> HandleOwnNotificationsAsync(
        string notificationMessage, string handledMessage, string handledBy,
        object? value = null, string? category = null, string? processName = null,
        CancellationToken cancellationToken = default )
    {
        try
        {
            var request = new HandleReportedRequest
            {
                SystemName = SystemName,
                NotificationMessage = notificationMessage,
                Value = value?.ToString(),
                ProcessName = processName ?? DefaultProcessName,
                Category = categoryOrNull( category ),
                HandledMessage = handledMessage,
                HandledBy = handledBy
            };
            return await _notificationApi.HandleReportedNotificationsAsync( request, cancellationToken ).ConfigureAwait( false );
        }
        catch( Exception x ) when( failed( x, "Failed to handle {Message} for {System}", notificationMessage, SystemName ) ) { return 0; }
    }

    /// <inheritdoc/>
    public async Task<int> HandleAllNotificationsForSystemAsync(
        string handledMessage, string handledBy, string? category = null,
        CancellationToken cancellationToken = default )
    {
        try
        {
            var request = new HandleAllForSystemRequest
            {
                SystemName = SystemName,
                Category = categoryOrNull( category ),
                HandledMessage = handledMessage,
                HandledBy = handledBy
            };
            return await _notificationApi.HandleAllForSystemAsync( request, cancellationToken ).ConfigureAwait( false );
        }
        catch( Exception x ) when( failed( x, "Failed to handle every notification for {System}", SystemName ) ) { return 0; }
    }

    /// <inheritdoc/>
    public async Task<bool> WatchReport( Guid watchId, DateTime reportTime, string result, CancellationToken cancellationToken = default )
    {
        try
        {
            var request = new WatchReportRequest
            {
                WatchId = watchId,
                ReportTime = reportTime,
                Result = result
            };
            return await _watchReportApi.ReportAsync( request, cancellationToken ).ConfigureAwait( false );
        }
        catch( Exception x ) when( failed( x, "Failed to report watch result for {WatchId}", watchId ) ) { return false; }
    }

    /// <inheritdoc/>
    public async Task<bool> SetStatusAsync( CurrentStatus currentStatus, string? message = null,
        bool error = false, CancellationToken cancellationToken = default )
    {
        try
        {
            // Success is always the opposite of Error, and a null message is sent as an empty
            // string.
            var request = new SetStatusRequest
            {
                ApplicationName = ApplicationName,
                SystemName = SystemName,
                CurrentStatus = currentStatus,
                Message = message ?? "",
                Error = error,
                Success = !error
            };
            request.Validate();
            await _statusApi.SetStatusSafeAsync( request, cancellationToken ).ConfigureAwait( false );
            return true;
        }
        catch( Exception x ) when( failed( x, "Failed to update system status {CurrentStatus}", currentStatus ) ) { return false; }
    }

    /// <inheritdoc/>
    public async Task<bool> EnsureSystemExistsAsync( CancellationToken cancellationToken = default )
    {
        try
        {
            var request = new Monitor.Shared.SystemStatuses.AddRequest { ApplicationName = ApplicationName, SystemName = SystemName };
            request.Validate();
            await _statusApi.AddSafeAsync( request, cancellationToken ).ConfigureAwait( false );
            return true;
        }
        catch( Exception x ) when( failed( x, "Failed to ensure system {Application}/{System} exists", ApplicationName, SystemName ) ) { return false; }
    }

    /// <remarks>
    /// Logs and returns <see langword="true"/> for any failure, so it can stand as a <c>catch when</c>
    /// filter. An <see cref="OperationCanceledException"/> is logged as a cancelled report rather than
    /// as a failure.
    /// </remarks>
    private bool failed( Exception x, string message, params object?[] arguments )
    {
        // Cancellation is swallowed too, even when the caller asked for it: the report returns
        // false or 0 instead of throwing OperationCanceledException.
        if( x is OperationCanceledException )
            _log.Cancelled( "Report cancelled - " + message, arguments );
        else
            _log.Failed( x, message, arguments );
        // Must stay true. A false result would let the exception escape a report method, breaking
        // the rule that reports never throw.
        return true;
    }

    public void Dispose()
    {
        // Only a connection that created its own endpoints disposes them; one made by ForSystem borrows them.
        GC.SuppressFinalize( this );
        // A connection made by ForSystem shares these endpoints, so only the one whose public
        // constructor built them disposes them.
        if( !_ownsEndpoints )
            return;
        _notificationApi.Dispose();
        _statusApi.Dispose();
        _watchReportApi.Dispose();
    }

    private string? categoryOrNull( string? category )
    {
        // A blank category falls back to DefaultCategory, and a blank result is sent as null.
        // Category " " with DefaultCategory "Jobs" sends "Jobs"; both blank sends null.
        var value = string.IsNullOrWhiteSpace( category ) ? DefaultCategory : category;
        return string.IsNullOrWhiteSpace( value ) ? null : value;
    }
}
