/*
 * Renders the file management page: a directory tree on the left, a server-paged grid of the
 * current folder's contents on the right, and a storage usage bar. Navigation state is held in
 * three places: DirectoryContentRequestInput.Id is the folder being listed, DirectoryRoutes is the
 * chain of folders leading to it, and _selectedTreeValue is the highlighted tree node. Each
 * navigation method updates these, rebuilds the breadcrumbs, then reloads the grid. Changes go
 * through a dialog, a policy check and an app service call, then refresh the tree or grid.
 * Failures are passed to HandleErrorAsync instead of propagating.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using MudBlazor;
using Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement.Components;
using Ixtetor.FileManagement.Directories;
using Ixtetor.FileManagement.Files;
using Ixtetor.Vcp.AspNetCore.Components.Web;
using Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Ixtetor.Vcp.Application.Dtos;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement;

/// <summary>
/// Page-level policy. The finer file and directory permissions are read in OnInitializedAsync to
/// show or hide controls, and each change re-checks its own policy before calling the service.
/// </summary>
[Authorize("FileManagement.DirectoryDescriptor")]
[Route("/file-management")]
[Route("/{culture}/file-management")]
public class FileManagement : FileManagementMudBlazorComponentBase
{
    /// <summary>
    /// Relative path appended directly to the module's base URL. Preview and download URLs both
    /// take the form base + this path + "/{id}?token=…&amp;culture=…", so the base URL must end
    /// with a slash.
    /// </summary>
    protected const string DownloadEndpoint = "api/file-management/file-descriptor/download";
    /// <summary>
    /// Bound from the {culture} segment of the second route.
    /// </summary>
    [Parameter]
    public string Culture { get; set; } = null!;

    [Inject]
    protected IDirectoryDescriptorAppService DirectoryDescriptorAppService { get; set; } = null!;

    [Inject]
    protected IFileDescriptorAppService FileDescriptorAppService { get; set; } = null!;

    /// <summary>
    /// Supplies the base URLs used for download, preview and shared-link addresses.
    /// </summary>
    [Inject]
    protected IServerUrlProvider ServerUrlProvider { get; set; } = null!;

    /// <summary>
    /// JS interop is used here only to write shared links to the browser clipboard.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private IOptions<FileManagementBlazorMudBlazorOptions> FileManagementBlazorOptions { get; set; } = null!;


    /// <summary>
    /// Opens every dialog on this page and the delete confirmation message boxes.
    /// </summary>
    [Inject]
    protected IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Used for the forced full-page navigation that starts a file download.
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Builds one ActionsCellContent per grid row. Permission flags are passed from the page's
    /// current fields on every render. The callbacks are created with this page as receiver, so the
    /// page re-renders after each handler completes.
    /// </summary>
    protected RenderFragment<CellContext<DirectoryContentDto>> ActionsColumnTemplate => ctx =>
        builder =>
        {
            builder.OpenComponent<ActionsCellContent>(0);
            builder.AddComponentParameter(1, nameof(ActionsCellContent.Item), ctx.Item);
            // Computed per row, so only files accepted by CanPreview get a preview action.
            builder.AddComponentParameter(2, nameof(ActionsCellContent.CanPreview), CanPreview(ctx.Item));
            builder.AddComponentParameter(3, nameof(ActionsCellContent.HasFileSharePermission), HasFileSharePermission);
            builder.AddComponentParameter(4, nameof(ActionsCellContent.HasDirectoryUpdatePermission), HasDirectoryUpdatePermission);
            builder.AddComponentParameter(5, nameof(ActionsCellContent.HasFileUpdatePermission), HasFileUpdatePermission);
            builder.AddComponentParameter(6, nameof(ActionsCellContent.HasDirectoryDeletePermission), HasDirectoryDeletePermission);
            builder.AddComponentParameter(7, nameof(ActionsCellContent.HasFileDeletePermission), HasFileDeletePermission);
            builder.AddComponentParameter(8, nameof(ActionsCellContent.OnOpen), EventCallback.Factory.Create<DirectoryContentDto>(this, OpenFolderAsync));
            builder.AddComponentParameter(9, nameof(ActionsCellContent.OnPreview), EventCallback.Factory.Create<DirectoryContentDto>(this, PreviewFileAsync));
            builder.AddComponentParameter(10, nameof(ActionsCellContent.OnDownload), EventCallback.Factory.Create<DirectoryContentDto>(this, DownloadFile));
            builder.AddComponentParameter(11, nameof(ActionsCellContent.OnShare), EventCallback.Factory.Create<DirectoryContentDto>(this, OpenShareDialogAsync));
            builder.AddComponentParameter(12, nameof(ActionsCellContent.OnRename), EventCallback.Factory.Create<DirectoryContentDto>(this, OpenRenameDialogAsync));
            // Adapts the row to the move dialog's arguments. reBuildRoute keeps its default of
            // false, so a move started from the grid leaves the current route as it is.
            builder.AddComponentParameter(13, nameof(ActionsCellContent.OnMove), EventCallback.Factory.Create<DirectoryContentDto>(this, item => OpenMoveContentDialogAsync(item.Id, item.ConcurrencyStamp, item.IsDirectory)));
            builder.AddComponentParameter(14, nameof(ActionsCellContent.OnDelete), EventCallback.Factory.Create<DirectoryContentDto>(this, DeleteEntityAsync));
            builder.CloseComponent();
        };

    /// <summary>
    /// The icon comes from this page's GetFileIcon and is passed in as a parameter, so the name
    /// cell does not choose its own icon.
    /// </summary>
    protected RenderFragment<CellContext<DirectoryContentDto>> NameColumnTemplate => ctx =>
        builder =>
        {
            builder.OpenComponent<NameCellContent>(0);
            builder.AddComponentParameter(1, nameof(NameCellContent.Item), ctx.Item);
            builder.AddComponentParameter(2, nameof(NameCellContent.FileIcon), GetFileIcon(ctx.Item));
            builder.AddComponentParameter(3, nameof(NameCellContent.HasFileSharePermission), HasFileSharePermission);
            builder.AddComponentParameter(4, nameof(NameCellContent.OnOpenFolder), EventCallback.Factory.Create<DirectoryContentDto>(this, OpenFolderAsync));
            builder.AddComponentParameter(5, nameof(NameCellContent.OnDownload), EventCallback.Factory.Create<DirectoryContentDto>(this, DownloadFile));
            builder.CloseComponent();
        };

    /// <summary>
    /// Directories get an empty size cell. For files, the byte count is formatted by FormatBytes,
    /// so 1536 shows as "1.50 KB".
    /// </summary>
    protected RenderFragment<CellContext<DirectoryContentDto>> SizeColumnTemplate => ctx =>
        builder =>
        {
            if (!ctx.Item.IsDirectory)
            {
                builder.AddContent(0, FormatBytes(ctx.Item.Size));
            }
        };

    /// <summary>
    /// Directories and unshared files get a faded LinkOff icon with no action. Shared files get a
    /// button that copies their share link.
    /// </summary>
    protected RenderFragment<CellContext<DirectoryContentDto>> SharedLinkColumnTemplate => ctx =>
        builder =>
        {
            if (ctx.Item.IsDirectory || !ctx.Item.Shared)
            {
                builder.OpenComponent<MudIcon>(0);
                builder.AddComponentParameter(1, nameof(MudIcon.Icon), Icons.Material.Filled.LinkOff);
                builder.AddComponentParameter(2, nameof(MudIcon.Size), Size.Small);
                builder.AddComponentParameter(3, "Style", "opacity:0.2;");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudIconButton>(0);
                builder.AddComponentParameter(1, nameof(MudIconButton.Icon), Icons.Material.Filled.Link);
                builder.AddComponentParameter(2, nameof(MudIconButton.Size), Size.Small);
                // The lambda captures ctx.Item, so each row's button copies that row's own
                // ShareToken.
                builder.AddComponentParameter(3, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, _ => CopyShareFileLinkAsync(ctx.Item.ShareToken)));
                builder.CloseComponent();
            }
        };

    /// <summary>
    /// Returns a template that ignores the MudTreeViewItem argument and closes over node.
    /// RenderTreeNodes uses it only for nodes that have an Id, which is why the callbacks below can
    /// read treeNode.Id.Value.
    /// </summary>
    protected RenderFragment<MudTreeViewItem<DirectoryDescriptorTreeModel>> GetTreeNodeBodyContent(DirectoryDescriptorTreeModel node)
    {
        return _ =>
        {
            return builder =>
            {
                builder.OpenComponent<DirectoryTreeNodeBody>(0);
                builder.AddComponentParameter(1, nameof(DirectoryTreeNodeBody.Node), node);
                builder.AddComponentParameter(2, nameof(DirectoryTreeNodeBody.HasDirectoryCreatePermission), HasDirectoryCreatePermission);
                builder.AddComponentParameter(3, nameof(DirectoryTreeNodeBody.HasDirectoryUpdatePermission), HasDirectoryUpdatePermission);
                builder.AddComponentParameter(4, nameof(DirectoryTreeNodeBody.HasDirectoryDeletePermission), HasDirectoryDeletePermission);
                builder.AddComponentParameter(5, nameof(DirectoryTreeNodeBody.OnNodeSelected), EventCallback.Factory.Create<DirectoryDescriptorTreeModel>(this, OnSelectedDirectoryNodeChangedAsync));
                // Creating a folder from a tree node passes that node as the parent, instead of
                // falling back to the current folder.
                builder.AddComponentParameter(6, nameof(DirectoryTreeNodeBody.OnCreateFolder), EventCallback.Factory.Create<DirectoryDescriptorTreeModel>(this, treeNode => OpenCreateDirectoryDialogAsync(treeNode.Id.Value)));
                builder.AddComponentParameter(7, nameof(DirectoryTreeNodeBody.OnRename), EventCallback.Factory.Create<DirectoryDescriptorTreeModel>(this, treeNode => OpenRenameDirectoryDialogAsync(treeNode.Id.Value, treeNode.Name, treeNode.ConcurrencyStamp)));
                // A move started from the tree passes reBuildRoute: true. After the move, the
                // moved folder becomes the current folder and its route is rebuilt from its new
                // ancestors.
                builder.AddComponentParameter(8, nameof(DirectoryTreeNodeBody.OnMove), EventCallback.Factory.Create<DirectoryDescriptorTreeModel>(this, treeNode => OpenMoveContentDialogAsync(treeNode.Id.Value, treeNode.ConcurrencyStamp, isDirectory: true, reBuildRoute: true)));
                // A delete started from the tree passes confirm: true.
                builder.AddComponentParameter(9, nameof(DirectoryTreeNodeBody.OnDelete), EventCallback.Factory.Create<DirectoryDescriptorTreeModel>(this, treeNode => DeleteDirectoryAsync(treeNode.Id.Value, confirm: true)));
                builder.CloseComponent();
            };
        };
    }

    /// <summary>
    /// Rows per grid page, handed to the data grid as RowsPerPage. It can be overridden and
    /// defaults to LimitedResultRequestDto.DefaultMaxResultCount.
    /// </summary>
    protected virtual int PageSize { get; } = LimitedResultRequestDto.DefaultMaxResultCount;

    /// <summary>
    /// Assigned by the reference capture in BuildContentPanel. Every ReloadServerData call depends
    /// on the grid having rendered at least once.
    /// </summary>
    protected MudDataGrid<DirectoryContentDto> _dataGrid = null!;

    /// <summary>
    /// Breadcrumbs for the page header, filled once in OnInitializedAsync.
    /// </summary>
    protected List<BreadcrumbItem> BreadcrumbItems = [];

    /// <summary>
    /// Folder-path breadcrumbs rebuilt only by UpdateBreadcrumbs. Index 0 is the All Files home
    /// item, and index i &gt; 0 mirrors DirectoryRoutes[i - 1]; OnBreadcrumbClickedAsync relies on
    /// this mapping.
    /// </summary>
    protected List<BreadcrumbItem> DirectoryBreadcrumbs = [];

    /// <summary>
    /// The permission flags are read once at initialization and not refreshed while the page stays
    /// open.
    /// </summary>
    protected bool HasFileCreatePermission;
    protected bool HasFileUpdatePermission;
    protected bool HasFileDeletePermission;
    protected bool HasFileSharePermission;
    protected bool HasDirectoryCreatePermission;
    protected bool HasDirectoryUpdatePermission;
    protected bool HasDirectoryDeletePermission;
    /// <summary>
    /// The page most recently returned by the server, overwritten on every grid load.
    /// </summary>
    protected PagedResultDto<DirectoryContentDto> DirectoryContents = null!;
    /// <summary>
    /// A one-element list holding a synthetic root node whose Id is null. Its Children form the
    /// real folder hierarchy, and its DirectoryDescriptorInfos is a flat list of every directory
    /// node, used for all lookups by Id.
    /// </summary>
    protected List<DirectoryDescriptorTreeModel> DirectoryDescriptorTree = null!;
    /// <summary>
    /// The node highlighted in the tree. It is updated by grid, breadcrumb and go-up navigation so
    /// the tree matches the listed folder.
    /// </summary>
    protected DirectoryDescriptorTreeModel? _selectedTreeValue;
    /// <summary>
    /// The query shared by all grid loads. Id is the listed folder, with null meaning root, and
    /// Filter comes from the text field. Paging and sorting are written by LoadServerDataAsync. The
    /// same instance is also handed to the upload dialog.
    /// </summary>
    protected DirectoryContentRequestInput DirectoryContentRequestInput = new();
    /// <summary>
    /// The path from just below the root down to the current folder; an empty list means the root.
    /// For example, inside folder B under folder A it holds [A, B].
    /// </summary>
    protected List<DirectoryContentDto> DirectoryRoutes = [];

    /// <summary>
    /// Null until the first successful load. BuildContentPanel hides the storage panel while it is
    /// null.
    /// </summary>
    protected StorageSizeInfoDto StorageSizeInfo = default!;

    /// <summary>
    /// Reads the seven permissions, adds the header breadcrumb, builds the tree, loads storage
    /// usage, then builds the folder breadcrumbs. The grid is not loaded here; it calls
    /// LoadServerDataAsync through ServerData once it renders.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        HasFileCreatePermission = await AuthorizationService.IsGrantedAsync("FileManagement.FileDescriptor.Create").ConfigureAwait(false);
        HasFileUpdatePermission = await AuthorizationService.IsGrantedAsync("FileManagement.FileDescriptor.Update").ConfigureAwait(false);
        HasFileDeletePermission = await AuthorizationService.IsGrantedAsync("FileManagement.FileDescriptor.Delete").ConfigureAwait(false);
        HasFileSharePermission = await AuthorizationService.IsGrantedAsync("FileManagement.FileDescriptor.Share").ConfigureAwait(false);
        HasDirectoryCreatePermission = await AuthorizationService.IsGrantedAsync("FileManagement.DirectoryDescriptor.Create").ConfigureAwait(false);
        HasDirectoryUpdatePermission = await AuthorizationService.IsGrantedAsync("FileManagement.DirectoryDescriptor.Update").ConfigureAwait(false);
        HasDirectoryDeletePermission = await AuthorizationService.IsGrantedAsync("FileManagement.DirectoryDescriptor.Delete").ConfigureAwait(false);

        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:FileManagement"], null, false));

        // The tree is built before UpdateBreadcrumbs runs. DirectoryRoutes is empty at this point,
        // so the breadcrumbs start as just the home item.
        await InitDirectoryDescriptorTreeAsync().ConfigureAwait(false);
        await LoadStorageSizeInfoAsync().ConfigureAwait(false);

        UpdateBreadcrumbs();
    }

    /// <summary>
    /// Called by the grid for every page, sort or reload request. The zero-based page index becomes
    /// a skip count; for example, page 2 with page size 10 gives SkipCount 20 and MaxResultCount
    /// 10. Id and Filter are read from the shared request input as the navigation and filter code
    /// last left them.
    /// </summary>
    protected virtual async Task<GridData<DirectoryContentDto>> LoadServerDataAsync(GridState<DirectoryContentDto> state, CancellationToken cancellationToken = default)
    {
        DirectoryContentRequestInput.SkipCount = state.Page * state.PageSize;
        DirectoryContentRequestInput.MaxResultCount = state.PageSize;

        // Only the first sort definition is used. When there is none, Sorting keeps whatever value
        // an earlier load set.
        if (state.SortDefinitions.Any())
        {
            var sortDefinition = state.SortDefinitions.First();
            // Produces "Name" or "Name DESC"; Name is the one sortable column, and MudBlazor names
            // a template column's sort by a generated id.
            DirectoryContentRequestInput.Sorting = $"{nameof(DirectoryContentDto.Name)}{(sortDefinition.Descending ? " DESC" : "")}";
        }

        DirectoryContents = await DirectoryDescriptorAppService.GetContentAsync(DirectoryContentRequestInput).ConfigureAwait(false);

        // The server's long TotalCount is narrowed to the int that GridData expects.
        return new GridData<DirectoryContentDto>()
        {
            Items = DirectoryContents.Items,
            TotalItems = (int)DirectoryContents.TotalCount
        };
    }

    /// <summary>
    /// Recursively turns descriptor DTOs into tree models, depth first. It makes one GetListAsync
    /// call for each directory that reports HasChildren. A node's children are filled before the
    /// node itself is added, so descendants enter the flat lookup list ahead of their ancestors.
    /// The root in DirectoryDescriptorTree must already exist before this is called.
    /// </summary>
    protected virtual async Task GetDirectoryDescriptorTreeAsync(IEnumerable<DirectoryDescriptorInfoDto> descriptorInfos, List<DirectoryDescriptorTreeModel> treeModels)
    {
        // Populate the tree structure
        foreach (var descriptorInfo in descriptorInfos)
        {
            var treeModel = new DirectoryDescriptorTreeModel(descriptorInfo.Id, descriptorInfo.Name, descriptorInfo.ParentId);

            if (descriptorInfo.HasChildren)
            {
                // Fetches the direct children of this directory, then recurses into them with this
                // node's Children as the target list.
                var descriptorInfosBySelectedParent = await DirectoryDescriptorAppService.GetListAsync(descriptorInfo.Id).ConfigureAwait(false);

                await GetDirectoryDescriptorTreeAsync(descriptorInfosBySelectedParent.Items, treeModel.Children).ConfigureAwait(false);
            }

            treeModels.Add(treeModel);

            // Add all directory descriptors to the all files node
            DirectoryDescriptorTree.First().DirectoryDescriptorInfos.Add(treeModel);
        }
    }

    /// <summary>
    /// Discards and rebuilds the whole tree from the server. Expansion state is therefore lost,
    /// apart from re-expanding the path to the currently listed folder. Callers that change folders
    /// run this after the service call.
    /// </summary>
    protected virtual async Task InitDirectoryDescriptorTreeAsync()
    {
        DirectoryDescriptorTree = [
            new DirectoryDescriptorTreeModel(null, L["AllFiles"].Value, null, true) {
            DirectoryDescriptorInfos = []
        }];

        // A null parent id asks for the top-level directories.
        var descriptorInfoDtos = (await DirectoryDescriptorAppService.GetListAsync(null).ConfigureAwait(false)).Items;

        // Populate the tree structure
        await GetDirectoryDescriptorTreeAsync(
            descriptorInfoDtos,
            DirectoryDescriptorTree.First().Children
        ).ConfigureAwait(false);

        // Re-expands the path to the listed folder so it stays visible after the rebuild.
        if (DirectoryContentRequestInput.Id != null && DirectoryDescriptorTree.First().HasChildren)
        {
            ExpandToNode(DirectoryContentRequestInput.Id);
        }
    }

    /// <summary>
    /// Handler for the tree's SelectedValueChanged. A null selection is ignored and the current
    /// folder stays listed.
    /// </summary>
    protected virtual async Task OnTreeNodeSelectedAsync(DirectoryDescriptorTreeModel node)
    {
        if (node == null)
        {
            return;
        }

        await OnSelectedDirectoryNodeChangedAsync(node).ConfigureAwait(false);
    }

    /// <summary>
    /// Tree selection replaces the route completely: it clears DirectoryRoutes and rebuilds it from
    /// the node's ancestry. Selecting the synthetic root, which has no Id, leaves the routes empty
    /// and sets the listed folder to null.
    /// </summary>
    protected virtual async Task OnSelectedDirectoryNodeChangedAsync(DirectoryDescriptorTreeModel directoryNode)
    {
        DirectoryRoutes.Clear();

        DirectoryContentRequestInput.Id = directoryNode.Id;
        _selectedTreeValue = directoryNode;

        BuildDirectoryRoutesBySelectedDirectoryNode(directoryNode);

        UpdateBreadcrumbs();

        await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
    }

    /// <summary>
    /// Walks up through ParentId before adding, so the route comes out root-side first. For C
    /// inside B inside A, it adds A, then B, then C. Each parent is looked up in the flat list with
    /// First, which throws if the parent is not in the tree.
    /// </summary>
    protected virtual void BuildDirectoryRoutesBySelectedDirectoryNode(DirectoryDescriptorTreeModel directoryNode)
    {
        if (!directoryNode.Id.HasValue)
        {
            return;
        }

        // If the node has a parent, recursively build the path of the parent nodes
        if (directoryNode.ParentId != null)
        {
            BuildDirectoryRoutesBySelectedDirectoryNode(DirectoryDescriptorTree.First()
                .DirectoryDescriptorInfos.First(x => x.Id == directoryNode.ParentId));
        }

        DirectoryRoutes.Add(new DirectoryContentDto
        {
            Id = directoryNode.Id.Value,
            Name = directoryNode.Name,
            IsDirectory = true
        });
    }

    /// <summary>
    /// Rebuilds the folder breadcrumbs from DirectoryRoutes. Routes [A, B] give Home, A, B. The
    /// items have no href; clicks are handled by the link template in BuildContentPanel.
    /// </summary>
    protected virtual void UpdateBreadcrumbs()
    {
        // Reset breadcrumbs to start from the base path
        DirectoryBreadcrumbs = [
            new BreadcrumbItem(L["AllFiles"], null, false, icon: Icons.Material.Filled.Home)
    ];


        foreach (var route in DirectoryRoutes)
        {
            DirectoryBreadcrumbs.Add(new BreadcrumbItem(route.Name, null, false));
        }
    }

    /// <summary>
    /// Maps the clicked breadcrumb back to a route. Index 0 navigates to the root, index i
    /// navigates to DirectoryRoutes[i - 1], and an item that is not found (-1) or out of range does
    /// nothing.
    /// </summary>
    protected virtual async Task OnBreadcrumbClickedAsync(BreadcrumbItem item)
    {
        var index = DirectoryBreadcrumbs.IndexOf(item);

        if (index == 0)
        {
            await OnDirectoryRoutingAsync(null).ConfigureAwait(false);
        }
        else if (index > 0 && index <= DirectoryRoutes.Count)
        {
            await OnDirectoryRoutingAsync(DirectoryRoutes[index - 1]).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The filter text is already stored in DirectoryContentRequestInput.Filter by the text field's
    /// ValueChanged, so reloading the grid is enough to apply it.
    /// </summary>
    protected virtual async Task OnSearchDirectoryContentAsync()
    {
        await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
    }

    /// <summary>
    /// Navigates back to a folder already in the route, or to the root when content is null. It
    /// trims the route, adjusts the tree's expansion and selection, then re-renders and reloads.
    /// </summary>
    protected virtual async Task OnDirectoryRoutingAsync(DirectoryContentDto? content)
    {
        DirectoryContentRequestInput.Id = content?.Id;

        if (content != null)
        {
            // Routes [A, B, C] with B clicked give routeIndex 2, and RemoveRange(2, 1) leaves [A,
            // B]. If content is not in the route, IndexOf returns -1, routeIndex becomes 0 and the
            // whole route is removed.
            var routeIndex = DirectoryRoutes.IndexOf(content) + 1;
            // Collapsing before expanding folds the target's subtree, while the target and its
            // ancestors end up open.
            CollapseNode(content.Id);
            ExpandToNode(content.Id);
            DirectoryRoutes.RemoveRange(routeIndex, DirectoryRoutes.Count - routeIndex);
            _selectedTreeValue = DirectoryDescriptorTree?.First().DirectoryDescriptorInfos.FirstOrDefault(x => x.Id == content.Id);
        }
        else
        {
            // Going to the root collapses every folder and selects the synthetic root node.
            CollapseAllNodes();
            DirectoryRoutes.Clear();
            _selectedTreeValue = DirectoryDescriptorTree?.First();
        }

        UpdateBreadcrumbs();

        // Re-renders first so the tree and breadcrumbs update before the grid's reload finishes.
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
    }

    /// <summary>
    /// Row deletes are sent to the directory or file path according to the item type.
    /// </summary>
    protected virtual async Task DeleteEntityAsync(DirectoryContentDto content)
    {
        if (content.IsDirectory)
        {
            await DeleteDirectoryAsync(content.Id, confirm: false).ConfigureAwait(false);
        }
        else
        {
            await DeleteFileAsync(content.Id).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Asks for confirmation, checks the delete policy and deletes the directory. It then trims the
    /// route, rebuilds the tree and breadcrumbs, reloads the grid and refreshes storage usage, in
    /// that order.
    /// </summary>
    protected virtual async Task DeleteDirectoryAsync(Guid directoryId, bool confirm = false)
    {
        try
        {
            if (confirm || !confirm)
            {
                // The message box yields a nullable bool; only an explicit true continues.
                var result = await DialogService.ShowMessageBoxAsync(L["AreYouSure"], L["DirectoryDeleteConfirmationMessage"], L["Yes"], cancelText: L["Cancel"]).ConfigureAwait(false);
                if (result != true)
                {
                    return;
                }
            }

            // Runs inside the try, so any exception from the policy check is reported through
            // HandleErrorAsync like a service failure.
            await CheckPolicyAsync("FileManagement.DirectoryDescriptor.Delete").ConfigureAwait(false);

            await DirectoryDescriptorAppService.DeleteAsync(directoryId).ConfigureAwait(false);

            // Drops the deleted folder and everything below it from the route. For example, [A, B,
            // C] with B deleted becomes [A]. If the deleted folder is not on the current path, the
            // route is unchanged.
            var index = DirectoryRoutes.FindIndex(x => x.Id == directoryId);
            if (index >= 0)
            {
                DirectoryRoutes.RemoveRange(index, DirectoryRoutes.Count - index);
            }

            // The listed folder becomes the deepest remaining route entry, or the root when none
            // remains. It is set before InitDirectoryDescriptorTreeAsync, which expands the tree
            // to this Id.
            DirectoryContentRequestInput.Id = DirectoryRoutes.LastOrDefault()?.Id;

            await InitDirectoryDescriptorTreeAsync().ConfigureAwait(false);

            UpdateBreadcrumbs();

            await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);

            // Storage usage is refreshed last, because the delete changes the used size.
            await LoadStorageSizeInfoAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Asks for confirmation, checks the file delete policy, deletes the file, then reloads the
    /// grid and storage usage. The tree and routes stay as they are because files appear in
    /// neither.
    /// </summary>
    protected virtual async Task DeleteFileAsync(Guid fileId)
    {
        try
        {
            var result = await DialogService.ShowMessageBoxAsync(L["AreYouSure"], L["FileDeleteConfirmationMessage"], L["Yes"], cancelText: L["Cancel"]).ConfigureAwait(false);
            if (result != true)
            {
                return;
            }

            await CheckPolicyAsync("FileManagement.FileDescriptor.Delete").ConfigureAwait(false);

            await FileDescriptorAppService.DeleteAsync(fileId).ConfigureAwait(false);

            await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
            await LoadStorageSizeInfoAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The new folder's parent is the given id, otherwise the current folder, otherwise null for
    /// the root. The toolbar button passes no id; tree nodes pass their own id.
    /// </summary>
    protected virtual async Task OpenCreateDirectoryDialogAsync(Guid? parentFolderId = default)
    {
        var parameters = new DialogParameters<CreateDirectoryDialog>
        {
            { x => x.ParentId, parentFolderId ?? DirectoryRoutes.LastOrDefault()?.Id  }
        };

        // The first await opens the dialog; the second waits on its Result until it closes.
        var result = await (await DialogService.ShowAsync<CreateDirectoryDialog>(L["CreateFolder"], parameters, new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
        }).ConfigureAwait(false)).Result.ConfigureAwait(false);

        if (!result.Canceled)
        {
            try
            {
                // The dialog returns the complete create input, built from the ParentId it was
                // given.
                var input = (CreateDirectoryInput)result.Data;

                await CheckPolicyAsync("FileManagement.DirectoryDescriptor.Create").ConfigureAwait(false);

                await DirectoryDescriptorAppService.CreateAsync(input).ConfigureAwait(false);

                // The tree is rebuilt so the new folder appears. The route is left alone because
                // the new folder is not on the current path.
                await InitDirectoryDescriptorTreeAsync().ConfigureAwait(false);

                await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Dispatches to the directory or file rename dialog according to the item type, passing along
    /// the concurrency stamp loaded with the row.
    /// </summary>
    protected virtual async Task OpenRenameDialogAsync(DirectoryContentDto content)
    {
        if (content.IsDirectory)
        {
            await OpenRenameDirectoryDialogAsync(content.Id, content.Name, content.ConcurrencyStamp).ConfigureAwait(false);
        }
        else
        {
            await OpenRenameFileDialogAsync(content.Id, content.Name, content.ConcurrencyStamp).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Renames a directory, sending the concurrency stamp that was loaded with the row or tree
    /// node. After a successful rename it updates the route entry, rebuilds the tree and
    /// breadcrumbs, and reloads the grid.
    /// </summary>
    protected virtual async Task OpenRenameDirectoryDialogAsync(Guid directoryId, string directoryName, string concurrencyStamp)
    {
        var parameters = new DialogParameters<RenameDialog>
        {
            { x => x.CurrentName, directoryName },
            { x => x.IsDirectory, true }
        };

        var result = await (await DialogService.ShowAsync<RenameDialog>(L["Rename"], parameters, new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
        }).ConfigureAwait(false)).Result.ConfigureAwait(false);

        if (!result.Canceled)
        {
            try
            {
                var newName = (string)result.Data;

                await CheckPolicyAsync("FileManagement.DirectoryDescriptor.Update").ConfigureAwait(false);

                await DirectoryDescriptorAppService.RenameAsync(directoryId, new RenameDirectoryInput
                {
                    Name = newName,
                    ConcurrencyStamp = concurrencyStamp
                }).ConfigureAwait(false);

                // The route holds its own DTOs, which the tree rebuild does not touch. The name is
                // updated here, before UpdateBreadcrumbs, so the breadcrumb shows the new name.
                ChangeDirectoryRouteName(directoryId, newName);

                await InitDirectoryDescriptorTreeAsync().ConfigureAwait(false);

                UpdateBreadcrumbs();

                await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Renaming a file reloads only the grid, because files are not in the tree or the route.
    /// </summary>
    protected virtual async Task OpenRenameFileDialogAsync(Guid fileId, string fileName, string concurrencyStamp)
    {
        var parameters = new DialogParameters<RenameDialog>
        {
            { x => x.CurrentName, fileName },
            { x => x.IsDirectory, false }
        };

        var result = await (await DialogService.ShowAsync<RenameDialog>(L["Rename"], parameters, new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
        }).ConfigureAwait(false)).Result.ConfigureAwait(false);

        if (!result.Canceled)
        {
            try
            {
                var newName = (string)result.Data;

                await CheckPolicyAsync("FileManagement.FileDescriptor.Update").ConfigureAwait(false);

                await FileDescriptorAppService.RenameAsync(fileId, new RenameFileInput() { Name = newName, ConcurrencyStamp = concurrencyStamp }).ConfigureAwait(false);

                await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Does nothing when the renamed folder is not on the current path.
    /// </summary>
    protected virtual void ChangeDirectoryRouteName(Guid routeId, string name)
    {
        var route = DirectoryRoutes.FirstOrDefault(x => x.Id == routeId);
        if (route != null)
        {
            route.Name = name;
        }
    }

    /// <summary>
    /// Opens a folder listed in the grid. Such a folder is a child of the current folder, so
    /// appending it keeps the route a single chain. The tree is expanded down to it, and it is
    /// selected if it is found in the flat list.
    /// </summary>
    protected virtual async Task OpenFolderAsync(DirectoryContentDto content)
    {
        DirectoryContentRequestInput.Id = content.Id;
        DirectoryRoutes.Add(content);
        ExpandToNode(content.Id);
        _selectedTreeValue = DirectoryDescriptorTree?.First().DirectoryDescriptorInfos.FirstOrDefault(x => x.Id == content.Id);
        UpdateBreadcrumbs();
        await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
    }

    /// <summary>
    /// Moves one level up. From [A, B] the destination is A. From [A], ElementAtOrDefault(-1)
    /// returns null, so the root is listed. Last() needs a non-empty route; the Go Up button is
    /// disabled at the root.
    /// </summary>
    protected virtual async Task GoUpFolderAsync()
    {
        var destination = DirectoryRoutes.ElementAtOrDefault(DirectoryRoutes.Count - 2);
        DirectoryContentRequestInput.Id = destination?.Id;
        // Collapses the folder being left before it is removed from the route.
        CollapseNode(DirectoryRoutes.Last().Id);
        DirectoryRoutes.RemoveAt(DirectoryRoutes.Count - 1);
        _selectedTreeValue = destination == null ? DirectoryDescriptorTree?.First() : DirectoryDescriptorTree?.First().DirectoryDescriptorInfos.FirstOrDefault(x => x.Id == destination.Id);
        UpdateBreadcrumbs();
        await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
    }

    /// <summary>
    /// Uploads into the current folder, or the root when the route is empty. The dialog gets the
    /// file service and the shared request input. Unless it is cancelled, the grid and storage
    /// usage are refreshed afterwards.
    /// </summary>
    protected virtual async Task OpenUploadFilesDialogAsync()
    {
        var parameters = new DialogParameters<UploadFilesDialog>
        {
            { x => x.DirectoryId, DirectoryRoutes.LastOrDefault()?.Id },
            { x => x.FileDescriptorAppService, FileDescriptorAppService },
            { x => x.DirectoryContentRequestInput, DirectoryContentRequestInput }
        };

        var result = await (await DialogService.ShowAsync<UploadFilesDialog>(L["UploadFiles"], parameters, new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
        }).ConfigureAwait(false)).Result.ConfigureAwait(false);

        if (!result.Canceled)
        {
            await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
            await LoadStorageSizeInfoAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Moves a directory or a file to the folder chosen in the dialog, using the concurrency stamp
    /// that was passed in. Directory moves check the directory update policy and rebuild the tree;
    /// file moves check the file update policy. Both end with a grid reload.
    /// </summary>
    protected virtual async Task OpenMoveContentDialogAsync(Guid contentId, string concurrencyStamp, bool isDirectory, bool reBuildRoute = false)
    {
        var parameters = new DialogParameters<MoveContentDialog>
        {
            { x => x.ContentId, contentId },
            { x => x.ConcurrencyStamp, concurrencyStamp },
            { x => x.IsDirectory, isDirectory },
            { x => x.DirectoryDescriptorAppService, DirectoryDescriptorAppService }
        };

        var result = await (await DialogService.ShowAsync<MoveContentDialog>(L["Move"], parameters, new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
        }).ConfigureAwait(false)).Result.ConfigureAwait(false);

        if (!result.Canceled)
        {
            try
            {
                // The dialog result is cast to Guid?, so a null choice is passed through unchanged
                // as the new parent or directory id.
                var newDirectoryId = (Guid?)result.Data;

                if (isDirectory)
                {
                    await CheckPolicyAsync("FileManagement.DirectoryDescriptor.Update").ConfigureAwait(false);

                    await DirectoryDescriptorAppService.MoveAsync(new MoveDirectoryInput()
                    {
                        Id = contentId,
                        NewParentId = newDirectoryId,
                        ConcurrencyStamp = concurrencyStamp
                    }).ConfigureAwait(false);

                    await InitDirectoryDescriptorTreeAsync().ConfigureAwait(false);

                    // After a move from the tree, the moved folder is looked up in the freshly
                    // rebuilt flat list and selected, which rebuilds the route from its new
                    // parents.
                    if (reBuildRoute)
                    {
                        await OnSelectedDirectoryNodeChangedAsync(DirectoryDescriptorTree.First()
                            .DirectoryDescriptorInfos.First(x => x.Id == contentId)).ConfigureAwait(false);
                    }
                }
                else
                {
                    await CheckPolicyAsync("FileManagement.FileDescriptor.Update").ConfigureAwait(false);

                    await FileDescriptorAppService.MoveAsync(new MoveFileInput()
                    {
                        Id = contentId,
                        NewDirectoryId = newDirectoryId,
                        ConcurrencyStamp = concurrencyStamp
                    }).ConfigureAwait(false);
                }

                await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Directories are ignored. Each preview requests a fresh URL, including a new download token.
    /// </summary>
    protected virtual async Task PreviewFileAsync(DirectoryContentDto content)
    {
        if (content.IsDirectory)
        {
            return;
        }

        try
        {
            var previewUrl = await GetPreviewUrlAsync(content).ConfigureAwait(false);

            var parameters = new DialogParameters<PreviewFileDialog>
            {
                { x => x.FileName, content.Name },
                { x => x.PreviewUrl, previewUrl }
            };

            // The dialog's Result is not awaited, so the method returns once the preview is shown.
            await DialogService.ShowAsync<PreviewFileDialog>($"{L["Preview"]} - {content.Name}", parameters, new DialogOptions
            {
                BackdropClick = false,
                MaxWidth = MaxWidth.ExtraLarge,
                FullWidth = true,
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds
    /// "{base}api/file-management/file-descriptor/download/{id}?token={token}&amp;culture={name}"
    /// from the module's base URL and a per-file download token.
    /// </summary>
    protected virtual async Task<string> GetPreviewUrlAsync(DirectoryContentDto content)
    {
        var baseUrl = await ServerUrlProvider.GetBaseUrlAsync("FileManagement").ConfigureAwait(false);
        var downloadToken = await FileDescriptorAppService.GetDownloadTokenAsync(content.Id).ConfigureAwait(false);
        var culture = System.Globalization.CultureInfo.CurrentUICulture.Name ?? System.Globalization.CultureInfo.CurrentCulture.Name;
        // An empty culture name, as with the invariant culture, leaves the culture parameter out
        // entirely.
        if (!culture.IsNullOrEmpty())
        {
            culture = "&culture=" + culture;
        }
        return $"{baseUrl}{DownloadEndpoint}/{content.Id}?token={downloadToken.Token}{culture}";
    }

    /// <summary>
    /// Loads the full file descriptor before opening the share dialog. If that load fails, the
    /// error is reported and no dialog opens.
    /// </summary>
    protected virtual async Task OpenShareDialogAsync(DirectoryContentDto content)
    {
        FileDescriptorDto fileDescriptor;
        try
        {
            fileDescriptor = await FileDescriptorAppService.GetAsync(content.Id).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex).ConfigureAwait(false);
            return;
        }

        var parameters = new DialogParameters<ShareFileDialog>
        {
            { x => x.FileDescriptor, fileDescriptor }
        };

        var result = await (await DialogService.ShowAsync<ShareFileDialog>(L["ShareFile", fileDescriptor.Name], parameters, new DialogOptions
        {
            BackdropClick = false,
            MaxWidth = MaxWidth.Small,
            FullWidth = true,
        }).ConfigureAwait(false)).Result.ConfigureAwait(false);

        if (!result.Canceled)
        {
            try
            {
                // The dialog returns whether sharing should be on. The grid reload then refreshes
                // the shared-link column.
                var enableSharing = (bool)result.Data;
                await FileDescriptorAppService.ShareFileAsync(fileDescriptor.Id, enableSharing).ConfigureAwait(false);
                await InvokeAsync(_dataGrid.ReloadServerData).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await HandleErrorAsync(ex).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// The copied link is the base URL followed by "shared/" and the token. It is written through
    /// the browser's navigator.clipboard.writeText.
    /// </summary>
    protected virtual async Task CopyShareFileLinkAsync(string token)
    {
        var url = $"{await ServerUrlProvider.GetBaseUrlAsync()}shared/{token}";
        await JSRuntime.InvokeVoidAsync(
            "navigator.clipboard.writeText",
            url)
        .ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the same tokenized URL as GetPreviewUrlAsync. forceLoad makes the browser request the
    /// endpoint as a full page load instead of handling it as an in-app route.
    /// </summary>
    protected virtual async Task DownloadFile(DirectoryContentDto content)
    {
        try
        {
            var baseUrl = await ServerUrlProvider.GetBaseUrlAsync("FileManagement").ConfigureAwait(false);
            var downloadToken = await FileDescriptorAppService.GetDownloadTokenAsync(content.Id).ConfigureAwait(false);
            var culture = System.Globalization.CultureInfo.CurrentUICulture.Name ?? System.Globalization.CultureInfo.CurrentCulture.Name;
            if (!culture.IsNullOrEmpty())
            {
                culture = "&culture=" + culture;
            }
            NavigationManager.NavigateTo(forceLoad: true, uri: $"{baseUrl}{DownloadEndpoint}/{content.Id}?token={downloadToken.Token}{culture}");
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Only files accepted by FileTypeHelper.IsImage can be previewed.
    /// </summary>
    protected virtual bool CanPreview(DirectoryContentDto content)
    {
        return !content.IsDirectory && FileTypeHelper.IsImage(content.Name);
    }

    /// <summary>
    /// The extension is lowercased, so "Photo.JPG" gets the image icon. Only the last extension
    /// counts, so "a.tar.gz" matches ".gz" and gets the archive icon. A name with no extension
    /// matches nothing and gets the generic file icon.
    /// </summary>
    protected virtual string GetFileIcon(DirectoryContentDto content)
    {
        if (content.IsDirectory)
        {
            return Icons.Material.Filled.Folder;
        }

        var extension = Path.GetExtension(content.Name)?.ToLowerInvariant();
        return extension switch
        {
            ".pdf" => Icons.Material.Filled.PictureAsPdf,
            ".doc" or ".docx" => Icons.Material.Filled.Description,
            ".xls" or ".xlsx" => Icons.Material.Filled.TableChart,
            ".ppt" or ".pptx" => Icons.Material.Filled.Slideshow,
            ".png" or ".jpg" or ".gif" or ".bmp" or ".svg" or ".jpeg" or ".webp" => Icons.Material.Filled.Image,
            ".mp3" or ".wav" or ".ogg" or ".flac" => Icons.Material.Filled.AudioFile,
            ".mp4" or ".mkv" or ".mov" or ".wmv" or ".avi" => Icons.Material.Filled.VideoFile,
            ".zip" or ".rar" or ".tar" or ".7z" or ".gz" => Icons.Material.Filled.FolderZip,
            ".txt" or ".log" or ".md" => Icons.Material.Filled.TextSnippet,
            ".css" or ".java" or ".html" or ".cs" or ".js" or ".ts" or ".py" => Icons.Material.Filled.Code,
            _ => Icons.Material.Filled.InsertDriveFile
        };
    }

    /// <summary>
    /// Expands the node, then walks up through ParentId expanding each ancestor. An id that is not
    /// in the flat list stops the walk without error.
    /// </summary>
    protected virtual void ExpandToNode(Guid? id)
    {
        if (id == null)
        {
            return;
        }

        var treeNode = DirectoryDescriptorTree.First().DirectoryDescriptorInfos.FirstOrDefault(x => x.Id == id);
        if (treeNode != null)
        {
            treeNode.SetExpanded(true);
            if (treeNode.ParentId != null)
            {
                ExpandToNode(treeNode.ParentId);
            }
        }
    }

    /// <summary>
    /// Collapses the node and, recursively through Children, every descendant.
    /// </summary>
    protected virtual void CollapseNode(Guid? id)
    {
        if (id == null)
        {
            return;
        }

        var treeNode = DirectoryDescriptorTree.First().DirectoryDescriptorInfos.FirstOrDefault(x => x.Id == id);
        if (treeNode != null)
        {
            treeNode.SetExpanded(false);
            foreach (var child in treeNode.Children)
            {
                CollapseNode(child.Id);
            }
        }
    }

    /// <summary>
    /// The synthetic root is not in the flat list, so it is explicitly kept expanded, leaving the
    /// top-level folders visible.
    /// </summary>
    protected virtual void CollapseAllNodes()
    {
        DirectoryDescriptorTree.First().DirectoryDescriptorInfos.ForEach(x => x.SetExpanded(false));
        DirectoryDescriptorTree.First().SetExpanded(true);
    }

    protected virtual async Task CheckPolicyAsync(string policyName)
    {
        await AuthorizationService.CheckAsync(policyName).ConfigureAwait(false);
    }

    /// <summary>
    /// Picks the unit as the floor of the base-1024 logarithm. 1536 gives exp 1 and "1.50 KB";
    /// 5,000,000 gives exp 2 and "4.77 MB". Values below 1024, including zero, print as plain
    /// bytes.
    /// </summary>
    protected virtual string FormatBytes(long bytes)
    {
        const int suffixInterval = 1024;
        if (bytes < suffixInterval)
        {
            return $"{bytes} B";
        }

        var exp = (int)(Math.Log(bytes) / Math.Log(suffixInterval));
        // exp - 1 indexes the letters K through E. The largest long gives exp 6, which selects E.
        return $"{bytes / Math.Pow(suffixInterval, exp):F2} {"KMGTPE"[exp - 1]}B";
    }

    /// <summary>
    /// On failure, the error is reported and StorageSizeInfo keeps its previous value, which is
    /// null before the first success.
    /// </summary>
    protected virtual async Task LoadStorageSizeInfoAsync()
    {
        try
        {
            StorageSizeInfo = await FileDescriptorAppService.GetStorageSizeInfoAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns used over maximum as a percentage, capped at 100. For example, 750 of 1000 gives 75.
    /// It returns 0 when no info is loaded or the maximum is zero, which avoids a division by zero.
    /// </summary>
    protected virtual double GetStoragePercentage()
    {
        if (StorageSizeInfo == null || StorageSizeInfo.MaxStorageSize == 0)
        {
            return 0;
        }

        return Math.Min((StorageSizeInfo.TotalUsedSize / (double)StorageSizeInfo.MaxStorageSize) * 100, 100);
    }

    /// <summary>
    /// Thresholds are inclusive: 90 or more is Error, 75 up to 90 is Warning, and exactly 75 is
    /// already Warning.
    /// </summary>
    protected virtual Color GetStorageProgressColor()
    {
        var percentage = GetStoragePercentage();

        if (percentage >= 90)
        {
            return Color.Error;
        }

        if (percentage >= 75)
        {
            return Color.Warning;
        }

        return Color.Primary;
    }

    /// <summary>
    /// Lays out a bordered card holding a two-column grid: the directory panel and the content
    /// panel. They stack at xs and sit side by side as 4/8 at md and 3/9 at lg.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["Menu:FileManagement"].Value);
        builder.AddComponentParameter(2, "BreadcrumbItems", BreadcrumbItems);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(4);
        builder.AddComponentParameter(5, "Elevation", 0);
        builder.AddComponentParameter(6, "Class", "border");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MudCardContent>(8);
            cardBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<MudGrid>(10);
                contentBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<MudItem>(12);
                    gridBuilder.AddComponentParameter(13, "xs", 12);
                    gridBuilder.AddComponentParameter(14, "md", 4);
                    gridBuilder.AddComponentParameter(15, "lg", 3);
                    gridBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudStack>(17);
                        itemBuilder.AddComponentParameter(18, "Spacing", 2);
                        itemBuilder.AddComponentParameter(19, "Class", "pa-2");
                        itemBuilder.AddAttribute(20, "ChildContent", (RenderFragment)BuildDirectoryPanel);
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();

                    gridBuilder.OpenComponent<MudItem>(51);
                    gridBuilder.AddComponentParameter(52, "xs", 12);
                    gridBuilder.AddComponentParameter(53, "md", 8);
                    gridBuilder.AddComponentParameter(54, "lg", 9);
                    gridBuilder.AddAttribute(55, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudStack>(56);
                        itemBuilder.AddComponentParameter(57, "Spacing", 2);
                        itemBuilder.AddComponentParameter(58, "Class", "pa-2");
                        itemBuilder.AddAttribute(59, "ChildContent", (RenderFragment)BuildContentPanel);
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                contentBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the upload and create-folder buttons according to permissions. Below them it renders
    /// the directory tree, or a "no directory" message when the root has no children.
    /// </summary>
    private void BuildDirectoryPanel(RenderTreeBuilder builder)
    {
        if (HasFileCreatePermission)
        {
            builder.OpenComponent<MudButton>(21);
            builder.AddComponentParameter(22, "Variant", Variant.Filled);
            builder.AddComponentParameter(23, "Color", Color.Primary);
            builder.AddComponentParameter(24, "StartIcon", Icons.Material.Filled.Upload);
            builder.AddComponentParameter(25, "FullWidth", true);
            builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUploadFilesDialogAsync));
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(28, L["UploadFiles"].Value)));
            builder.CloseComponent();
        }

        if (HasDirectoryCreatePermission)
        {
            builder.OpenComponent<MudButton>(29);
            builder.AddComponentParameter(30, "Color", Color.Primary);
            builder.AddComponentParameter(31, "StartIcon", Icons.Material.Filled.CreateNewFolder);
            builder.AddComponentParameter(32, "FullWidth", true);
            builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenCreateDirectoryDialogAsync()));
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(35, L["CreateFolder"].Value)));
            builder.CloseComponent();
        }

        // The tree is rendered only when the synthetic root has at least one child.
        if (DirectoryDescriptorTree?.First()?.Children?.Any() == true)
        {
            builder.OpenComponent<MudTreeView<DirectoryDescriptorTreeModel>>(36);
            builder.AddComponentParameter(37, "Dense", true);
            builder.AddComponentParameter(38, "Hover", true);
            // Selection is passed down from _selectedTreeValue. User changes come back through
            // OnTreeNodeSelectedAsync, which navigates before the field is updated.
            builder.AddComponentParameter(39, "SelectedValue", _selectedTreeValue);
            builder.AddComponentParameter(40, "SelectedValueChanged", EventCallback.Factory.Create<DirectoryDescriptorTreeModel>(this, OnTreeNodeSelectedAsync));
            builder.AddComponentParameter(41, "Color", Color.Primary);
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(treeBuilder => treeBuilder.AddContent(43, RenderTreeNodes(DirectoryDescriptorTree))));
            builder.CloseComponent();
            // Returning here skips the empty-tree message below.
            return;
        }

        builder.OpenComponent<MudText>(44);
        builder.AddComponentParameter(45, "Typo", Typo.body2);
        builder.AddComponentParameter(46, "Color", Color.Default);
        builder.AddComponentParameter(47, "Class", "mt-2");
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(49, L["ThereIsNoDirectory"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the folder breadcrumbs, the Go Up and filter toolbar, the server-paged grid, and,
    /// once loaded, the storage usage panel.
    /// </summary>
    private void BuildContentPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBreadcrumbs>(60);
        builder.AddComponentParameter(61, "Items", DirectoryBreadcrumbs);
        builder.AddComponentParameter(62, "Class", "pa-0");
        // Each breadcrumb is rendered as a link whose click goes through OnBreadcrumbClickedAsync,
        // not through an href.
        builder.AddAttribute(63, "ItemTemplate", (RenderFragment<BreadcrumbItem>)(item => linkBuilder =>
        {
            linkBuilder.OpenComponent<MudLink>(64);
            linkBuilder.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBreadcrumbClickedAsync(item)));
            linkBuilder.AddComponentParameter(66, "Color", Color.Default);
            linkBuilder.AddComponentParameter(67, "Underline", Underline.Hover);
            linkBuilder.AddAttribute(68, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(69, item.Text)));
            linkBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(71);
        builder.AddComponentParameter(72, "Row", true);
        builder.AddComponentParameter(73, "Spacing", 2);
        builder.AddComponentParameter(74, "AlignItems", AlignItems.Center);
        builder.AddAttribute(75, "ChildContent", (RenderFragment)(toolbarBuilder =>
        {
            toolbarBuilder.OpenComponent<MudButton>(76);
            toolbarBuilder.AddComponentParameter(77, "Color", Color.Default);
            toolbarBuilder.AddComponentParameter(78, "StartIcon", Icons.Material.Filled.ArrowUpward);
            // Disabled when the route is empty, so GoUpFolderAsync never runs Last() on an empty
            // list.
            toolbarBuilder.AddComponentParameter(79, "Disabled", DirectoryRoutes != null && !DirectoryRoutes.Any());
            toolbarBuilder.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoUpFolderAsync));
            toolbarBuilder.AddAttribute(81, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(82, L["GoUpFolder"].Value)));
            toolbarBuilder.CloseComponent();

            toolbarBuilder.OpenComponent<MudTextField<string>>(84);
            toolbarBuilder.AddComponentParameter(85, "Label", L["Filter"].Value);
            toolbarBuilder.AddComponentParameter(86, "Adornment", Adornment.End);
            toolbarBuilder.AddComponentParameter(87, "AdornmentIcon", Icons.Material.Filled.Search);
            toolbarBuilder.AddComponentParameter(88, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchDirectoryContentAsync));
            // With Immediate off, the value is committed when the field loses focus or Enter is
            // pressed, not on each keystroke.
            toolbarBuilder.AddComponentParameter(89, "Immediate", false);
            toolbarBuilder.AddComponentParameter(90, "Margin", Margin.Dense);
            toolbarBuilder.AddComponentParameter(91, "Class", "flex-grow-1");
            toolbarBuilder.AddComponentParameter(92, "Value", DirectoryContentRequestInput.Filter);
            // Only stores the filter text. The grid reloads when the search adornment is clicked.
            toolbarBuilder.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<string>(this, value => DirectoryContentRequestInput.Filter = value));
            toolbarBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudDataGrid<DirectoryContentDto>>(95);
        // The grid pulls every page through LoadServerDataAsync instead of holding its own item
        // list.
        builder.AddComponentParameter(96, "ServerData", new Func<GridState<DirectoryContentDto>, CancellationToken, Task<GridData<DirectoryContentDto>>>(LoadServerDataAsync));
        builder.AddComponentParameter(97, "Dense", true);
        builder.AddComponentParameter(98, "Hover", true);
        builder.AddComponentParameter(99, "RowsPerPage", PageSize);
        builder.AddComponentParameter(100, "FixedHeader", true);
        builder.AddAttribute(101, "Columns", (RenderFragment)(columnsBuilder =>
        {
            columnsBuilder.OpenComponent<TemplateColumn<DirectoryContentDto>>(102);
            // The actions column has no title, sorting or filtering.
            columnsBuilder.AddComponentParameter(103, "Title", "");
            columnsBuilder.AddComponentParameter(104, "SortBy", null);
            columnsBuilder.AddComponentParameter(105, "Filterable", false);
            columnsBuilder.AddComponentParameter(106, "CellStyle", "width:50px;");
            columnsBuilder.AddComponentParameter(107, "CellTemplate", ActionsColumnTemplate);
            columnsBuilder.CloseComponent();

            columnsBuilder.OpenComponent<TemplateColumn<DirectoryContentDto>>(109);
            columnsBuilder.AddComponentParameter(110, "Title", L["Name"].Value);
            // Name is the only sortable column, and LoadServerDataAsync turns any sort request
            // into a Name sort.
            columnsBuilder.AddComponentParameter(111, "SortBy", new Func<DirectoryContentDto, object>(x => x.Name));
            columnsBuilder.AddComponentParameter(112, "CellTemplate", NameColumnTemplate);
            columnsBuilder.AddComponentParameter(113, "Sortable", true);
            columnsBuilder.CloseComponent();

            columnsBuilder.OpenComponent<TemplateColumn<DirectoryContentDto>>(114);
            columnsBuilder.AddComponentParameter(115, "Title", L["Size"].Value);
            columnsBuilder.AddComponentParameter(116, "CellTemplate", SizeColumnTemplate);
            columnsBuilder.CloseComponent();

            // The shared-link column exists only for users with the share permission.
            if (HasFileSharePermission)
            {
                columnsBuilder.OpenComponent<TemplateColumn<DirectoryContentDto>>(117);
                columnsBuilder.AddComponentParameter(118, "Title", L["SharedLink"].Value);
                columnsBuilder.AddComponentParameter(119, "CellTemplate", SharedLinkColumnTemplate);
                columnsBuilder.CloseComponent();
            }
        }));
        builder.AddAttribute(120, "NoRecordsContent", (RenderFragment)(emptyBuilder =>
        {
            emptyBuilder.OpenComponent<MudText>(121);
            emptyBuilder.AddComponentParameter(122, "Typo", Typo.body2);
            emptyBuilder.AddAttribute(123, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(124, L["ThereIsNoData"].Value)));
            emptyBuilder.CloseComponent();
        }));
        builder.AddAttribute(125, "PagerContent", (RenderFragment)(pagerBuilder =>
        {
            pagerBuilder.OpenComponent<MudDataGridPager<DirectoryContentDto>>(126);
            pagerBuilder.CloseComponent();
        }));
        // Stores the grid instance in _dataGrid, which every reload call uses.
        builder.AddComponentReferenceCapture(127, value => _dataGrid = (MudDataGrid<DirectoryContentDto>)value);
        builder.CloseComponent();

        // The storage panel is hidden until storage info has loaded.
        if (StorageSizeInfo != null)
        {
            builder.OpenComponent<MudPaper>(128);
            builder.AddComponentParameter(129, "Class", "pa-3");
            builder.AddComponentParameter(130, "Elevation", 0);
            builder.AddComponentParameter(131, "Outlined", true);
            builder.AddAttribute(132, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<MudStack>(133);
                paperBuilder.AddComponentParameter(134, "Spacing", 1);
                paperBuilder.AddAttribute(135, "ChildContent", (RenderFragment)(storageBuilder =>
                {
                    storageBuilder.OpenComponent<MudStack>(136);
                    storageBuilder.AddComponentParameter(137, "Row", true);
                    storageBuilder.AddComponentParameter(138, "AlignItems", AlignItems.Center);
                    storageBuilder.AddComponentParameter(139, "Spacing", 2);
                    storageBuilder.AddAttribute(140, "ChildContent", (RenderFragment)(headerBuilder =>
                    {
                        headerBuilder.OpenComponent<MudIcon>(141);
                        headerBuilder.AddComponentParameter(142, "Icon", Icons.Material.Filled.Storage);
                        headerBuilder.AddComponentParameter(143, "Size", Size.Small);
                        headerBuilder.AddComponentParameter(144, "Color", Color.Primary);
                        headerBuilder.CloseComponent();

                        headerBuilder.OpenComponent<MudText>(146);
                        headerBuilder.AddComponentParameter(147, "Typo", Typo.body2);
                        // The localized text is filled with the formatted used size and maximum
                        // size supplied by the server.
                        headerBuilder.AddAttribute(148, "ChildContent", (RenderFragment)(textBuilder =>
                            textBuilder.AddContent(149, L["StorageSizeUsage", StorageSizeInfo.FormattedUsedSize, StorageSizeInfo.FormattedMaxSize].Value)));
                        headerBuilder.CloseComponent();
                    }));
                    storageBuilder.CloseComponent();

                    // The bar length and colour come from the same percentage, so the colour
                    // changes at 75 and 90 percent.
                    storageBuilder.OpenComponent<MudProgressLinear>(151);
                    storageBuilder.AddComponentParameter(152, "Value", GetStoragePercentage());
                    storageBuilder.AddComponentParameter(153, "Color", GetStorageProgressColor());
                    storageBuilder.AddComponentParameter(154, "Rounded", true);
                    storageBuilder.AddComponentParameter(155, "Size", Size.Small);
                    storageBuilder.CloseComponent();

                    storageBuilder.OpenComponent<MudStack>(157);
                    storageBuilder.AddComponentParameter(158, "Row", true);
                    storageBuilder.AddComponentParameter(159, "Justify", Justify.SpaceBetween);
                    storageBuilder.AddAttribute(160, "ChildContent", (RenderFragment)(footerBuilder =>
                    {
                        footerBuilder.OpenComponent<MudText>(161);
                        footerBuilder.AddComponentParameter(162, "Typo", Typo.caption);
                        footerBuilder.AddAttribute(163, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            // Shown with one decimal place, for example "75.0" followed by "%".
                            textBuilder.AddContent(164, GetStoragePercentage().ToString("F1"));
                            textBuilder.AddMarkupContent(165, "%");
                        }));
                        footerBuilder.CloseComponent();

                        footerBuilder.OpenComponent<MudText>(167);
                        footerBuilder.AddComponentParameter(168, "Typo", Typo.caption);
                        footerBuilder.AddAttribute(169, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            // Shows the available size when it is positive; zero or less shows the
                            // localized "Full" text.
                            if (StorageSizeInfo.AvailableSize > 0)
                            {
                                textBuilder.AddContent(170, $"{L["Available"]}: {StorageSizeInfo.FormattedAvailableSize}");
                                return;
                            }

                            textBuilder.AddContent(171, L["Full"].Value);
                        }));
                        footerBuilder.CloseComponent();
                    }));
                    storageBuilder.CloseComponent();
                }));
                paperBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders tree nodes recursively. The synthetic root, which has no Id, shows plain Text with
    /// no actions. Real folders use DirectoryTreeNodeBody, which carries the select, create,
    /// rename, move and delete actions.
    /// </summary>
    private RenderFragment RenderTreeNodes(List<DirectoryDescriptorTreeModel> nodes) => builder =>
    {
        foreach (var node in nodes)
        {
            if (node.Id.HasValue)
            {
                builder.OpenComponent<MudTreeViewItem<DirectoryDescriptorTreeModel>>(172);
                builder.AddComponentParameter(173, "Value", node);
                builder.AddComponentParameter(174, "Icon", Icons.Material.Filled.Folder);
                builder.AddComponentParameter(175, "IconColor", Color.Primary);
                builder.AddComponentParameter(176, "CanExpand", node.HasChildren);
                builder.AddComponentParameter(177, "BodyContent", GetTreeNodeBodyContent(node));
                builder.AddComponentParameter(178, "Expanded", node.IsExpanded);
                // Writing the flag back to the model keeps user expansion in the same IsExpanded
                // state that ExpandToNode and CollapseNode change through SetExpanded.
                builder.AddComponentParameter(179, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => node.IsExpanded = value));
                builder.AddAttribute(180, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    if (node.HasChildren)
                    {
                        // Children are rendered only for nodes that report HasChildren.
                        childBuilder.AddContent(181, RenderTreeNodes(node.Children));
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<MudTreeViewItem<DirectoryDescriptorTreeModel>>(182);
                builder.AddComponentParameter(183, "Value", node);
                builder.AddComponentParameter(184, "Text", node.Name);
                builder.AddComponentParameter(185, "Icon", Icons.Material.Filled.Folder);
                builder.AddComponentParameter(186, "IconColor", Color.Primary);
                builder.AddComponentParameter(187, "CanExpand", node.HasChildren);
                builder.AddComponentParameter(188, "Expanded", node.IsExpanded);
                // The root's expansion is stored on its model in the same way as the real folders.
                builder.AddComponentParameter(189, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => node.IsExpanded = value));
                builder.AddAttribute(190, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    if (node.HasChildren)
                    {
                        childBuilder.AddContent(191, RenderTreeNodes(node.Children));
                    }
                }));
                builder.CloseComponent();
            }
        }
    };
}
