/*
 * Maps server record operations onto HTTP calls through ApiRequest, using one HttpClient created
 * in the constructor for the api/server endpoint. Lookups of a single server by id or by machine
 * name throw MonitorApiException when nothing comes back, rather than returning null. Add and
 * update send the server as the request body and pass the response to ensureValid, which raises
 * InvalidOperationException on Bad Request. The list-by-group calls append an optional escaped id
 * via grouped.
 */
using System.Net;
using System.Net.Http;
using Monitor.Shared.ServerInformation;

namespace Monitor.Client.ServerInformation;

/// <summary>
/// An <see cref="IServerRepository"/> that talks to the server API instead of going to
/// the database. Each call becomes an HTTP request.
/// </summary>
internal class ApiServerRepository : IServerRepository
{
    private readonly HttpClient httpClient;

    public ApiServerRepository(IApiConnection connection)
    {
        httpClient = connection.CreateHttpClient("api/server");
    }

    public Task<List<Server>> GetAsync()
    {
        return ApiRequest.GetJsonListAsync<Server>(httpClient);
    }

    public async Task<Server> GetAsync(string serverId)
    {
        string path = ApiRequest.Segment(serverId, nameof(serverId));

        // A null result becomes MonitorApiException.NotFound carrying the full URL resolved from
        // the client and the requested id.
        return await ApiRequest.GetJsonAsync<Server>(httpClient, path)
            ?? throw MonitorApiException.NotFound(HttpMethod.Get, ApiRequest.Resolve(httpClient, path),
                $"there is no server with id {serverId}");
    }

    public async Task<Server> GetByNameAsync(string machineName)
    {
        // The machine name is placed after the GetByName route, so it cannot be mistaken for an id
        // under the endpoint root.
        string path = "GetByName/" + ApiRequest.Segment(machineName, nameof(machineName));

        return await ApiRequest.GetJsonAsync<Server>(httpClient, path)
            ?? throw MonitorApiException.NotFound(HttpMethod.Get, ApiRequest.Resolve(httpClient, path),
                $"there is no server named {machineName}");
    }

    public async Task AddAsync(Server server)
    {
        // Bad Request is passed to the call so that ensureValid can turn it into an exception.
        var response = await ApiRequest.CallAsync(httpClient, HttpMethod.Post, "", server,
            HttpStatusCode.BadRequest);

        await ensureValid(response);
    }

    public async Task UpdateAsync(Server server)
    {
        var response = await ApiRequest.CallAsync(httpClient, HttpMethod.Put, "", server,
            HttpStatusCode.BadRequest);

        await ensureValid(response);
    }

    public async Task DeleteAsync(string serverId)
    {
        // Nothing is read from the response here; the delete returns once the call completes.
        await ApiRequest.CallAsync(httpClient, HttpMethod.Delete, ApiRequest.Segment(serverId, nameof(serverId)));
    }

    public Task<List<Server>> GetByEnvironmentAsync(string environmentId)
    {
        return ApiRequest.GetJsonListAsync<Server>(httpClient, grouped("ByEnvironment", environmentId));
    }

    public Task<List<Server>> GetByServerGroupAsync(string serverGroupId)
    {
        return ApiRequest.GetJsonListAsync<Server>(httpClient, grouped("ByServerGroup", serverGroupId));
    }

    private static string grouped(string endpoint, string id)
    {
        // For "ByEnvironment" and "prod 1" this gives "ByEnvironment/prod%201"; a blank id gives
        // just "ByEnvironment", with no trailing slash.
        return !string.IsNullOrWhiteSpace(id) ? $"{endpoint}/{Uri.EscapeDataString(id)}" : endpoint;
    }

    private static async Task ensureValid(HttpResponseMessage response)
    {
        // Any other status is left alone here, so only Bad Request raises an exception in this
        // method.
        if (response.StatusCode != HttpStatusCode.BadRequest)
        {
            return;
        }

        // The fallback text is passed in case RefusalAsync has no reason to return from the
        // response.
        string? reason = await ApiRequest.RefusalAsync(response, "The server record was rejected as invalid");

        throw new InvalidOperationException(reason);
    }
}
