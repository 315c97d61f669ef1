using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Monitor.Client;

/// <summary>
/// Where a report that failed or was cancelled is logged - a report never throws, so this is the only
/// trace it leaves.
/// </summary>
internal class ReportLog
{
    private readonly ILogger logger;

    private ReportLog( ILogger logger ) => this.logger = logger;

    /// <summary>
    /// A log writing to <paramref name="logger"/>, or writing nothing when it is <see langword="null"/>.
    /// </summary>
    public static ReportLog For( ILogger? logger ) => new( logger ?? NullLogger.Instance );

    /// <summary>
    /// A report that failed, as a warning with the exception that made it fail.
    /// </summary>
    public void Failed( Exception exception, string message, params object?[] args ) =>
        logger.LogWarning( exception, message, args );

    /// <summary>
    /// A report that was cancelled, as information.
    /// </summary>
    public void Cancelled( string message, params object?[] args ) =>
        logger.LogInformation( message, args );
}
