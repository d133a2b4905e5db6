/*
 * Drives the page's file actions: upload through the dialog against the storage limit, the grid's
 * search, sort and paging, sharing with a copied link, tokenized download and image preview. Each
 * test seeds files through the app service and renders the page. It then checks the grid rows, the
 * markup, the in-memory store, the navigation manager or the recorded JavaScript calls. Several
 * tests delete a file behind the page's back to check that the page reports "The file does not
 * exist." and stays usable.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Tests;

public class FileTests : FileManagementTestContext
{
    private const string DownloadUrl = "http://localhost/api/file-management/file-descriptor/download/";

    [Fact]
    public void Upload_files_into_the_current_folder_within_the_storage_limit()
    {
        var page = RenderPage();

        Click(page, () => TextButton(page, "Upload files"));
        // UploadFiles is retried until the dialog has rendered its InputFile; "hello" and "hi" are
        // 5 + 2 = 7 bytes, as the storage line then shows.
        page.WaitForAssertion(() => page.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromText("hello", "a.txt"), InputFileContent.CreateFromText("hi", "b.md")));
        Answer(page, "Upload files");
        page.WaitForAssertion(() => Assert.Equal(["a.txt", "b.md"], RowNames(page)));
        page.WaitForAssertion(() => Assert.Contains("7 B of 1000 B used", page.Markup));
        Assert.Empty(page.FindAll(".mud-dialog"));

        Click(page, () => TextButton(page, "Upload files"));
        page.WaitForAssertion(() => page.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromText("c", "c.txt"), InputFileContent.CreateFromBinary(new byte[994], "big.bin")));
        Answer(page, "Upload files");
        page.WaitForAssertion(() => Assert.Contains("There is not enough storage space left for 'big.bin'.", page.Markup));
        Assert.NotNull(page.Find(".mud-dialog"));

        // c.txt was saved before the refusal, so cancelling still refreshes the page.
        Answer(page, "Cancel");
        page.WaitForAssertion(() => Assert.Equal(["a.txt", "b.md", "c.txt"], RowNames(page)));
        page.WaitForAssertion(() => Assert.Contains("8 B of 1000 B used", page.Markup));
    }

    [Fact]
    public async Task Filter_sort_and_page_the_grid()
    {
        // Eleven files, f01 to f11, plus notes.md make 12 one-byte items, two more than the grid's
        // first page of 10 rows shows.
        for (var i = 1; i <= 11; i++)
        {
            await UploadAsync($"f{i:00}.txt", 1);
        }

        await UploadAsync("notes.md", 1);
        var page = RenderPage();
        page.WaitForAssertion(() => Assert.Equal(10, RowNames(page).Length));

        // The search runs when the adornment button is clicked. "F1" matches f10.txt and f11.txt
        // but not f01.txt, which shows that matching ignores case.
        page.Find(".mud-input-control.flex-grow-1 input").Change("F1");
        Click(page, () => page.Find(".mud-input-adornment button"));
        page.WaitForAssertion(() => Assert.Equal(["f10.txt", "f11.txt"], RowNames(page)));
        page.Find(".mud-input-control.flex-grow-1 input").Change("");
        Click(page, () => page.Find(".mud-input-adornment button"));
        page.WaitForAssertion(() => Assert.Equal(10, RowNames(page).Length));

        // After two clicks on the name header, notes.md comes first, so the order is descending:
        // notes.md, f11 down to f01. The third pagination action leads to the page holding the
        // last two rows.
        Click(page, () => page.Find(".sortable-column-header"));
        Click(page, () => page.Find(".sortable-column-header"));
        page.WaitForAssertion(() => Assert.Equal("notes.md", RowNames(page)[0]));
        Click(page, () => page.FindAll(".mud-table-pagination-actions button")[2]);
        page.WaitForAssertion(() => Assert.Equal(["f02.txt", "f01.txt"], RowNames(page)));
    }

    [Fact]
    public async Task Share_a_file_on_and_off_and_copy_its_link()
    {
        await UploadAsync("a.txt");
        var page = RenderPage();

        // Sharing is switched on in the dialog. A copy button then appears in the row's last cell,
        // and clicking it writes the shared link, built from the token the service now holds, to
        // the clipboard.
        Click(page, () => Button(Row(page, "a.txt"), Icons.Material.Filled.Share));
        page.WaitForElement(".mud-dialog input[type=checkbox]").Change(true);
        Answer(page, "Save");
        Click(page, () => Row(page, "a.txt").QuerySelector("td:last-child button"));
        var token = (await ContentAsync()).Single().ShareToken;
        page.WaitForAssertion(() => Assert.Equal($"http://localhost/shared/{token}", JSInterop.VerifyInvoke("navigator.clipboard.writeText").Arguments[0]));

        Click(page, () => Button(Row(page, "a.txt"), Icons.Material.Filled.Share));
        // Switching sharing off removes the copy button, and the service no longer keeps a token.
        page.WaitForElement(".mud-dialog input[type=checkbox]").Change(false);
        Answer(page, "Save");
        page.WaitForAssertion(() => Assert.Null(Row(page, "a.txt").QuerySelector("td:last-child button")));
        Assert.Null((await ContentAsync()).Single().ShareToken);

        await Files.DeleteAsync((await ContentAsync()).Single().Id);
        Click(page, () => Button(Row(page, "a.txt"), Icons.Material.Filled.Share));
        page.WaitForAssertion(() => Assert.Contains("The file does not exist.", page.Markup));
    }

    [Fact]
    public async Task Download_a_file_through_its_tokenized_url()
    {
        var file = await UploadAsync("a.txt");
        var page = RenderPage();

        // Clicking the file's name navigates to the download URL with a fresh token.
        Click(page, () => Row(page, "a.txt").QuerySelector(".mud-link"));

        var navigation = Services.GetRequiredService<NavigationManager>();
        page.WaitForAssertion(() => Assert.StartsWith($"{DownloadUrl}{file.Id}?token=", navigation.Uri));
        // The query starts with "?token=", so the first '&'-separated part minus that prefix is
        // the token, which must be one of those the store keeps for the file.
        var token = new Uri(navigation.Uri).Query.Split('&')[0]["?token=".Length..];
        Assert.Contains(token, Services.GetRequiredService<FileManagementStore>().Files[file.Id].DownloadTokens);

        // A file deleted since the grid loaded is reported, and the page goes on.
        await Files.DeleteAsync(file.Id);
        Click(page, () => Row(page, "a.txt").QuerySelector(".mud-link"));
        page.WaitForAssertion(() => Assert.Contains("The file does not exist.", page.Markup));
    }

    [Fact]
    public async Task Preview_an_image_file_only()
    {
        // Both files have the same content and content type, so the page decides from the name
        // alone whether a file can be previewed.
        var image = await UploadAsync("red.png");
        await UploadAsync("a.txt");
        var page = RenderPage();

        Assert.Null(Button(Row(page, "a.txt"), Icons.Material.Filled.Visibility));
        Click(page, () => Button(Row(page, "red.png"), Icons.Material.Filled.Visibility));

        // The preview image loads through the same tokenized download URL, and the dialog's title
        // names the file.
        Assert.StartsWith($"{DownloadUrl}{image.Id}?token=", page.WaitForElement(".mud-dialog img").GetAttribute("src"));
        Assert.Contains("Preview - red.png", page.Find(".mud-dialog").TextContent);

        Answer(page, "Close");
        await Files.DeleteAsync(image.Id);
        Click(page, () => Button(Row(page, "red.png"), Icons.Material.Filled.Visibility));
        page.WaitForAssertion(() => Assert.Contains("The file does not exist.", page.Markup));
    }
}
