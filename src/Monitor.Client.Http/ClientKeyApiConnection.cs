using System.Net.Http;

namespace Monitor.Client;

public class ClientKeyApiConnection : BasicApiConnection
{
    /// <summary>
    /// The header a client key is sent under - an HttpClient default header, not a query
    /// parameter, so it does not end up recorded in access logs or browser history.
    /// </summary>
    public const string HeaderName = "x-client-key";

    /// <summary>The identity this client presents to the Dashboard - the same value on every request it makes.</summary>
    public string ClientKey { get; }

    public ClientKeyApiConnection( string baseUrl, string clientKey ) : this( baseUrl, clientKey, false ) { }

    /// <remarks>
    /// Also the constructor for <see cref="ResilientClientKeyApiConnection"/>.
    /// </remarks>
    protected ClientKeyApiConnection( string baseUrl, string clientKey, bool retrying ) : base( baseUrl, null, retrying )
    {
        ArgumentException.ThrowIfNullOrWhiteSpace( clientKey );
        ClientKey = clientKey;
    }

    /// <summary>Attached once here, to every <c>HttpClient</c> this connection creates - not on every request.</summary>
    protected override void Authenticate( HttpClient client ) => client.DefaultRequestHeaders.Add( HeaderName, ClientKey );
}
