namespace Monitor.Client;

/// <summary>
/// A <see cref="ClientKeyApiConnection"/> whose <see cref="BasicApiConnection.CreateHttpClient"/> builds
/// clients on a handler wrapped in the resilience pipeline of <see cref="ResilientHandler"/>.
/// </summary>
public class ResilientClientKeyApiConnection : ClientKeyApiConnection
{
    public ResilientClientKeyApiConnection( string baseUrl, string clientKey ) : base( baseUrl, clientKey, retrying: true ) { }
}
