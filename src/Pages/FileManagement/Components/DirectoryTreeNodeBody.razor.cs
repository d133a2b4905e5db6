using Microsoft.AspNetCore.Components;
using Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement;
using MudBlazor;
using Ixtetor.Vcp.Application.Dtos;
using Ixtetor.FileManagement.Directories;
using Microsoft.AspNetCore.Authorization;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;

public partial class DirectoryTreeNodeBody
{
    /// <summary>
    /// Gets or sets the tree node model.
    /// </summary>
    [Parameter, EditorRequired]
    public DirectoryDescriptorTreeModel Node { get; set; } = null!;

    /// <summary>
    /// Gets or sets whether the user has directory create permission.
    /// </summary>
    [Parameter]
    public bool HasDirectoryCreatePermission { get; set; }

    /// <summary>
    /// Gets or sets whether the user has directory update permission.
    /// </summary>
    [Parameter]
    public bool HasDirectoryUpdatePermission { get; set; }

    /// <summary>
    /// Gets or sets whether the user has directory delete permission.
    /// </summary>
    [Parameter]
    public bool HasDirectoryDeletePermission { get; set; }

    /// <summary>
    /// Callback when the node is selected.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryDescriptorTreeModel> OnNodeSelected { get; set; }

    /// <summary>
    /// Callback when create folder is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryDescriptorTreeModel> OnCreateFolder { get; set; }

    /// <summary>
    /// Callback when rename is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryDescriptorTreeModel> OnRename { get; set; }

    /// <summary>
    /// Callback when move is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryDescriptorTreeModel> OnMove { get; set; }

    /// <summary>
    /// Callback when delete is requested.
    /// </summary>
    [Parameter]
    public EventCallback<DirectoryDescriptorTreeModel> OnDelete { get; set; }

    /// <summary>
    /// Selection is reported to the parent with this node, which then reloads the grid for that
    /// folder.
    /// </summary>
    private Task OnNodeClickedAsync() => OnNodeSelected.InvokeAsync(Node);

    /// <summary>
    /// Expansion is toggled on the model itself and no callback is raised. The parent reads
    /// IsExpanded the next time it renders the tree.
    /// </summary>
    private Task ToggleNodeExpansionAsync()
    {
        Node.SetExpanded(!Node.IsExpanded);
        return Task.CompletedTask;
    }

    /// <summary>
    /// These handlers pass the whole node. The parent reads Id.Value from it, so the parent expects
    /// a node with an Id, not the "all files" root.
    /// </summary>
    private Task OnCreateFolderAsync() => OnCreateFolder.InvokeAsync(Node);

    private Task OnRenameAsync() => OnRename.InvokeAsync(Node);

    private Task OnMoveAsync() => OnMove.InvokeAsync(Node);

    private Task OnDeleteAsync() => OnDelete.InvokeAsync(Node);
}
