/*
 * Empty type that serves as the key for the module's localization texts and localizers.
 */
namespace Ixtetor.FileManagement.Localization;

public class FileManagementResource
{
}
