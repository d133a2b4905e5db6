/*
 * Drives the folder actions of the page from both the grid and the tree. It covers creating a
 * folder with validation and duplicate names, browsing by name link, open action, breadcrumb, go
 * up and tree selection, renaming, moving through a folder-picking dialog, and deleting after
 * confirmation. Each test seeds folders and files through the service helpers and renders the
 * page. Assertions read back the grid's row names, the breadcrumb path, the tree nodes and what
 * the directory service returns.
 */
using Bunit;
using MudBlazor;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Tests;

public class FolderTests : FileManagementTestContext
{
    [Fact]
    public async Task Create_a_folder_from_the_button_and_under_a_tree_node()
    {
        var page = RenderPage();

        Click(page, () => TextButton(page, "Create folder"));
        // Saving with no name keeps the dialog open with the required message; the next Answer
        // types "Docs" into that same dialog and saves it.
        Answer(page, "Save");
        page.WaitForAssertion(() => Assert.Contains("This field is required.", page.Find(".mud-dialog").TextContent));
        Answer(page, "Save", "Docs");
        // The tree node's own create button makes the folder under Docs, while the grid stays on
        // the root, so the grid still lists only Docs.
        Click(page, () => Button(TreeNode(page, "Docs"), Icons.Material.Filled.CreateNewFolder));
        Assert.Equal(["Docs"], RowNames(page));
        Answer(page, "Save", "Sub");
        var docs = (await Directories.GetListAsync(null)).Items.Single().Id;
        // The child is checked through the service. The retried assertion is synchronous, so it
        // blocks on Result.
        page.WaitForAssertion(() => Assert.Equal("Sub", Directories.GetListAsync(docs).Result.Items.Single().Name));

        Click(page, () => TextButton(page, "Create folder"));
        // "docs" is refused although the only folder is "Docs", so duplicate names are found
        // regardless of case.
        Answer(page, "Save", "docs");
        page.WaitForAssertion(() => Assert.Contains("The name 'docs' is already taken here.", page.Markup));
    }

    [Fact]
    public async Task Browse_by_name_open_action_breadcrumb_go_up_and_tree()
    {
        // Docs holds Sub, and Sub holds Deep.
        var docs = await CreateFolderAsync("Docs");
        var sub = await CreateFolderAsync("Sub", docs);
        await CreateFolderAsync("Deep", sub);
        var page = RenderPage();

        Click(page, () => Row(page, "Docs").QuerySelector(".mud-link"));
        page.WaitForAssertion(() => Assert.Equal(["Sub"], RowNames(page)));
        Click(page, () => Button(Row(page, "Sub"), Icons.Material.Filled.FolderOpen));
        page.WaitForAssertion(() => Assert.Equal(["Deep"], RowNames(page)));
        Assert.Equal("All files/Docs/Sub", Breadcrumbs(page));
        // Deep is shown in the tree after the grid has opened Sub, so the tree expands down to the
        // folder being browsed.
        Assert.NotNull(TreeNode(page, "Deep"));

        Click(page, () => page.FindAll(".mud-card .mud-breadcrumb-item a").Single(x => x.TextContent.Trim() == "Docs"));
        page.WaitForAssertion(() => Assert.Equal(["Sub"], RowNames(page)));
        Assert.Equal("All files/Docs", Breadcrumbs(page));

        Click(page, () => TextButton(page, "Go up"));
        page.WaitForAssertion(() => Assert.Equal(["Docs"], RowNames(page)));
        Assert.Equal("All files", Breadcrumbs(page));

        // A tree node opens its folder directly, two levels down from the root here.
        Click(page, () => TreeNode(page, "Sub").QuerySelector("p"));
        page.WaitForAssertion(() => Assert.Equal(["Deep"], RowNames(page)));
        Assert.Equal("All files/Docs/Sub", Breadcrumbs(page));

        // The tree's selection follows the grid, so "All files" still leads back after browsing.
        Click(page, () => TreeNode(page, "All files"));
        page.WaitForAssertion(() => Assert.Equal("All files", Breadcrumbs(page)));
        Click(page, () => Row(page, "Docs").QuerySelector(".mud-link"));
        page.WaitForAssertion(() => Assert.Equal("All files/Docs", Breadcrumbs(page)));
        // The round trip is repeated after browsing through the grid, so a second click on the
        // tree's root still returns to it.
        Click(page, () => TreeNode(page, "All files"));
        page.WaitForAssertion(() => Assert.Equal("All files", Breadcrumbs(page)));
    }

    [Fact]
    public async Task Rename_a_folder_from_the_tree_and_a_file_from_the_grid()
    {
        await CreateFolderAsync("Docs");
        await UploadAsync("a.txt");
        var page = RenderPage();
        // Docs is opened first, so that renaming the folder being browsed can be checked through
        // the breadcrumbs.
        Click(page, () => TreeNode(page, "Docs").QuerySelector("p"));
        page.WaitForAssertion(() => Assert.Equal("All files/Docs", Breadcrumbs(page)));

        Click(page, () => Button(TreeNode(page, "Docs"), Icons.Material.Filled.DriveFileRenameOutline));
        Answer(page, "Save", "Papers");
        page.WaitForAssertion(() => Assert.Equal("All files/Papers", Breadcrumbs(page)));
        Assert.NotNull(TreeNode(page, "Papers"));

        // The first breadcrumb link leads back to the root.
        Click(page, () => page.Find(".mud-card .mud-breadcrumb-item a"));
        page.WaitForAssertion(() => Assert.Equal(["Papers", "a.txt"], RowNames(page)));
        Click(page, () => Button(Row(page, "a.txt"), Icons.Material.Filled.DriveFileRenameOutline));
        // An empty name is refused with the required message, and the dialog stays open for the
        // next try.
        Answer(page, "Save", "");
        page.WaitForAssertion(() => Assert.Contains("This field is required.", page.Find(".mud-dialog").TextContent));
        Answer(page, "Save", "b.txt");
        page.WaitForAssertion(() => Assert.Equal(["Papers", "b.txt"], RowNames(page)));
    }

    [Fact]
    public async Task Move_a_file_from_the_grid_and_a_folder_from_the_tree()
    {
        var docs = await CreateFolderAsync("Docs");
        await CreateFolderAsync("Archive");
        await UploadAsync("a.txt");
        var page = RenderPage();

        Click(page, () => Button(Row(page, "a.txt"), Icons.Material.Filled.DriveFileMove));
        // The dialog lists the root folders by name; once the file has moved into Docs, the root
        // grid shows only the two folders.
        page.WaitForAssertion(() => Assert.Equal(["Archive", "Docs"], DialogFolders(page)));
        Click(page, () => page.FindAll(".mud-dialog .mud-list-item").Single(x => x.TextContent.Trim() == "Docs"));
        Answer(page, "Save");
        page.WaitForAssertion(() => Assert.Equal(["Archive", "Docs"], RowNames(page)));
        Assert.Equal("a.txt", (await ContentAsync(docs)).Single().Name);

        Click(page, () => TreeNode(page, "Docs").QuerySelector("p"));
        Click(page, () => Button(TreeNode(page, "Docs"), Icons.Material.Filled.DriveFileMove));
        // When Docs itself is moved, it is left out of the list, so Archive is the only target.
        page.WaitForAssertion(() => Assert.Equal(["Archive"], DialogFolders(page)));
        Click(page, () => page.FindAll(".mud-dialog .mud-list-item").Single());
        Answer(page, "Save");
        // Docs was the folder being browsed, so the page follows it to its new place, and its
        // content is unchanged.
        page.WaitForAssertion(() => Assert.Equal("All files/Archive/Docs", Breadcrumbs(page)));
        Assert.Equal(["a.txt"], RowNames(page));

        // The dialog lists every folder, past the first page of the folder's content.
        for (var i = 1; i <= 10; i++)
        {
            await CreateFolderAsync($"f{i:00}");
        }

        Click(page, () => Button(TreeNode(page, "Docs"), Icons.Material.Filled.DriveFileMove));
        // The 11 entries are Archive and f01 to f10; Docs is still left out as the folder being
        // moved.
        page.WaitForAssertion(() => Assert.Equal(11, DialogFolders(page).Length));
    }

    [Fact]
    public async Task Delete_after_confirming_and_trim_the_path()
    {
        var docs = await CreateFolderAsync("Docs");
        await CreateFolderAsync("Sub", docs);
        await UploadAsync("a.txt");
        var page = RenderPage();

        Click(page, () => Button(Row(page, "a.txt"), Icons.Material.Filled.Delete));
        Answer(page, "Cancel");
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".mud-dialog")));
        // Cancel leaves the root with both of its entries, Docs and a.txt.
        Assert.Equal(2, (await ContentAsync()).Count);
        Click(page, () => Button(Row(page, "a.txt"), Icons.Material.Filled.Delete));
        Answer(page, "Yes");
        page.WaitForAssertion(() => Assert.Equal(["Docs"], RowNames(page)));

        Click(page, () => TreeNode(page, "Sub").QuerySelector("p"));
        page.WaitForAssertion(() => Assert.Equal("All files/Docs/Sub", Breadcrumbs(page)));
        // Deleting Docs while its child Sub is open trims the path back to the root, which is now
        // empty and shows the empty-folder text.
        Click(page, () => Button(TreeNode(page, "Docs"), Icons.Material.Filled.Delete));
        Answer(page, "Yes");
        page.WaitForAssertion(() => Assert.Equal("All files", Breadcrumbs(page)));
        Assert.Empty(await ContentAsync());
        Assert.Contains("There is no folder yet.", page.Markup);
    }

    private static string[] DialogFolders(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> page)
    {
        return [.. page.FindAll(".mud-dialog .mud-list-item").Select(x => x.TextContent.Trim())];
    }
}
