namespace Monitor.Client;

/// <summary>
/// An <see cref="AuthApiConnection"/> whose <see cref="BasicApiConnection.CreateHttpClient"/> builds
/// clients on a handler wrapped in the resilience pipeline of <see cref="ResilientHandler"/>.
/// </summary>
internal class ResilientAuthApiConnection : AuthApiConnection
{
    public ResilientAuthApiConnection( string baseUrl, string? agentKey ) : base( baseUrl, agentKey, retrying: true ) { }
}
