/*
 * Wires the file-management MudBlazor UI into the module system by declaring its dependent modules
 * and, in ConfigureServices, registering an object mapper, a menu contributor, this assembly for
 * routing and a base localization resource. The mapper is keyed to this module type, which
 * FileManagementMudBlazorComponentBase sets as its ObjectMapperContext.
 */
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.FileManagement.Blazor.MudBlazor.Navigation;
using Ixtetor.FileManagement.Localization;
using Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor;
using Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor.Routing;
using Ixtetor.Vcp.Localization;
using Ixtetor.Vcp.Mapperly;
using Ixtetor.Vcp.Modularity;
using Ixtetor.Vcp.UI.Navigation;

namespace Ixtetor.FileManagement.Blazor.MudBlazor;

[DependsOn(
typeof(FileManagementApplicationContractsModule),
typeof(VcpMapperlyModule),
typeof(VcpAspNetCoreComponentsWebThemingMudBlazorModule),
typeof(Vcp.SettingManagement.Blazor.MudBlazor.VcpSettingManagementBlazorMudBlazorModule)
)]
public partial class FileManagementBlazorMudBlazorModule : VcpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Registers the mapper under this module's type, where components find it through their
        // ObjectMapperContext.
        context.Services.AddMapperlyObjectMapper<FileManagementBlazorMudBlazorModule>();

        Configure<VcpNavigationOptions>(options =>
        {
            options.MenuContributors.Add(new FileManagementMudBlazorMenuContributor());
        });

        Configure<VcpRouterOptions>(options =>
        {
            // Adds this assembly to the router's list, so pages defined in it can be routed to.
            options.AdditionalAssemblies.Add(typeof(FileManagementBlazorMudBlazorModule).Assembly);
        });

        Configure<VcpLocalizationOptions>(options =>
        {
            // Adds VcpUiResource as a base type of FileManagementResource.
            options.Resources
                .Get<FileManagementResource>()
                .AddBaseTypes(
                typeof(global::Localization.Resources.VcpUi.VcpUiResource)
                );
        });
    }
}
