using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Monitor.Client;

/// <summary>
/// Puts the current tenant on every request, under <see cref="HeaderName"/>, when the tenant provider
/// gives one.
/// </summary>
internal class TenantHeaderHandler : DelegatingHandler
{
    /// <summary>The header the tenant is sent under.</summary>
    public const string HeaderName = "x-tenant-id";

    private readonly Func<string?> tenantProvider;

    /// <param name="tenantProvider">Asked on each request; a blank answer sends no header.</param>
    public TenantHeaderHandler( Func<string?> tenantProvider ) => this.tenantProvider = tenantProvider;

    /// <inheritdoc/>
    protected override Task<HttpResponseMessage> SendAsync( HttpRequestMessage request, CancellationToken cancellationToken )
    {
        var tenant = tenantProvider();
        if( !string.IsNullOrWhiteSpace( tenant ) )
            request.Headers.Add( HeaderName, tenant );
        return base.SendAsync( request, cancellationToken );
    }
}
