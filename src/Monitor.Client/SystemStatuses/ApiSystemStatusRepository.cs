/*
 * Sends new systems and status changes to the Dashboard API through one HttpClient that the
 * connection creates for "api/SystemStatus". Each method posts its request through
 * ApiRequest.CallAsync to a path under that base and discards the response it returns.
 */
using System.Net.Http;
using Monitor.Shared.SystemStatuses;

namespace Monitor.Client.SystemStatuses;

/// <summary>
/// Adds systems and sets their status through the server API. Each call becomes an HTTP request.
/// </summary>
internal class ApiSystemStatusRepository : IDisposable
{
    private readonly HttpClient httpClient;

    public ApiSystemStatusRepository(IApiConnection connection)
    {
        httpClient = connection.CreateHttpClient("api/SystemStatus");
    }

    public async Task AddSafeAsync(AddRequest addRequest, CancellationToken cancellationToken)
    {
        await ApiRequest.CallAsync(httpClient, HttpMethod.Post, "Safe", addRequest, cancellationToken).ConfigureAwait(false);
    }

    public async Task SetStatusSafeAsync(SetStatusRequest setStatusRequest, CancellationToken cancellationToken)
    {
        await ApiRequest.CallAsync(httpClient, HttpMethod.Post, "Safe/SetStatus", setStatusRequest, cancellationToken).ConfigureAwait(false);
    }

    public void Dispose()
    {
        // Releases the client made in the constructor; any call made after this fails with the
        // ObjectDisposedException that HttpClient throws once disposed.
        httpClient.Dispose();

        GC.SuppressFinalize(this);
    }
}
