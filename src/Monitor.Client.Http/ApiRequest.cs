using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Monitor.Client;

/// <summary>
/// Makes one request to a Dashboard endpoint, reads its answer and turns every failure into a
/// single readable <see cref="MonitorApiException"/>.
/// </summary>
/// <remarks>
/// Relative addresses are resolved against the client's base address, and an error response is read
/// into an exception that says which call failed and why. Callers only choose which HTTP status codes
/// they mean to handle for themselves - the status checks, JSON options and body capping exist once,
/// here, instead of being repeated by every caller.
/// </remarks>
internal static class ApiRequest
{
    /// <summary>
    /// Bodies longer than this are cut in BodyAsync and get "..." appended, so a captured body is
    /// at most 2003 characters.
    /// </summary>
    private const int MaximumBodyLength = 2000;

    /// <summary>
    /// The shared body, property naming and null handling for every request sent to a Dashboard and
    /// every response read back.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new( JsonSerializerDefaults.Web );

    /// <summary>
    /// GETs JSON from an endpoint.
    /// </summary>
    public static async Task<T?> GetJsonAsync<T>(
        this HttpClient client, string path = "", CancellationToken cancellationToken = default )
    {
        // A 404 counts as handled, so it comes back as a response and ReadJsonAsync turns it into
        // null. A missing record is null here, not an exception.
        var response = await client.CallAsync( HttpMethod.Get, path, null, cancellationToken, HttpStatusCode.NotFound ).ConfigureAwait( false );
        return await response.ReadJsonAsync<T>( cancellationToken ).ConfigureAwait( false );
    }

    /// <summary>
    /// GETs JSON from an endpoint, defaulting an empty body to an empty list.
    /// </summary>
    public static async Task<List<T>> GetJsonListAsync<T>(
        this HttpClient client, string path = "", CancellationToken cancellationToken = default ) =>
        await client.GetJsonAsync<List<T>>( path, cancellationToken ).ConfigureAwait( false ) ?? [];

    /// <summary>
    /// Makes a request whose body (if any) is JSON and whose answer (if any) is JSON.
    /// </summary>
    public static Task<T?> CallJsonAsync<T>(
        this HttpClient client, HttpMethod method, string path = "", object? payload = null, params HttpStatusCode[] handled ) =>
        client.CallJsonAsync<T>( method, path, payload, default, handled );

    /// <summary>
    /// Makes a request whose body (if any) is JSON and whose answer (if any) is JSON.
    /// </summary>
    public static async Task<T?> CallJsonAsync<T>(
        this HttpClient client, HttpMethod method, string path, object? payload,
        CancellationToken cancellationToken, params HttpStatusCode[] handled )
    {
        var response = await client.CallAsync( method, path, payload, cancellationToken, handled ).ConfigureAwait( false );
        return await response.ReadJsonAsync<T>( cancellationToken ).ConfigureAwait( false );
    }

    /// <summary>
    /// Reads the JSON body of a successful response, and returns <see langword="null"/> when there
    /// is none (a <c>204 No Content</c>, or an endpoint that answered with nothing at all).
    /// </summary>
    public static async Task<T?> ReadJsonAsync<T>(
        this HttpResponseMessage response, CancellationToken cancellationToken = default )
    {
        // A handled non-success status, such as the 404 passed by GetJsonAsync, is never read as a
        // T. That keeps an error body from being deserialized into the result type.
        if( !response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NoContent )
            return default;

        var body = await response.Content.ReadAsStringAsync( cancellationToken ).ConfigureAwait( false );
        if( string.IsNullOrWhiteSpace( body ) )
            return default;

        try
        {
            return JsonSerializer.Deserialize<T>( body, jsonOptions );
        }
        catch( JsonException x )
        {
            // RequestMessage may be null, so the method falls back to GET and the address to
            // "(unknown url)" rather than throwing inside the catch.
            throw new MonitorApiException(
                response.RequestMessage?.Method ?? HttpMethod.Get,
                response.RequestMessage?.RequestUri?.ToString() ?? "(unknown url)",
                response.StatusCode,
                MonitorApiException.Snippet( body ),
                @$"the response was not the {typeof( T ).Name} it should be", x );
        }
    }

    /// <summary>
    /// Makes a request, returning the response when it succeeded or when its status code was one the
    /// caller meant to handle. Any other failure is a <see cref="MonitorApiException"/> - the caller
    /// will not have to spell out every <c>IsSuccessStatusCode</c> and <c>HttpRequestException</c>
    /// clause itself.
    /// </summary>
    public static Task<HttpResponseMessage> CallAsync(
        this HttpClient client, HttpMethod method, string path = "", object? payload = null,
        params HttpStatusCode[] handled ) =>
        client.CallAsync( method, path, payload, default, handled );

    /// <summary>
    /// Makes a request, returning the response when it succeeded or when its status code was one the
    /// caller meant to handle. Any other failure is a <see cref="MonitorApiException"/> - the caller
    /// will not have to spell out every <c>IsSuccessStatusCode</c> and <c>HttpRequestException</c>
    /// clause itself.
    /// </summary>
    public static async Task<HttpResponseMessage> CallAsync(
        this HttpClient client, HttpMethod method, string path, object? payload,
        CancellationToken cancellationToken, params HttpStatusCode[] handled )
    {
        // Resolve runs outside the try below, so a client with no base address throws
        // InvalidOperationException rather than MonitorApiException.
        var url = client.Resolve( path );
        var request = new HttpRequestMessage( method, url );
        if( payload is not null )
            request.Content = JsonContent.Create( payload, payload.GetType(), options: jsonOptions );

        HttpResponseMessage response;
        try
        {
            response = await client.SendAsync( request, cancellationToken ).ConfigureAwait( false );
        }
        catch( OperationCanceledException ) when( cancellationToken.IsCancellationRequested )
        {
            throw;
        }
        catch( TaskCanceledException x )
        {
            throw new MonitorApiException(
                method, url, null, null,
                @$"the call did not finish within {client.Timeout.TotalSeconds:0} seconds", x );
        }
        catch( Exception x )
        {
            throw new MonitorApiException( method, url, null, null, "the server could not be reached", x );
        }

        // The response is returned only when it succeeded or its status is in handled; an empty
        // handled never matches. The caller then owns the returned response.
        if( response.IsSuccessStatusCode || Array.IndexOf( handled, response.StatusCode ) >= 0 )
            return response;

        throw new MonitorApiException(
            method, url, response.StatusCode, await response.BodyAsync().ConfigureAwait( false ), reason( response ), null );
    }

    /// <summary>
    /// The server's own account of why the response's request was refused - the <c>detail</c> (or,
    /// failing that, the <c>title</c>) of an RFC 7807 problem body, or a JSON string body - or the body
    /// as it was written when it is not JSON, or <paramref name="fallback"/> when there was nothing
    /// readable at all.
    /// </summary>
    public static async Task<string?> RefusalAsync(
        this HttpResponseMessage response, string? fallback, CancellationToken cancellationToken = default )
    {
        // BodyAsync caps the body, so a problem body longer than 2000 characters arrives cut with
        // "..." appended. It then fails to parse and comes back as raw text rather than its
        // detail.
        var body = MonitorApiException.Snippet( await response.BodyAsync( cancellationToken ).ConfigureAwait( false ) );
        if( body is null )
            return fallback;

        try
        {
            using var document = JsonDocument.Parse( body );

            // Only an object or a string root yields the server's wording. A number, array or
            // literal root returns the body text as it was written.
            return document.RootElement.ValueKind switch
            {
                JsonValueKind.Object => problemText( document.RootElement ) ?? fallback,
                JsonValueKind.String => document.RootElement.GetString() ?? fallback,
                _ => body
            };
        }
        catch( JsonException )
        {
            return body;
        }
    }

    /// <summary>
    /// The response body as text, capped so an unexpectedly huge response cannot bury the exception it
    /// is put into, or <see langword="null"/> when it could not be read at all.
    /// </summary>
    public static async Task<string?> BodyAsync(
        this HttpResponseMessage response, CancellationToken cancellationToken = default )
    {
        try
        {
            var body = await response.Content.ReadAsStringAsync( cancellationToken ).ConfigureAwait( false );
            // A 2500-character body becomes its first 2000 characters plus "...", 2003 in all.
            return body.Length > MaximumBodyLength ? body[ ..MaximumBodyLength ] + "..." : body;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The address a caller's <paramref name="path"/> means: the client's base address plus
    /// <paramref name="path"/>, joined by a single slash, or the base address alone when
    /// <paramref name="path"/> is blank.
    /// </summary>
    public static string Resolve( this HttpClient client, string path )
    {
        if( client.BaseAddress is not { } address )
            throw new InvalidOperationException( "The API client has no base address" );

        // A base address ending "api/" with path " /items " gives "...api/items". A blank path
        // gives the base address without its trailing slash.
        var withoutTrailingSlash = address.ToString().TrimEnd( '/' );
        var segment = path.Trim().TrimStart( '/' );
        return segment.Length == 0 ? withoutTrailingSlash : withoutTrailingSlash + "/" + segment;
    }

    /// <summary>
    /// <paramref name="value"/> escaped to go in the middle of a relative request path - a name,
    /// a file name.
    /// </summary>
    public static string Segment( string? value, string parameterName )
    {
        if( string.IsNullOrWhiteSpace( value ) )
            throw new ArgumentException( @$"{parameterName} is required and cannot be blank" );

        // EscapeDataString also escapes '/', so "a/b" becomes "a%2Fb" and a value can never add
        // extra path segments.
        return Uri.EscapeDataString( value );
    }

    /// <summary>
    /// A short account of what the response's status code means.
    /// </summary>
    private static string reason( HttpResponseMessage response ) =>
        response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => "not signed in, or the session has expired",
            HttpStatusCode.Forbidden => "this account is not allowed to do that",
            HttpStatusCode.NotFound => "there is no such endpoint or record",
            HttpStatusCode.RequestTimeout or HttpStatusCode.GatewayTimeout => "the server took too long to answer",
            HttpStatusCode.ServiceUnavailable => "the server is not accepting requests",
            >= HttpStatusCode.InternalServerError => "the server failed while handling it",
            _ => "the request was refused"
        };

    /// <summary>
    /// None when <paramref name="problem"/> has no readable <c>detail</c>/<c>title</c> - a problem body
    /// may carry neither - so the caller falls back to its own text instead.
    /// </summary>
    private static string? problemText( JsonElement problem )
    {
        // "detail" is tried before "title". A property that is present but not a JSON string is
        // skipped, so a non-string detail falls through to title.
        foreach( var property in new[] { "detail", "title" } )
        {
            if( problem.TryGetProperty( property, out var value ) && value.ValueKind == JsonValueKind.String )
                return value.GetString();
        }

        return null;
    }
}
