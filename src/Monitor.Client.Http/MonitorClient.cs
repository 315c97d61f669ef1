using System;
using System.Threading;
using System.Threading.Tasks;
using Monitor.Shared.Client;
using Monitor.Shared.SystemStatuses;

namespace Monitor.Client;

/// <summary>
/// The one place the current <see cref="IClientConnection"/> is kept - set once by an application
/// at startup rather than threaded through every constructor.
/// </summary>
/// <remarks>
/// Held by whoever sets it - never disposed here.
/// </remarks>
public static class MonitorClient
{
    private static IClientConnection? _instance;

    /// <summary>The current report connection - throws when nothing has set one up.</summary>
    public static IClientConnection Instance
    {
        get => _instance ?? throw NotSetUp();
        set => _instance = value;
    }

    /// <summary>Whether reporting has a connection to send through.</summary>
    public static bool IsConfigured => _instance is not null;

    /// <summary>
    /// Whether reporting (and <see cref="SetStatusAsync"/> and the rest of this surface) quietly does
    /// nothing when nothing has been set up, rather than throwing.
    /// </summary>
    public static bool IgnoreMissingConfiguration { get; set; }

    /// <summary>
    /// The current instance, but <see langword="null"/> rather than throwing when nothing has set one up.
    /// </summary>
    public static IClientConnection? TryInstance => _instance;

    /// <summary>
    /// The current connection again, but addressed to another system within this application.
    /// </summary>
    public static IClientConnection ForSystem( string systemName ) => Instance.ForSystem( systemName );

    /// <inheritdoc cref="IClientConnection.NotifyAsync"/>
    public static Task<bool> NotifyAsync(
        string notificationMessage, object? value = null, int? priority = null,
        string? category = null, string? processName = null, CancellationToken cancellationToken = default ) =>
        ForReporting()?.NotifyAsync( notificationMessage, value, priority, category, processName, cancellationToken )
        ?? Task.FromResult( false );

    /// <inheritdoc cref="IClientConnection.HandleOwnNotificationsAsync"/>
    public static Task<int> HandleOwnNotificationsAsync(
        string notificationMessage, string handledMessage, string handledBy, object? value = null,
        string? category = null, string? processName = null, CancellationToken cancellationToken = default ) =>
        ForReporting()?.HandleOwnNotificationsAsync(
            notificationMessage, handledMessage, handledBy, value, category, processName, cancellationToken )
        ?? Task.FromResult( 0 );

    /// <inheritdoc cref="IClientConnection.SetStatusAsync"/>
    public static Task<bool> SetStatusErrorAsync( CurrentStatus currentStatus, string message, CancellationToken cancellationToken = default ) =>
        SetStatusAsync( currentStatus, message, true, cancellationToken );

    /// <inheritdoc cref="IClientConnection.SetStatusAsync"/>
    public static Task<bool> SetStatusSuccessAsync( CurrentStatus currentStatus, string? message = null, CancellationToken cancellationToken = default ) =>
        SetStatusAsync( currentStatus, message, false, cancellationToken );

    /// <inheritdoc cref="IClientConnection.SetStatusAsync"/>
    public static Task<bool> SetStatusAsync( CurrentStatus currentStatus, string? message = null, bool error = false, CancellationToken cancellationToken = default ) =>
        ForReporting()?.SetStatusAsync( currentStatus, message, error, cancellationToken ) ?? Task.FromResult( false );

    /// <inheritdoc cref="IClientConnection.EnsureSystemExistsAsync"/>
    public static Task<bool> EnsureSystemExistsAsync( CancellationToken cancellationToken = default ) =>
        ForReporting()?.EnsureSystemExistsAsync( cancellationToken ) ?? Task.FromResult( false );

    /// <returns>The current <see cref="Instance"/>, or <see langword="null"/> when <see cref="IgnoreMissingConfiguration"/> is set and nothing has been.</returns>
    private static IClientConnection? ForReporting()
    {
        if( _instance is not null )
            return _instance;
        return IgnoreMissingConfiguration ? null : throw NotSetUp();
    }

    private static InvalidOperationException NotSetUp() =>
        new( @"Monitor.Client is not set up. Assign MonitorClient.Instance at startup - or assign NoMonitor.Client to run without a Dashboard, or set MonitorClient.IgnoreMissingConfiguration." );
}
