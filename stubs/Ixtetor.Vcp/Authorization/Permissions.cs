// Stand-in for the Ixtetor.Vcp framework's permissions: each permission name works as a policy, granted
// when the host's configuration lists it under Permissions:Granted.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Ixtetor.Vcp.Authorization.Permissions;

public record PermissionRequirement(string Name) : IAuthorizationRequirement;

public class PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : DefaultAuthorizationPolicyProvider(options)
{
    public override async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
    {
        return await base.GetPolicyAsync(policyName).ConfigureAwait(false)
            ?? new AuthorizationPolicyBuilder().AddRequirements(new PermissionRequirement(policyName)).Build();
    }
}

public class PermissionHandler(IConfiguration configuration) : AuthorizationHandler<PermissionRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        var granted = configuration.GetSection("Permissions:Granted").GetChildren().Select(x => x.Value);
        if (context.User.Identity?.IsAuthenticated == true && granted.Contains(requirement.Name))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}

/// <summary>
/// Checks permissions for the signed-in user of the component's circuit.
/// </summary>
public class VcpAuthorizationService(IAuthorizationService authorizationService, AuthenticationStateProvider authenticationStateProvider)
{
    public async Task<bool> IsGrantedAsync(string name)
    {
        var state = await authenticationStateProvider.GetAuthenticationStateAsync().ConfigureAwait(false);
        return (await authorizationService.AuthorizeAsync(state.User, name).ConfigureAwait(false)).Succeeded;
    }

    public async Task CheckAsync(string name)
    {
        if (!await IsGrantedAsync(name).ConfigureAwait(false))
        {
            throw new UnauthorizedAccessException($"The permission '{name}' is not granted.");
        }
    }
}
