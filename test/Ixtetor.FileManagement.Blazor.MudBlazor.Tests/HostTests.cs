/*
 * Starts the example host in memory through WebApplicationFactory and calls it over HTTP. One test
 * checks that the page is served only while its permission is granted. The other checks that the
 * download endpoint returns the file only for a valid token. xUnit shares one factory among the
 * tests of this class.
 */
using System.Net;
using Ixtetor.FileManagement.Directories;
using Ixtetor.FileManagement.Files;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.FileManagement.Blazor.MudBlazor.Tests;

/// <summary>
/// The example host over HTTP, as a browser reaches it.
/// </summary>
public class HostTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Page_is_served_with_its_permission_and_refused_without()
    {
        var served = await factory.CreateClient().GetAsync("/file-management");
        Assert.Equal(HttpStatusCode.OK, served.StatusCode);
        Assert.Contains("All files", await served.Content.ReadAsStringAsync());

        // WithWebHostBuilder gives a derived host whose added in-memory source sets the first
        // granted-permission slot to an empty string; the host then answers the page with 403.
        var withoutPermission = factory.WithWebHostBuilder(builder => builder.ConfigureAppConfiguration((_, configuration) =>
            configuration.AddInMemoryCollection(new Dictionary<string, string?> { ["Permissions:Granted:0"] = "" })));
        Assert.Equal(HttpStatusCode.Forbidden, (await withoutPermission.CreateClient().GetAsync("/file-management")).StatusCode);
    }

    [Fact]
    public async Task Download_sends_the_file_under_its_name_for_its_token_only()
    {
        var files = factory.Services.GetRequiredService<IFileDescriptorAppService>();
        // These services are the host's own, so the file uploaded here is the one the HTTP
        // endpoint serves.
        await files.UploadAsync(null, "hello.txt", "text/plain", "hello"u8.ToArray());
        var content = await factory.Services.GetRequiredService<IDirectoryDescriptorAppService>().GetContentAsync(new DirectoryContentRequestInput());
        var id = content.Items.Single(x => x.Name == "hello.txt").Id;
        var client = factory.CreateClient();

        // The token comes from the file service, and the path is resolved against the test
        // client's base address.
        var response = await client.GetAsync($"api/file-management/file-descriptor/download/{id}?token={(await files.GetDownloadTokenAsync(id)).Token}");

        Assert.Equal("hello", await response.Content.ReadAsStringAsync());
        // The file is sent under its stored name, and a token the service never issued is answered
        // with 403.
        Assert.Equal("hello.txt", response.Content.Headers.ContentDisposition!.FileName);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"api/file-management/file-descriptor/download/{id}?token=wrong")).StatusCode);
    }
}
