using System.Net.Http;
using Microsoft.Extensions.Http.Resilience;
using Polly;

namespace Monitor.Client;

/// <summary>
/// The resilience pipeline of the retrying connections: a transient failure (a 5xx, 408 or 429, or no
/// connection at all) is tried again before the call gives up.
/// </summary>
internal static class ResilientHandler
{
    /// <summary>
    /// <paramref name="inner"/> wrapped in a handler that retries with the defaults of
    /// <see cref="HttpRetryStrategyOptions"/>.
    /// </summary>
    public static HttpMessageHandler Wrap( HttpMessageHandler inner )
    {
        var pipeline = new ResiliencePipelineBuilder<HttpResponseMessage>()
            .AddRetry( new HttpRetryStrategyOptions() )
            .Build();
        return new ResilienceHandler( pipeline ) { InnerHandler = inner };
    }
}
