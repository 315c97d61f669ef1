using System.Net;
using System.Net.Http;
using Monitor.Shared.WatchReports;

namespace Monitor.Client.WatchReports;

/// <summary>
/// Reports watch results through the server API. Each call becomes an HTTP request.
/// </summary>
internal class ApiWatchReportClient : IDisposable
{
    private readonly HttpClient httpClient;
    private readonly ReportLog log;

    public ApiWatchReportClient(IApiConnection connection, ReportLog log)
    {
        httpClient = connection.CreateHttpClient("api/WatchReport");
        this.log = log;
    }

    /// <returns>true when the server took the report; false, logged with the server's reason, when it knows no such watch.</returns>
    public async Task<bool> ReportAsync(WatchReportRequest request, CancellationToken cancellationToken)
    {
        var response = await ApiRequest.CallAsync(httpClient, HttpMethod.Post, "", request,
            cancellationToken, HttpStatusCode.NotFound).ConfigureAwait(false);

        if (response.StatusCode != HttpStatusCode.NotFound)
        {
            return true;
        }

        string reason = await ApiRequest.RefusalAsync(response, $"there is no watch {request.WatchId}", cancellationToken)
            .ConfigureAwait(false) ?? string.Empty;

        log.Failed(MonitorApiException.NotFound(HttpMethod.Post, ApiRequest.Resolve(httpClient, ""), reason),
            "Watch {WatchId} was not reported", request.WatchId);

        return false;
    }

    public void Dispose()
    {
        httpClient.Dispose();

        GC.SuppressFinalize(this);
    }
}
