/*
 * Base class for file-management components. Each instance takes its localization from
 * FileManagementResource and its object mapping from this module's mapper context, both set in the
 * constructor.
 */
using Ixtetor.FileManagement.Localization;
using Ixtetor.Vcp.AspNetCore.Components;
using Ixtetor.Vcp.Authorization.Permissions;
using Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor;

namespace Ixtetor.FileManagement.Blazor.MudBlazor;

public abstract class FileManagementMudBlazorComponentBase : VcpComponentBase
{
    protected FileManagementMudBlazorComponentBase()
    {
        LocalizationResource = typeof(FileManagementResource);
        ObjectMapperContext = typeof(FileManagementBlazorMudBlazorModule);
    }
}
