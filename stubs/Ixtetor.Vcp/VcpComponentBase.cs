// Stand-in for the Ixtetor.Vcp framework's component base.
using Ixtetor.Vcp.Authorization.Permissions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace Ixtetor.Vcp.AspNetCore.Components;

public abstract class VcpComponentBase : ComponentBase
{
    private IStringLocalizer? _localizer;

    [Inject]
    private IStringLocalizerFactory StringLocalizerFactory { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    protected VcpAuthorizationService AuthorizationService { get; set; } = null!;

    protected Type LocalizationResource { get; set; } = typeof(global::Localization.Resources.VcpUi.VcpUiResource);

    /// <summary>
    /// The module whose object mapper the component uses.
    /// </summary>
    protected Type? ObjectMapperContext { get; set; }

    protected IStringLocalizer L => _localizer ??= StringLocalizerFactory.Create(LocalizationResource);

    /// <summary>
    /// Shows the exception's message to the user.
    /// </summary>
    protected virtual Task HandleErrorAsync(Exception exception)
    {
        return InvokeAsync(() => Snackbar.Add(exception.Message, Severity.Error));
    }
}
