/*
 * Implements IClientConnection without any network calls, and every member completes at once. Each
 * bool report answers true, and each handle call answers 0. Assigning the shared Client instance
 * to MonitorClient.Instance lets reporting code run unchanged when there is no Dashboard.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Monitor.Shared.Client;
using Monitor.Shared.SystemStatuses;

namespace Monitor.Client;

/// <summary>
/// The connection that silently accepts and discards every report - for an application that runs
/// without a Dashboard (tests, or reporting turned off).
/// </summary>
public class NoMonitor : IClientConnection
{
    /// <summary>
    /// A shared <see cref="NoMonitor"/> instance.
    /// </summary>
    public static IClientConnection Client { get; } = new NoMonitor();

    /// <summary>
    /// The names are fixed text, whatever system a caller asks for.
    /// </summary>
    public string ApplicationName => "No Connection";
    public string SystemName => "No Connection";
    public string DefaultProcessName => "No Connection";
    public string? DefaultCategory => null;

    /// <summary>
    /// Returns this same instance, even for a blank systemName, which
    /// MonitorClientConnection.ForSystem would reject.
    /// </summary>
    public IClientConnection ForSystem( string systemName ) => this;

    /// <summary>
    /// Answers true though nothing is sent, so a caller that checks the result treats the report as
    /// delivered.
    /// </summary>
    public Task<bool> NotifyAsync(
        string notificationMessage, object? value = null, int? priority = null,
        string? category = null, string? processName = null, CancellationToken cancellationToken = default ) =>
        Task.FromResult( true );

    public Task<bool> SetStatusAsync( CurrentStatus currentStatus, string? message = null,
        bool error = false, CancellationToken cancellationToken = default ) =>
        Task.FromResult( true );

    public Task<bool> EnsureSystemExistsAsync( CancellationToken cancellationToken = default ) =>
        Task.FromResult( true );

    /// <summary>
    /// Answers 0, the same value MonitorClientConnection returns when a handle call fails.
    /// </summary>
    public Task<long> HandleNotificationAsync(
        long notificationID, string handledMessage, string handledBy,
        CancellationToken cancellationToken = default ) =>
        Task.FromResult( 0L );

    public Task<int> HandleOwnNotificationsAsync(
        string notificationMessage, string handledMessage, string handledBy,
        object? value = null, string? category = null, string? processName = null,
        CancellationToken cancellationToken = default ) =>
        Task.FromResult( 0 );

    public Task<int> HandleAllNotificationsForSystemAsync(
        string handledMessage, string handledBy, string? category = null,
        CancellationToken cancellationToken = default ) =>
        Task.FromResult( 0 );

    public Task<bool> WatchReport( Guid watchId, DateTime reportTime, string result, CancellationToken cancellationToken = default ) =>
        Task.FromResult( true );
}
