/*
 * Bunit tests drive the file management page and its menu entry through helpers from the shared
 * test context: they seed folders and uploads, optionally narrow the granted permissions, render
 * the page and then inspect its markup. Because listing rows can fill in after the first render,
 * the tests that need rows wait on them with WaitForAssertion before asserting anything else.
 * Together the tests cover the header, tree, grid and storage panel, menu links, permission-gated
 * actions, storage bar colours and per-type row icons.
 */
using System.Reflection;
using Bunit;
using Ixtetor.Vcp.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Tests;

public class PageTests : FileManagementTestContext
{
    [Fact]
    public async Task Page_shows_its_header_tree_grid_and_storage_in_words()
    {
        await CreateFolderAsync("Docs");
        await UploadAsync("report.pdf");

        var page = RenderPage();

        // Rows must equal these names in this order, with the folder before the file.
        page.WaitForAssertion(() => Assert.Equal(["Docs", "report.pdf"], RowNames(page)));
        Assert.Equal("File management", page.Find("h5").TextContent);
        Assert.Equal("File management", page.Find(".mud-breadcrumbs").TextContent.Trim());
        Assert.Contains("All files", page.Find(".mud-treeview").TextContent);
        Assert.NotNull(TreeNode(page, "Docs"));
        // The single default upload is expected to count as 10 B against a 1000 B quota.
        Assert.Contains("10 B of 1000 B used", page.Markup);
        Assert.Contains("Upload files", page.Markup);
        Assert.DoesNotContain("Menu:", page.Markup);
    }

    [Fact]
    public void Menu_entry_leads_to_the_page_once_in_each_menu()
    {
        // The expected href is read from the page's RouteAttribute, so a changed route template
        // still matches.
        var route = typeof(Pages.FileManagement.FileManagement).GetCustomAttributes<RouteAttribute>().First().Template;

        // The menu is rendered both with and without Layout set, and each rendering must hold
        // exactly one link.
        foreach (var menu in new[] { Render<VcpMenu>(), Render<VcpMenu>(p => p.Add(x => x.Layout, true)) })
        {
            var link = Assert.Single(menu.FindAll("a"));
            Assert.Equal("File management", link.TextContent.Trim());
            Assert.Equal(route, link.GetAttribute("href"));
        }
    }

    /// <summary>
    /// With a 1000 B quota, 800 B used leaves 200 B and turns the bar to warning, 950 B turns it to
    /// error, and a full quota shows "Full" instead of a number.
    /// </summary>
    [Theory]
    [InlineData(0, "primary", "Available: 1000 B")]
    [InlineData(800, "warning", "Available: 200 B")]
    [InlineData(950, "error", "Available: 50 B")]
    [InlineData(1000, "error", "Full")]
    public async Task Storage_panel_colours_its_bar_by_how_full_it_is(int used, string color, string footer)
    {
        if (used > 0)
        {
            await UploadAsync("big.bin", used);
        }

        var page = RenderPage();

        Assert.Contains($"mud-progress-linear-color-{color}", page.Find(".mud-progress-linear").ClassName);
        Assert.Contains(footer, page.Markup);
    }

    [Fact]
    public async Task Actions_show_only_with_their_permission()
    {
        await CreateFolderAsync("Docs");
        await UploadAsync("a.txt");
        // With only the folder-read permission, the file row is not listed at all and each
        // remaining row keeps a single button.
        Grant("FileManagement.DirectoryDescriptor");

        var page = RenderPage();

        page.WaitForAssertion(() => Assert.Equal(["Docs"], RowNames(page)));
        Assert.DoesNotContain("Upload files", page.Markup);
        Assert.DoesNotContain("Create folder", page.Markup);
        Assert.DoesNotContain("Shared link", page.Markup);
        Assert.Null(Button(TreeNode(page, "Docs"), Icons.Material.Filled.CreateNewFolder));
        Assert.Null(Button(TreeNode(page, "Docs"), Icons.Material.Filled.Delete));
        Assert.Single(Row(page, "Docs").QuerySelectorAll("button"));
        Assert.Single(Row(page, "a.txt").QuerySelectorAll("button"));
    }

    [Fact]
    public async Task An_action_is_checked_again_before_the_server_is_called()
    {
        await UploadAsync("a.txt");
        var page = RenderPage();
        page.WaitForAssertion(() => Assert.Equal(["a.txt"], RowNames(page)));
        // Permissions narrow only after the page has rendered, so the delete button is still
        // visible; the denial must come from the check made on click.
        Grant([.. AllPermissions.Where(x => x != "FileManagement.FileDescriptor.Delete")]);

        Click(page, () => Button(Row(page, "a.txt"), Icons.Material.Filled.Delete));
        Answer(page, "Yes");

        page.WaitForAssertion(() => Assert.Contains("'FileManagement.FileDescriptor.Delete' is not granted", page.Markup));
        // The file survives the denied delete.
        Assert.Single(await ContentAsync());
    }

    [Fact]
    public async Task Each_row_shows_the_icon_of_its_file_type()
    {
        // A folder with an image-like name, an upper-case extension, a double extension and an
        // unknown extension each get their own expected icon, matched by a fragment of the SVG
        // path in the second column.
        await CreateFolderAsync("photos.png");
        await UploadAsync("PHOTO.JPG");
        await UploadAsync("backup.tar.gz");
        await UploadAsync("data.bin");

        var page = RenderPage();

        page.WaitForAssertion(() => Assert.Equal(4, RowNames(page).Length));
        Assert.Contains("M10 4H4c-1.1", Row(page, "photos.png").QuerySelector("td:nth-child(2) svg")!.InnerHtml);
        Assert.Contains("M21 19V5c0-1.1", Row(page, "PHOTO.JPG").QuerySelector("td:nth-child(2) svg")!.InnerHtml);
        Assert.Contains("M20,6h-8l-2-2H4", Row(page, "backup.tar.gz").QuerySelector("td:nth-child(2) svg")!.InnerHtml);
        Assert.Contains("M6 2c-1.1", Row(page, "data.bin").QuerySelector("td:nth-child(2) svg")!.InnerHtml);
    }
}
