/*
 * Maps notification setup operations onto HTTP calls made through ApiRequest with one HttpClient,
 * created in the constructor from the connection for the api/NotificationSetup endpoint. Get,
 * resolve and delete address a setup by a three-segment application/system/process path built by
 * path and segment. Add and update send the setup as the request body to the endpoint root. Add
 * turns a Conflict reply into InvalidOperationException and an empty reply into
 * MonitorApiException.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Monitor.Shared.Notifications;

namespace Monitor.Client.Notifications;

/// <summary>
/// An <see cref="INotificationSetupRepository"/> that talks to the server API instead of going
/// to the database. Each call becomes an HTTP request.
/// </summary>
internal class ApiNotificationSetupRepository : INotificationSetupRepository
{
    private readonly HttpClient httpClient;

    public ApiNotificationSetupRepository(IApiConnection connection)
    {
        // The client is created once here and reused by every method, so all requests of this
        // repository share it.
        httpClient = connection.CreateHttpClient("api/NotificationSetup");
    }

    public Task<List<NotificationSetup>> ListAsync()
    {
        return ApiRequest.GetJsonListAsync<NotificationSetup>(httpClient);
    }

    public Task<NotificationSetup?> GetAsync(string applicationName, string systemName, string processName)
    {
        return ApiRequest.GetJsonAsync<NotificationSetup>(httpClient, path(applicationName, systemName, processName));
    }

    public Task<NotificationSetup?> ResolveAsync(string applicationName, string systemName, string processName)
    {
        return ApiRequest.GetJsonAsync<NotificationSetup>(httpClient, "Resolve/" + path(applicationName, systemName, processName));
    }

    public async Task<NotificationSetup> AddAsync(NotificationSetup setup)
    {
        // Conflict is passed to the call and then checked just below.
        var response = await ApiRequest.CallAsync(httpClient, HttpMethod.Post, "", setup, HttpStatusCode.Conflict);

        // The fallback text given to RefusalAsync names the setup's Scope(), and the resulting
        // reason becomes the exception message.
        if (response.StatusCode == HttpStatusCode.Conflict)
        {
            string reason = await ApiRequest.RefusalAsync(response,
                $"A notification setup for {setup.Scope()} already exists");

            throw new InvalidOperationException(reason);
        }

        // A successful reply with no readable setup is reported as NotFound against the endpoint
        // root URL, so a returned setup is never null.
        return await ApiRequest.ReadJsonAsync<NotificationSetup>(response) ??
            throw MonitorApiException.NotFound(HttpMethod.Post, ApiRequest.Resolve(httpClient, ""),
                "the setup was accepted but nothing came back");
    }

    /// <returns>null when no setup exists for the scope in the setup.</returns>
    public async Task<NotificationSetup?> UpdateAsync(NotificationSetup setup)
    {
        return await ApiRequest.CallJsonAsync<NotificationSetup>(httpClient, HttpMethod.Put, "", setup,
            HttpStatusCode.NotFound);
    }

    public async Task DeleteAsync(string applicationName, string systemName, string processName)
    {
        await ApiRequest.CallAsync(httpClient, HttpMethod.Delete, path(applicationName, systemName, processName));
    }

    private static string path(string applicationName, string systemName, string processName)
    {
        // For "My App", "" and "Job/1" this gives "My%20App/-/Job%2F1".
        return string.Join('/', segment(applicationName), segment(systemName), segment(processName));
    }

    private static string segment(string part)
    {
        // A blank part becomes "-" so the path always keeps three segments. Escaping keeps a '/'
        // or space inside a name from changing the route.
        return !string.IsNullOrWhiteSpace(part) ? Uri.EscapeDataString(part) : "-";
    }
}
