/*
 * A MudBlazor dialog that edits a single name and closes with the new name when Save is pressed.
 * OnParametersSet copies CurrentName into the private _name buffer. The text field reads and
 * writes that buffer. The form instance is captured during render so SubmitAsync can validate it
 * before closing. Cancel closes the dialog without a result.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Ixtetor.FileManagement.Localization;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

public class RenameDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
    [Parameter] public string CurrentName { get; set; }

    [Parameter] public bool IsDirectory { get; set; }

    [Inject]
    private IStringLocalizer<FileManagementResource> L { get; set; }
    private MudForm _form;
    private string _name;

    /// <summary>
    /// Runs on every parameter set, so a parent re-render that passes parameters again resets _name
    /// to CurrentName and drops what the user typed.
    /// </summary>
    protected override void OnParametersSet()
    {
        _name = CurrentName;
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    /// <summary>
    /// The Required rule on the text field makes an empty name fail validation. In that case the
    /// dialog stays open and shows the required error. Otherwise the edited name becomes the data
    /// of an Ok result.
    /// </summary>
    private async Task SubmitAsync()
    {
        await _form.ValidateAsync().ConfigureAwait(false);

        if (_form.IsValid)
        {
            MudDialog.Close(DialogResult.Ok(_name));
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position, so the renderer can match
    /// frames between renders; keep them constant and unique when adding elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudForm>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<MudTextField<string>>(5);
                form.AddComponentParameter(6, "Margin", Margin.Dense);
                form.AddComponentParameter(7, "Label", L["Name"].Value);
                form.AddComponentParameter(8, "Required", true);
                form.AddComponentParameter(9, "RequiredError", L["ThisFieldIsRequired."].Value);
                form.AddComponentParameter(10, "AutoFocus", true);
                // Immediate makes ValueChanged fire on each keystroke rather than on blur, so Save
                // sees the latest text even while the field still has focus.
                form.AddComponentParameter(11, "Immediate", true);
                form.AddComponentParameter(12, "Value", _name);
                form.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _name = value));
                form.CloseComponent();
            }));
            // _form stays null until the first render has run; SubmitAsync depends on this capture
            // having happened.
            content.AddComponentReferenceCapture(14, reference => _form = (MudForm)reference);
            content.CloseComponent();
        }));
        builder.AddAttribute(15, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(16);
            actions.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(18, "ChildContent", (RenderFragment)(button => button.AddContent(19, L["Cancel"].Value)));
            actions.CloseComponent();
            actions.AddMarkupContent(20, "\n        ");
            actions.OpenComponent<MudButton>(21);
            actions.AddComponentParameter(22, "Color", Color.Primary);
            actions.AddComponentParameter(23, "Variant", Variant.Filled);
            actions.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
            actions.AddAttribute(25, "ChildContent", (RenderFragment)(button => button.AddContent(26, L["Save"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
