using System;
using System.Net.Http;

namespace Monitor.Client;

/// <summary>
/// A way to reach the monitor server's API. The repositories named Api*Repository take one
/// rather than a server and key of their own, so the address and login live in one place.
/// </summary>
public interface IApiConnection : IDisposable
{
    /// <summary>
    /// builds an HttpClient for the named endpoint.
    /// </summary>
    public HttpClient CreateHttpClient(string endpointName);
}
