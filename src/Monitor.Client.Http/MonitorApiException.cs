using System;
using System.Net;
using System.Net.Http;

namespace Monitor.Client;

/// <summary>
/// A call to a Dashboard endpoint that failed - its message says which call it was, why it failed, and
/// the status and body the Dashboard answered with, where there were any.
/// </summary>
public class MonitorApiException : Exception
{
    /// <param name="method">The method of the failed call.</param>
    /// <param name="url">The address of the failed call.</param>
    /// <param name="statusCode">The status the Dashboard answered with; <see langword="null"/> when it did not answer.</param>
    /// <param name="body">What the Dashboard answered with, if anything.</param>
    /// <param name="reason">Why the call failed.</param>
    /// <param name="innerException">What made it fail, if anything.</param>
    public MonitorApiException(
        HttpMethod method, string url, HttpStatusCode? statusCode, string? body, string reason, Exception? innerException )
        : base( message( method, url, statusCode, body, reason ), innerException ) { }

    /// <summary>
    /// <paramref name="body"/> trimmed, or <see langword="null"/> when it is blank.
    /// </summary>
    public static string? Snippet( string? body ) =>
        string.IsNullOrWhiteSpace( body ) ? null : body.Trim();

    /// <summary>
    /// A failed call whose status is <c>404 Not Found</c>.
    /// </summary>
    public static MonitorApiException NotFound( HttpMethod method, string url, string reason ) =>
        new( method, url, HttpStatusCode.NotFound, null, reason, null );

    private static string message( HttpMethod method, string url, HttpStatusCode? statusCode, string? body, string reason )
    {
        var text = @$"{method} {url} failed: {reason}";
        if( statusCode is { } status )
            text += @$" ({(int)status} {status})";
        if( Snippet( body ) is { } snippet )
            text += ": " + snippet;
        return text;
    }
}
