// Stand-in for the Ixtetor.Vcp framework modules that the File Management UI depends on.
using Ixtetor.Vcp.Authorization;
using Ixtetor.Vcp.Authorization.Permissions;
using Ixtetor.Vcp.AspNetCore.Components.Web;
using Ixtetor.Vcp.Localization;
using Ixtetor.Vcp.Modularity;
using Localization.Resources.VcpUi;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor.Services;

namespace Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor
{
    /// <summary>
    /// MudBlazor, localization, permissions, the fixed signed-in user and the server URLs.
    /// </summary>
    public class VcpAspNetCoreComponentsWebThemingMudBlazorModule : VcpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            services.AddMudServices();

            services.AddLocalization();
            services.AddSingleton<ResourceManagerStringLocalizerFactory>();
            services.AddSingleton<IStringLocalizerFactory, VcpStringLocalizerFactory>();
            Configure<VcpLocalizationOptions>(options => options.Resources.Add<VcpUiResource>("Localization/VcpUi"));

            services.AddAuthentication(FixedUser.Scheme).AddScheme<AuthenticationSchemeOptions, FixedUserAuthenticationHandler>(FixedUser.Scheme, null);
            services.AddAuthorization();
            services.AddCascadingAuthenticationState();
            services.AddScoped<AuthenticationStateProvider, FixedUserAuthenticationStateProvider>();
            services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
            services.AddSingleton<IAuthorizationHandler, PermissionHandler>();
            services.AddScoped<VcpAuthorizationService>();

            services.AddScoped<IServerUrlProvider, ServerUrlProvider>();
        }
    }
}

namespace Ixtetor.Vcp.SettingManagement.Blazor.MudBlazor
{
    /// <summary>
    /// The settings UI; the File Management page uses none of it.
    /// </summary>
    public class VcpSettingManagementBlazorMudBlazorModule : VcpModule
    {
    }
}

namespace Ixtetor.Vcp.Mapperly
{
    public class VcpMapperlyModule : VcpModule
    {
    }

    public static class VcpMapperlyServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the object mapper of a module; the File Management page maps no objects yet, so
        /// the stand-in has no mapper to register.
        /// </summary>
        public static IServiceCollection AddMapperlyObjectMapper<TContext>(this IServiceCollection services)
        {
            return services;
        }
    }
}
