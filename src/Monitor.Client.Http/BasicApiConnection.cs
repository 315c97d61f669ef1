using System;
using System.Net.Http;

namespace Monitor.Client;

/// <summary>The base connection.</summary>
public class BasicApiConnection : IApiConnection, IDisposable
{
    /// <summary>
    /// Used when <see cref="Timeout"/> is not set
    /// </summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds( 30 );

    private readonly HttpMessageHandler handler;
    private bool disposed;

    /// <summary>The base address prepended to the endpoint name for every client created</summary>
    public string BaseUrl { get; }

    /// <param name="baseUrl">The address, with or without a trailing '/'; one that does not start with "http"
    /// is prefixed with "https://".</param>
    internal BasicApiConnection( string baseUrl ) : this( baseUrl, null, false ) { }

    /// <param name="baseUrl">The address, with or without a trailing '/'; one that does not start with "http"
    /// is prefixed with "https://".</param>
    internal BasicApiConnection( string baseUrl, Func<string?> tenantProvider ) : this( baseUrl, tenantProvider, false ) { }

    /// <summary>Timeout to be passed to the HttpClient when making requests, defaults to <see cref="DefaultTimeout"/>.</summary>
    public TimeSpan Timeout { get; init; } = DefaultTimeout;

    /// <remarks>
    /// Also the constructor <see cref="ResilientAuthApiConnection"/> and <see cref="ResilientClientKeyApiConnection"/>
    /// use, through their base classes.
    /// </remarks>
    protected BasicApiConnection( string baseUrl, Func<string?>? tenantProvider, bool retrying )
    {
        ArgumentException.ThrowIfNullOrWhiteSpace( baseUrl );
        BaseUrl = baseUrl.EndsWith( '/' ) ? baseUrl : baseUrl + '/';
        if( !BaseUrl.StartsWith( "http" ) )
            BaseUrl = "https://" + BaseUrl;

        handler = buildHandler( tenantProvider, retrying );
    }

    public HttpClient CreateHttpClient( string endpointName )
    {
        ObjectDisposedException.ThrowIf( disposed, this );
        var client = new HttpClient( handler, disposeHandler: false )
        {
            BaseAddress = new Uri( BaseUrl + endpointName ),
            Timeout = Timeout
        };

        Authenticate( client );
        return client;
    }

    /// <summary>
    /// Where a connection puts its authentication on every HttpClient it creates. Nothing here, by
    /// default, and overridden by subclasses (<c>AuthApiConnection</c>, <c>ClientKeyApiConnection</c>).
    /// </summary>
    protected virtual void Authenticate( HttpClient client ) { }

    /// <remarks>
    /// A connection builds its own outbound pipeline once at construction: the transport, wrapped in
    /// the resilience pipeline when retrying, and in the tenant header handler when a tenant provider is given.
    /// </remarks>
    private static HttpMessageHandler buildHandler( Func<string?>? tenantProvider, bool retrying )
    {
        HttpMessageHandler result = transport();
        if( retrying )
            result = ResilientHandler.Wrap( result );
        if( tenantProvider is not null )
            result = new TenantHeaderHandler( tenantProvider ){ InnerHandler = result };
        return result;
    }

    /// <summary>The transport under every outbound request the client can make - pooled with a finite <c>PooledConnectionLifetime</c> (five minutes) where the runtime has one, a plain <see cref="HttpClientHandler"/> in the browser.</summary>
    private static HttpMessageHandler transport() =>
        OperatingSystem.IsBrowser()
            ? new HttpClientHandler()
            // A pooled connection is closed after five minutes, so DNS changes are picked up.
            : new SocketsHttpHandler { PooledConnectionLifetime = TimeSpan.FromMinutes( 5 ) };

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool disposing )
    {
        if( disposed )
            return;
        if( disposing )
            handler.Dispose();
        disposed = true;
    }
}
