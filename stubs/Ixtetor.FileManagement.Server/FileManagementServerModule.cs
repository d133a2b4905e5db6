// Stand-in for the File Management server: its services and its download endpoint.
using Ixtetor.FileManagement.Directories;
using Ixtetor.FileManagement.Files;
using Ixtetor.Vcp.Modularity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.FileManagement;

[DependsOn(typeof(FileManagementApplicationContractsModule))]
public class FileManagementServerModule : VcpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddSingleton<FileManagementStore>();
        context.Services.AddSingleton<IDirectoryDescriptorAppService, DirectoryDescriptorAppService>();
        context.Services.AddSingleton<IFileDescriptorAppService, FileDescriptorAppService>();
    }
}

public static class FileManagementEndpoints
{
    /// <summary>
    /// GET api/file-management/file-descriptor/download/{id}?token=…: the file as an attachment under
    /// its name, for a token that was given for that file.
    /// </summary>
    public static IEndpointRouteBuilder MapFileManagementDownload(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapGet("api/file-management/file-descriptor/download/{id:guid}", (Guid id, string? token, FileManagementStore store) =>
        {
            lock (store.SyncRoot)
            {
                if (!store.Files.TryGetValue(id, out var file))
                {
                    return Results.NotFound();
                }

                return token != null && file.DownloadTokens.Contains(token)
                    ? Results.File(file.Content, file.ContentType, file.Name)
                    : Results.StatusCode(StatusCodes.Status403Forbidden);
            }
        });
        return endpoints;
    }
}
