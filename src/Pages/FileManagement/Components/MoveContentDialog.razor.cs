/*
 * A MudBlazor dialog in which the user browses folders and picks where an item should be moved.
 * Each level lists only the directories of the open folder, fetched from
 * DirectoryDescriptorAppService. _routes holds the folders opened from the root, and the
 * breadcrumbs are rebuilt from it after every navigation. Submit closes the dialog with the
 * current folder's id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Ixtetor.Vcp.UI.Navigation;
using Ixtetor.FileManagement.Localization;
using Ixtetor.FileManagement.Directories;
using System.Collections.Generic;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

public partial class MoveContentDialog
{
    [Inject]
    private IStringLocalizer<FileManagementResource> L { get; set; } = null!;

    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    private List<DirectoryContentDto> _directories = [];
    /// <summary>
    /// The path of opened folders, starting below the root; breadcrumb k (k ≥ 1) stands for
    /// _routes[k - 1].
    /// </summary>
    private List<DirectoryContentDto> _routes = [];
    private List<BreadcrumbItem> _breadcrumbs = [];
    /// <summary>
    /// The destination that Submit returns; null stands for the root.
    /// </summary>
    private Guid? _currentDirectoryId;

    [Parameter]
    public Guid ContentId { get; set; }

    [Parameter]
    public string? ConcurrencyStamp { get; set; }

    [Parameter]
    public bool IsDirectory { get; set; }

    [Parameter]
    public IDirectoryDescriptorAppService DirectoryDescriptorAppService { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Builds the home crumb before the first load is awaited, so the bar shows the root
        // meanwhile.
        UpdateBreadcrumbs();
        await LoadDirectoriesAsync().ConfigureAwait(false);
    }

    private async Task LoadDirectoriesAsync(DirectoryContentDto? directory = null)
    {
        // A null directory loads the root without extending the path; a non-null one is appended,
        // which assumes it is a child of the folder now shown.
        if (directory is not null)
        {
            _routes.Add(directory);
        }

        _currentDirectoryId = directory?.Id;
        var query = (await DirectoryDescriptorAppService.GetContentAsync(new DirectoryContentRequestInput
        {
            Id = directory?.Id,
            // Every folder of the folder, not only those on the first page.
            MaxResultCount = int.MaxValue
        }).ConfigureAwait(false)).Items.Where(x => x.IsDirectory);
        if (IsDirectory)
        {
            // When the moved item is itself a folder, it is hidden from the list, so it cannot be
            // opened or chosen as its own destination.
            query = query.Where(x => x.Id != ContentId);
        }
        _directories = [.. query];
        UpdateBreadcrumbs();
        // Once ConfigureAwait(false) is used, the continuation may not run on the renderer's
        // context, so the re-render is marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    private async Task NavigateToDirectoryAsync(DirectoryContentDto directory)
    {
        await LoadDirectoriesAsync(directory).ConfigureAwait(false);
    }

    private void UpdateBreadcrumbs()
    {
        _breadcrumbs =
        [
            new BreadcrumbItem(L["AllFiles"], href: null, icon: Icons.Material.Filled.Home)
        ];

        foreach (var directory in _routes)
        {
            _breadcrumbs.Add(new BreadcrumbItem(directory.Name, href: null));
        }
    }

    private async Task OnBreadcrumbClickedAsync(BreadcrumbItem item)
    {
        // Index 0 is the home crumb; an index not found (-1) or past the path matches neither
        // branch, and only the breadcrumbs are rebuilt.
        var index = _breadcrumbs.IndexOf(item);
        if (index == 0)
        {
            _routes.Clear();
            _currentDirectoryId = null;
            var query = (await DirectoryDescriptorAppService.GetContentAsync(new DirectoryContentRequestInput
            {
                Id = null,
                MaxResultCount = int.MaxValue
            }).ConfigureAwait(false)).Items.Where(x => x.IsDirectory);
            if (IsDirectory)
            {
                query = query.Where(x => x.Id != ContentId);
            }
            _directories = [.. query];
        }
        else if (index > 0 && index <= _routes.Count)
        {
            var directory = _routes[index - 1];
            // Example: with routes [A, B, C], clicking B gives index 2 and removes 1 entry from
            // position 2, leaving [A, B] with B current.
            _routes.RemoveRange(index, _routes.Count - index);
            _currentDirectoryId = directory.Id;
            var query = (await DirectoryDescriptorAppService.GetContentAsync(new DirectoryContentRequestInput
            {
                Id = directory.Id,
                MaxResultCount = int.MaxValue
            }).ConfigureAwait(false)).Items.Where(x => x.IsDirectory);
            if (IsDirectory)
            {
                query = query.Where(x => x.Id != ContentId);
            }
            _directories = [.. query];
        }

        UpdateBreadcrumbs();
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private void Submit()
    {
        // A null id here means the item goes to the root.
        MudDialog.Close(DialogResult.Ok(_currentDirectoryId));
    }
}
