/*
 * Starts the example web app with interactive server Blazor, the Vcp modules for the file
 * management MudBlazor UI and server, and the file download endpoint.
 */
using Ixtetor.FileManagement;
using Ixtetor.FileManagement.Blazor.MudBlazor;
using Ixtetor.FileManagement.Example.Components;
using Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor.Routing;
using Microsoft.Extensions.Options;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddVcpModules(typeof(FileManagementBlazorMudBlazorModule), typeof(FileManagementServerModule));

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies([.. app.Services.GetRequiredService<IOptions<VcpRouterOptions>>().Value.AdditionalAssemblies]);
app.MapFileManagementDownload();

app.Run();

public partial class Program;
