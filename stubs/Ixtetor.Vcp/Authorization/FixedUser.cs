// Stand-in for sign-in: every request and every circuit has one fixed signed-in user.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixtetor.Vcp.Authorization;

public static class FixedUser
{
    public const string Scheme = "FixedUser";

    public static ClaimsPrincipal Principal { get; } = new(new ClaimsIdentity([new Claim(ClaimTypes.Name, "admin")], Scheme));
}

public class FixedUserAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(FixedUser.Principal, FixedUser.Scheme)));
    }
}

public class FixedUserAuthenticationStateProvider : ServerAuthenticationStateProvider
{
    public FixedUserAuthenticationStateProvider()
    {
        SetAuthenticationState(Task.FromResult(new AuthenticationState(FixedUser.Principal)));
    }
}
