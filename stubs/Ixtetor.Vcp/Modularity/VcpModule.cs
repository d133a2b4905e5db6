// Stand-in for the Ixtetor.Vcp framework's module system: modules, [DependsOn] and the loader a host calls.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.Vcp.Modularity;

public class ServiceConfigurationContext(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class DependsOnAttribute(params Type[] dependedModuleTypes) : Attribute
{
    public Type[] DependedModuleTypes { get; } = dependedModuleTypes;
}

public abstract class VcpModule
{
    private ServiceConfigurationContext _context = null!;

    public virtual void ConfigureServices(ServiceConfigurationContext context)
    {
    }

    /// <summary>
    /// Runs after every module's ConfigureServices.
    /// </summary>
    public virtual void PostConfigureServices(ServiceConfigurationContext context)
    {
    }

    protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
    {
        _context.Services.Configure(configureOptions);
    }

    /// <summary>
    /// Configures the given modules and all they depend on, each once and after its dependencies.
    /// </summary>
    public static void Load(IServiceCollection services, params Type[] moduleTypes)
    {
        var ordered = new List<Type>();
        foreach (var moduleType in moduleTypes)
        {
            AddWithDependencies(moduleType, ordered);
        }

        var context = new ServiceConfigurationContext(services);
        var modules = ordered.Select(type => (VcpModule)Activator.CreateInstance(type)!).ToList();
        foreach (var module in modules)
        {
            module._context = context;
            module.ConfigureServices(context);
        }

        foreach (var module in modules)
        {
            module.PostConfigureServices(context);
        }
    }

    private static void AddWithDependencies(Type moduleType, List<Type> ordered)
    {
        if (ordered.Contains(moduleType))
        {
            return;
        }

        foreach (var dependency in moduleType.GetCustomAttributes<DependsOnAttribute>().SelectMany(x => x.DependedModuleTypes))
        {
            AddWithDependencies(dependency, ordered);
        }

        ordered.Add(moduleType);
    }
}
