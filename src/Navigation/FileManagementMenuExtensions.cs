/*
 * Extends the application menu with a File management entry. The entry is built from the
 * Menu:FileManagement key, the /file-management path, a MudBlazor folder icon and
 * FileManagementResource.
 */
using Ixtetor.FileManagement.Localization;
using Ixtetor.Vcp.UI.Navigation;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Navigation;

public static class FileManagementMenuExtensions
{
    public const string FileManagementMenuName = "FileManagement";

    /// <summary>
    /// Adds the "File management" entry unless the menu has it already.
    /// </summary>
    public static ApplicationMenu AddFileManagementMenuItems(this ApplicationMenu menu)
    {
        // Because the check is by name, running this more than once still leaves a single entry.
        if (menu.Items.All(x => x.Name != FileManagementMenuName))
        {
            menu.Items.Add(new ApplicationMenuItem(
                FileManagementMenuName,
                "Menu:FileManagement",
                "/file-management",
                global::MudBlazor.Icons.Material.Filled.Folder,
                typeof(FileManagementResource)));
        }

        return menu;
    }
}
