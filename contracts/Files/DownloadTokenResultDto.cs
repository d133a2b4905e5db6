/*
 * Wraps the token that GetDownloadTokenAsync returns for downloading one file.
 */
namespace Ixtetor.FileManagement.Files;

public class DownloadTokenResultDto
{
    public string Token { get; set; } = null!;
}
