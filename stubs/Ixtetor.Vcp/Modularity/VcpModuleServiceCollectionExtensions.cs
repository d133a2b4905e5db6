// Stand-in for the Ixtetor.Vcp framework: how a host loads its modules.
using Ixtetor.Vcp.Modularity;

namespace Microsoft.Extensions.DependencyInjection;

public static class VcpModuleServiceCollectionExtensions
{
    public static IServiceCollection AddVcpModules(this IServiceCollection services, params Type[] moduleTypes)
    {
        VcpModule.Load(services, moduleTypes);
        return services;
    }
}
