// Stand-in for the Ixtetor.Vcp framework's MudBlazor theme options.
using System.Reflection;
using Ixtetor.Vcp.UI.Navigation;

namespace Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor.Layout
{
    public class VcpLayoutMenuOptions
    {
        public ApplicationMenu MenuTree { get; } = new();
    }
}

namespace Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor.Routing
{
    public class VcpRouterOptions
    {
        public List<Assembly> AdditionalAssemblies { get; } = [];
    }
}
