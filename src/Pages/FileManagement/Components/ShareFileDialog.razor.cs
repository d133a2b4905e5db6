/*
 * A MudBlazor dialog that lets the user switch sharing on or off for one file. OnParametersSet
 * seeds a private flag from the descriptor's Shared value. The checkbox edits that flag, and a
 * caption below it shows a localized warning. Save closes the dialog with the flag as an Ok
 * result, and Cancel closes it with no result. Because a checkbox always holds a valid value, no
 * form validation step is involved.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Ixtetor.FileManagement.Files;
using Ixtetor.FileManagement.Localization;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

public class ShareFileDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; }
    [Parameter] public FileDescriptorDto FileDescriptor { get; set; }

    [Inject]
    private IStringLocalizer<FileManagementResource> L { get; set; }
    private bool _shared;

    /// <summary>
    /// Runs on every parameter set, so passing parameters again resets any unsaved toggle.
    /// </summary>
    protected override void OnParametersSet()
    {
        // A null FileDescriptor or null Shared value starts the checkbox unchecked instead of
        // throwing.
        _shared = FileDescriptor?.Shared ?? false;
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private void Submit()
    {
        // The flag is returned even when it equals the starting value.
        MudDialog.Close(DialogResult.Ok(_shared));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DefaultFocus", DefaultFocus.FirstChild);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudCheckBox<bool>>(3);
            content.AddComponentParameter(4, "Color", Color.Primary);
            content.AddComponentParameter(5, "UncheckedColor", Color.Default);
            content.AddComponentParameter(6, "Label", L["EnableFileShare"].Value);
            content.AddComponentParameter(7, "Value", _shared);
            // Changes stay in _shared until Save is clicked, which is why Cancel discards them
            // without any undo step.
            content.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _shared = value));
            content.CloseComponent();
            content.AddMarkupContent(9, "\n        ");
            content.OpenComponent<MudText>(10);
            content.AddComponentParameter(11, "Typo", Typo.caption);
            content.AddComponentParameter(12, "Color", Color.Default);
            content.AddComponentParameter(13, "Class", "mt-1");
            // The warning sits beside the checkbox and is always visible, whatever the checkbox
            // state.
            content.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, L["ShareWarning"].Value)));
            content.CloseComponent();
        }));
        builder.AddAttribute(16, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(17);
            actions.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(19, "ChildContent", (RenderFragment)(button => button.AddContent(20, L["Cancel"].Value)));
            actions.CloseComponent();
            actions.AddMarkupContent(21, "\n        ");
            actions.OpenComponent<MudButton>(22);
            actions.AddComponentParameter(23, "Color", Color.Primary);
            actions.AddComponentParameter(24, "Variant", Variant.Filled);
            // Save needs no awaiting, unlike the rename dialog, because there is nothing to
            // validate before closing.
            actions.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            actions.AddAttribute(26, "ChildContent", (RenderFragment)(button => button.AddContent(27, L["Save"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
