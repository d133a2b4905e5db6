/*
 * Menu contributor that adds the File management entry when the menu is configured, without
 * awaiting anything.
 */
using Ixtetor.Vcp.UI.Navigation;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Navigation;

public class FileManagementMudBlazorMenuContributor : IMenuContributor
{
    public Task ConfigureMenuAsync(ApplicationMenu menu)
    {
        menu.AddFileManagementMenuItems();
        return Task.CompletedTask;
    }
}
