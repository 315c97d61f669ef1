/*
 * Implements the notification repository over HTTP using two clients made from one API connection.
 * One client is rooted at api/notification and serves reads, adds and handling. The other is
 * rooted at api/health, and its Check result supplies the notification count. Every call goes
 * through ApiRequest helpers with a path relative to one of these roots. The bulk handling methods
 * validate their requests locally, and the update, import and delete operations throw
 * NotSupportedException. Four operations have an overload without a token that passes
 * CancellationToken.None to the full version.
 */
using System.Net;
using System.Net.Http;
using Monitor.Shared.Notifications;

namespace Monitor.Client.Notifications;

/// <summary>
/// An <see cref="INotificationRepository"/> that talks to the server API instead of going to
/// the database. Each call becomes an HTTP request.
/// </summary>
internal class ApiNotificationRepository : INotificationRepository
{
    private readonly HttpClient httpClient;
    private readonly HttpClient healthClient;

    public ApiNotificationRepository(IApiConnection connection)
    {
        // the notifications themselves live under api/notification
        httpClient = connection.CreateHttpClient("api/notification");

        // the count comes from the server's health check
        healthClient = connection.CreateHttpClient("api/health");
    }

    public async Task<int> GetNumberOfNotifications()
    {
        var check = await ApiRequest.GetJsonAsync<CheckResult>(healthClient, "Check");

        // A null Check result gives -1, so callers can tell "count unknown" apart from a real
        // count of zero.
        return check?.NumberOfNotifications ?? -1;
    }

    public async Task<IEnumerable<Notification>?> GetUnhandledNotificationsAsync()
    {
        return await ApiRequest.GetJsonListAsync<Notification>(httpClient, "Unhandled");
    }

    public async Task<IEnumerable<Notification>?> GetNotificationsAsync(string systemName)
    {
        // The system name is appended after "System/" only after passing through
        // ApiRequest.Segment, which is given the parameter name for its own reporting.
        return await ApiRequest.GetJsonListAsync<Notification>(httpClient, "System/" + ApiRequest.Segment(systemName, nameof(systemName)));
    }

    public Task<Notification?> GetNotificationAsync(long notificationID)
    {
        // The id's text is the whole relative path, so id 42 requests "42" under api/notification.
        return ApiRequest.GetJsonAsync<Notification>(httpClient, notificationID.ToString());
    }

    public async Task<Notification?> AddNotificationAsync(AddRequest addRequest, NotificationDefaults? defaults = null)
    {
        // A null body after a POST is turned into a not-found MonitorApiException carrying the
        // resolved request address. A caller therefore never receives null from this method
        // despite the nullable return type.
        return await ApiRequest.CallJsonAsync<Notification>(httpClient, HttpMethod.Post, "", addRequest) ??
            throw MonitorApiException.NotFound(HttpMethod.Post, ApiRequest.Resolve(httpClient, ""),
                "the notification was accepted but nothing came back");
    }

    public Task<Notification?> HandleNotificationAsync(HandleRequest notification)
    {
        return HandleNotificationAsync(notification, CancellationToken.None);
    }

    public async Task<Notification?> HandleNotificationAsync(HandleRequest notification, CancellationToken cancellationToken)
    {
        // A 404 for an unknown id gives null, and a 409 for one already handled gives an
        // InvalidOperationException with the server's reason.
        var response = await ApiRequest.CallAsync(httpClient, HttpMethod.Patch, "Handle", notification,
            cancellationToken, HttpStatusCode.NotFound, HttpStatusCode.Conflict).ConfigureAwait(false);

        // Not-found is checked before conflict, and any other status that reaches this point is
        // read as a Notification body.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        if (response.StatusCode == HttpStatusCode.Conflict)
        {
            // The reason text comes from the response via RefusalAsync. A message naming the
            // notification id is supplied alongside it, and the resulting text becomes the
            // exception message.
            string reason = await ApiRequest.RefusalAsync(response, $"Notification {notification.NotificationID} is already handled", cancellationToken)
                .ConfigureAwait(false);

            throw new InvalidOperationException(reason);
        }

        return await ApiRequest.ReadJsonAsync<Notification>(response, cancellationToken).ConfigureAwait(false);
    }

    public Task<int> HandleReportedNotificationsAsync(HandleReportedRequest handleRequest)
    {
        return HandleReportedNotificationsAsync(handleRequest, CancellationToken.None);
    }

    public async Task<int> HandleReportedNotificationsAsync(HandleReportedRequest handleRequest, CancellationToken cancellationToken)
    {
        // A filter naming nothing would match everything, so it is refused before any request is
        // sent.
        handleRequest.Validate();

        return await ApiRequest.CallJsonAsync<int>(httpClient, HttpMethod.Patch, "HandleReported", handleRequest,
            cancellationToken).ConfigureAwait(false);
    }

    public Task<int> HandleAllForSystemAsync(HandleAllForSystemRequest handleRequest)
    {
        return HandleAllForSystemAsync(handleRequest, CancellationToken.None);
    }

    public async Task<int> HandleAllForSystemAsync(HandleAllForSystemRequest handleRequest, CancellationToken cancellationToken)
    {
        // No filters at all would sweep up every process in every system, so it is refused before
        // any request is sent.
        handleRequest.Validate();

        return await ApiRequest.CallJsonAsync<int>(httpClient, HttpMethod.Patch, "HandleAllForSystem", handleRequest,
            cancellationToken).ConfigureAwait(false);
    }

    public Task AddNotificationSafeAsync(AddRequest addRequest)
    {
        return AddNotificationSafeAsync(addRequest, CancellationToken.None);
    }

    public async Task AddNotificationSafeAsync(AddRequest addRequest, CancellationToken cancellationToken)
    {
        // Only the call itself is awaited, and no body is read back, so the caller learns nothing
        // beyond success or failure of the request.
        await ApiRequest.CallAsync(httpClient, HttpMethod.Post, "Safe", addRequest, cancellationToken).ConfigureAwait(false);
    }

    public async Task HandleNotificationSafeAsync(HandleRequest notification)
    {
        await ApiRequest.CallAsync(httpClient, HttpMethod.Patch, "Safe/Handle", notification);
    }

    public Task<Notification?> UpdateNotificationAsync(Notification notification)
    {
        // This operation is not available through the API client. Calling it here, or any of the
        // three operations below, always throws.
        throw new NotSupportedException();
    }

    public Task ImportAsync(Notification notification)
    {
        throw new NotSupportedException();
    }

    public Task DeleteNotificationAsync(long notificationID)
    {
        throw new NotSupportedException();
    }

    public Task DeleteByTenantAsync(string tenantId)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Both clients were created by the constructor and are released together, so no request method
    /// may be called after this.
    /// </summary>
    public void Dispose()
    {
        httpClient.Dispose();
        healthClient.Dispose();

        GC.SuppressFinalize(this);
    }
}
