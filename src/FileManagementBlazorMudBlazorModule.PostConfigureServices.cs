/*
 * Runs after service registration to add the file management menu items and register the module's
 * options type. The DependsOn list declares the contracts, MudBlazor theming, setting management
 * and Mapperly modules as its dependencies.
 */
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor;
using Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Ixtetor.Vcp.Modularity;
using Ixtetor.Vcp.Mapperly;
using Ixtetor.Vcp.SettingManagement.Blazor.MudBlazor;
using Ixtetor.Vcp.UI.Navigation;
using Ixtetor.FileManagement.Blazor.MudBlazor.Navigation;

namespace Ixtetor.FileManagement.Blazor.MudBlazor;

[DependsOn(
    typeof(FileManagementApplicationContractsModule),
    typeof(VcpAspNetCoreComponentsWebThemingMudBlazorModule),
    typeof(VcpSettingManagementBlazorMudBlazorModule),
    typeof(VcpMapperlyModule)
    )]
public partial class FileManagementBlazorMudBlazorModule : VcpModule
{
    public override void PostConfigureServices(ServiceConfigurationContext context)
    {
        // The same menu items go into two trees: the navigation options and the layout menu
        // options.
        context.Services.Configure<VcpNavigationOptions>(options =>
        {
            options.MenuTree.AddFileManagementMenuItems();
        });

        context.Services.Configure<VcpLayoutMenuOptions>(options =>
        {
            options.MenuTree.AddFileManagementMenuItems();
        });
        // Registers an empty configuration step for the options type that the file management page
        // injects.
        Configure<FileManagementBlazorMudBlazorOptions>(_ => { });
    }
}
