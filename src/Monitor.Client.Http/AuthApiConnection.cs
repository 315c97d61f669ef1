using System.Net.Http;

namespace Monitor.Client;

/// <summary>
/// A connection that authenticates every <see cref="HttpClient"/> it creates with an API key,
/// sent as a default request header.
/// </summary>
internal class AuthApiConnection : BasicApiConnection
{
    /// <summary>The header the API key is sent under.</summary>
    public const string HeaderName = "x-api-key";

    /// <summary>The API key used to authenticate this connection, can be null.</summary>
    public string? AgentKey { get; }

    /// <param name="baseUrl">See <see cref="BasicApiConnection.BaseUrl"/>.</param>
    /// <param name="agentKey">
    /// Can be null or empty - in which case this connection (like <see cref="BasicApiConnection"/>) sends
    /// no key at all.
    /// </param>
    public AuthApiConnection( string baseUrl, string? agentKey ) : this( baseUrl, agentKey, retrying: false ) { }

    protected AuthApiConnection( string baseUrl, string? agentKey, bool retrying ) : base( baseUrl, null, retrying ) =>
        AgentKey = agentKey;

    /// <inheritdoc/>
    protected override void Authenticate( HttpClient client )
    {
        if( !string.IsNullOrEmpty( AgentKey ) )
            client.DefaultRequestHeaders.Add( HeaderName, AgentKey );
    }
}
