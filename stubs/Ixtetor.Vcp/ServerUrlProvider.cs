// Stand-in for the Ixtetor.Vcp framework's remote service URLs, read from RemoteServices:{name}:BaseUrl.
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;

namespace Ixtetor.Vcp.AspNetCore.Components.Web;

public interface IServerUrlProvider
{
    Task<string> GetBaseUrlAsync(string? remoteServiceName = null);
}

/// <summary>
/// The configured base URL of the named remote service, else the default one, else the app's own;
/// it always ends with '/'.
/// </summary>
public class ServerUrlProvider(IConfiguration configuration, NavigationManager navigationManager) : IServerUrlProvider
{
    public Task<string> GetBaseUrlAsync(string? remoteServiceName = null)
    {
        var url = configuration[$"RemoteServices:{remoteServiceName ?? "Default"}:BaseUrl"]
            ?? configuration["RemoteServices:Default:BaseUrl"]
            ?? navigationManager.BaseUri;
        return Task.FromResult(url.EndsWith('/') ? url : url + "/");
    }
}
