/*
 * Gives each bUnit test its own service container with the File Management UI module and the
 * server module loaded through AddVcpModules, plus an in-memory configuration that holds the
 * storage limit and the granted permissions. Tests seed folders and files straight through the
 * directory and file app services, render the page with RenderPage, then locate rows, tree nodes,
 * breadcrumbs and icon buttons by MudBlazor CSS classes and drive dialogs with Click and Answer.
 * The configuration is registered before the modules load, and the app services are resolved from
 * the same container the page renders from, so seeded data shows up on the page.
 */
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Bunit;
using Ixtetor.FileManagement.Blazor.MudBlazor.Pages.FileManagement;
using Ixtetor.FileManagement.Directories;
using Ixtetor.FileManagement.Files;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Tests;

/// <summary>
/// Loads the UI module and the server stand-in as the example host does, with every permission
/// granted and 1000 bytes of storage unless a test says otherwise.
/// </summary>
public abstract class FileManagementTestContext : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// Grant writes exactly this many configuration slots, so the length of this array caps how
    /// many permissions a test can grant at once.
    /// </summary>
    protected static readonly string[] AllPermissions =
    [
        "FileManagement.DirectoryDescriptor",
        "FileManagement.DirectoryDescriptor.Create",
        "FileManagement.DirectoryDescriptor.Update",
        "FileManagement.DirectoryDescriptor.Delete",
        "FileManagement.FileDescriptor.Create",
        "FileManagement.FileDescriptor.Update",
        "FileManagement.FileDescriptor.Delete",
        "FileManagement.FileDescriptor.Share"
    ];

    protected FileManagementTestContext()
    {
        // WaitForAssertion and WaitForElement retry for up to this long, which gives the page's
        // asynchronous service calls time to finish.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        // In loose mode, JavaScript calls that no test has set up return defaults instead of
        // throwing, and they are still recorded so a test can check them with VerifyInvoke.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Configuration = new ConfigurationBuilder().AddInMemoryCollection().Build();
        // The page reads its storage limit from this key; tests rely on the 1000 bytes, as in "7 B
        // of 1000 B used".
        Configuration["FileManagement:MaxStorageSize"] = "1000";
        Grant(AllPermissions);
        // The same configuration object is registered, so values a test writes later through
        // Configuration are visible to services that read it at call time.
        Services.AddSingleton<IConfiguration>(Configuration);
        // bUnit's stand-in authorization gives way to the host's, as in the example.
        Services.RemoveAll<IAuthorizationService>();
        // Load configures each module after the modules it depends on, and each type only once.
        Services.AddVcpModules(typeof(FileManagementBlazorMudBlazorModule), typeof(FileManagementServerModule));
    }

    protected IConfigurationRoot Configuration { get; }

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services dispose only asynchronously.
    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    /// <summary>
    /// Resolved from the page's own container, so data created here is what the rendered page
    /// loads.
    /// </summary>
    protected IDirectoryDescriptorAppService Directories => Services.GetRequiredService<IDirectoryDescriptorAppService>();

    protected IFileDescriptorAppService Files => Services.GetRequiredService<IFileDescriptorAppService>();

    protected void Grant(params string[] permissions)
    {
        for (var i = 0; i < AllPermissions.Length; i++)
        {
            // Slot i gets the i-th given permission, or null when fewer were given, which also
            // clears earlier grants: Grant("A") sets slot 0 to "A" and slots 1 to 7 to null. Any
            // permissions past the eighth are ignored.
            Configuration[$"Permissions:Granted:{i}"] = permissions.ElementAtOrDefault(i);
        }
    }

    /// <summary>
    /// The page with the providers that its dialogs, menus and messages render into.
    /// </summary>
    protected IRenderedComponent<IComponent> RenderPage()
    {
        var page = Render(builder =>
        {
            builder.OpenComponent<MudPopoverProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<MudSnackbarProvider>(2);
            builder.CloseComponent();
            builder.OpenComponent<Pages.FileManagement.FileManagement>(3);
            builder.CloseComponent();
        });
        // The storage line ending in " used" appears only once the page's first load has finished,
        // so every test starts on a loaded page.
        page.WaitForAssertion(() => Assert.Contains(" used", page.Markup));
        return page;
    }

    protected async Task<Guid> CreateFolderAsync(string name, Guid? parentId = null)
    {
        await Directories.CreateAsync(new CreateDirectoryInput { Name = name, ParentId = parentId });
        // CreateAsync's result is not used; the id is found by listing the parent and matching the
        // name, and Single throws unless exactly one folder there has that name.
        return (await Directories.GetListAsync(parentId)).Items.Single(x => x.Name == name).Id;
    }

    protected async Task<DirectoryContentDto> UploadAsync(string name, int size = 10, Guid? directoryId = null)
    {
        // The content is size zero bytes, 10 by default, and every upload uses the same content
        // type.
        await Files.UploadAsync(directoryId, name, "application/octet-stream", new byte[size]);
        return (await ContentAsync(directoryId)).Single(x => x.Name == name);
    }

    protected async Task<IReadOnlyList<DirectoryContentDto>> ContentAsync(Guid? directoryId = null)
    {
        // MaxResultCount of int.MaxValue returns the whole folder in one page, instead of only the
        // first page.
        return (await Directories.GetContentAsync(new DirectoryContentRequestInput { Id = directoryId, MaxResultCount = int.MaxValue })).Items;
    }

    protected static IElement Row(IRenderedComponent<IComponent> page, string name)
    {
        // A row matches when the text of its first link or typography element equals the name;
        // Single throws when no row or several rows match, and WaitForAssertion retries after such
        // a throw.
        return page.FindAll(".mud-table-body tr").Single(x => x.QuerySelector(".mud-link, .mud-typography")?.TextContent.Trim() == name);
    }

    protected static string[] RowNames(IRenderedComponent<IComponent> page)
    {
        // Only rows that contain a link are counted, in the order the grid renders them.
        return [.. page.FindAll(".mud-table-body tr .mud-link").Select(x => x.TextContent.Trim())];
    }

    protected static IElement TreeNode(IRenderedComponent<IComponent> page, string name)
    {
        return page.FindAll(".mud-treeview-item-content").Single(x => x.QuerySelector("p")?.TextContent.Trim() == name);
    }

    protected static string Breadcrumbs(IRenderedComponent<IComponent> page)
    {
        // The breadcrumb items of the card are joined with "/", for example "All files/Docs/Sub".
        return string.Join("/", page.FindAll(".mud-card .mud-breadcrumb-item").Select(x => x.TextContent.Trim()));
    }

    /// <summary>
    /// The icon button whose icon is the given MudBlazor icon.
    /// </summary>
    protected static IElement? Button(IElement scope, string icon)
    {
        // MudBlazor icons are SVG markup strings; the d attribute of their last path is matched
        // against the paths inside each button. No match gives null, and several matches make
        // SingleOrDefault throw.
        var path = Regex.Matches(icon, "d=\"([^\"]+)\"").Last().Groups[1].Value;
        return scope.QuerySelectorAll("button").SingleOrDefault(x => x.QuerySelector($"path[d=\"{path}\"]") != null);
    }

    protected static IElement TextButton(IRenderedComponent<IComponent> page, string text)
    {
        // When several buttons carry the same text, the last one in document order is chosen.
        return page.FindAll("button").Last(x => x.TextContent.Trim() == text);
    }

    /// <summary>
    /// Clicks the element once it is found, finding it again while the page is still rendering.
    /// </summary>
    protected static void Click(IRenderedComponent<IComponent> page, Func<IElement?> find)
    {
        // Because find runs again on every retry, a re-render that replaces elements does no harm;
        // a null result throws inside the assertion and is retried until the timeout.
        page.WaitForAssertion(() => find()!.Click());
    }

    protected static void Answer(IRenderedComponent<IComponent> page, string button, string? name = null)
    {
        page.WaitForAssertion(() =>
        {
            if (name != null)
            {
                // Find throws until the dialog has an input, so typing and clicking are retried
                // together; on a retry the name is typed again.
                page.Find(".mud-dialog input").Input(name);
            }

            page.FindAll(".mud-dialog button").Single(x => x.TextContent.Trim() == button).Click();
        });
    }
}
